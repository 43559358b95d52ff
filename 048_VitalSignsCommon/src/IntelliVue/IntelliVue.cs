/*
 * Enumerations of the numeric codes that MDS_Comms reads from and writes to the monitor. Each
 * enum's underlying type matches the width of its field on the wire: byte for the session header
 * and ushort for the 16-bit codes. Raw values read from a message are cast into these enums, and
 * enum values are cast back to int before being written big-endian.
 */
namespace IntelliVue
{
    // Codes of the Philips IntelliVue Data Export protocol (MIB/RS232) as used by MDS_Data.

    public enum SessionHeaderType : byte
    {
        /// <summary>
        /// FN begins the fixed release request and CN begins the association request. RF, AB and DN
        /// are the replies that _ProcessMessage treats as the end of an association. AC is only
        /// logged there.
        /// </summary>
        FN_SPDU_SI = 0x09,      // release request
        DN_SPDU_SI = 0x0A,      // released
        RF_SPDU_SI = 0x0C,      // refuse
        CN_SPDU_SI = 0x0D,      // association request
        AC_SPDU_SI = 0x0E,      // association accepted
        AB_SPDU_SI = 0x19       // abort
    }

    public enum RemoteOperationHeader : ushort
    {
        RO_NONE = 0,
        /// <summary>
        /// _ProcessMessage handles RORS and ROLRS alike, so each part of a linked result is parsed
        /// on its own as it arrives. ROER only has its error logged and passed to the state object.
        /// </summary>
        ROIV_APDU = 1,          // invoke
        RORS_APDU = 2,          // result
        ROER_APDU = 3,          // error
        ROLRS_APDU = 5          // linked result
    }

    public enum RemoteOperationLinkedResult : byte
    {
        RORLS_NONE = 0,
        RORLS_FIRST = 1,
        RORLS_NOT_FIRST_NOT_LAST = 2,
        RORLS_LAST = 3
    }

    public enum Commands : ushort
    {
        CMD_EVENT_REPORT = 0,
        CMD_CONFIRMED_EVENT_REPORT = 1,
        CMD_GET = 3,
        CMD_SET = 4,
        CMD_CONFIRMED_SET = 5,
        CMD_CONFIRMED_ACTION = 7,
        CMD_NONE = 0xFFFF
    }

    public enum RemoteOpErrors : ushort
    {
        NO_SUCH_OBJECT_CLASS = 0,
        NO_SUCH_OBJECT_INSTANCE = 1,
        ACCESS_DENIED = 2,
        GET_LIST_ERROR = 7,
        SET_LIST_ERROR = 8,
        NO_SUCH_ACTION = 9,
        PROCESSING_FAILURE = 10,
        INVALID_ARGUMENT_VALUE = 15,
        INVALID_SCOPE = 16,
        INVALID_OBJECT_INSTANCE = 17,
        NONE = 0xFFFF
    }

    public enum ObjectClasses : ushort
    {
        /// <summary>
        /// Object classes sit here beside action and notification codes because the code compares
        /// all of them with values from ReadObjectClass. NOM_MOC_VMO_METRIC_NU selects numeric
        /// polls, NOM_NOTI_MDS_CREAT marks the MDS create event, and NOM_ACT_POLL_MDIB_DATA_EXT
        /// marks the extended poll.
        /// </summary>
        NOM_MOC_VMO_METRIC_NU = 6,
        NOM_MOC_VMO_METRIC_SA_RT = 9,
        NOM_MOC_VMS_MDS = 33,
        NOM_MOC_VMO_AL_MON = 54,
        NOM_ACT_POLL_MDIB_DATA = 3094,
        NOM_NOTI_MDS_CREAT = 3334,
        NOM_ACT_POLL_MDIB_DATA_EXT = 61755
    }

    public enum PartitionIDs : ushort
    {
        /// <summary>
        /// NOM_PART_OBJ is the partition named in each extended poll request.
        /// </summary>
        NOM_PART_OBJ = 1,
        NOM_PART_SCADA = 2,
        NOM_PART_EVT = 3,
        NOM_PART_DIM = 4,
        NOM_PART_PGRP = 6,
        NOM_PART_INFRASTRUCT = 8
    }

