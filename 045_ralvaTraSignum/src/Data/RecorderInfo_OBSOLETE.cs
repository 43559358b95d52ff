/*
 * Declares monitoring enums: the data type, result kinds and patient inspection status.
 * LocalizedDescription attributes name resource strings for display.
 */
using System;

namespace ralvaTra.Signum.Data;

public enum MonitoringDataTypeEnum
{
    Intermittent,
    RealTime
}

public enum MonitoringResult
{
    [LocalizedDescription("MonitoringResultInspectionCommentString")]
    InspectionComment,
    [LocalizedDescription("MonitoringResultConnectionFailureString")]
    ConnectionFailure,
    [LocalizedDescription("MonitoringResultAcquireNotResponseString")]
    AcquireNotResponse,
    [LocalizedDescription("MonitoringResultAcquireStopPingingString")]
    AcquireStopPinging,
    [LocalizedDescription("MonitoringResultAcquireExitedWithoutRequestString")]
    AcquireExitedWithoutRequest,
    [LocalizedDescription("MonitoringResultOfflineInspectionCommentString")]
    OfflineInspectionComment
}

/// <summary>
/// Distinct bits make the states combinable; for example, SeenOnCamera1 | CalledYes is 0x09. NA is
/// 0 and has an empty description.
/// </summary>
[Flags]
public enum PatientStatusInspection
{
    [LocalizedDescription("")]
    NA = 0x00,
    [LocalizedDescription("Camera1String")]
    SeenOnCamera1 = 0x01,
    [LocalizedDescription("Camera2String")]
    SeenOnCamera2 = 0x02,
    [LocalizedDescription("NotSeenString")]
    NotSeen = 0x04,
    [LocalizedDescription("YesString")]
    CalledYes = 0x08,
    [LocalizedDescription("NoString")]
    CalledNo = 0x10,
    [LocalizedDescription("YesButNoAnswerString")]
    CalledYesButNoAnswer = 0x20,
    // The patient states the Signum view models' monitoring inspection comment sets.
    NormalSleep = 0x40,
    DrowsyAlert = 0x80,
    NonStandard = 0x100,
    Artifact = 0x200,
    /// <summary>
    /// Unknown is 0x1000, so it sits above 0x400 and 0x800, which no member here uses.
    /// </summary>
    Unknown = 0x1000
}
