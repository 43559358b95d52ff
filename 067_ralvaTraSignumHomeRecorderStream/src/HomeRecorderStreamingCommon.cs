namespace ralvaTra.Signum.HomeRecorder.Streaming.Common
{
    /// <summary>
    /// What IRecorder.GetVerificationStatus answers for an uploaded video file
    /// (FENVEZAFileMonitorRecorderNic1 polls while Unverified).
    /// </summary>
    public enum VideoFileVerificationState
    {
        Unverified,
        Verified
    }
}
