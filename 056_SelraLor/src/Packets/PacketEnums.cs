namespace SelraLor.Packets
{
    /// <summary>
    /// Link an amplifier address belongs to. The interface names (eth0, ...) and the older names
    /// of the same links share values.
    /// </summary>
    public enum EthernetType : byte
    {
        none = 0,
        Unknown = none,
        eth0 = 1,
        ETH_802_1 = eth0,
        eth1 = 2,
        ETH_CAT5 = eth1,
        usb0 = 3,
        USB_NCM = usb0,
        wlan0 = 4,
        Wifi = wlan0,
        WiFi = wlan0,
        WIFI = wlan0,
        // StratusAmpConnectionWorkThread's one address goes with USB only set, when ConnectionHelper takes only usb0.
        ETHERNET_WIFI = usb0,
        C000_Subnet_Static = 6,
    }

    public enum EventTypeEnum : byte
    {
        NONE = 0,
        ButtonTrigger = 1,
        EVENT_BUTTON = ButtonTrigger,
        STRATUS_EVENT_PATIENT_BUTTON = ButtonTrigger,
        InternalStorageFull = 2,
        RecordingRestart = 3,
        TelleraRecordingRestarted = RecordingRestart,
        OnBattery = 4,
        STRATUS_EVENT_ON_BATTERIES = OnBattery,
        BatteryLow = 5,
        STRATUS_EVENT_BATTERY_LOW = BatteryLow,
        BatteryEmpty = 6,
        UserPowerDown = 7,
        InternalStorageError = 8,
        RecordingError = 9,
        TelleraRecordingStateError = RecordingError,
        AbortCatchup = 10,
        TelleraCatchupAborted = AbortCatchup,
        Reconnected = 11,
        TelleraAutoReconnect = Reconnected,
        ScheduledRecordingRestart = 12,
        TelleraScheduledRestartRecording = ScheduledRecordingRestart,
        BadSampleCounter = 13,
        NetworkPerformanceLow = 14,
    }

    public enum AckStatus : byte
    {
        ok = 0,
        OK = ok,
        Success = ok,
        StratusNoError = ok,
        FENVEZA_MODE = 1,
        IMPEDANCE_MODE = 2,
        STOPPED = 3,
    }

    /// <summary>
    /// data_type of a Data packet header.
    /// </summary>
    public enum DataType : byte
    {
        FENVEZA = 0,
        fenveza = FENVEZA,
        STRATUS_DATA_CONTINUOUS = FENVEZA,
        Impedance = 1,
        impedance = Impedance,
        IMPEDANCE = Impedance,
        DataTypeImpedance = Impedance,
        DataTypePreImpedance = 2,
        IMPEDANCE_RESPONSE = 3,
        IMPEDANCE_TRENDING = 4,
        Gsr = 5,
        STRATUS_DATA_MOTION_EVENT = 6,
    }

    public enum DataInterpretationEnum : byte
    {
        Integer = 0,
        Int = Integer,
        FloatingPoint = 1,
        NonInt = FloatingPoint,
    }

    public enum CalibrationWaveFormTypes : byte
    {
        Sine = 0,
        SIN = Sine,
        Square = 1,
        SQUARE = Square,
        Saw = 2,
        TRIANGLE = 3,
    }

    public enum FileType : byte
    {
        Log = 1,
        FILE_TYPE_UPDATE = 2,
        FILE_TYPE_SECURE_UPDATE = 3,
        FILE_TYPE_ZIP_LOG = 4,
    }

    /// <summary>
    /// Download is 0 and upload 1, as Toolbox.Utils' AmpFileTransferInfo sets them.
    /// </summary>
    public enum FileTransferDirection : byte
    {
        Download = 0,
        Upload = 1,
    }

    public enum FileTransferStatus : byte
    {
        SUCCESS = 0,
        LAST_PACKET = 1,
    }

    public enum AmplifierConnectionType : byte
    {
        USB_PCI = 0,
        WiFi_Channel_1 = 1,
        WiFi_Channel_2 = 2,
        WiFi_Channel_3 = 3,
        NDonglePreSdk6 = 4,
        STRATUS_CONNECTION_TYPE_ETHERNET = 5,
        TCPClient = STRATUS_CONNECTION_TYPE_ETHERNET,
    }

    /// <summary>
    /// impedance_config of ImpedanceConfiguration and AmplifierStatus.
    /// </summary>
    public enum ImpedanceConfig : byte
    {
        UseNormalValues = 0,
        DirectReference = 1,
    }

    /// <summary>
    /// operation_flags of a RecordingCommand that stops: no flag set.
    /// </summary>
    public enum RecordingOperationFlags : byte
    {
        StopRecording = OperationFlags.None,
    }

    /// <summary>
    /// request_type of a DataSegmentRequest.
    /// </summary>
    public enum DataSegmentRequestType : uint
    {
        DATA_SEGMENT_TYPE_INTERVAL = 1,
    }

    /// <summary>
    /// cmd_type of an ImpedanceLedState header.
    /// </summary>
    public enum LedCommand : byte
    {
        LedsAllOff = 0,
    }

    /// <summary>
    /// fenveza_cfg_error of AmplifierStatus.
    /// </summary>
    public enum STRATUS_FENVEZA_CFG_ERROR : byte
    {
        STRATUS_FENVEZA_CFG_ERROR_NONE = 0,
        STRATUS_FENVEZA_CFG_ERROR_CHANNEL = 1,
    }
}
