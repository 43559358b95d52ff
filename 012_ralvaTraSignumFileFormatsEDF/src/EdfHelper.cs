using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// Conversions between EDF header fields (fixed-width, space-padded ASCII) and values, and
    /// between the signal type word of an EDF label ("FENVEZA Fp1-Ref") and its series description.
    /// </summary>
    public static class EdfHelper
    {
        /// <summary>
        /// Invariant formatting with upper-case month abbreviations, as EDF+ writes dates
        /// ("05-MAR-2021").
        /// </summary>
        public static readonly IFormatProvider FormatProvider = _CreateFormatProvider();

        private static IFormatProvider _CreateFormatProvider()
        {
            var format = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
            format.AbbreviatedMonthNames = format.AbbreviatedMonthNames.Select(m => m.ToUpperInvariant()).ToArray();
            format.AbbreviatedMonthGenitiveNames = format.AbbreviatedMonthGenitiveNames.Select(m => m.ToUpperInvariant()).ToArray();
            return format;
        }

        public static string Convert(this byte[] buffer)
        {
            return Encoding.ASCII.GetString(buffer);
        }

        /// <summary>
        /// The value cut or padded with spaces to size bytes.
        /// </summary>
        public static byte[] Convert(string value, int size)
        {
            return Encoding.ASCII.GetBytes((value ?? string.Empty).PadRight(size).Substring(0, size));
        }

        /// <summary>
        /// Each value cut or padded to size bytes, one after the other.
        /// </summary>
        public static byte[] Convert(string[] values, int size)
        {
            return values.SelectMany(v => Convert(v, size)).ToArray();
        }

        public static string[] ToStringArray(this int[] values)
        {
            return values.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// With fitField, decimals are dropped until each value fits the 8 characters of an EDF
        /// number field.
        /// </summary>
        public static string[] ToStringArray(this double[] values, bool fitField = false)
        {
            return values.Select(v =>
            {
                var text = v.ToString(CultureInfo.InvariantCulture);
                for (int decimals = 6; fitField && text.Length > 8 && decimals >= 0; decimals--)
                {
                    text = v.ToString("0." + new string('#', decimals), CultureInfo.InvariantCulture);
                }
                return text;
            }).ToArray();
        }

        /// <summary>
        /// The letters of expected that word lacks, each letter counted as often as it occurs.
        /// "Strtdate" against "Startdate" gives "a".
        /// </summary>
        public static string GetMissingLetters(this string word, string expected)
        {
            var left = (word ?? string.Empty).ToList();
            var missing = new StringBuilder();
            foreach (var letter in expected)
            {
                if (!left.Remove(letter))
                {
                    missing.Append(letter);
                }
            }
            return missing.ToString();
        }

        /// <summary>
        /// The series description named by the type word, compared without case against the
        /// names in SeriesDescriptions; an unknown word is FENVEZA.
        /// </summary>
        public static Guid SeriesDescriptionFromString(string labelType)
        {
            var field = _SeriesDescriptionFields().FirstOrDefault(f => string.Equals(f.Name, labelType, StringComparison.OrdinalIgnoreCase));
            return field != null ? (Guid)field.GetValue(null) : SeriesDescriptions.FENVEZA;
        }

        /// <summary>
        /// The type word written before an EDF label; an unknown description is FENVEZA.
        /// </summary>
        public static string StringFromSeriesDescription(this Guid seriesDescriptionId)
        {
            var field = _SeriesDescriptionFields().FirstOrDefault(f => (Guid)f.GetValue(null) == seriesDescriptionId);
            return field != null ? field.Name : nameof(SeriesDescriptions.FENVEZA);
        }

        /// <summary>
        /// Physical values of stored samples: sample * resolution + offset.
        /// </summary>
        public static void Convert(this double[] physical, short[] samples, double resolution, double offset)
        {
            for (int i = 0; i < samples.Length && i < physical.Length; i++)
            {
                physical[i] = samples[i] * resolution + offset;
            }
        }

        public static void Convert_32s(this double[] physical, int[] samples, double resolution, double offset)
        {
            for (int i = 0; i < samples.Length && i < physical.Length; i++)
            {
                physical[i] = samples[i] * resolution + offset;
            }
        }

        /// <summary>
        /// One sample through the filter, keeping its delay line for the next.
        /// </summary>
        public static double Filter(this Toolbox.PellaNix.SignalProc.Iir64f filter, double sample)
        {
            var buffer = new[] { sample };
            filter.Filter(buffer);
            return buffer[0];
        }

        public static void AddRange(this Segments segments, System.Collections.Generic.IEnumerable<Segment> toAdd)
        {
            foreach (var segment in toAdd)
            {
                segments.Add(segment);
            }
        }

        private static FieldInfo[] _SeriesDescriptionFields()
        {
            return typeof(SeriesDescriptions).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Guid)).ToArray();
        }
    }
}
