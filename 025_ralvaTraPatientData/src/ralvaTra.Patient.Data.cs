/*
 * Declares shared patient-data contracts: small interfaces for data proxies, sync identity, prune
 * ranges, search, reconnect dialogs and validation, a WCF service contract for upgrades, and many
 * enums whose numeric values are stored or exchanged. None of it holds state or runs logic; it
 * only fixes shapes and numbers that other code implements, switches on or serializes. Many enums
 * declare alias members that reuse an earlier member's value, so both names compare equal and
 * convert to the same number. Two static classes supply name and namespace strings for custom
 * message headers.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Data
{
    public interface IPatientDataProxy
    {
        IPatientData DataSource { get; set; }
    }

    public interface IPatientManagementRepository : IDisposable
    {
        Guid GetServerId();
    }

    public interface IPreventFromExiting
    {
        string Message { get; }
    }

    /// <summary>
    /// A prune request is a DateTime range plus what to keep; PruneVideoType is nullable so it can
    /// be absent, while an unset PruneType reads as the enum's zero value, KeepFENVEZAAndVideo.
    /// </summary>
    public interface IPruneInfo : IRange<DateTime>
    {
        PruneVideoTypes? PruneVideoType { get; }
        PruneTypes PruneType { get; }
    }

    public interface IReconnectDialogService
    {
        void ShowReconnectingDialog();
        void HideReconnectingDialog();
    }

    public interface ISearchViewModel
    {
        string SearchText { get; set; }
        Command SearchCommand { get; }
    }

    public interface ISyncable
    {
        Guid UniqueId { get; set; }
        DateTime? LastUpdated { get; set; }
    }

    /// <summary>
    /// Adds ServerId to the UniqueId and LastUpdated pair that every ISyncable carries.
    /// </summary>
    public interface ITwoWaySyncable : ISyncable
    {
        Guid ServerId { get; set; }
    }

    /// <summary>
    /// WCF contract; operations with out parameters get those values back in the reply message
    /// along with any return value.
    /// </summary>
    [ServiceContract]
    public interface IUpgradeService
    {
        [OperationContract]
        void Ping();

        [OperationContract]
        void SetServer(string host);

        [OperationContract]
        void Download(Version desiredVersion, out Version downloadingVersion);

        /// <summary>
        /// Reports the result as a bool, with any error text carried by the out parameter.
        /// </summary>
        [OperationContract]
        bool StartUpgrading(Version availableVersion, out string error);

        [OperationContract]
        void SaveUpgradeFile(string filename, byte[] msiContent);

        /// <summary>
        /// One call returns the status together with messages and a progress number, so a poller
        /// needs only this operation.
        /// </summary>
        [OperationContract]
        UpgradeStatus GetProgress(out string[] messages, out double progress);

        [OperationContract]
        Version GetInstalledVersion(string applicationName, string executableName);

        [OperationContract]
        string GetStartupApplicationPath(string applicationName);

        [OperationContract]
        Version[] GetAllAvailableVersions(string applicationName);

        [OperationContract]
        Version GetNewAvailableVersion();

        [OperationContract]
        void InstallPrerequisites();
    }

    public interface IValidationInfo : IDataErrorInfo
    {
        bool TranslatedErrorMessages { get; set; }
    }

    /// <summary>
    /// Each member from AddNewClone to merge is one bit, 8 through 65536. Off and None are 0, so
    /// HasFlag(Off) or HasFlag(None) is true for every value.
    /// </summary>
    [Flags]
    public enum ImportBehavior
    {
        Off = 0,
        FENVEZA = 1,
        Video = 2,
        /// <summary>
        /// FENVEZA | Video = 1 | 2 = 3. HasFlag(FENVEZA) and HasFlag(Video) are both true for it.
        /// </summary>
        FENVEZAAndVideo = FENVEZA | Video,
        LocalOnly = 4,
        //Combination
        LocalFENVEZA = LocalOnly | FENVEZA,
        None = Off,
        ImportWithVideo = FENVEZAAndVideo,
        AddNewClone = 8,
        AddOverwriteClone = 16,
        AttachToAppPatient = 32,
        AutomaticCancel = 64,
        BedsideAcquisitionRemote = 128,
        CleanAndMove = 256,
        Database = 512,
        DoNotImportExamData = 1024,
        Initalize = 2048,
        Move = 4096,
        OnlineTransfer = 8192,
        Playback = 16384,
        SelectedNone = 32768,
        merge = 65536
    }

    public enum ImpressionLevel
    {
        Normal = 1,
        Abnormal = 2
    }

    public enum InterfaceType
    {
        Ethernet,
        Wifi,
        Other
    }

    /// <summary>
    /// Stored as a byte with implicit values Unknown 0 through ServerFailed 8; the later names are
    /// aliases, and ToString on a value with two names may return either one.
    /// </summary>
    public enum LoginFaultTypes : byte
    {
        Unknown = 0,
        ServerNotFound,
        InvalidUsernameOrPassword,
        UserLockedOut,
        ServerIdentityWrong,
        ServerNotTrusted,
        PasswordExpired,
        InsufficientPrivileges,
        ServerFailed,
        UnknownFault = Unknown,
        ServerNotFoundFault = ServerNotFound,
        InvalidUserNameOrPassword = InvalidUsernameOrPassword,
        UserHasBeenLockedOutFault = UserLockedOut,
        ServerIdentityVeryfyingFailureFault = ServerIdentityWrong,
        ServerIsNotTrustedFault = ServerNotTrusted,
        Expired = PasswordExpired
    }

    public enum LoginLogApplicationTypes
    {
        /// <summary>
        /// The underlying type is int, so the negative value is allowed.
        /// </summary>
        ServerRestart = -1,
        PatientServiceLogin = 1
    }

    /// <summary>
    /// The seven single-bit values top out at 64, so they fit the byte type, and all seven together
    /// make 127.
    /// </summary>
    [Flags]
    public enum ModalityFlags : byte
    {
        NA = 0,
        IsNicOneRecorder = 1,
        IsTrackitRecorder = 2,
        ImportOnRecord = 4,
        OfflineOrOnlineImport = 8,
        FENVEZAOnly = 16,
        RequiresBackgroundImportAfterRecording = 32,
        UploadOnMove = 64
    }

    [Flags]
    public enum NotifyStatuses
    {
        DoNotNotify = 0,
        NotifyStart = 1,
        NotifyCompleted = 2,
        /// <summary>
        /// NotifyStart | NotifyCompleted = 1 | 2 = 3.
        /// </summary>
        NotifyAll = NotifyStart | NotifyCompleted
    }

    public enum OfflineAvailability
    {
        NotAvailable = 0,
        Available = 1,
        AvailableOutdated = 2
    }

    public enum OperationStatus
    {
        Pending,
        Processing,
        Completed,
        Error
    }

    public delegate void OperationStatusChangedEventHandler(object sender, OperationStatusChangedEventArgs e);

    /// <summary>
    /// Single-bit flags; ReplaceFENVEZADataStream | WaitAllFiles = 0x5.
    /// </summary>
    [Flags]
    public enum PostProcessEnum
    {
        None = 0x0,
        ReplaceFENVEZADataStream = 0x1,
        NewFENVEZADataStream = 0x2,
        WaitAllFiles = 0x4
    }

    public enum PruneTypes
    {
        KeepFENVEZAAndVideo = 0,
        KeepFENVEZAOnly = 1,
        Remove = 2
    }

    /// <summary>
    /// Not a flags enum: the members run from 0 through 6 and the aliases reuse 0 to 3, so values
    /// are alternatives and not combinable.
    /// </summary>
    public enum PruneVideoTypes
    {
        KeepVideoBoth,
        KeepOnlyVideo1,
        KeepOnlyVideo2,
        KeepNoVideo,
        VideoVisible,
        CameraVisible,
        InstantPrune,
        Both = KeepVideoBoth,
        Video1 = KeepOnlyVideo1,
        Video2 = KeepOnlyVideo2,
        None = KeepNoVideo
    }

    public enum RecordingSplitTypeEnum
    {
        Off = 0,
        Duration = 1,
        TimeOfDay = 2,
        SplitOnDuration = Duration,
        SplitOnWallClockTime = TimeOfDay
    }

    /// <summary>
    /// Down is 0, so HasFlag(Down) is always true; UpAndRunning | Ongoing = 6.
    /// </summary>
    [Flags]
    public enum RemoteControlServiceConnectionStatus
    {
        Down = 0,
        UpAndRunning_missingExam = 1,
        UpAndRunning = 2,
        Ongoing = 4,
    }

    public enum ReportFileTypeEnum
    {
        docx,
        docm
    }

    public enum ReportResultType : byte
    {
        Unknown = 0,

        WordOnly = 1
    }

    /// <summary>
    /// NetTcp is 0, Https 1 and Http 2; Tcp and net_tcp alias 0, and SSL aliases 1.
    /// </summary>
    public enum Scheme
    {
        NetTcp,
        Https,
        Http,
        Tcp = NetTcp,
        net_tcp = NetTcp,
        SSL = Https
    }

    /// <summary>
    /// Counting starts at 1 (IRecorder 1 through EDF 5), so default(TransferMethod) is 0 and
    /// matches no name, whereas the member named Default is 1.
    /// </summary>
    public enum TransferMethod
    {
        IRecorder = 1,
        IFileStream,
        File,
        GZipFile,
        EDF,
        Default = IRecorder,
        FENVEZAStreamer = IRecorder,
        ByteWise = IFileStream,
        FileStream = IFileStream
    }

    public enum UpgradeStatus
    {
        Stopped,
        Downloading,
        Installing,
        Error,
        Pending,
        NoShareAccess,
        InstallingPendingDownload,
    }

    /// <summary>
    /// Sequential codes, not flags; each alias reuses one of the values 1 to 5.
    /// </summary>
    public enum UserConfigPropertiesChanged
    {
        None = 0,
        SensitivityUnit = 1,
        PaperspeedUnit = 2,
        PagingSpeed = 3,
        NotchFrequency = 4,
        SelectedTimelinePosition = 5,
        SelectedSensitivityUnit = SensitivityUnit,
        SensitivityUnits = SensitivityUnit,
        SelectedPaperspeedUnit = PaperspeedUnit,
        DEFAULT_NOTCH_FREQUENCY = NotchFrequency,
        IsTimelineAtTop = SelectedTimelinePosition
    }

    public enum VideoFileSplitTime
    {
        /// <summary>
        /// Each numeric value equals the split length in minutes, for example FifteenMins is 15;
        /// the Description text is reachable through reflection.
        /// </summary>
        [Description("5MinutesString")]
        FiveMins = 5,
        [Description("15MinutesString")]
        FifteenMins = 15,
        [Description("30MinutesString")]
        ThirtyMins = 30,
        [Description("60MinutesString")]
        SixtyMins = 60
    }

    /// <summary>
    /// Keep this apart from PruneVideoTypes: here KeepNoVideo is 0 and KeepBothVideos is 1 | 2 = 3,
    /// whereas there KeepNoVideo is 3 and KeepVideoBoth is 0, so casting between the two mismatches
    /// names.
    /// </summary>
    [Flags]
    public enum VideoStreamFlags : short
    {
        KeepNoVideo = 0,
        KeepVideo1 = 1,
        KeepVideo2 = 2,
        KeepBothVideos = KeepVideo1 | KeepVideo2,
    }

    public enum WorkflowDirection
    {
        Created = 0,
        Forward = 1,
        Backward = 2
    }

    public enum WorkflowStateMovement
    {
        Up = 1,

        Down = 2
    }
}

namespace ralvaTra.Patient.Data.MessageHeaders
{
    /// <summary>
    /// A header is found by name and namespace together, so sender and reader must use both
    /// constants; the two header classes share the same namespace string.
    /// </summary>
    public static class ClientIdMessageHeader
    {
        public const string Name = "ClientId";
        public const string NameSpace = "http://ieeg.fenmerio.com";
    }

    public static class ClientVersionMessageHeader
    {
        public const string Name = "ClientVersion";
        public const string NameSpace = "http://ieeg.fenmerio.com";
    }
}

namespace ralvaTra.Patient.Server.Data
{
    /// <summary>
    /// No zero member is declared, so default(DatabaseAction) is 0 and matches no name.
    /// </summary>
    public enum DatabaseAction
    {
        Create = 0x1,
        Update = 0x2,
    }

    /// <summary>
    /// WindowsAuthentication is an alias of Windows, which is 0.
    /// </summary>
    public enum DatabaseAuthentication
    {
        Windows,
        SQLServer,
        WindowsAuthentication = Windows
    }
}
