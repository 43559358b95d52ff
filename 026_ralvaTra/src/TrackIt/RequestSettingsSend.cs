/*
 * Fixed request frame that shares bytes 0x33, 0x20 with SetSettingsSend but has 0x72 where that
 * frame has 0x77.
 */
namespace TrackIt
{
    public static class RequestSettingsSend
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x72, 0x33, 0x20, 0x0D };
    }
}
