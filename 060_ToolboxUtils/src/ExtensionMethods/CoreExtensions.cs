using System;

namespace Toolbox.Utils.ExtensionMethods
{
    public static class StringExtensions
    {
        public static bool EqualsOrdinalIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Whole second nearest to time (half a second goes up); with ceiling, the next whole
        /// second unless time already is one.
        /// </summary>
        public static DateTime RoundToSecond(this DateTime time, bool ceiling = false)
        {
            long remainder = time.Ticks % TimeSpan.TicksPerSecond;
            if (remainder == 0)
                return time;
            bool up = ceiling || remainder >= TimeSpan.TicksPerSecond / 2;
            return new DateTime(time.Ticks - remainder + (up ? TimeSpan.TicksPerSecond : 0), time.Kind);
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
    }
}
