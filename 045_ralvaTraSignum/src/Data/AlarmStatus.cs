/*
 * Alarm states stored as byte values, with None at 0 and the seven others numbered 1 to 7.
 */
namespace ralvaTra.Signum.Data
{
    public enum AlarmStatus : byte
    {
        None,
        PowerLossRecovery,
        LowDiskSpace,
        InvalidSetup,
        BatteryOverload,
        BatteryDischarge,
        FirmwareExit,
        CurrentExamDaisyChainCRCnoMatch
    }
}
