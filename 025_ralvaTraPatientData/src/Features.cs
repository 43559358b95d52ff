/*
 * A uint bit set of features. NoFeatures is 0 and every other member is its own bit, from 1 << 0
 * through 1 << 24, so any set of them combines with OR and is tested with AND or HasFlag.
 */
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
        ExtNirsMonitor = 1 << 9,
        Trend = 1 << 10,
        BSN = 1 << 11,
        Montage = 1 << 12,
        ReviewBSN = 1 << 13,
        EventRecorder = 1 << 14,
        AdvancedSignalAnalysis = 1 << 15,
        /// <summary>
        /// FEATURE_BSN, BSN and Bsn are three separate bits, not aliases.
        /// </summary>
        FEATURE_BSN = 1 << 16,
        HasRemoteControl = 1 << 17,
        Video = 1 << 18,
        // Names Acquire asks the server about (IsAllowed2 sends the name): own bits, so ToString() gives them.
        RemoteAcquisition = 1 << 19,
        RemoteControl = 1 << 20,
        NirsAcquisition = 1 << 21,
        SleepAcquisition = 1 << 22,
        Bsn = 1 << 23,
        Traces = 1 << 24
    }
}
