/*
 * Pairs a point in time with a length of time; both are settable.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public class TimeAndDuration
    {
        public DateTime TimeStamp { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
