/*
 * Runs the serial link to a Giraffe incubator at 19200 baud, 8 data bits, no parity, one stop bit
 * and no handshake. The receive thread keeps one GiraffeIncubatorData whose records are tagged
 * with the device type and slot once. It parses each complete line into those records and
 * publishes all eight of them per line. Connection state follows the same rules as in
 * FSoximeter_SerialIO: Connected on good data, NotConnected after about three seconds without data
 * or on lost comms, and Disconnected after a requested disconnect.
 */
using log4net;
using System;
using System.IO.Ports;
using System.Threading;

namespace GiraffeIncubator_Interface
{
    using VitalSignsCommon;

    public class GiraffeIncubator_SerialIO : VitalSignsSimpleDeviceIObase, IVitalSignsDevice
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GiraffeIncubator_SerialIO));

        public GiraffeIncubator_SerialIO()
        {
            SerialTXthreadName = "GiraffeIncubator TX";
            SerialRXthreadName = "GiraffeIncubator RX";

            SerialIOsettings.BaudRate = 19200;
            SerialIOsettings.Parity = Parity.None;
            SerialIOsettings.DataBits = 8;
            SerialIOsettings.StopBits = StopBits.One;
            SerialIOsettings.Handshake = Handshake.None;
            SerialIOsettings.RtsEnable = false;
            SerialIOsettings.DtrEnable = false;
        }

        public VitalSignsDeviceType DeviceType { get { return VitalSignsDeviceType.GiraffeIncubator; } }

        protected override void _SerialReadThread()
        {
            var rxBuffer = new GiraffeIncubator_RX_Buffer();

            GiraffeIncubatorData giraffeIncubaterData = new GiraffeIncubatorData();
            // Tagging once is enough because ParseData updates these same objects rather than
            // replacing them.
            SpiNumericData[] spiParams = giraffeIncubaterData.ParamArray;
            foreach (var param in spiParams)
            {
                param.DeviceType = DeviceType;
                param.DeviceSlot = DeviceSlot;
            }
            long lastDataFrame = 0;
            // The silence limit is counted in read frames. For example, a 15 ms frame duration
            // gives 3000 / 15 = 200.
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
                    // A lost port clears saved parameters and reports NotConnected immediately.
                    _state.ClearParameters();
                    _state.SetConnectState(VSsimple_ConnectState.NotConnected);
                    _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.COMMS_Lost));
                }
                catch (Exception ex)
                {
                }

                VSsimple_ConnectState connectState = prevConnectState;
                if (bytesRead > 0)
                {
                    do
                    {
                        // Stops at the first line that is incomplete or rejected.
                        if (!rxBuffer.TryParseNextMessage(giraffeIncubaterData))
                            break;
                        connectState = VSsimple_ConnectState.Connected;
                        lastDataFrame = Interlocked.Read(ref _frameCounter);
                        // All eight records are published per line, including oxygen, SpO2 and
                        // pulse, which keep their last values when the line is too short to carry
                        // them.
                        foreach (var param in spiParams)
                        {
                            _NotifyNewData(new SpiDataEventArgs(DeviceType, DeviceSlot, param));
                            if (_state.SaveUpdatedParameter(param))
                            {
                                _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.ParameterStatus, param));
                            }
                        }
                    } while (rxBuffer.HasData);
                }
                long frameCount = Interlocked.Read(ref _frameCounter);
                long emptyFramesCount = frameCount - lastDataFrame;
                // Only a link that was already Connected can time out. A pass that has just
                // received data resets the count.
                if (connectState == VSsimple_ConnectState.Connected && prevConnectState == VSsimple_ConnectState.Connected &&
                    emptyFramesCount > CountsForInvalidSignal)
                {
                    _state.ClearParameters();
                    connectState = VSsimple_ConnectState.NotConnected;
                }


                if (connectState != prevConnectState)
                {
                    _SetConnectStateAndNotifyStatusChanged(prevConnectState, connectState);
                }
                // Uses the state from the start of the pass, so one more pass runs after the
                // request before the loop ends.
                if (prevConnectState == VSsimple_ConnectState.DisconnectRequested)
                {
                    isStopThreadRequested = true;
                }
                Thread.Sleep(10); // 10 msec
            }
            _state.SetConnectState(VSsimple_ConnectState.Disconnected);
        }

        /// <summary>
        /// Passes the device type name as the capture label.
        /// </summary>
        public void EnableDataCapture(bool enable)
        {
            EnableDataCapture(DeviceType.ToString(), enable);
        }
    }

}
