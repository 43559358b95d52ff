/*
 * Defines the fixed-width codes for modes, triggers, gains, filters, logging and operation bit
 * flags, network and serial settings, units, status and NACK results, Wi-Fi strength levels and
 * parameter types. Each enum sets its underlying type, which fixes how many bytes its value takes.
 * Many enums end with alias members that reuse an earlier value, so several names map to one code.
 * When a value has more than one name, Enum.ToString does not guarantee which name it returns.
 */
using System;

namespace SelraLor.Packets
{
    // Recording Mode
    public enum RecordingMode : byte
        {
        /// <summary>
        /// Values are implicit and sequential (Stop 0, FENVEZA 1, Impedance 2), so inserting or
        /// reordering members changes the byte sent for every later mode.
        /// </summary>
        Stop,
        FENVEZA,
        Impedance
        ,
        /// <summary>
        /// The aliases from here on reuse existing values, so they add no new codes and do not
        /// shift the implicit numbering above.
        /// </summary>
        Idle = Stop,
        STRATUS_RECORDING_MODE_NONE = Stop,
        FENVEZAMode = FENVEZA,
        fenveza = FENVEZA,
        normal = FENVEZA,
        Recording = FENVEZA,
        IMPEDANCE = Impedance,
        impedance = Impedance,
        ImpedanceCheckMode = Impedance,
        ImpedanceMeasurement = Impedance,
        /// <summary>
        /// Explicit values resume after Impedance (2), giving 3, 4 and 5. If the implicit members
        /// above were renumbered, these could collide with them.
        /// </summary>
        ambulatory = 3,
        STRATUS_DATA_MODE_MOTION_EVENT = 4,
        ContinuousMonitoring = 5
        }
    // Trigger Types
    public enum Triggers : byte
        {
        /// <summary>
        /// There is no zero member, so default(Triggers) is 0 and has no name.
        /// </summary>
        Photic = 1,
        External = 2,
        }
    // Input Description Gain
    public enum InputDescriptionGain : byte
        {
        /// <summary>
        /// For gains of one and above, the byte equals the multiplier in the name, for example
        /// Gain_12 = 0x0C = 12 and Gain_24 = 0x18 = 24.
        /// </summary>
        None = 0,
        Gain_1 = 0x01,
        Gain_2 = 0x02,
        Gain_3 = 0x03,
        Gain_4 = 0x04,
        Gain_6 = 0x06,
        Gain_8 = 0x08,
        Gain_12 = 0x0C,
        Gain_24 = 0x18,
        /// <summary>
        /// Fractional gains count down from 255, so 1/2 is 255 and 1/24 is 249. They cannot overlap
        /// the whole-number gains, which stop at 24.
        /// </summary>
        Gain_1_d_2 = 255,
        Gain_1_d_3 = 254,
        Gain_1_d_4 = 253,
        Gain_1_d_6 = 252,
        Gain_1_d_8 = 251,
        Gain_1_d_12 = 250,
        Gain_1_d_24 = 249,
        }
    // DC Filter Types
    public enum InputDescriptionDCFilterTypes : byte
        {
        /// <summary>
        /// Codes 0 to 7 are sequential, but Hz0_1 (6) and Hz0_15 (7) come after Hz1 (5), so code
        /// order is not frequency order.
        /// </summary>
        NoFilter = 0x00,
        Hz0_016 = 0x01,
        Hz0_05 = 0x02,
        Hz0_16 = 0x03,
        Hz0_5 = 0x04,
        Hz1 = 0x05,
        Hz0_1 = 0x06,
        Hz0_15 = 0x07,

        /// <summary>
        /// These high bits lie above the 0 to 7 filter codes, and type4 is 0xC0. The enum is not
        /// marked Flags, so a filter code OR'd with these bits prints as a number.
        /// </summary>
        Type2 = 0x80,
        Type3 = 0x40,
        type4 = Type2 | Type3
        ,
        AcDC = NoFilter,
        WhiteNoiseCalibration = Hz0_016,
        ACEEG_CF05 = Hz0_05,
        ACEEG_CF16 = Hz0_16,
        ACEEG_SAT = Hz0_5,
        ACEEG_CF1 = Hz1,
        BreathingFilter = Hz0_1,
        ACEEG_CF17 = Hz0_15
        }

