/*
 * Numeric codes for product-spec fields, connection states, component ids and measurement labels.
 */
namespace MDS_Data
{
    public enum MDS_ProdSpecType
    {
          UNSPECIFIED = 0,
          SERIAL_NUMBER = 1,
          PART_NUMBER = 2,
          HW_REVISION = 3,
          SW_REVISION = 4,
          FW_REVISION = 5,
          PROTOCOL_REVISION = 6
    }

    public enum MDS_ConnectState
    {
        NotConnected,
        Connecting,
        Connected,
        DisconnectRequested,
        Disconnected,
        COMMS_Lost
    }

    /// <summary>
    /// The ids are multiples of 8, with a gap between 24 and 80. Any other value casts to an
    /// unnamed member.
    /// </summary>
    public enum MDS_ComponentId
    {
          ID_COMP_PRODUCT = 8,
          ID_COMP_CONFIG = 16,
          ID_COMP_BOOT = 24,
          ID_COMP_MAIN_BD = 80,
          ID_COMP_APPL_SW = 88
    }

    /// <summary>
    /// Several labels are written as offsets from 0x00024A04. For example, ART_ABP is 0x00024A04 +
    /// 0x10 = 0x00024A14, which is 150036, the same number SpiDataCode gives its
    /// NLS_NOM_PRESS_BLD_ART_ABP. Changing a value here does not change those decimal copies.
    /// </summary>
    public enum NuLabelId : uint
    {
        NLS_NOM_ECG_CARD_BEAT_RATE = 0x00024182,
        /// <summary>
        /// This is the only label with the top bit set. It fits because the enum is backed by uint.
        /// </summary>
        NLS_PRESS_NAMES_PULSE_FROM_ABP = 0x80035402,
        NLS_NOM_RESP_RATE = 0x0002500A,
        NLS_NOM_PRESS_BLD_NONINV = 0x00024A04,
        NLS_NOM_PRESS_BLD_ART_ABP = 0x00024A04 + 0x10,
        NLS_NOM_PULS_OXIM_SAT_O2 = 0x00024BB8,
        NLS_NOM_PRESS_BLD_ART_PULM = 0x00024A04 + 0x18,
        NLS_NOM_PRESS_INTRA_CRAN = 0x00025808,
        NLS_NOM_PRESS_BLD_ART_PULM_WEDGE = 0x00024A04 + 0x20,
        NLS_NOM_PRESS_CEREB_PERF = 0x00025804,
        NLS_NOM_TEMP_GEN_1 = 0x0002F0C7,
        NLS_NOM_TEMP_GEN_2 = 0x0002F0C8,
        NLS_NOM_O2_TCUT = 0x000250D0,
        NLS_NOM_CO2_TCUT = 0x000250CC,
        NLS_NOM_ECG_ELEC_POTL = 0x00020100,
        NLS_NOM_ECG_ELEC_POTL_I = 0x00020101,
        NLS_NOM_ECG_ELEC_POTL_II = 0x00020102,
        NLS_NOM_ECG_ELEC_POTL_III = 0x0002013D,
        NLS_NOM_ECG_ELEC_POTL_AVR = 0x0002013E,
        NLS_NOM_ECG_ELEC_POTL_AVL = 0x0002013F,
        NLS_NOM_ECG_ELEC_POTL_AVF = 0x00020140,
        NLS_NOM_ECG_ELEC_POTL_V1 = 0x00020103,
        NLS_NOM_ECG_ELEC_POTL_V2 = 0x00020104,
        NLS_NOM_ECG_ELEC_POTL_V3 = 0x00020105,
        NLS_NOM_ECG_ELEC_POTL_V4 = 0x00020106,
        NLS_NOM_ECG_ELEC_POTL_V5 = 0x00020107,
        NLS_NOM_ECG_ELEC_POTL_V6 = 0x00020108,
        NLS_NOM_PULS_OXIM_PLETH = 0x00024BB8 - 0x4,
        NLS_NOM_PRESS_BLD_ART = 0x00024A04 + 0x0C,
        NLS_NOM_PRESS_BLD_VEN_CENT = 0x00024A04 + 0x40,
        NLS_NOM_RESP = 0x00025000,
        NLS_NOM_AWAY_CO2 = 0x000250AC,
        NLS_NOM_PRESS_AWAY = 0x000250F0,
        NLS_NOM_FLOW_AWAY = 0x000250D4,
    }
}
