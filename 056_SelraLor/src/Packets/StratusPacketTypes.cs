/*
 * Packet type codes live here in two forms: an enum whose aliases share values, and static classes
 * that turn chosen members into ushort constants, so code can compare a raw GetPacketType() result
 * without a cast. The enum's range bands come from the 16-bit value, and
 * StratusPacket.GetTypicalTimeout_mS switches on it to pick a reply timeout.
 */
namespace SelraLor.Packets
{
    /// <summary>
    /// Packet type codes. Below 0x1000 are host-side layer packets that never reach the amplifier;
    /// 0x1xxx commands, 0x2xxx requests, 0x3xxx replies, 0x4xxx amplifier-initiated streams.
    /// Several names are spellings of the same code used by different callers.
    /// </summary>
    public enum StratusPacketTypes : ushort
    {
        /// <summary>
        /// An alias has the same value as its target, so a switch on this enum can list only one
        /// name per code; a case label for the alias as well would not compile.
        /// </summary>
        SetIPaddress = 0x0001,
        StratusSetIpaddrForConnection = SetIPaddress,
        GetConnectionTcpStatus = 0x0002,
        StratusConnectionTcpStatus = GetConnectionTcpStatus,
        StratusReadEvents = 0x0003,
        AmplifierSpecialSettings = 0x0004,

        RecordingCommand = 0x1000,
        /// <summary>
        /// StratusAck is 0x1000, the recording command code, not the 0x3001 acknowledge reply, so
        /// testing against it never matches an Ack packet.
        /// </summary>
        StratusAck = RecordingCommand,
        ExamInfo = 0x1001,
        AmplifierSetup = 0x1002,
        Handshake = AmplifierSetup,
        EndOfRecording = 0x1003,
        AmplifierConfiguration = 0x1004,
        Deblock = 0x1005,
        Calibration = 0x1006,
        ImpedanceThreshold = 0x1007,
        RemoveData = 0x1008,
        SerialConfiguration = 0x1009,
        TriggerOutputConfiguration = 0x1010,
        AuthenticationKey = 0x1011,
        InterfaceSetup = 0x1012,
        SendSerialData = 0x1013,
        WifiConnect = 0x1014,
        ImpedanceConfiguration = 0x1015,
        WifiForget = 0x1016,
        ImpedanceLedState = 0x1017,
        ParameterInfo = 0x1018,
        PARAMETER_INFO = ParameterInfo,
        OSTime = 0x1042,
        /// <summary>
        /// ApplySoftwareUpdate, DeleteSoftwareUpdateFile and FormatSDcard get the 10000 ms timeout
        /// in GetTypicalTimeout_mS; every other command gets 2000 ms.
        /// </summary>
        ApplySoftwareUpdate = 0x1043,
        UpdateFirmware = ApplySoftwareUpdate,
        DeleteSoftwareUpdateFile = 0x1044,
        FormatSDcard = 0x1045,
        Reboot = 0x1046,

        ExamInfoRequest = 0x2000,
        AmplifierSetupRequest = 0x2001,
        DataRequest = 0x2003,
        Ping = 0x2004,
        AmplifierConfigurationRequest = 0x2005,
        DaisyChainRequest = 0x2006,
        DataSegmentRequest = 0x2007,
        InterfaceSetupRequest = 0x2008,
        AmplifierStatusRequest = 0x2009,
        AvailableWifiNetworksRequest = 0x200A,
        NetworkStatusRequest = 0x200B,
        HostInfoRequest = 0x200C,
        ParameterInfoRequest = 0x200D,
        OSTimeRequest = 0x2040,
        AmplifierVersionRequest = 0x2050,
        /// <summary>
        /// Both file requests also get the 10000 ms timeout.
        /// </summary>
        FileListRequest = 0x2060,
        FileTransferRequest = 0x2061,

        Ack = 0x3001,
        COMMAND_ACKNOWLEDGE = Ack,
        Nack = 0x3002,
        ERROR_RESPONSE = Nack,
        Pong = 0x3003,
        DaisyChain = 0x3004,
        DataSegmentInfo = 0x3005,
        AvailableWifiNetworks = 0x3006,
        NetworkStatusResponse = 0x3007,
        NETWORK_STATUS_INFO = NetworkStatusResponse,
        StratusNetworkStatusInfo = NetworkStatusResponse,
        AmplifierSetupResponse = 0x3008,
        /// <summary>
        /// For some pairs the reply keeps the request's low 12 bits, as 0x200C gives 0x300C and
        /// 0x2061 gives 0x3061; Ping 0x2004 and Pong 0x3003 do not.
        /// </summary>
        HOST_INFO = 0x300C,
        AmplifierVersionInfoResponse = 0x3050,
        AMPLIFIER_VERSION_INFO = AmplifierVersionInfoResponse,
        StratusAmplifierVersionInfo = AmplifierVersionInfoResponse,
        FILE_LIST_INFO = 0x3060,
        FileTransferData = 0x3061,

        AmplifierStatus = 0x4000,
        Status = AmplifierStatus,
        Event = 0x4001,
        Data = 0x4002,
        ReceiveSerial = 0x4004,
        MissingDataPacket = 0x4005,
    }

    /// <summary>
    /// Codes as plain ushort constants, for comparing with GetPacketType() directly.
    /// </summary>
    public static class StratusPacketType
    {
        /// <summary>
        /// These are const fields, so they can serve as switch case labels on a ushort.
        /// </summary>
        public const ushort Ack = (ushort)StratusPacketTypes.Ack;
        public const ushort Nack = (ushort)StratusPacketTypes.Nack;
    }

    public static class PacketType
    {
        public const ushort Authenticate = (ushort)StratusPacketTypes.AuthenticationKey;
        public const ushort NetworkStatus = (ushort)StratusPacketTypes.NetworkStatusResponse;
        public const ushort DATA = (ushort)StratusPacketTypes.Data;
        public const ushort EVENT = (ushort)StratusPacketTypes.Event;
        /// <summary>
        /// BAD_PACKET_RESPONSE equals StratusPacketType.Nack, so a check against either name
        /// matches the same packets.
        /// </summary>
        public const ushort BAD_PACKET_RESPONSE = (ushort)StratusPacketTypes.Nack;
    }

    public static class PayloadType
    {
        /// <summary>
        /// The catch-up name carries the DataRequest code 0x2003.
        /// </summary>
        public const ushort catchupDataRequest = (ushort)StratusPacketTypes.DataRequest;
        public const ushort dataSegmentRequest = (ushort)StratusPacketTypes.DataSegmentRequest;
    }
}
