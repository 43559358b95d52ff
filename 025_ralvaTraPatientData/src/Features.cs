using System;

namespace ralvaTra.Patient.Data
{
    [Flags]
    public enum Features : uint
    {
        NoFeatures = 0,

        Artifact = 1 << 0,
        Seizure = 1 << 1,
        Trends = 1 << 2,
        Sleep = 1 << 3,
        BSNTrend = 1 << 4,
        Remote = 1 << 5,
        ReviewTrends = 1 << 6,
        VidAcqLic = 1 << 7,
        ExtVitalSigns = 1 << 8,
        ExtNirsMonitor = 1 << 9
    }
}
