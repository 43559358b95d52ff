/*
 * Fixed seven-byte request frame; its sixth byte, 0x27, sets it apart from the other 0x72, 0x31
 * requests.
 */
namespace TrackIt
{
    public static class RequestDateTimeSend
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x72, 0x31, 0x27, 0x0D };
    }
}
