// The bits of BurstSuppressionParameters.CalculateFlags: which burst-suppression values are
// calculated (1 = suppression ratio %, 2 = inter-burst interval s, 4 = bursts per minute, 8 = status, 16 = NLEO).
using System;

namespace ralvaTra.Signum.Data.TransformationParams
{
    [Flags]
    public enum BurstOutputFlags
    {
        SuppressionRatio = 1,
        InterBurstInterval = 2,
        BurstsPrMinute = 4,
        Status = 8,
        NLEO = 16,
    }
}
