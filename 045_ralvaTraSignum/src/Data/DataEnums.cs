using System;
using System.Runtime.Serialization;
using Signum.VitalSigns.CMS;

namespace ralvaTra.Signum.Data
{
    #region DataEnums

    /// <summary>
    /// The numeric values act as a sign: +1 and -1 can be multiplied into a sample value, and 0
    /// means no polarity applies.
    /// </summary>
    public enum Polarity
    {
        NA = 0,
        PositiveUp = +1,
        PositiveDown = -1,
        Negative = PositiveDown,
        // The names the Signum view models' channel control uses.
        Positiv = PositiveUp, Negativ = Negative, Null = NA,
        // The name the Standalone default sensor types use.
        StandardPositiveUp = PositiveUp
    }

    public enum VitalSignsCmd
    {
        Nothing,
        GetComPort,
        SetComPort,
		GetComPortOpenError,
        GetStatus,
        GetAllStatuses,
        GetAllNumericParameters,
        ConnectCOM, GetSettings,
        GetSerialPort = GetComPort, SetSerialPort = SetComPort, Connect = ConnectCOM
    }
    #endregion

    #region Parameters
    public enum WindowType
    {
        None,
        Bartlett,
        BlackmanStd,
        BlackmanOpt,
        Hamming,
        Hann
    }
    #endregion

    #region Data

    #region Photic
    public enum SignalTypes
    {
        Sine,
        Square
    }

    /// <summary>
    /// Forward and Backward are +1 and -1, so a cast to int gives a step sign; for example, 3 steps
    /// Backward is 3 * -1 = -3.
    /// </summary>
    public enum StepDirection
    {
        Forward = 1,
        Backward = -1
    }

    public enum PhoticCommandAction
    {
        StopNow,
        FlashOnce,
        LoadPhoticProgram,
        StartOrPausePhoticProgram,
        ResetPhoticProgram,

        GetStatus,
        StartFlashingAtFrequency,
        ContinueFlashingAtFrequency,
        StopFlashignAtFrequency,
        DisconnectPhotic,
        SEND_DISCONNECT = DisconnectPhotic,
        CreatePhoticDevice,
        FreePhoticDevice,
    }

    /// <summary>
    /// Stop is 0 so that a cast to int gives the playback direction as a sign; any nonzero value
    /// means playback is running.
    /// </summary>
    public enum PlayStatus
    {
        Backward = -1,
        Stop = 0,
        Forward = 1,
        // The names the Signum view models' players use.
        Undefined = Stop, Pause = Stop, Play = Forward, paused = Stop, playing = Forward,
        // The names the Signum controls' event layer uses.
        Playing = Forward, Rewinding = Backward, Stopped = Stop
    }
    #endregion

    #region Streaming
    /// <summary>
    /// These are flag values, so FENVEZA_PC | FENVEZA_AMP = 3 marks both sources; NORMAL is 0 and reads as
    /// no flag set.
    /// </summary>
    [Flags]
    public enum VideoStreamType
    {
        NORMAL = 0,
        FENVEZA_PC = 1,
        FENVEZA_AMP = 2,
        MultiStreaming = 4,
        Stationary = 8
    }
    #endregion 

    #region Battery
    /// <summary>
    /// Stored as ushort. NoError must stay 0 so that a default value reads as no error.
    /// </summary>
    public enum StatusError : ushort
    {
        NoError = 0,
        DongleProblem,
        RecordingStartFailed,
        NoModuleConnected,
        InvalidModuleConnected,
        InvalidAmplifierSetup,
        ConnectedModulesCRCnoMatch
    }
    #endregion

    #endregion

    public enum TopWarningMessage
    {
        None,
        AuthenticateError,
        AuthenticateErrorSerialNoMatch,
        WrongAmplifier,
        NONE = None,
        AmplifierAuthenticationError = AuthenticateError
    }
	
