/*
 * Connects an INVOS NIRS 5100C monitor over a serial port to the shared vital-signs device
 * framework. The constructor fixes the port settings and thread names the base class uses. The
 * overridden read thread loops, reading bytes into a local buffer, parsing each complete message,
 * and publishing its four channels as numeric data. A frame-counter watchdog drops the state to
 * NotConnected when messages stop, and the loop ends only after it sees DisconnectRequested.
 */
using System;
using System.Threading;
using System.IO.Ports;
using VitalSignsCommon;
using log4net;



namespace NIRS_Data
{
    /// <summary>
    /// NIRS serial interface object
    /// </summary>
    public class NIRS_SerialIO : VitalSignsSimpleDeviceIObase, IVitalSignsDevice
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NIRS_SerialIO() : base()
        {
            SerialTXthreadName = "NIRS TX";  // optional, creates and logs a thread with this name.
            SerialRXthreadName = "NIRS RX";

            SerialIOsettings.BaudRate = 9600;
            SerialIOsettings.Parity = Parity.None;       // no error correction
            SerialIOsettings.DataBits = 8;             // databits 8
            SerialIOsettings.StopBits = StopBits.One;  // stopbits 1
            SerialIOsettings.Handshake = Handshake.None; // no handshake
            SerialIOsettings.RtsEnable = true;   // RTS enabled
            SerialIOsettings.DtrEnable = true;   // DTR enabled
        }



        /// <summary>
        /// Fixed for this class; it tags every published channel record and names the device in
        /// capture commands.
        /// </summary>
        public VitalSignsDeviceType DeviceType
        {
            get { return VitalSignsDeviceType.InvosNirs5100C; }
        }


        /// <summary>
        /// RX thread logic: reads and parses device messages and tracks the connection state.
        /// </summary>
        protected override void _SerialReadThread()
        {
            NIRS_RX_Buffer rxBuff = new NIRS_RX_Buffer();   // local rx buffer

            long lastFrame = 0;
            // Integer division, so if _frameDuration were 100 the watchdog allows 100 frames
            // without a message.
            long timeout_frames = 10000 / _frameDuration;

            bool loop = true;
            while (loop)
            {
                // get state:
                VSsimple_ConnectState oldState = _state.GetConnectState();
                // Stays 0 when the read throws, so a failed read skips parsing for that pass.
                int nRead = 0;
                try
                {
                    nRead = _SerialRead(rxBuff);
                }
                catch (VitalSigns_COMMS_Lost)
                {
                    // State is cleared here directly, while newState still equals the oldState
                    // read before the read, so the state-change notification below is not raised
                    // for this transition.
                    _state.ClearParameters();
                    _state.SetConnectState(VSsimple_ConnectState.NotConnected);
                    this._NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.COMMS_Lost, null));
                }
                catch (Exception)
                {
                }

                VSsimple_ConnectState newState = oldState;

                if (nRead > 0)
                {
                    // Drains every complete message in the buffer; a failed parse, such as a
                    // partial message, leaves the remaining bytes for the next pass.
                    do
                    {
                        NIRS_Format1 msg = null;
                        if (!rxBuff.TryParseNextMessage(ref msg))
                        {
                            break;
                        }
                        newState = VSsimple_ConnectState.Connected;
                        // Records the frame counter at the last parsed message, which resets the
                        // watchdog.
                        lastFrame = System.Threading.Interlocked.Read(ref _frameCounter);

                        // parse chanel data for one parameter message:
                        for (int ch = 0; ch < 4; ch++)  // loop over the 4 channels
                        {
                            SpiNumericData data = msg.GetChannelData(ch);
                            data.DeviceType = this.DeviceType;
                            data.DeviceSlot = this.DeviceSlot;
                            // The data event is raised for every channel, while the status event
                            // below is raised only when the stored parameter reports a change.
                            _NotifyNewData(new SpiDataEventArgs(this.DeviceType, this.DeviceSlot, data));
                            if (_state.SaveUpdatedParameter(data))
                            {
                                _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.ParameterStatus, data));
                            }

                        }
                    } while (rxBuff.HasData);

                }

                // watchdog
                long frameDiff = System.Threading.Interlocked.Read(ref _frameCounter) - lastFrame;
                // Both states are Connected only when no new connection was made this pass, and a
                // message parsed this pass makes frameDiff near zero, so this fires only after
                // more than timeout_frames without data.
                if ((newState == VSsimple_ConnectState.Connected) && (oldState == VSsimple_ConnectState.Connected) && (frameDiff > timeout_frames))
                {
                    _state.ClearParameters();
                    newState = VSsimple_ConnectState.NotConnected;
                }



                if (newState != oldState)
                {
                    _SetConnectStateAndNotifyStatusChanged(oldState, newState);
                }


                // stop thread if requested:
                if (oldState == VSsimple_ConnectState.DisconnectRequested)
                {
                    // oldState was read at the top of the pass, so one last read and parse runs
                    // after a disconnect request.
                    loop = false;
                }

                // Polls every 10 ms instead of blocking.
                Thread.Sleep(10);

            }

            // mark thread and device as disconnected
            _state.SetConnectState(VSsimple_ConnectState.Disconnected);

        }


        /// <summary>
        /// Send command to start or stop capturing data
        /// </summary>
        /// <param name="enable">true = start capturing data</param>
        public void EnableDataCapture(bool enable)
        {
            EnableDataCapture(this.DeviceType.ToString(), enable);
        }

        private static ILog _logger = LogManager.GetLogger(typeof(NIRS_SerialIO));
    }
}
