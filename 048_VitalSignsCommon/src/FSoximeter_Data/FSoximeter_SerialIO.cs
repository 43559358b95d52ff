/*
 * Runs the serial link to a ForeSight oximeter at 19200 baud, 8 data bits, no parity, one stop bit
 * and no handshake. The receive thread reads into an FSoximeter_RX_Buffer and turns every complete
 * line into three channel parameters. Each parameter is published as new data, and a status change
 * is raised when the saved state reports a change. The thread tracks the frame counter at the last
 * good line and drops to NotConnected after about three seconds of silence. It stops one pass
 * after a disconnect is requested and leaves the state Disconnected.
 */
using log4net;
using System;
using System.IO.Ports;
using System.Threading;

namespace FSoximeter_Data
{
    using VitalSignsCommon;

    public class FSoximeter_SerialIO : VitalSignsSimpleDeviceIObase, IVitalSignsDevice
    {
        private static ILog _logger = LogManager.GetLogger(typeof(FSoximeter_SerialIO));

        public FSoximeter_SerialIO()
        {
            SerialTXthreadName = "FSoximeter TX";
            SerialRXthreadName = "FSoximeter RX";

            SerialIOsettings.BaudRate = 19200;
            SerialIOsettings.Parity = Parity.None;
            SerialIOsettings.DataBits = 8;
            SerialIOsettings.StopBits = StopBits.One;
            SerialIOsettings.Handshake = Handshake.None;
            SerialIOsettings.RtsEnable = false;
            SerialIOsettings.DtrEnable = false;
        }

        public VitalSignsDeviceType DeviceType { get { return VitalSignsDeviceType.ForeSightOximeter2000; } }

        protected override void _SerialReadThread()
        {
            var rxBuffer = new FSoximeter_RX_Buffer();
 
            long lastDataFrame = 0;
            // For example, a 15 ms frame duration gives 3000 / 15 = 200 frames.
            long CountsForInvalidSignal = 3000 / _frameDuration; // 3 seconds frame - about 200

            bool isStopThreadRequested = false;
            while (!isStopThreadRequested)
            {
                VSsimple_ConnectState prevConnectState = _state.GetConnectState();
                int bytesRead = 0;
                try
                {
                    bytesRead = _SerialRead(rxBuffer);
                }
                catch (VitalSigns_COMMS_Lost)
                {
                    // Losing the port clears saved parameters and reports NotConnected at once,
                    // without waiting for the silence timeout.
                    _state.ClearParameters();
                    _state.SetConnectState(VSsimple_ConnectState.NotConnected);
                    _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.COMMS_Lost));
                }
                catch (Exception ex)
                {
                }

                // Starts from the previous state, so a pass with no data leaves the state
                // unchanged.
                VSsimple_ConnectState connectState = prevConnectState;
                if (bytesRead > 0)
                {
                    do
                    {
                        FSoximeter_CSVdata dataPacket = null;
                        // Stops at the first line that is incomplete or fails to parse. Lines
                        // already handled in this pass stay published.
                        if (!rxBuffer.TryParseNextMessage(ref dataPacket))
                            break;
                        connectState = VSsimple_ConnectState.Connected;
                        // Records the frame count at the latest good line, which is where the
                        // silence check below measures from.
                        lastDataFrame = Interlocked.Read(ref _frameCounter);
                        for (int i = 0; i < 3; i++)
                        {
                            SpiNumericData spiParam = dataPacket.GetChannelData(i);
                            spiParam.DeviceType = DeviceType;
                            spiParam.DeviceSlot = DeviceSlot;
                            _NotifyNewData(new SpiDataEventArgs(DeviceType, DeviceSlot, spiParam));
                            // Every line is published as new data, but a status change is raised
                            // only when SaveUpdatedParameter reports that the stored parameter
                            // changed.
                            if (_state.SaveUpdatedParameter(spiParam))
                            {
                                _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.ParameterStatus, spiParam));
                            }
                        }
                    } while (rxBuffer.HasData);
                }


                long frameCount = Interlocked.Read(ref _frameCounter);
                long emptyFramesCount = frameCount - lastDataFrame;
                // Only a link that was Connected at the start of the pass can time out. A pass
                // that has just received data has almost no empty frames.
                if (connectState == VSsimple_ConnectState.Connected && prevConnectState == VSsimple_ConnectState.Connected && 
                    emptyFramesCount > CountsForInvalidSignal)
                {
                    _state.ClearParameters();
                    connectState = VSsimple_ConnectState.NotConnected;
                }

                // State changes are published only on transitions, not on every pass.
                if (connectState != prevConnectState)
                {
                    _SetConnectStateAndNotifyStatusChanged(prevConnectState, connectState);
                }
                // The check uses the state read at the top of the pass, so one more read-and-parse
                // pass runs after a disconnect request.
                if (prevConnectState == VSsimple_ConnectState.DisconnectRequested)
                {
                    isStopThreadRequested = true;
                }
                Thread.Sleep(10); // 10 msec
            }
            _state.SetConnectState(VSsimple_ConnectState.Disconnected);
        }

        /// <summary>
        /// Passes the device type name as the capture label to the base overload.
        /// </summary>
        public void EnableDataCapture(bool enable)
        {
            EnableDataCapture(DeviceType.ToString(), enable);
        }
    }
}
