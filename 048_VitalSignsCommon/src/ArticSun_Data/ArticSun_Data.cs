/*
 * Reads comma-separated text lines from a serial device, turns five chosen columns into
 * temperature and flow readings, and publishes them. ArticSun_SerialIO's read loop fills an
 * ArticSun_RX_Buffer. The buffer drops bytes before the first '$', cuts the text up to the first
 * CR or LF, splits it on commas and passes the columns to one shared ArticSun_Data, which
 * overwrites its five SpiNumericData objects in place. After each accepted line the loop raises a
 * new-data event per parameter, records status and marks the link connected. If a connected link
 * gets no line for the timeout span, its parameters are cleared and it is marked not connected.
 */
using log4net;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using VitalSignsCommon;


namespace ArticSun_Data
{
    internal class ArticSun_Data
    {
        static private ILog _logger = LogManager.GetLogger(typeof(ArticSun_Data));
        public DateTime TimeStampPC { get; protected set; }
        /// <summary>
        /// The five parameter objects are created once per instance and overwritten in place by
        /// every parse, so any holder of a reference sees it change with the next line.
        /// </summary>
        public SpiNumericData Temp1 { get; } = new SpiNumericData(SpiDataCode.T1, SpiUnitCode.degC);
        public SpiNumericData Temp2 { get; } = new SpiNumericData(SpiDataCode.T2, SpiUnitCode.degC);
        public SpiNumericData OutletWaterTemp { get; } = new SpiNumericData(SpiDataCode.TWater_Outlet, SpiUnitCode.degC);
        public SpiNumericData InletWaterTemp { get; } = new SpiNumericData(SpiDataCode.TWater_Inlet, SpiUnitCode.degC);
        public SpiNumericData FlowRate { get; } = new SpiNumericData(SpiDataCode.Flow_Rate, SpiUnitCode.lmin);
        public ArticSun_Data()
        {
        }
        /// <summary>
        /// Builds a new array on each call over the same five objects, which lets the read thread
        /// set device fields once and publish the same objects every time.
        /// </summary>
        public SpiNumericData[] ParamArray => new SpiNumericData[] { Temp1 , Temp2 , OutletWaterTemp , InletWaterTemp , FlowRate };
        /// <summary>
        /// Returns false without touching any parameter unless there are exactly 23 columns and the
        /// first is "$". Otherwise it fills the parameters from columns 2, 3, 8, 9 and 15; a column
        /// that fails to parse still yields a parameter, flagged as not valid.
        /// </summary>
        public bool ParseData(string[] dataCols)
        {
            //example:$,MH711217939,27.3,27.3,21.5,21.3,278,1,98,30.9,29.6,21.8,21.8,0,0,0.0,6.1,126,

            try
            {
                if (dataCols.Length != 23)
                    return false;
                if(!dataCols[0].Equals("$"))
                    return false;
                // Must come before the SetParam calls, because SetParam copies TimeStampPC into
                // each parameter.
                TimeStampPC = DateTime.UtcNow;
                SetParam(Temp1, dataCols[2]);
                SetParam(Temp2, dataCols[3]);
                SetParam(OutletWaterTemp, dataCols[8]);
                SetParam(InletWaterTemp, dataCols[9]);
                SetParam(FlowRate, dataCols[15]);
            }
            catch (Exception ex)
            {
                // A null column array, for example, ends up here and is reported as a failed
                // parse. Parameters set before the throw keep their new values.
                _logger.Error("ParseData failed.", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes one column into one parameter: the value, the PC timestamp, and a status word
        /// that depends only on whether the text parsed. Flags are always reset to zero.
        /// </summary>
        public void SetParam(SpiNumericData param, string col)
        {
            double d = 0;
            // bZeros is true when the text parsed. On failure TryParse leaves d at 0, so an
            // unparsable column stores Value 0.
            bool bZeros = double.TryParse(col, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d);
            param.TimeStamp = TimeStampPC;
            param.Value = d;
            ushort us = 0;
            // Parsed: the status is 0x0100 | 0x2000 | 0x8000 = 0xA100.
            if (bZeros)
            {
                us = (ushort)(us | 0x0100); // data is valid
                us = (ushort)(us | 0x2000); // data is not dummy
                us = (ushort)(us | 0x8000); // data is from a running source
            }
            else
            {
                // Unparsed: the status is only 0x00C0, without the three bits above.
                us = (ushort)(us | 0x00C0); // set as not valid, done measurement, done analysis
            }
            param.ParameterStatus = new SpiParameterStatusWord(us);
            param.ParameterFlags = new SpiNuFixedFlags(0);
        }
    }

    internal class ArticSun_RX_Buffer : VitalSignsIO_RX_BufferBase
    {
        static private ILog _logger = LogManager.GetLogger(typeof(ArticSun_RX_Buffer));
        public override int BufferSize => 500;
        /// <summary>
        /// Returns true only when a terminated line was found and ParseData accepted it. A found
        /// line that fails to parse is still handed to _PopBytes, so it cannot block the lines
        /// after it.
        /// </summary>
        public bool TryParseNextMessage(ArticSun_Data dataMessage)
        {
            //example data string: $,MH711217939,27.3,27.3,21.5,21.3,278,1,98,30.9,29.6,21.8,21.8,0,0,0.0,6.1,126,<\r\n> $,MH71..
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
            // _PopBytes is given crlfIndex, the count of bytes before the terminator. A buffer
            // that starts with CR or LF gives crlfIndex 0 and no message; _Discard_RX_rubbish
            // moves past it once a later '$' is present.
            if (crlfIndex > 0)
            {
                // grab data block from buffer
                byte[] data = new byte[crlfIndex];
                // copy part of serial buffer into message
                Buffer.BlockCopy(this._readBuffer, 0, data, 0, crlfIndex);
                // ASCII decoding turns bytes above 127 into '?', which then fails numeric parsing.
                string s = System.Text.Encoding.ASCII.GetString(data);

                // Split keeps empty entries, so a trailing comma adds one empty column to the
                // count that ParseData checks.
                string[] arrayData = s.Split(',');
                if (dataMessage.ParseData(arrayData))
                    bRet = true;
                // remove processed data from buffer
                _PopBytes(crlfIndex);
            }
            return bRet;
        }
        /// <summary>
        /// Aligns the buffer on '$' (36). A full buffer is cleared outright; otherwise every byte
        /// before the first '$' is dropped. If there is no '$', nothing is dropped and the bytes
        /// wait for more input.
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
                //find the next '$'
                int nextStart = -1;
                for (int i = 0; i < _readBufferOffset; i++)
                {
                    if (_readBuffer[i] == 36)
                    {
                        nextStart = i;
                        break;
                    }
                }
                if (nextStart > 0) // discard everything before '$'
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

    public class ArticSun_SerialIO : VitalSignsSimpleDeviceIObase, IVitalSignsDevice
    {
        static ILog _logger = LogManager.GetLogger(typeof(ArticSun_SerialIO));
        public ArticSun_SerialIO()
        {
            SerialTXthreadName = "ArticSun TX";
            SerialRXthreadName = "ArticSun RX";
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
        public VitalSignsDeviceType DeviceType => VitalSignsDeviceType.ArticSun;
        protected override void _SerialReadThread()
        {
            ArticSun_RX_Buffer rxBuffer = new ArticSun_RX_Buffer();
            ArticSun_Data data = new ArticSun_Data();
            // Setting these once works only because ParamArray always returns the same objects
            // that each parse overwrites.
            foreach (var param in data.ParamArray)
            {
                param.DeviceType = this.DeviceType;
                param.DeviceSlot = this.DeviceSlot;
            }

            long lastDataCount = 0;
            const int dataTimeOut = 10000; //amount of time allowed for the last data to be considered valid, even if it is not complete, given in ms.
            // Converts the 10000 ms allowance into frame-counter ticks by integer division; for
            // example, a _frameDuration of 100 gives 100.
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
                    // Lost comms clears parameters and sets the state directly, bypassing the
                    // change notification below. Any other exception is swallowed, and the pass
                    // goes on with nRead 0.
                    _state.ClearParameters();
                    _state.SetConnectState(VSsimple_ConnectState.NotConnected);
                    this._NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.COMMS_Lost, null));
                }
                catch (Exception) { }
                

                VSsimple_ConnectState newConnectState = oldConnectState;
                if (nRead > 0)
                {
                    // Drains every complete line a read brought in, stopping at the first failed
                    // parse or when the buffer is empty.
                    while(true) // keep checking for more data until buffer-queue is emptied
                    {
                        if (!rxBuffer.TryParseNextMessage(data))
                            break;
                        // new data available
                        newConnectState = VSsimple_ConnectState.Connected;
                        lastDataCount = Interlocked.Read(ref _frameCounter);

                        // Every parameter is published for each line, including those flagged not
                        // valid. A status event is raised only when SaveUpdatedParameter returns
                        // true.
                        foreach (var param in data.ParamArray)
                        {
                            // notify new data
                            _NotifyNewData(new SpiDataEventArgs(this.DeviceType, this.DeviceSlot, param));

                            // check parameter status
                            bool newParamStatus = _state.SaveUpdatedParameter(param);
                            if (newParamStatus)
                                _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.ParameterStatus, param));
                        }

                        if (!rxBuffer.HasData)
                            break; // no need to loop again if queue is empty
                    }
                }
                // check for timeout; 
                long diffFrameCounter = Interlocked.Read(ref _frameCounter) - lastDataCount;
                // Only a link that was connected at the start of the pass can time out. A line
                // parsed in this pass makes the difference near zero; for example, with
                // frameTimeOut 100, the 101st frame without a line drops the link.
                if (newConnectState == VSsimple_ConnectState.Connected && oldConnectState == VSsimple_ConnectState.Connected && diffFrameCounter > frameTimeOut)
                { 
                    _state.ClearParameters();
                    newConnectState = VSsimple_ConnectState.NotConnected;
                }

                if (newConnectState != oldConnectState)
                {
                    _SetConnectStateAndNotifyStatusChanged(oldConnectState, newConnectState);
                }

                // The exit test uses the snapshot taken at the start of the pass, so one more full
                // pass runs after a disconnect request.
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
