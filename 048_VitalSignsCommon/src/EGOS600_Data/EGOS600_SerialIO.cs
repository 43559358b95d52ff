using System;
using System.IO.Ports;
using System.Threading;

using log4net;

using VitalSignsCommon;

namespace EGOS600_Data
{
    /// <summary>
    /// Class for handling the serial communications with the device
    /// </summary>
    public class EGOS600_SerialIO : VitalSignsSimpleDeviceIObase, IVitalSignsDevice
    {
        /// <summary>
        /// One logger is shared by every instance of this class.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(EGOS600_SerialIO));

        /// <summary>
        /// The base constructor runs first and creates SerialIOsettings, so the values below
        /// overwrite its defaults.
        /// </summary>
        public EGOS600_SerialIO()
            :base()
        {
            SerialTXthreadName = "EGOS600 TX";
            SerialRXthreadName = "EGOS600 RX";

            // Communication settings for EGOS600
            SerialIOsettings.BaudRate = 115200;
            SerialIOsettings.Parity = Parity.None;
            SerialIOsettings.DataBits = 8;
            SerialIOsettings.StopBits = StopBits.One;
            SerialIOsettings.Handshake = Handshake.None;
            SerialIOsettings.RtsEnable = false;
            // RTS and DTR stay low for this device. The CMS class sets both high, so do not copy
            // the settings between the two.
            SerialIOsettings.DtrEnable = false;
        }

        // IVitalSignsDevice Members
        public VitalSignsDeviceType DeviceType { get {
            return VitalSignsDeviceType.EGOS600;
        } }

        /// <summary>
        /// Thread to read from RX, to verify the connection and to
        /// filter out messages that not should be transmitted to the application.
        /// </summary>
        protected override void _SerialReadThread()
        {
            // The buffer and the data parser are created once per thread run. A message split
            // across two reads is completed by the next read into the same buffer.
            var rxBuffer = new EGOS600_RX_Buffer();
            EGOS600_NirsData egosData = new EGOS600_NirsData
            {
                DeviceSlot = this.DeviceSlot,
            };
            // This starts at zero, so the first timeout window is measured from frame zero until
            // the first valid response arrives.
            long frameCounterLastResponse = 0;
            // 8 sec timeout
            long frameCounterTimeOut = 8000 / _frameDuration;
            // The sleep below fixes the timeout by frame count. For example, with a 40 ms frame,
            // 8000 / 40 gives 200 frames without a valid message before the link counts as lost.
            bool inUse = true;

            while (inUse)
            {
                // Stored current connect state to detect changes
                VSsimple_ConnectState currentState = _state.GetConnectState();
                // The state is read once per pass. All comparisons below use this snapshot, so a
                // change made by another thread during the pass is seen on the next pass.
                int numBytesRead = 0;

                try
                {
                    // Read the serial port if there is something to read
                    numBytesRead = _SerialRead(rxBuffer);
                }
                catch (VitalSigns_COMMS_Lost)
                {
                    // waiting for data has been timeout
                    _state.ClearParameters();
                    // After a read timeout the state is forced to NotConnected and COMMS_Lost is
                    // raised here. currentState still holds the old value, so the comparison below
                    // may also report a state change in the same pass.
                    _state.SetConnectState(VSsimple_ConnectState.NotConnected);
                    _NotifyStatusChanged
                        (new VitalSignsStatusChangedEventArgs(VS_StatusChanged.COMMS_Lost, null));
                }
                catch (Exception)
                {
                    // Protected so SerialPort in use by other program or
                    // After changing serial port, data is 0 and this one need to
                    // be skipped over
                }

                // This defaults to "unchanged". Only a valid message can move it to Connected.
                VSsimple_ConnectState newState = currentState;

                // Received data may contain zero or more messages (stx/etx framed)
                if (numBytesRead > 0)
                {
                    // Process all messages in buffer
                    do
                    {
                        // When the buffer holds only part of a message, the loop leaves it in
                        // place for the next read to complete.
                        if(!rxBuffer.IsNextMessageReady())
                        {
                            // Exit if no complete message is ready
                            break;
                        }
                        EGOS600_Message data 
                            = egosData.ParseMessage(rxBuffer.RxBuffer);
                        // The message must be popped before it is processed. Otherwise HasData
                        // stays true and the same bytes are parsed again.
                        rxBuffer.PopMessage();
                        if(_ProcessMessage(data, egosData))
                        {
                            // Response received => Connected
                            newState = VSsimple_ConnectState.Connected;
                            // Any valid message, including standby or an alarm, resets the timeout
                            // reference.
                            frameCounterLastResponse = 
                                Interlocked.Read(ref _frameCounter);
                        }
                    } while(rxBuffer.HasData);
                }

                // Connection lost if no response received within the timeout
                long numFramesSinceLastResponse =
                    Interlocked.Read(ref _frameCounter) - frameCounterLastResponse;
                // Both snapshots must be Connected. A link that became Connected in this pass is
                // never timed out in that same pass.
                if (newState == VSsimple_ConnectState.Connected
                    && currentState == VSsimple_ConnectState.Connected
                    && numFramesSinceLastResponse > frameCounterTimeOut)
                {
                    // Cached parameters are cleared so that stale values are not reported once
                    // contact is lost.
                    _state.ClearParameters();
                    newState = VSsimple_ConnectState.NotConnected;
                }

                if (newState != currentState)
                {
                    // Report state change to app
                    _SetConnectStateAndNotifyStatusChanged(currentState, newState);
                }

                // The loop runs one full pass after DisconnectRequested is observed, so any
                // responses still in flight are read and reported before the thread ends.
                if(currentState == VSsimple_ConnectState.DisconnectRequested)
                {
                    // Disconnect finished, exit this thread
                    inUse = false;
                }

                Thread.Sleep(10);
            }
            // This is set only after the loop ends, so Disconnected always means the read thread
            // has finished.
            _state.SetConnectState(VSsimple_ConnectState.Disconnected);
        }

        private bool _ProcessMessage
            (EGOS600_Message msgType, EGOS600_NirsData egosData)
        {
            // An invalid message returns false, which leaves the connect state unchanged.
            if (!EGOS600_NirsData.IsValidMessage(msgType))
            {
                // No valid data present => may not be connected
                return false;
            }
            if(msgType == EGOS600_Message.MeasuringMessage
                || msgType == EGOS600_Message.StandbyMessage
                || msgType == EGOS600_Message.AlarmMessage)
            {
                // Each SPI value is passed to the app on every message. A status event is raised
                // only when SaveUpdatedParameter reports that the stored parameter changed.
                foreach (var measurement in egosData.ChannelData)
                {
                    foreach (SpiNumericData data in measurement.SpiData)
                    {
                        _NotifyNewData(new SpiDataEventArgs(DeviceType, DeviceSlot, data));
                        if(_state.SaveUpdatedParameter(data))
                        {
                            _NotifyStatusChanged
                                (new VitalSignsStatusChangedEventArgs(
                                    VS_StatusChanged.ParameterStatus, data));
                        }
                    }
                }
            }
            // Valid message types without channel data still count as a response for the timeout.
            return true;
        }
        /// <summary>
        /// Enable/Disable Data Capture with this device
        /// </summary>
        /// <param name="enable">true, to enable, false to disable</param>
        public void EnableDataCapture(bool enable)
        {
            EnableDataCapture(DeviceType.ToString(), enable);
        }
    }
}
