/*
 * Builds a settings frame from a fixed 31-byte block, which TrackitHelper encodes and which is
 * wrapped in a six-byte prefix and the 0x0D terminator.
 */
using System.Collections.Generic;
using System.Linq;

namespace TrackIt
{
    public static class SetSettingsSend
    {
        /// <summary>
        /// The getter builds a new array on every read, so a caller that changes one result does
        /// not affect later reads.
        /// </summary>
        public static byte[] Packet
        {
            get
            {
                List<byte> res = new List<byte>() { 0x1C, 0x20, 0x20, 0x77, 0x33, 0x20 };
                // Only the first four bytes are given values, and the remaining 27 stay zero.
                byte[] settings = new byte[31];
                settings[0] = 0xFF;
                settings[1] = 1;
                settings[2] = 60;
                settings[3] = 60;
                res.AddRange(TrackitHelper.EncodeToDoubleCharacter(settings));
                res.Add(0x0D);
                return res.ToArray();
            }
        }
    }
}
