/*
 * Fixed seven-byte request frame ending in 0x39, 0x20 before the 0x0D terminator.
 */
namespace TrackIt
{
    public static class RequestDiagnostics
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x72, 0x39, 0x20, 0x0D };
    }
}
