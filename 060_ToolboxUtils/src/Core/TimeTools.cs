using System;
using System.Diagnostics;

namespace Toolbox.Utils
{
    /// <summary>
    /// Monotonic wall clock for recording: a start time plus the Stopwatch ticks since then, so
    /// Now never jumps when the system clock is changed. Initialize sets the start again.
    /// </summary>
    public static class TimeTools
    {
        private static readonly object _lock = new object();
        private static DateTime _startTime;
        private static long _startCounter;

        static TimeTools()
        {
            Initialize(DateTime.Now);
        }

        public static void Initialize(DateTime startTime)
        {
            lock (_lock)
            {
                _startTime = startTime;
                _startCounter = Stopwatch.GetTimestamp();
            }
        }

        public static DateTime Now
        {
            get
            {
                long counter;
                return GetTimeAndCounter(out counter);
            }
        }

        /// <summary>
        /// The current time together with the raw Stopwatch counter it was computed from.
        /// </summary>
        public static DateTime GetTimeAndCounter(out long counter)
        {
            lock (_lock)
            {
                counter = Stopwatch.GetTimestamp();
                long elapsedTicks = (long)((counter - _startCounter) * ((double)TimeSpan.TicksPerSecond / Stopwatch.Frequency));
                return _startTime.AddTicks(elapsedTicks);
            }
        }
    }
}
