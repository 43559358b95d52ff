/*
 * Per-exam license bits in a ulong flags enum, combined with bitwise OR.
 */
using System;

namespace ralvaTra.Patient.Data
{
    [Flags]
    public enum ExamLicenseStatus : ulong
    {
        HasLicenseToRemote = 0x01,
        HasLicenseToTrends = 0x02,
        HasLicenseToSleep = 0x04,

    }
}
