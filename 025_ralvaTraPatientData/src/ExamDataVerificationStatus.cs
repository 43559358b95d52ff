namespace ralvaTra.Patient.Data
{

    public enum ExamDataVerificationStatus
    {
        /// <summary>
        /// In database - not verified
        /// </summary>
        Pending = 0,
        /// <summary>
        /// Client started to generate verification data and locked the exam
        /// </summary>
        GeneratingVerificationInfo = 1,
        /// <summary>
        /// Client finished to gererate and copied verification data to database
        /// </summary>
        VerificationInfoGenerated = 2,
        /// <summary>
        /// Client failed to generate and lock the exam to avoid retries
        /// </summary>
        FailedToGenerateVerificationInfo = 3,
        /// <summary>
        /// Client started to verify the exam data
        /// </summary>
        Verifying = 4,
        /// <summary>
        /// The complete exam is verified against the server storage - everything's OK
        /// </summary>
        Verified = 5,
        /// <summary>
        /// The complete exam is verified against the server storage - mismatch found - exam needs to be deleted 
        /// OR uploaded with ovwrite again
        /// </summary>
        FailedToVerify = 6,
        /// <summary>
        /// One or more local files are gone, deleted and this requires to update the server
        /// </summary>
        LocalFilesDeletedByUser = 7,
        /// <summary>
        /// Corrupted and FailedVideoDataNotTransferred continue the sequence as 8 and 9.
        /// </summary>
        Corrupted = 8,
        FailedVideoDataNotTransferred = 9
    }

    /// <summary>
    /// Low two bits mark failures and the next two mark successes, one each for video and the other
    /// data.
    /// </summary>
    [System.Flags]
    public enum ExamDataVerificationStatusFlags
    {
        None = 0x000,
        FailedToVerifyVideo = 0x001,
        FailedToVerifyFENVEZA = 0x002,
        VideoVerified = 0x004,
        FENVEZAVerified = 0x008,
        /// <summary>
        /// Verified is 0x00C = VideoVerified | FENVEZAVerified, and FailedToVerify is 0x003, both
        /// failure bits. HasFlag on either composite needs both of its bits set.
        /// </summary>
        Verified = 0x00C,
        FailedToVerify = 0x003,
        Corrupted = 0x010,
        Missing = 0x020,
        MissingVideo = 0x040,
        PoorTransfer = 0x080
    }
}
