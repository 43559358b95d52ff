/*
 * Plain settable values describing a trend export: transformation name, zoom span, sampling rate
 * and unit as text, and which traces are visible.
 */
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.ViewModels
{
    public class TrendExportParameters
    {
        public bool IsAEEG { get; set; }
        public string TransformationName { get; set; }
        public TimeSpan ZoomDuration { get; set; }
        public bool IsMultipleTrace { get; set; }
        public string SamplingRate { get; set; }
        public string SignalUnit { get; set; }
        public IEnumerable<string> VisibleTraces { get; set; }
    }
}
