/*
 * Holds one fixed seven-byte command frame that begins with 0x1C and ends with 0x0D.
 */
namespace TrackIt
{
    public static class BTStatusSend
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x72, 0x31, 0x28, 0x0D };
    }
}
