/*
 * Fixed seven-byte request frame; its sixth byte, 0x20, is the lowest among the 0x72, 0x31
 * requests.
 */
namespace TrackIt
{
    public static class VersionSend
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x72, 0x31, 0x20, 0x0D };
    }
}
