using System.ComponentModel;

namespace CMSData
{
    /// <summary>
    /// The S states run in order to bring the link up. The U states run in order to take it down
    /// after a user disconnect.
    /// </summary>
    public enum CMS_ConnectState
    {
        S00_NotConnected,
        S01_MirrorReqSent,
        S02_MirrorRspRcvd,
        S03_DetuneAllReqSent,
        S04_DetuneAllRspRcvd,
        S05_DisconnectReqSent,
        S06_DisconnectRspRcvd,
        S07_DirectoryReqSent,
        S08_DirectoryRspRcvd,
        S09_ConnectParSrvReqSent,
        S10_ConnectParSrvRspRcvd,
        S11_ParListReqSent,
        S12_ParListRspRcvd,
        S13_Connected,
        // From here on the link is in error or being taken down (see CMS_State_TxRxLogic).
        S15_Error,
        U00_DisconnectRequested,
        U01_DetuneAllReqSent,
        U02_DetuneAllRspRcvd,
        U03_DisconnectReqSent,
        U04_DisconnectRspRcvd,
        U05_Disconnected
    }
    public enum CMS_LogicResult
    {
        DoNothing,
        ExpectedResponse,
        UnexpectedResponse,
        ExitThread,
        TX_Retry,
        SetNextConnectedState,
        LostConnection,
        RX_RightRSP = ExpectedResponse,
        RX_WrongRSP = UnexpectedResponse
    }
    /// <summary>
    /// Values rise by one from CONNECT_REQ = 1, so each request is odd and its response is the next
    /// even value. Inserting or reordering members shifts every later code.
    /// </summary>
    public enum MECIF_req_rsp : ushort
    {
        UNDEFINED = 0x0000, /* no request/response */
        /// <summary>
        /// Connect 1, tick 3, disconnect 7, directory 9, parameter list 11, mirror 25 and
        /// detune-all 19.
        /// </summary>
        CONNECT_REQ = 0x0001, /* connect to a ECI server           */
        CONNECT_RSP, /* response to a connect request     */
        TICK_REQ, /* lifetick request                  */
        TICK_RSP, /* response to a lifetick request    */
        OVERFLOW_NOTIFICATION, /* buffer overflow (ECI client->MEC) */
        ABORT_NOTIFICATION, /* reserved                          */
        DISCONNECT_REQ, /* disconnect request from a ECI server    */
        DISCONNECT_RSP, /* response to a disconnect request        */
        DIRECTORY_REQ, /* request the directory from an ECI server*/
        DIRECTORY_RSP, /* response to a directory request         */
        PAR_LIST_REQ, /* request the parameter lists             */
        PAR_LIST_RSP, /* response to a para list req             */
        TUNE_REQ, /* tune to an ECi server                   */
        TUNE_RSP, /* response to a tune request              */
        SINGLE_TUNE_REQ, /* tune to one parameter                   */
        SINGLE_TUNE_RSP, /* response to a single tune req           */
        DETUNE_REQ, /* detune a client                         */
        DETUNE_RSP, /* response to a detune request            */
        DETUNE_ALL_REQ, /* detune all clients                      */
        DETUNE_ALL_RSP, /* response to a detune all req            */
        QUERY_REQ, /* query one parameter                     */
        QUERY_RSP, /* response to a query req                 */
        QUERY_LIST_REQ, /* query all tuned parameters              */
        QUERY_LIST_RSP, /* response to a query all list req        */
        MIRROR_REQ, /* mirror request                          */
        MIRROR_RSP, /* response of a mirror request            */
        MISC_LIST_REQ, /* request all supported misc recs         */
        MISC_LIST_RSP, /* res to supported misc recs              */
        RAW_ENABLE_REQ, /* enable V, IR data streams */
        RAW_ENABLE_RSP, /* response */
        TUNE_TYPE_REQ, /* as TUNE but with prio element */
        TUNE_TYPE_RSP, /* as TUNE response */
        SINGLE_TUNE_TYPE_REQ, /* as SINGLE but with prio element */
        SINGLE_TUNE_TYPE_RSP, /* as SINGLE response */
        UNKOWN_COMMAND
    }
    /* The following table describes the possible CMS -> PC overflow values: */
    /* errCode (see CMS MPB ICD):                */
    /* 1 = window size overflow (RX RS232 -> TX MPB)    */
    /* 2 = TX buffer overflow (RX MPB -> TX RS232)      */
    /* 3 = RS232 HW-handshake malfunction               */
    /* 4 = MPB RX FIFO overflow (not used)              */
    /* 5 = RS232 RX parity error                        */
    public enum CMSServers : ushort
    {
        DirectoryServer = 0x02,
        RawServer = 0x03,
        /// <summary>
        /// The parameter and remote-control server ids have the top bit set, unlike the directory
        /// and raw servers.
        /// </summary>
        ParameterServer = 0x8061,
        RemoteControlServer = 0x8021
    }
    public enum CMSID : ushort
    {
        CMS_ClientId = 0x0A,
        CMS_TuneId = 0x0B
    }
    public struct MECIF_SrvInfo
    {
        public ushort serv_id;
        public ushort num_connections;
        public string serv_descr;
        public byte compat_low;
        public byte compat_high;
    }
    /// <summary>
    /// Values 1 to 5 come from the monitor. Values 6 to 15 are reserved for errors raised on the
    /// computer side. Value 11 is not defined.
    /// </summary>
    public enum CMS_Overflow : ushort
    {
        [Description("window size overflow (RX RS232 -> TX MPB)")]
        window_size_overflow = 1,
        [Description("TX buffer overflow (RX MPB -> TX RS232)")]
        TX_buffer_overflow = 2,
        [Description("RS232 HW-handshake malfunction")]
        RS232_HWhandshake_malfunction = 3,
        [Description("MPB RX FIFO overflow (not used)")]
        MPB_RX_FIFO_overflow = 4,
        [Description("RS232 RX parity error")]
        RS232_RX_parity_error = 5,
        [Description("reserved for Computer rx_error: ABORT connection")]
        ABORT_connection = 6,
        [Description("reserved for Computer rx_error: lifetick timeout ")]
        lifetick_timeout = 7,
        [Description("reserved for Computer rx_error: lifetick failed")]
        lifetick_failed = 8,
        [Description("reserved for Computer rx_error: no rsp on MIRROR_REQ")]
        no_rsp_on_MIRROR_REQ = 9,
        [Description("reserved for Computer rx_error: no rsp on DIRECTORY_REQ")]
        no_rsp_on_DIRECTORY_REQ = 10,
        [Description("reserved for Computer rx_error: no rsp on CONNECT_REQ")]
        no_rsp_on_CONNECT_REQ = 12,
        [Description("reserved for Computer rx_error: no rsp on DISCONNECT_REQ")]
        no_rsp_on_DISCONNECT_REQ = 13,
        [Description("reserved for Computer rx_error: message lost")]
        message_lost = 14,
        [Description("reserved for Computer rx_error: invalid command")]
        invalid_command = 15,
        [Description("RS232 restart: MPB RX FIFO overflow")]
        RS232restart_MPB_RX_FIFO_overflow = 20,
        [Description("RS232 restart: unspecific RS232 card fatal error")]
        unspecific_RS232_card_fatal_error = 21,
    }

