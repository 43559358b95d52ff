using System;

namespace SelraLor.Tools
{
    /// <summary>
    /// Unix seconds as carried by OSTime. The clock value is taken as it is (no time-zone shift),
    /// so what the host sends from DateTime.Now comes back as the same wall-clock time.
    /// </summary>
    public static class Time
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        public static long ToUnixTime(DateTime time)
        {
            return (long)(time - _epoch).TotalSeconds;
        }

        public static DateTime FromUnixTime(long seconds)
        {
            return _epoch.AddSeconds(seconds);
        }

        /// <summary>
        /// As FromUnixTime, but a value outside the DateTime range gives DateTime.MinValue.
        /// </summary>
        public static DateTime FromUnixTimeSafe(long seconds)
        {
            try
            {
                return FromUnixTime(seconds);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }
    }
}
