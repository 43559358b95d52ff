/*
 * Drives a photic flash device by keeping the wanted frequency, duration and intensity in fields.
 * Each heartbeat turns those fields into a PhoticHeartbeatSend packet queued on Outgoing. FlashAt,
 * StopFlashing and SendFlashOnce only change fields, so a change reaches the device when
 * _SendHeartbeat next runs. A one-shot flash queues an on packet directly followed by an off
 * packet. Incoming data is handled by PhoticIncomingData.
 */
using log4net;
using System;

namespace TrackIt
{
    public class PhoticDeviceLogic : DeviceLogic
    {
        private volatile int _currentFrequency;
        private volatile int _currentDuration;
        private volatile int _currentIntensity;
        private bool _sendFlashOnce;

        protected override int WAIT_UNTIL_RECONNECT_TIME => 1;

        public bool IsFlashing
        {
            get
            {
                // A frequency of 0 is the off state, so any positive frequency counts as flashing.
                return _currentFrequency > 0;
            }
        }

        public PhoticDeviceLogic(IDeviceCommunication device)
            : base(device, 1000, 0, 0, false, null)
        {
            _currentFrequency = 0;
            _currentDuration = 1;
            _currentIntensity = 1;
            _sendFlashOnce = false;
        }

        public void SetHeartbeatInterval(Int32 heartbeatInterval) //Keep Method Noop to not break other code
        { 
        }

        protected override IncomingData _CreateIncoming(IDeviceCommunication deviceCommunication, int averageIncomingDataRateMeasurementIntervalMs)
        {
            return new PhoticIncomingData(deviceCommunication);
        }

        protected override void _SendHeartbeat(bool forceFrontPanel = false)
        {
            if (this._sendFlashOnce)
            {
                this._sendFlashOnce = false;

                var frequency = 5;
                // Duration is capped at 50 and at 500/frequency; with frequency 5, 500/5 = 100, so
                // Min(50, 100) gives 50.
                var duration = Math.Min(50, 500 / frequency);

                 _currentFrequency = frequency;
                 _currentDuration = duration;

                _DebugMessage("Photic: Sending Flash Once.");
                // first flash 
                Outgoing.AddPendingPacket(PhoticHeartbeatSend.GetPacket(_currentFrequency, _currentDuration, _currentIntensity, false));
                // turn the flash off 
                _currentFrequency = 0;
                Outgoing.AddPendingPacket(PhoticHeartbeatSend.GetPacket(_currentFrequency, _currentDuration, _currentIntensity, false));
            }
            else
            {
                // Resent on every heartbeat, so the device keeps getting the current settings,
                // including the off state.
                Outgoing.AddPendingPacket(PhoticHeartbeatSend.GetPacket(_currentFrequency, _currentDuration, _currentIntensity, false));
            }

        }

        /// <summary>
        /// Only arms the one-shot flag and intensity; the on/off packet pair goes out on the next
        /// heartbeat.
        /// </summary>
        public void SendFlashOnce(int intensity)
        {
            this._sendFlashOnce = true;
            _currentIntensity = intensity;
        }

        /// <summary>
        /// Intensity defaults to 7 when not given.
        /// </summary>
        public void FlashAt(int frequency, int duration, int intensity = 7)
        {
            _currentFrequency = frequency;
            _currentDuration = duration;
            _currentIntensity = intensity;


            _DebugMessage($"Photic: Sending FlashAt Frequency: {frequency}, Duration: {duration}, Intensity {intensity}");
        }

        public void StopFlashing()
        {
            // Duration and intensity are kept, so a later heartbeat sends them with frequency 0.
            _currentFrequency = 0;
            _DebugMessage("Photic: Sending StopFlashing");
        }
    }
}
