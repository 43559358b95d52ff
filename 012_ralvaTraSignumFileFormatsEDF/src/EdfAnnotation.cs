/*
 * Encodes annotations as EDF+ time-stamped annotation bytes: onset, optional duration, text and
 * terminators. Serialize handles one annotation. GetSerializedDataRecordTimeStamp writes the entry
 * with empty text that carries a data record's start time.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ralvaTra.Signum.FileFormats.EDF
{
    public class EdfAnnotation
    {
        public const string LabelName = "Annotations";
        public const string LabelType = "EDF";
        public const int SamplingRate = 256;

        public string Annotation { get; set; }
        public double SecondsFromStart { get; set; }
        public double Duration { get; set; }

        /// <summary>
        /// Fixes the decimal separator to a dot, so the output does not depend on the current
        /// culture.
        /// </summary>
        private static NumberFormatInfo _nfi = new NumberFormatInfo()
        {
            NumberDecimalDigits = 3,
            NumberDecimalSeparator = ".",
            NegativeSign = "-"
        };

        public EdfAnnotation(string annotation, double secondsFromStart, double duration)
        {
            Annotation = annotation;
            // The constructor clamps negative onsets to 0, but the setter has no such limit.
            SecondsFromStart = secondsFromStart >= 0 ? secondsFromStart : 0;
            Duration = duration;
        }

        public byte[] Serialize()
        {
            List<byte> bytes = new List<byte>();

            // The leading sign byte is added only for non-negative values, because ToString
            // supplies the minus sign for negative ones.
            if (SecondsFromStart >= 0)
            {
                bytes.Add(0x2B);
            }
            string time = SecondsFromStart.ToString("G", _nfi);
            for (int i = 0; i < time.Length; i++)
            {
                char c = time[i];
                bytes.Add((byte)c);
            }
            // A negative Duration leaves out the duration field, while a Duration of 0 is still
            // written.
            if (Duration >= 0)
            {
                bytes.Add(0x15);
                time = Duration.ToString("G", _nfi);
                for (int i = 0; i < time.Length; i++)
                {
                    char c = time[i];
                    bytes.Add((byte)c);
                }
            }
            bytes.Add(0x14);

            bytes.AddRange(Encoding.UTF8.GetBytes(Annotation));

            bytes.Add(0x14);
            bytes.Add(0x00);

            return bytes.ToArray();
        }

        /// <summary>
        /// Uses the same onset encoding as Serialize, followed by two separators with no text
        /// between them and then the zero terminator.
        /// </summary>
        public static byte[] GetSerializedDataRecordTimeStamp(double secondsFromStart)
        {
            List<byte> bytes = new List<byte>();

            if (secondsFromStart >= 0)
            {
                bytes.Add(0x2B);
            }
            string time = secondsFromStart.ToString("G", _nfi);
            for (int i = 0; i < time.Length; i++)
            {
                char c = time[i];
                bytes.Add((byte)c);
            }

            bytes.Add(0x14);
            bytes.Add(0x14);
            bytes.Add(0x00);

            return bytes.ToArray();
        }
    }
}
