/*
 * Drives the photic stimulator through a PhoticDeviceLogic over its own PhoticFTDIConnection. The
 * heartbeat is fixed at 250 ms instead of the configured interval.
 */
using log4net;
using System;

namespace TrackIt
{
    public class TrackitPhoticDevice : TrackitDevice
    {
        private static ILog _logger = LogManager.GetLogger(typeof(TrackitPhoticDevice));

        /// <summary>
        /// Casts the base's logic back to the photic type the constructor supplied.
        /// </summary>
        private PhoticDeviceLogic Device { get { return (PhoticDeviceLogic)_device; } }

        public bool IsFlashing { get { return Device.IsFlashing; } }

        public TrackitPhoticDevice(EventHandler<DeviceMessage> deviceMessageHandler, IncomingData.HeartbeatCallback heartbeatCallback)
            : base(new PhoticDeviceLogic(new PhoticFTDIConnection()), deviceMessageHandler, heartbeatCallback)
        {
        }

        protected override int _GetHeartbeatIntervalMs()
        {
            return 250;
        }

        public void SendFlashOnce(int intensity)
        {
            Device.SendFlashOnce(intensity);
        }

        public void FlashAt(int frequency, int intensity)
        {
            // The middle argument is min(50, 500 / frequency) in integer arithmetic. For example,
            // 5 Hz gives 50, 20 Hz gives 25, anything above 500 Hz gives 0, and 0 throws
            // DivideByZeroException.
            Device.FlashAt(frequency, Math.Min(50, 500 / frequency), intensity);
        }

        public void StopFlashing()
        {
            Device.StopFlashing();
        }
    }
}
