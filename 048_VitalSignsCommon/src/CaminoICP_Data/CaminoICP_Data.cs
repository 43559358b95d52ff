/*
 * Reads ICP values sent over a serial line as text lines of a date-time and a number separated by
 * a comma, and publishes each one in mmHg. CaminoICP_SerialIO's read loop fills a
 * CaminoICP_RX_Buffer. The buffer drops bytes before the first digit, cuts the text up to the
 * first CR or LF, and parses it into a new CaminoICP_CSVdata. For each accepted line the loop
 * builds a fresh SpiNumericData, raises a new-data event, records status and marks the link
 * connected. If a connected link gets no line for the timeout span, parameters are cleared and it
 * becomes not connected.
 */
using log4net;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using VitalSignsCommon;

namespace CaminoICP_Data
{
    internal class CaminoICP_CSVdata
    {
        static private ILog _logger = LogManager.GetLogger(typeof(CaminoICP_CSVdata));
        public DateTime TimeStampPC { get; protected set; }
        public DateTime TimeStampICP { get; protected set; }
        public double MeanICP { get; private set; }
        public CaminoICP_CSVdata() { }
        /// <summary>
        /// Accepts exactly two columns: a date-time parsed with the current culture and a number
        /// parsed with the invariant culture. Either failing returns false. TimeStampPC is set
        /// before those checks, so a rejected line still overwrites it.
        /// </summary>
        public bool ParseData(string[] dataCols)
        {
            //example "2022-01-13 11:07:42,8"
            try
            {
                if (dataCols.Length != 2)
                    return false;
                TimeStampPC = DateTime.UtcNow;
                if (!DateTime.TryParse(dataCols[0], out DateTime tICP))
                    return false;
                TimeStampICP = tICP;
                if (!double.TryParse(dataCols[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                    return false;
                MeanICP = v;
            }
            catch (Exception ex)
            {
                _logger.Error("ParseData failed.", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a new parameter on every call, stamped with the PC time; TimeStampICP is not
        /// copied.
        /// </summary>
        public SpiNumericData GetICP_Data()
        {
            SpiNumericData data = new SpiNumericData();
            try
            {
                data.TimeStamp = TimeStampPC;
                data.DataType = SpiDataCode.ICP;
                data.UnitType = SpiUnitCode.mmHg;
                data.Value = MeanICP;
                bool bZeros = (MeanICP == 0.0);
                ushort us = 0;
                us = (ushort)(us | 0x0100); // data is valid
                us = (ushort)(us | 0x2000); // data is not dummy
                us = (ushort)(us | 0x8000); // data is from a running source
                // When MeanICP is exactly 0.0 the status becomes 0xA100 | 0x10D2 = 0xB1D2;
                // otherwise it stays 0xA100.
                us = (ushort)(us | (bZeros ? 0x10D2 : 0x0000));
                data.ParameterStatus = new SpiParameterStatusWord(us);
                data.ParameterFlags = new SpiNuFixedFlags(0);
            }
            catch { } // do not risk shutdown due to calculation issue
            return data;
        }
    }

    internal class CaminoICP_RX_Buffer : VitalSignsIO_RX_BufferBase
    {
        static private ILog _logger = LogManager.GetLogger(typeof(CaminoICP_RX_Buffer));
        public override int BufferSize => 200;
        /// <summary>
        /// Parses into a new object and assigns dataMessage only on success, so on false the
        /// caller's variable keeps its old value. A line that fails to parse is still passed to
        /// _PopBytes.
        /// </summary>
        public bool TryParseNextMessage(ref CaminoICP_CSVdata dataMessage)
        {
            //example data string: "2022-01-13 11:07:42,8<\r\n> <\n> "
            _Discard_RX_rubbish();

            int crlfIndex = -1;
            for (int i = 0; i < _readBufferOffset; i++)
            {
                if (_readBuffer[i] == 13 || _readBuffer[i] == 10) // check for "\r" or "\n"
                {
                    crlfIndex = i;
                    break;
                }
            }

            bool bRet = false;
            // A crlfIndex of 0 means the buffer starts with a terminator. No message is taken, and
            // those bytes are left for the next rubbish discard, which moves to the next digit.
            if (crlfIndex > 0)
            {
                // grab data block from buffer
                byte[] data = new byte[crlfIndex];
                // copy part of serial buffer into message
                Buffer.BlockCopy(this._readBuffer, 0, data, 0, crlfIndex);
                string s = System.Text.Encoding.ASCII.GetString(data);

                // Any extra comma yields more than two columns, which ParseData rejects.
                string[] arrayData = s.Split(',');
                CaminoICP_CSVdata dm = new CaminoICP_CSVdata();
                if (dm.ParseData(arrayData))
                {
                    dataMessage = dm;
                    bRet = true;
                }
                // remove processed data from buffer
                _PopBytes(crlfIndex);
            }
            return bRet;
        }
        /// <summary>
        /// Aligns the buffer on the first ASCII digit (48 to 57), matching a line that starts with
        /// its date. A full buffer is cleared instead. With no digit present, nothing is dropped.
        /// </summary>
        private void _Discard_RX_rubbish()
        {
            try
            {
                if (base.IsFull)
                {
                    ClearBuffer();
                    return;
                }
                //find the next digit
                int nextStart = -1;
                byte ch;
                for (int i = 0; i < _readBufferOffset; i++)
                {
                    ch = _readBuffer[i];
                    if (ch >= 48 && ch <= 57) // check for digit 0-9
                    {
                        nextStart = i;
                        break;
                    }
                }
                if (nextStart > 0) // discard everything before the digit
                {
                    _logger.Debug("_Discard_RX_rubbish - " + nextStart.ToString() + "bytes discarded.");
                    _PopBytes(nextStart);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("error in _Discard_RX_rubbish.", ex);
            }
        }

    }

    public class CaminoICP_SerialIO : VitalSignsSimpleDeviceIObase, IVitalSignsDevice
    {
        static ILog _logger = LogManager.GetLogger(typeof(CaminoICP_SerialIO));
        public CaminoICP_SerialIO()
        {
            SerialTXthreadName = "CaminoICP TX";
            SerialRXthreadName = "CaminoICP RX";
            // The port is set to 9600 baud, 8 data bits, even parity and one stop bit, with no
            // handshake and RTS and DTR off.
            SerialIOsettings.BaudRate = 9600;
            SerialIOsettings.Parity = Parity.Even;
            SerialIOsettings.DataBits = 8;
            SerialIOsettings.StopBits = StopBits.One;
            SerialIOsettings.Handshake = Handshake.None;
            SerialIOsettings.RtsEnable = false;
            SerialIOsettings.DtrEnable = false;
        }
        //IVitalSignsDevice interface
        public VitalSignsDeviceType DeviceType => VitalSignsDeviceType.CaminoICP;
        /// <summary>
        /// Runs until a disconnect request appears in the state snapshot taken at the start of a
        /// pass. Each pass reads bytes, drains every complete line, publishes values, and sets the
        /// connect state from data arrival and timeout, sleeping 10 ms in between. Ends by setting
        /// Disconnected.
        /// </summary>
        protected override void _SerialReadThread()
        {
            CaminoICP_RX_Buffer rxBuffer = new CaminoICP_RX_Buffer();
            long lastDataCount = 0;
            const int dataTimeOut = 70000; //70s is the maximum time allowed for the last data to be considered valid, even if it is not complete, otherwise the parameterstatus must be cleared. 
            // Converts the 70000 ms allowance into frame-counter ticks by integer division; for
            // example, a _frameDuration of 100 gives 700.
            long frameTimeOut = dataTimeOut / _frameDuration;
            bool loop = true;
            while (loop)
            {
                VSsimple_ConnectState oldConnectState = _state.GetConnectState();

                int nRead = 0;
                try
                {
                    nRead = _SerialRead(rxBuffer);
                }
                catch (VitalSigns_COMMS_Lost)
                {
                    // Lost comms clears parameters and sets the state directly, without the change
                    // notification below. Other exceptions are swallowed, and the pass goes on
                    // with nRead 0.
                    _state.ClearParameters();
                    _state.SetConnectState(VSsimple_ConnectState.NotConnected);
                    this._NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.COMMS_Lost, null));
                }
                catch (Exception) { }

                VSsimple_ConnectState newConnectState = oldConnectState;
                if (nRead > 0)
                {
                    while(true) //always check buffer ending to make sure not to miss data
                    {
                        // Reset before every call, because TryParseNextMessage assigns only on
                        // success.
                        CaminoICP_CSVdata cmsData = null;
                        if (!rxBuffer.TryParseNextMessage(ref cmsData))
                            break;
                        // new data available
                        newConnectState = VSsimple_ConnectState.Connected;
                        // Frame count of the latest good line; the timeout below measures the
                        // frames since then.
                        lastDataCount = Interlocked.Read(ref _frameCounter);

                        var data = cmsData.GetICP_Data();
                        data.DeviceType = this.DeviceType;
                        data.DeviceSlot = this.DeviceSlot;

                        // notify new data
                        _NotifyNewData(new SpiDataEventArgs(this.DeviceType, this.DeviceSlot, data));

                        // check parameter status
                        bool newParamStatus = _state.SaveUpdatedParameter(data);
                        // A status event is raised only when SaveUpdatedParameter reports a
                        // change.
                        if (newParamStatus)
                            _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.ParameterStatus, data));

                        if (!rxBuffer.HasData)
                            break; //no need to buffer again if already empty
                    }
                }
                // check for timeout
                long diffFrameCounter = Interlocked.Read(ref _frameCounter) - lastDataCount;
                // Only a link that was connected at the start of the pass can time out. A line
                // parsed in this pass makes the difference near zero.
                if (newConnectState == VSsimple_ConnectState.Connected && oldConnectState == VSsimple_ConnectState.Connected && diffFrameCounter > frameTimeOut)
                {
                    _state.ClearParameters();
                    newConnectState = VSsimple_ConnectState.NotConnected;
                }

                if (newConnectState != oldConnectState)
                {
                    _SetConnectStateAndNotifyStatusChanged(oldConnectState, newConnectState);
                }

                // Because the test uses the snapshot, one more full pass runs after a disconnect
                // request.
                if (oldConnectState == VSsimple_ConnectState.DisconnectRequested)
                    loop = false;
                Thread.Sleep(10);
            }
            _state.SetConnectState(VSsimple_ConnectState.Disconnected);
        }

        /// <summary>
        /// Forwards to the base overload, passing the device type's name.
        /// </summary>
        public void EnableDataCapture(bool enable)
        {
            EnableDataCapture(this.DeviceType.ToString(), enable);
        }

    }

}
