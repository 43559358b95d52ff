using System;

namespace ralvaTra.Signum.Amplifiers.Tools
{
    //  This maps to the StatusBits in the NoninDataBlock
    [Flags]
    public enum NoninStatuses
    {
        /// <summary>
        /// Flags combine, so several statuses can be set together; ProbeOn is the top bit of a
        /// byte.
        /// </summary>
        TrackitConfiguredForNonin    = 0x1,// Trackit configured for Nonin probe
        NoninInTrackitSetup  = 0x2,   // Nonin probe in Trackit setup mode
        BadPulse = 0x4,                 // Bad pulse, non-reliable measurement
        MarginalPerfusion    = 0x8,// Low perfusion, non-reliable measurement
        LowPerfusion  = 0x10,
        OutOfTrack = 0x20,
        SensorFault = 0x40,
        ProbeOn      = 0x80    // LEDs turned on
    }
}
