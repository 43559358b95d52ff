/*
 * Camera quality levels as distinct bits, plus two combined stream groups and view-model aliases:
 * HighStream is High|Medium (6) and LowStream is Low|Lowest (24).
 */
using System.Resources;

namespace ralvaTra.Signum.Data
{
    public enum CameraCombinedQualityEnum
    {
        Undefined = 0,
        Highest = 1,
        High = 2,
        Medium = 4,
        Low = 8,
        Lowest = 16,
        Custom = 32,
        Refresh = 64,

        HighStream = High | Medium,
        LowStream = Low | Lowest,
        // The names the Acquire camera settings view model uses.
        NoCommand = Undefined,
        GreaterThanResolutionThresholdForSwitchingStreams = HighStream,
        LessThanResolutionThresholdForSwitchingStreams = LowStream,
    }
}
