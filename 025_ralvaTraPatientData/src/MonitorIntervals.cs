/*
 * Fixed ping timings as TimeSpans, rebuilt on each read: a 1-minute due time, 10-minute ping,
 * 3-minute monitor interval and 15-minute minimum.
 */
using System;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Intervals for monitor fenveza view
    /// </summary>
    public static class MonitorIntervals
    {
        public static TimeSpan MinimumPingInterval { get { return TimeSpan.FromMinutes(15); } }
        public static TimeSpan PingMonitorInterval { get { return TimeSpan.FromMinutes(3); } }
        public static TimeSpan PingInterval { get { return TimeSpan.FromMinutes(10); } }
        public static TimeSpan PingDueTime { get { return TimeSpan.FromMinutes(1); } }
    }
}
