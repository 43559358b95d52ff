/*
 * Builds a variable-length frame from a six-byte prefix, then the status bytes encoded by
 * TrackitHelper.EncodeToDoubleCharacter, then 0x0D.
 */
using System.Collections.Generic;
using System.Linq;

namespace TrackIt
{
    public static class ImpedanceLEDStatusSend
    {
        public static byte[] GetPacket(byte[] status)
        {
            // The frame's length follows whatever the helper returns, so it is assembled in a list
            // rather than a fixed array.
            byte[] encoded = TrackitHelper.EncodeToDoubleCharacter(status);
            List<byte> res = new List<byte>();
            byte[] cmd = new byte[]  { 0x1C, 0x20, 0x20, 0x77, 0x37, 0x21 };
            res.AddRange(cmd);
            res.AddRange(encoded);
            res.Add(0x0D);
            return res.ToArray();
        }
    }
}