    //
    // Logging related flags
    //
    [Flags]
    public enum LoggingFlags : UInt32
    {
        /// <summary>
        /// Each flag below is a single bit in a UInt32, and flags combine with |. AllOff is the
        /// empty set; the highest bit in use is 0x800.
        /// </summary>
        AllOff = 0x00000,               // Reset all logging param flags (for shortcut)
                                          // SDK
        LOG_SDK_PKT_PARSING = 0x00001,
        LOG_CATCHUP = 0x00002,          // Catchup handler details
        // TELLERA
        LOG_ADC_REG_FENVEZA_MODL = 0x00004, // Un-install ADS1298 FENVEZA modulation register
        LOG_BATTERY_DETAIL = 0x00008,   // Battery charging/display details
                                          // CM
        LOG_CM_LEDS_DETAIL = 0x00010,   // CM FPGA LEDs handling
        // M48
        LOG_XPOD_PACKETS = 0x00020,     // Print XPOD UART pkt details
        LOG_XPOD_PARSE_DETAIL = 0x00040,// XPOD UART pkt parsing details
        // GPIO
        LOG_GPIO_DETAIL = 0x00080,      // GPIO/Trigger input details
                                          // CM
        LOG_M48_LEDS_DETAIL = 0x00100,  // M48 LED handling

        // IM-26
        LOG_SERIAL_COMMS = 0x00200,     // Serial Data In/Out Details
        LOG_PWM_DETAILS = 0x00400,      // PWM details
        LOG_IMPEDANCE_DETAILS = 0x00800,                    // Impedance details
    }

    // Operation Flags
    [Flags]
    public enum OperationFlags : byte
    {
        /// <summary>
        /// The first three flags are single bits, and aliases follow them. ExamRunning (0x08) and
        /// TELLERA_ENABLE_CATCHUP (0x10) add new bits. For example, Rec | HeadboxOn = 0x06.
        /// </summary>
        None = 0x00,
        Calibration = 0x01,
        WriteToInternalStorage = 0x02,
        SendDataToHost = 0x04
        ,
        NoOp = None,
        Calibrate = Calibration,
        CalibrationModeOn = Calibration,
        Rec = WriteToInternalStorage,
        RecordingOn = WriteToInternalStorage,
        HeadboxOn = SendDataToHost,
        ExamRunning = 0x08,
        TELLERA_ENABLE_CATCHUP = 0x10
    }

    // Network Type
    public enum NetworkType : byte
    {
        ethernet = 0x00,
        wifi = 0x01,
        usb_ethernet = 0x02,
        ETH_CAT5 = ethernet,
        WIFI = wifi,
        USB_NCM = usb_ethernet,
    }

    // Serial Interface 
    public enum StopBits : byte
    {
        /// <summary>
        /// The values are implicit, so OnePointFive is 3, not a value between One and Two.
        /// </summary>
        None = 0x00,
        One,
        Two,
        OnePointFive
    }

    // Serial Interface Parity
    public enum Parities : byte
    {
        None = 0x00,
        Odd,
        Even,
        Mark,
        Space,
    }

    // Serial Interface ID
    public enum SerialInterfaceID : byte
    {
        /// <summary>
        /// Numbering starts at 1, so default(SerialInterfaceID) is 0 and has no name.
        /// </summary>
        One = 0x01,
        Two,
        Three
    }

    // Serial Interface Physical Unit Enumeration
    public enum PhysicalUnitsEnum : byte
        {
        /// <summary>
        /// V through nV are 1 to 4, other is fixed at 255, and Micro equals muV (3).
        /// </summary>
        None = 0, 
        V,
        mV,
        muV,
        nV,
        other = 255
        ,
        Micro = muV
        }

    // Status error type
    public enum StatusError : ushort
    {
        /// <summary>
        /// The values run implicitly from 0 to 11, with STRATUS_ERROR_STATE_CHANGE at 11. The
        /// aliases come last; an alias placed in the middle would restart the implicit count after
        /// its value.
        /// </summary>
        NoError         = 0,
        DongleProblem   ,
        RecordingStartFailed,
        NoModuleConnected,
        InvalidModuleConnected,
        InvalidAmplifierSetup,
        ConnectedModulesCRCnoMatch,
        AmplifierStorageError,
        AmplifierNotConnected,
        STRATUS_ERROR_INTERNAL_STORAGE_FULL,
        STRATUS_ERROR_SERIAL_NUMBERS_MISMATCH,
        STRATUS_ERROR_STATE_CHANGE,
        STRATUS_ERROR_NONE = NoError,
        STRATUS_ERROR_NOT_CONNECTED = AmplifierNotConnected,
        Disconnected = AmplifierNotConnected,
        }

