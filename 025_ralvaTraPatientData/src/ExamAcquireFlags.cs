using System;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Flags combine bitwise; each base member is a distinct bit from 0x01 to 0x400.
    /// </summary>
    [Flags]
    public enum ExamAcquireFlags
    {
        None = 0x00,                // no flags
        OnlineUpload = 0x01,        // if not, then raised AcquireStarted event source is registered to FileMonitor service
        ManualUpload = 0x02,        // if not, then raised AcquireStarted/UploadStart event source is registered to FileTransfer service
        IsStatX24 = 0x04,           // in general AcquireStarted/UploadStart event source should be registered to FileTransfer service
        IsStratusAmp = 0x08,        // if not, then raised AcquireStarted/UploadStart event source is registered to FileTransfer service
        ManualServerTransfer = 0x10,// if not, then raised AcquireStarted/UploadStart event source is registered to FileTransfer service
        OnlineServerTransfer = 0x20,// if not, then raised AcquireStarted/UploadStart event source is registered to FileTransfer service
        OnlieTransferDisabled = 0x40,
        AutoRejectedRemoteCopy = 0x80,
        UserRejectedRemoteCopy = 0x100,
        OverviewSetup = 0x200,
        FillChannelGroup = 0x400,
        /// <summary>
        /// Aliases reuse existing bits. For example, Stratus and StratusAmplifier are both 0x08, so
        /// OR-ing them in adds no new flag.
        /// </summary>
        StatX24 = IsStatX24,
        StratusAmplifier = IsStratusAmp,
        Stratus = IsStratusAmp,
        OnlineTransferEnabled = OnlineServerTransfer
    }
}
