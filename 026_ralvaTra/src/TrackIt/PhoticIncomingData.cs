/*
 * Turns bytes 1 to 6 of the received buffer into a PhoticHeartbeatResponse, subtracting 32 from
 * each; byte 0 is not used. For example, a buffer byte of 42 becomes 10. A byte below 32 wraps in
 * the byte cast, so 20 becomes 244.
 */
namespace TrackIt
{
    class PhoticIncomingData : IncomingData
    {
        public event PhoticHeartbeatCallback PhoticHeartbeatEvent = hbr => { };
        public delegate void PhoticHeartbeatCallback(PhoticHeartbeatResponse hbr);

        public PhoticIncomingData(IDeviceCommunication device)
            : base(device, -1)
        {
        }

        protected override HeartbeatResponse _PrepareHeartbeat()
        {
            return _PreparePhotic();
        }

        private PhoticHeartbeatResponse _PreparePhotic()
        {
            return new PhoticHeartbeatResponse(new byte[] {
        (byte)(_buffer[1] - 32),
        (byte)(_buffer[2] - 32),
        (byte)(_buffer[3] - 32),
        (byte)(_buffer[4] - 32),
        (byte)(_buffer[5] - 32),
        (byte)(_buffer[6] - 32)});
        }
    }
}
