/*
 * One parsed event log entry. Index is its position in the source table, and the sub-event table
 * may later refine ElapsedTime and ClockTime.
 */
using System;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    public class LogEvent
    {
        public int Index { get; set; }

        public string EventName { get; set; }

        public TimeSpan ElapsedTime { get; set; }
        public DateTime ClockTime { get; set; }
        public byte BlockNo { get; set; }
        public byte SystemEventCode { get; set; }
        public bool SystemEventType { get; set; }
        public ushort EventPage { get; set; }
    }
}
