/*
 * Builds a seven-byte heartbeat frame whose sixth byte is 0x29, or 0x2A when typeB is set.
 */
namespace TrackIt
{
    public static class FrontPanelHeartbeatSend
    {
        public static byte[] GetPacket(bool typeB = false)
        {
            byte type = 9;
            if (typeB)
                type = 10;

            return new byte[] { 0x1C, 0x20, 0x20, 0x72, 0x31, (byte)(0x20 + type), 0x0D };
        }
    }
}
