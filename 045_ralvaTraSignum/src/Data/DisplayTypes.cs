using System;

namespace ralvaTra.Signum.Data.DisplayTypes
{
    /// <summary>
    /// How a trace is shown: as a signal (Trace), as numbers (Numerical), both, or not at all.
    /// The other names are the same flags under the names older callers use.
    /// </summary>
    [Flags]
    public enum DisplayTypeEnum : short
    {
        Null = 0,
        Trace = 1,
        Numerical = 2,
        Both = Trace | Numerical,
        LCDMonitor = 4,
        Segments = 8,
        Off = Null,
        SignalView = Trace,
        Numeric = Numerical,
        Lead = Trace
    }
}
