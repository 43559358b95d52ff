/*
 * Plain data holders for an event time and the montage trace settings attached to it; nothing here
 * reads the file.
 */
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    public class CndTrace
    {
        internal LogEventType EventType { get; set; }

        public DateTime EventTime { get; set; }

        public List<MonageTrace> MontageTraces { get; set; } = new List<MonageTrace>();
    }

    public class MonageTrace
    {
        public string SourceTrace { get; set; }

        public string DestinationTrace { get; set; }

        public string Reference { get; set; }

        public uint Color { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// A null filter or sensitivity leaves that setting unspecified, which is distinct from a
        /// value of zero.
        /// </summary>
        public double? LowPass { get; set; }

        public double? HighPass { get; set; }

        public double? Sensitivity { get; set; }
    }
}