    /*-------------------------------------------------------------------------------------------*/
    /*------------------------SPI enums--------------------------------*/
    /*-------------------------------------------------------------------------------------------*/
    /*
(Numeric): SPI-Records:  ( see DOCPAC.CC - CONDEV INTERFACE sheme )
     SPI_NUMERIC      = 0x11,
     SPI_NU_FIXED     = 0x13,
     SPI_RANGE        = 0x18,
     SPI_ALARM_LIMITS = 0x03,
     SPI_RT_UNIT      = 0x23, see DOCPAC.CC - RT_UNIT's
     SPI_UNIT         = 0x1C, see DOCPAC.CC - NOW_UNIT's
     SPI_NRM_UNIT     = 0x2F, see DOCPAC.CC - NOW_UNIT's
     SPI_ABS_TIME_STAMP = 0x01,
     SPI_CALIBR_PARAM   = 0x0B,
     (SPI_CALIBR_PARAM is the same as SPI_RANGE)
     */
    public enum SPIRecordID : byte
    {
        SPI_ABS_TIME_STAMP = 1,
        SPI_ALARM_LIMITS = 3,
        /// <summary>
        /// The comment above says calibration records share the range layout, but the parser does
        /// not decode them.
        /// </summary>
        SPI_CALIBR_PARAM = 11,
        SPI_CW_FIXED = 0x0C,
        SPI_GAIN_OFFSET = 0x0F,
        SPI_NUMERIC = 17,
        SPI_NUMERIC_STRING = 18,
        SPI_NU_FIXED = 19,
        SPI_RANGE = 24,
        SPI_UNIT = 28,
        SPI_WS_FIXED = 0x1D,
        SPI_RT_UNIT = 35,
        SPI_ENUM = 42,
        SPI_NRM_UNIT = 47,
        SPI_CDD_NU_FIXED = 0x80,  /* Cardio device driver numeric */
        SPI_CDD_SET_FIXED = 0x81,  /* Settings device driver */
        SPI_CDD_DEV_NAME_FIXED = 0x82,  /* device name            */
        SPI_CDD_TRANSPARENT_FIXED = 0x83,  /* transparent device info*/
        SPI_CDD_SYNC = 0x84,  /* hearbeat progress      */
        SPI_CDD_EMPTY_MSG = 0xFF   /* for testing only       */
    }
    /* these parameter ids are naked to synchronize with the Primos
    parameter structure; consequently there are gaps in the numbering sequence */

