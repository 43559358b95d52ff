/*
 * Fixed five-byte frame with nothing between its opening bytes and the 0x0D terminator.
 */
namespace TrackIt
{
    public static class HeartbeatSend
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x68, 0x0D };
    }
}
