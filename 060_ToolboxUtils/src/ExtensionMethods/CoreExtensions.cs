using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Toolbox.Utils.ExtensionMethods
{
    public static class StringExtensions
    {
        /// <summary>
        /// result is value with only its letters and digits (e.g. "my-db 1" gives "mydb1"); true
        /// when nothing had to be dropped.
        /// </summary>
        public static bool VerifyAlphaNumeric(this string value, out string result)
        {
            result = value == null ? null : new string(Array.FindAll(value.ToCharArray(), char.IsLetterOrDigit));
            return result == value;
        }

        public static bool EqualsOrdinalIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The items joined with the separator.
        /// </summary>
        public static string ToString(this IEnumerable<string> items, char separator)
        {
            return string.Join(separator.ToString(), items);
        }
    }

    public static class NumberExtensions
    {
        public static double Round(this double value, int decimals)
        {
            return Math.Round(value, decimals);
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Index of this very instance (not of an equal item), or -1.
        /// </summary>
        public static int IndexOfInstance<T>(this IList<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], item))
                    return i;
            }
            return -1;
        }
    }

    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads one marshalled T; throws at the end of the stream.
        /// </summary>
        public static T ReadStruct<T>(this BinaryReader reader) where T : struct
        {
            return BinarySerializer.Deserialize<T>(reader.ReadBytes(Marshal.SizeOf(typeof(T))));
        }
    }

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Whole second nearest to time (half a second goes up); with ceiling, the next whole
        /// second unless time already is one or lies at most marginMs past one.
        /// </summary>
        public static DateTime RoundToSecond(this DateTime time, bool ceiling = false, int marginMs = 0)
        {
            long remainder = time.Ticks % TimeSpan.TicksPerSecond;
            if (remainder == 0)
                return time;
            bool up = ceiling ? remainder > marginMs * TimeSpan.TicksPerMillisecond : remainder >= TimeSpan.TicksPerSecond / 2;
            return new DateTime(time.Ticks - remainder + (up ? TimeSpan.TicksPerSecond : 0), time.Kind);
        }

        /// <summary>
        /// The value, or now when it is unset or before the first date a SQL datetime holds (1753).
        /// </summary>
        public static DateTime? SetCurrentDateTimeIfNotValid(this DateTime? value)
        {
            return value == null || value.Value.Year < 1753 ? DateTime.Now : value;
        }
    }

    public static class VersionExtensions
    {
        /// <summary>
        /// Compares major.minor.build only (an unset build counts as 0); the revision is ignored.
        /// </summary>
        public static bool IsEffectivelyLessThan(this Version version, int major, int minor, int build)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0)) < new Version(major, minor, build);
        }

        /// <summary>
        /// Patient servers from 1.1 on store the user's search filters.
        /// </summary>
        public static bool SupportsStoredFilters(this Version version)
        {
            return version != null && version >= new Version(1, 1);
        }
    }
}