	#region ChartMessageifPropagationManualDisallowed
	/// <summary>
	/// The EnumMember strings are the serialized names. Renaming a member keeps the wire format,
	/// but changing a Value string breaks data that is already stored or sent.
	/// </summary>
	[DataContract]
	public enum SleepStageReview             
    {
        [EnumMember(Value = "Und")]
        Und = 0,
        [EnumMember(Value = "Wake")]
        Wake,
        [EnumMember(Value = "Rem")]
        Rem,
        [EnumMember(Value = "N1")]
        N1,
        [EnumMember(Value = "N2")]
        N2,
        [EnumMember(Value = "N3")]
        N3,
        [EnumMember(Value = "Artifact")]
        Artifact
    };

    /// <summary>
    /// Stored in one byte. The serialized forms are single characters such as "W" and "1", not the
    /// member names.
    /// </summary>
    [DataContract]
    public enum SleepStage : byte
    {
        [EnumMember(Value = "W")]
        Wake = 0,
        [EnumMember(Value = "R")]
        REM,
        [EnumMember(Value = "1")]
        Stage1,
        [EnumMember(Value = "2")]
        Stage2,
        [EnumMember(Value = "3")]
        Stage3,
        [EnumMember(Value = "U")]
        Unknown,
        [EnumMember(Value = "M")]
        Movement,
        // The names the Signum view models' hypnogram uses.
        Awake = Wake, Rem = REM, NonRem1 = Stage1, NonRem2 = Stage2, NonRem3 = Stage3, Artefact = Movement, Undefined = Unknown,
        // The names the Signum controls' hypnogram and sleep-stage layer use (its three sleep depths are N1..N3).
        N1 = Stage1, N2 = Stage2, N3 = Stage3, Artifact = Movement, Sleep = Stage1, SleepLight = Stage2, SleepDeep = Stage3
    };
	#endregion
	
    #region Recording markers

	/// <summary>
	/// Both is Stream1 | Stream2 (0x1 | 0x2 = 0x3). New streams need the next power of two.
	/// </summary>
	[Flags]
	public enum ResetVideoStreamEnum
	{
		None = 0,
		Stream1 = 0x1, 
		Stream2 = 0x2, 
		Both = 0x3,
		// The names the Acquire video view models use.
		Video1 = Stream1, Video2 = Stream2, FirstCamera = Stream1, SecondCamera = Stream2
	}
	
	public enum ReviewMode
    {
        Normal = 0,
        Sources = 1,
        SourcesDirect = 2,
        AsRecorded = 3,
    }

	public enum ShowPerspectivesFilter
    {
        ShowAll = 0,
        All = ShowAll,
        AcquireOnly = 1,
        ReviewOnly = 2,
        // No filter: the name the Signum view models' perspective sync uses.
        None = ShowAll,
    }

	public enum SignumView
    {
        FENVEZA = 0,
        Demographics = 1,
        Settings = 2,
        Print = 3,
        AmplifierSetup = 4,
        NoView = 5,
        // The trace view under the names the Signum view models and controls use.
        Review = FENVEZA, Trace = FENVEZA,
    }

	public enum WorkType
    {
        FileConversion = 0,
        NoFileExists = 1,
    }

	/// <summary>
	/// All is 0xffff and covers the first 16 bits, so any flag added up to 0x8000 is included in
	/// All automatically.
	/// </summary>
	[Flags]
	public enum StreamInfoType
	{
		None = 0,
		FENVEZAData = 0x1,
		Labels = 0x2,
		EventTypes = 0x4,
		Events = 0x8,
		Montages = 0x10,
		Analyses = 0x20,
		Video = 0x40,
        All = 0xffff
    }

