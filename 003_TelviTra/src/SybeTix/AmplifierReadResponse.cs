/*
 * Command kinds, response outcomes and fetch exit codes for an amplifier; each enum starts at zero
 * with a none or not-set member.
 */
using SelraLor.Packets;

namespace SybeTix
{
    public enum A_CmdType
    {
        None,
        ExamInfo,
        AmplifierSetup,
        RecordingCommand,
        StopAll,
        SetDateTime,
        AbortCatchup,
    };

    public enum A_RspType
    {
        None,
        Success,
        FENVEZAModeApplied,
        ImpedanceModeApplied,
        Stopped,
        /// <summary>
        /// Marker only: every member declared after it has a larger value, so the error outcomes
        /// compare greater than it.
        /// </summary>
        ALL_ERRORS_BELOW_HERE,
        Timeout,
        Error,
        Busy,
        InvalidAmplifierSetup,
        NoAmplifierSetup
    };

    public enum StratusAmplifierFetchExitCode
    {
        NotSet,
        Success,
        StartWorkThreadFailed,
        CantConnectToAmplifier,
        Cancelled,
        UnexpectedError,
        CommunicationsFailure,
        RequestedExamIdNoMatch,
        RequestedExamIsStillRecording
    }
}