    public enum AttributeIDs : ushort
    {
        /// <summary>
        /// Only the two poll priority list attributes are written, in a confirmed set. The two
        /// numeric observed-value attributes are parsed from poll results, and any other attribute
        /// is skipped by its length field.
        /// </summary>
        NOM_ATTR_ID_LABEL = 0x0924,
        NOM_ATTR_ID_PROD_SPECN = 0x092D,
        NOM_ATTR_NU_CMPD_VAL_OBS = 0x094B,
        NOM_ATTR_NU_VAL_OBS = 0x0950,
        NOM_ATTR_SA_SPECN = 0x096D,
        NOM_ATTR_SA_VAL_OBS = 0x096E,
        NOM_ATTR_SCALE_SPECN_I16 = 0x096F,
        NOM_ATTR_SYS_TYPE = 0x0986,
        NOM_ATTR_TIME_PD_SAMP = 0x098D,
        NOM_ATTR_TIME_STAMP_ABS = 0x0990,
        NOM_ATTR_GRP_METRIC_VAL_OBS = 0x0803,
        NOM_ATTR_POLL_NU_PRIO_LIST = 0xF239,
        NOM_ATTR_POLL_RTSA_PRIO_LIST = 0xF23A,
        NOM_ATTR_TIME_PD_POLL = 0xF13E
    }

    /// <summary>
    /// Physiological identifiers (SCADA partition), as carried in NU-/SA-ObservedValue.
    /// </summary>
    public enum AlertSource : ushort
    {
        /// <summary>
        /// Casting any ushort into this enum succeeds, so an identifier without a member stays a
        /// plain number. MDS_Helpers may then map it to SpiDataCode.NONE, and the value is dropped.
        /// </summary>
        NOM_ECG_ELEC_POTL_I = 0x0101,
        NOM_ECG_ELEC_POTL_II = 0x0102,
        NOM_ECG_ELEC_POTL_III = 0x013D,
        NOM_ECG_CARD_BEAT_RATE = 0x4182,
        NOM_PULS_RATE = 0x480A,
        NOM_PLETH_PULS_RATE = 0x4822,
        NOM_PRESS_BLD_NONINV_SYS = 0x4A05,
        NOM_PRESS_BLD_NONINV_DIA = 0x4A06,
        NOM_PRESS_BLD_NONINV_MEAN = 0x4A07,
        NOM_PRESS_BLD_ART_ABP = 0x4A14,
        NOM_PRESS_BLD_ART_ABP_SYS = 0x4A15,
        NOM_PRESS_BLD_ART_ABP_DIA = 0x4A16,
        NOM_PRESS_BLD_ART_ABP_MEAN = 0x4A17,
        NOM_PRESS_BLD_ART_PULM_SYS = 0x4A1D,
        NOM_PRESS_BLD_ART_PULM_DIA = 0x4A1E,
        NOM_PRESS_BLD_ART_PULM_MEAN = 0x4A1F,
        NOM_PRESS_BLD_ART_PULM_WEDGE = 0x4A24,
        NOM_PRESS_BLD_VEN_CENT = 0x4A44,
        NOM_PLETH = 0x4BB4,
        NOM_PULS_OXIM_SAT_O2 = 0x4BB8,
        NOM_RESP = 0x5000,
        NOM_RESP_RATE = 0x500A,
        NOM_AWAY_CO2 = 0x50AC,
        NOM_CO2_TCUT = 0x50CC,
        NOM_O2_TCUT = 0x50D0,
        NOM_FLOW_AWAY = 0x50D4,
        NOM_PRESS_AWAY = 0x50F0,
        NOM_PRESS_CEREB_PERF = 0x5804,
        NOM_PRESS_INTRA_CRAN_SYS = 0x5809,
        NOM_PRESS_INTRA_CRAN_DIA = 0x580A,
        NOM_PRESS_INTRA_CRAN_MEAN = 0x580B,
        NOM_TEMP_GEN_1 = 0xF0C7,
        NOM_TEMP_GEN_2 = 0xF0C8,
        NOM_PRESS_BLD_NONINV_PULS_RATE = 0xF0E5,
        NOM_PULS_OXIM_PULS_RATE_TELE = 0xF09D
    }

    public enum UnitCode : ushort
    {
        /// <summary>
        /// Read from each observed value and mapped by MdsUnitCodeToSpiUnitCode. Only the unit of
        /// the first value seen for a data code within one poll result is kept.
        /// </summary>
        NOM_DIM_DIMLESS = 512,
        NOM_DIM_PERCENT = 544,
        NOM_DIM_BEAT_PER_MIN = 2720,
        NOM_DIM_RESP_PER_MIN = 2784,
        NOM_DIM_MMHG = 3872,
        NOM_DIM_MILLI_VOLT = 4274
    }

    /// <summary>
    /// Flags, so several bits combine in one state word. The word is read per observed value and
    /// handed to SetSpiStatus.
    /// </summary>
    [System.Flags]
    public enum MeasurementState : ushort
    {
        MSMT_STATE_AL_INHIBITED = 0x0001,
        MSMT_STATE_IN_ALARM = 0x0002,
        DEMO_DATA = 0x0400,
        TEST_DATA = 0x0800,
        CALIBRATION_ONGOING = 0x1000,
        UNAVAILABLE = 0x2000,
        QUESTIONABLE = 0x4000,
        INVALID = 0x8000
    }
}