	/// <summary>
	/// Dual is PC | Amplifier (0x3). Ambulatory is 0x6, which is Amplifier | IntermediaryValueAmb,
	/// so HasFlag(Amplifier) is also true for Ambulatory.
	/// </summary>
	[Flags]
	public enum RecordingModes
	{
		None		= 0,
		PC			= 0x1,
		Amplifier	= 0x2,
		Dual 		= 0x3,
        IntermediaryValueAmb = 0x4,
        Ambulatory = 0x6,
        // The names the recorder server's recorder uses.
        NoRecord = None, Stop = None, Basic = PC, RecordingToAmplifier = Amplifier, Online = Amplifier, Signal = Headbox,
        // Own values (nothing maps to them here): a command without a mode, QRS-only recording, a setup not in use.
        Unknown = 0x10000, QRS = 0x20000, Unused = 0x40000,
        SpikeIOM = 0x8,
        // The names the Trackit and WiFENVEZA drivers use.
        NONE = None,
        PatientPerformedEvents = 0x10,
        Headbox = 0x20,
        // The names the Stratus drivers use.
        NotRecording = None,
        RecordToPC = PC,
        Standard = PC,
        // What an amplifier setup records (Acquire view models, amplifier drivers): own bits; FENVEZA is data with video.
        FENVEZAData = 0x100, VideoData = 0x200, FENVEZA = FENVEZAData | VideoData, FENVEZADataNoVideo = FENVEZAData,
        NoData = 0x400, Impedance = 0x800, ExternalScale = 0x1000, LabMonitor = 0x2000, Modality = 0x4000,
        // The names the amplifier setup view models use: the recording choices, a test signal, Signvue, EE511's bipolar mode and
        // the Stratus analog / random-access modes (all of them = both; an empty mode is Undefined).
        Undefined = None, Video = 0x8000, Amplifier_With_Video = Amplifier | Video,
        TestSignal = 0x80000, ForSignvue = 0x100000, Bipolar_SingleSamplingRate = 0x200000,
        Analog = 0x400000, RandomAccess = 0x800000, All = Analog | RandomAccess,
    };

    public enum TimeScaleType
	{
		Elapsed,
		TimeOfDay,
		TimeLine,
		// The names the Signum controls' time scale uses: seconds from the start, clock time.
		Seconds = Elapsed,
		Time = TimeOfDay
	};

    public enum TimeBaseUnitType : uint
    {
       Paperspeed,
       SecsPerPage,
       // The name the Acquire view models use for a paper speed in mm per second.
       Millimeter = Paperspeed,
       // The name the Standalone default perspective uses: seconds per page.
       seconds = SecsPerPage
    }

    public enum ReactionTimeAction
    {
        ResetReactionTime,
        StartReactionTime,
        ConfigureReactionTime,
        // The names the Acquire reaction time view model uses.
        Reset = ResetReactionTime, StimulationDisplayed = StartReactionTime, Configure = ConfigureReactionTime
    };
    #endregion RecordingMarkers

    /// <summary>
    /// Stored as short. The values come from declaration order, so inserting a member shifts every
    /// later value; add new commands at the end.
    /// </summary>
    public enum RemoteCommandTypes : short
    {
        InstantMessage,
        StartImpedanceTest,
        StopImpedanceTest,
        ImpedanceTestData,
        PatientServerConnectionInfo,
        ExamAccessInfo,
        PingCommand,
        AmplifierStatus,
        NotifyCommand,
        ControllerDisconnected,
        StartLECA,
        SessionEnded,
        // The names the Signum view models' remote control uses.
        StartImpedance = StartImpedanceTest, Impedance = ImpedanceTestData,
    };

    /// <summary>
    /// All is 0xFF, so it is not a combination of Segments and Labels; compare against it for
    /// equality.
    /// </summary>
    public enum RefreshTypes : byte
    {
        Segments = 0x00,
        Labels = 0x01,
        Events = 0x02,
        EventTypes = 0x04,
        Analysis = 0x08,
        Scoring = 0x10,
        All = 0xFF
    };

}
namespace ralvaTra.Signum.Data.VitalSignsHelpers
{
    public enum VitalSignsCfgParameterType
    {
        Unknown, SerialPort
    }
}
namespace ralvaTra.Signum.Data.Parameters
{
	public enum LockedModeVisibilityEnum
	{
		None			= 0x00,
		FENVEZA				= 0x01,
		PatientInfo		= 0x02,
		/// <summary>
		/// Evaluates to 0x03, the union of both visibility flags.
		/// </summary>
		FENVEZAAndPatientInfo = FENVEZA|PatientInfo,
		// The name the Signum view models' configuration view uses for the patient id/info flag.
		Id = PatientInfo
	}
}
