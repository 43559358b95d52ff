/*
 * Fixed request frame that shares bytes 0x37, 0x20 with ImpThresholdSend but has 0x72 where that
 * frame has 0x77.
 */
namespace TrackIt
{
    public static class RequestImpThreshold
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x72, 0x37, 0x20, 0x0D };
    }
}