    // Nack Status Types 
    public enum NackStatus : byte
    {
        NoError = 0, 
        ExamInfoNotSet,
        NoAmplifierSetup,
        UnknownError,
        UnknownMode,
        InvalidData,
        Busy,
        UnknownPacket,
        NoDataAvailable,
        InvalidAmplifierSetup,
        InvalidCommandForPort,
        AuthenticationErrorSerialNumber,
        FileTypeNotValid,
        FileNotFound,
        FileSerialNoMatch,
        ReadRequestInvalid,
        AuthenticationError,
        ExistingData,
        WorkareaNotReady,
        InvalidInterfaceSetup,
        NoModuleConnected,
        InvalidModuleConneced,
        InvalidWifiSSID,
        FileOpenError,
        FileSeekError,
        FileReadError,
        FileTransferFailed,
        InvalidTtlDevice,
        IndexOutOfBounds,
        UpdateSoftwareNotPossible,
        MD5_VerifyFailed,
        ECGModeInvalid,
        SDCardFailed,
        SecureSoftwareUpdate_VerifyFailed,
        UpdateSoftwareFailed,
        BatteryLow,
        FormatSDcardFailed,
        CommandError,
        DiskError,
        METADATA_TIMEOUT,
        NACK_BAD_EP_CFG,
        NACK_NO_EP_CFG,
        subcommand_not_supported,
        /// <summary>
        /// The sequential codes end at subcommand_not_supported (42). Unassigned is set apart at
        /// 255, and new sequential codes belong before it.
        /// </summary>
        Unassigned = 255,
        NONE = NoError,
        StratusNoError = NoError,
        NACK_BUSY = Busy,
        amplifier_busy = Busy,
        INTERNAL = UnknownError,
        NACK_SYS_FAIL = UnknownError,
        amplifier_setup_not_found = NoAmplifierSetup,
        /// <summary>
        /// This maps to InvalidAmplifierSetup (9), while amplifier_setup_not_found maps to
        /// NoAmplifierSetup (2).
        /// </summary>
        configuration_not_found = InvalidAmplifierSetup,
        InvalidModuleConnected = InvalidModuleConneced,
        SDCardFailure = SDCardFailed,
        StratusSL_SerialNumberMismatch = AuthenticationErrorSerialNumber,
    }
    /// <summary>
    /// These are dBm levels, so a larger value (closer to zero) is a stronger signal. A reading of
    /// -65 falls between Good (-60) and Reliable (-67). NoSignal is 0, which is numerically above
    /// Maximum, so it sits outside the descending scale.
    /// </summary>
    public enum WifiSignalStrengthEnum : Int32
    {
        NoSignal = 0,           // Probably Station mode not enabled
        Maximum = -30,
        Excellent = -50,
        Good = -60,
        Reliable = -67,
        NotStrong = -70,
        Unreliable = -80,
        ExtreamlyWeek = -90,
    }

    // Parameter Type
    public enum ParameterType : UInt16
    {
        Invalid     = 0,
        LoggingLevel = 1,
        TestRequest = 2,

        /// <summary>
        /// The reserved block runs from 65000 to 65535. The First/Last members bound two
        /// sub-ranges: global parameters from 65001 to 65249 and special types from 65250 to 65499.
        /// </summary>
        StratusReservedFirst    = 65000,

            StratusGlobalParamsFirst = 65001,

            CoolingFanOnTemp    = 65002,
            CoolingFanOffTemp   = 65003,
            CoolingFanExtCtrl   = 65004,
            LoggingSettings     = 65005,

            StratusGlobalParamsLast = 65249,

            StratusSpecialTypeFirst = 65250,

            CoolingFanTurnOn    = 65251,
            CoolingFanTurnOff   = 65252,
            /// <summary>
            /// 65498 falls inside the special-type range, and TELLERA_CATCHUP_ABORT is the same
            /// code under another name.
            /// </summary>
            TELLERA_Abort_Catchup   = 65498,
            TELLERA_CATCHUP_ABORT   = TELLERA_Abort_Catchup,

            StratusSpecialTypeLast  = 65499,

        /// <summary>
        /// 65535 is UInt16.MaxValue, so no parameter type can lie above this bound.
        /// </summary>
        StratusReservedLast     = 65535
    }
}
