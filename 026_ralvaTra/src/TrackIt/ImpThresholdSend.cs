/*
 * Builds a nine-byte frame carrying one value that TrackitHelper encodes into two bytes.
 */
namespace TrackIt
{
    public static class ImpThresholdSend
    {
        public static byte[] GetPacket(short kohms)
        {
            // Only the low byte of kohms is kept, so 300 becomes 44.
            byte[] encoded = TrackitHelper.EncodeToDoubleCharacter(new byte[] { (byte)kohms });
            return new byte[] { 0x1C, 0x20, 0x20, 0x77, 0x37, 0x20, encoded[0], encoded[1], 0x0D };
        }
    }
}