    public enum SpiChannelIds : ushort
    {
        CHA_AWRR = 0x8000,
        CHA_BeatDetect = 0x8001,   // ??see AP, Probe !!
        CHA_CO2 = 0x8002,   // Capnostat FDA !!
        CHA_CuffPress = 0x8003,
        CHA_ETCO2 = 0x8004,   // Capnostat FDA, Implementation !!
        CHA_EarlySyst = 0x8005,
        CHA_Ecg = 0x8006,
        CHA_FIO2 = 0x8007,   // Capnostat FDA !!
        CHA_General = 0x8008,
        CHA_HeartRate = 0x8009,   // ??see AP, Probe !!
        CHA_IMCO2 = 0x800A,   // Capnostat FDA, Implementation !!
        CHA_OxygenSatur = 0x800B,   // ??see AP, Probe !!
        CHA_Pleth = 0x800C,   // ??see AP, Probe !!
        CHA_Press = 0x800D,
        CHA_PressNum = 0x800E,
        CHA_Pulse = 0x800F,
        CHA_PulseRate = 0x8010,   // ??see AP, Probe !!
        CHA_RelativePerf = 0x8011,   // ??see AP, Probe !!
        CHA_RespDetect = 0x8012,   // ??see AP, Probe !!
        CHA_Temp = 0x8013,
        CHA_CardiacOutput = 0x8014,   // plac.
        CHA_Resp = 0x8015,
        CHA_St = 0x8016,
        CHA_Fenveza = 0x8017,
        CHA_TcpO2 = 0x8018,
        CHA_TcpCO2 = 0x8019,
        CHA_SiteTime = 0x801A,
        CHA_Arrhy = 0x8020,
        CHA_Overview = 0x8021,
        CHA_AutoAlDsp = 0x8022,
        CHA_EctSta = 0x8023,
        CHA_RhySta = 0x8024,
        CHA_Vpb = 0x8025,
        CHA_SdnText = 0x8026,
        CHA_SdnTime = 0x8027,
        CHA_Text = 0x8029,
        CHA_Config = 0x802A,
        CHA_Device = 0x802B,
        CHA_Fast = 0x802C,
        CHA_Slow = 0x802D,
        CHA_Control = 0x802E,   // for MECSIG
        CHA_Scan = 0x802F,
        CHA_Sort = 0x8030,
        CHA_Async = 0x8031,
        CHA_Sync = 0x8032,
        CHA_Test = 0x8033,
        CHA_AlRes = 0x8034,
        CHA_AlStat = 0x8035,
        CHA_AlText = 0x8036,
        CHA_InText = 0x8037,
        CHA_NumEnh = 0x8038,
        CHA_NurseRelay = 0x8039,
        CHA_RemSil = 0x803A,
        CHA_ToHil = 0x803B,
        CHA_ToFields = 0x803C,
        CHA_MhiKeys = 0x803D,
        CHA_MipWave = 0x803E,
        CHA_MipNum = 0x803F,
        CHA_RemSus = 0x8040,
        CHA_VCP = 0x8048,
        CHA_LVT = 0x8049,
        CHA_RVT = 0x804A,
        CHA_DBQ = 0x804B,
        CHA_Etm = 0x804C,
        CHA_Etb = 0x804D,
        CHA_UpcCalc = 0x804E,
        CHA_Ead1 = 0x804F,
        CHA_Eph = 0x8051,
        CHA_Edb = 0x8052,
        CHA_Eda = 0x8053,
        CHA_Ehc = 0x8054,   //Health Age Index
        CHA_Eup = 0x8055,   //Ultra-Phease Episodes 
        CHA_Eca = 0x8056,   //Cardial age
        CHA_Edq = 0x8057,   //Quality of sleep
        CHA_Edt = 0x8058,   //Total Sleep Time
        CHA_Recorder = 0x805C,
        CHA_Delayed = 0x805D,
        CHA_Realtime = 0x805E,
        CHA_Recording = 0x805F,
        CHA_DateTime = 0x8066,
        CHA_Settings = 0x8067,
        CHA_Stored = 0x8070,
        CHA_InopCtl = 0x807A,
        CHA_InopRd = 0x807B,
        CHA_Gbn1 = 0x82A0,
        CHA_Gbn2 = 0x82A1,
        CHA_Gbn3 = 0x82A2,
        CHA_Gbn4 = 0x82A3,
        CHA_Gbn5 = 0x82A4,
        CHA_Gbn6 = 0x82A5,
        CHA_Gbn7 = 0x82A6,
        CHA_Gbn8 = 0x82A7,
        CHA_Gbn9 = 0x82A8,
        CHA_Gbn10 = 0x82A9,
        CHA_Gbn11 = 0x82AA,
        CHA_Gbn12 = 0x82AB,
        CHA_NoGbn = 0x82AC,
        CHA_DelayAssign = 0x82AD,
        CHA_DelayDeassign = 0x82AE,
        CHA_Unspec = 0xBFFF    /* internal use for signal calculation */
    };
}
