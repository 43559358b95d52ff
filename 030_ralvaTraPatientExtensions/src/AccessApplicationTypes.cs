/*
 * Lists application kinds as an enumeration with explicit, contiguous values from one to thirteen.
 */
namespace ralvaTra.Patient.Extensions
{
    public enum AccessApplicationTypes
    {
        /// <summary>
        /// Numbering starts at one, so the default value zero names no member.
        /// </summary>
        Record = 1,
        Review = 2,
        Import = 3,
        Reader = 4,
        Local = 5,
        Foreground = 6,
        MainClient = 7,
        Acquire = 8,
        Recording = 9,
        RecorderApplication = 10,
        ReaderRemoteControl = 11,
        FenvezaRemoteControl = 12,
        Dratero_Telemetry = 13,
    }
}
