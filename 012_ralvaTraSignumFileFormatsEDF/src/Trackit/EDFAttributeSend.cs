/*
 * Serializes one EDF attribute's entries into a byte message for sending. The message starts with
 * four fixed bytes, then the parameter byte and the entry count, each offset by 0x20. Every entry
 * follows as ASCII, cut or space-padded to the width given to the constructor, and a carriage
 * return (0x0D) ends the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ralvaTra.Signum.FileFormats.EDF.Trackit {
    public class EDFAttributeSend : EDFAttribute {
        public const int EDF_LABEL_SEND_SIZE = 16;
        public const int EDF_TRANSDUCER_SEND_SIZE = 24;
        public const int EDF_DIMENSION_SEND_SIZE = 8;
        public const int EDF_PHYMIN_SEND_SIZE = 8;
        public const int EDF_PHYMAX_SEND_SIZE = 8;
        public const int EDF_DIGMIN_SEND_SIZE = 8;
        public const int EDF_DIGMAX_SEND_SIZE = 8;
        public const int EDF_PREFILTER_SEND_SIZE = 24;
        public const int EDF_SAMPLINGRATE_SEND_SIZE = 8;
        public const int EDF_CHANNELCONFIG_SEND_SIZE = 16;

        private int _maxLength;
        private byte _param;

        public EDFAttributeSend(byte param, int maxLength) {
            _maxLength = maxLength;
            _param = param;
        }

        public byte[] GetEDFAttribute() {
            List<byte> temp = new List<byte>() { 0x1c, 0x20, 0x20, 0x77, (byte)(0x20 + _param), (byte)(0x20 + _content.Count) };
            foreach (string s in _content) {
                temp.AddRange(_GetTrimmedByteString(s, _maxLength));
            }
            temp.Add(0xD);
            return temp.ToArray();
        }

        private byte[] _GetTrimmedByteString(string info, int maxLength) {
            List<byte> result;
            if (info != null) {
                result= System.Text.Encoding.ASCII.GetBytes(info).ToList();
                // ASCII gives one byte per character, so the character-length check matches the
                // byte count; longer text is cut to maxLength bytes with no padding.
                if (info.Length > maxLength) {
                    return result.GetRange(0, maxLength).ToArray();
                }
            } else {
                result = new List<byte>();
            }
            // Null gives maxLength spaces; "AgAgCl" at width 24 gives 6 letters followed by 18
            // spaces.
            byte[] spacePadding = System.Text.Encoding.ASCII.GetBytes(new String(' ', (maxLength - result.Count)));
            result.AddRange(spacePadding);
            return result.ToArray();
        }
    }
}
