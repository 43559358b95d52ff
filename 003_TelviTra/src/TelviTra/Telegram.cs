/*
 * One-byte telegram codes. Pocket-to-amplifier commands lie in 0x30 to 0x7E, amplifier messages
 * lie in 0x81 to 0xA4, and the dummy codes are 0x7F and 0xFE. Matching pocket and amplifier codes
 * share a name suffix but sit at no fixed offset from each other, so one cannot be computed from
 * the other.
 */
using System.Linq;

namespace TelviTra
{
    public enum Telegram : byte
    {
        /// <summary>
        /// default(Telegram) and zero-filled structs such as LEDstate also read as this value.
        /// </summary>
        Unknown = 0x00,         // For Error handling or not set a telegram type
        /*******************************************************************************      
        * telegrams from Pocket to Amp
        * this telegrams initiate an action in the amplifier
        ******************************************************************************/
        TEL_P_STOP_SAMPLING = 0x30,
        TEL_P_START_SAMPLING = 0x31,
        TEL_P_INTERRUPT_DATA_TRANSFERE = 0x34,  // for data transfer, also to ask amp
        TEL_P_RESTART_DATA_TRANSFERE = 0x35,
        WLAN_CONFIG = 0x36,
        TEL_P_GET_RECORD_STATE = 0x37,
        TEL_P_IMP = 0x38,
        TEL_P_PHOTO = 0x39,
        TEL_P_STOP_HTTP_SERVER = 0x3A,
        TEL_P_SET_A_TIME = 0x3B,
        TEL_P_START_ALARM = 0x3C,
        TEL_P_DEACT_WLAN = 0x3D,
        TEL_P_MASTER_SLAVE = 0x3E,
        TEL_P_CHANNEL_SELECT = 0x3F,
        TEL_P_LED_TEST = 0x40,
        TEL_P_SET_LED = 0x41,
        TEL_P_SET_LED_1_8 = 0x42,
        TEL_P_SET_LED_9_16 = 0x43,
        TEL_P_SET_LED_17_22 = 0x44,
        TEL_P_SET_CFG_BUF_1 = 0x45,
        TEL_P_SET_CFG_BUF_2 = 0x46,
        TEL_P_SET_CFG_BUF_3 = 0x47,
        TEL_P_GET_CFG_BUF_1 = 0x48,
        TEL_P_GET_CFG_BUF_2 = 0x49,
        TEL_P_GET_CFG_BUF_3 = 0x4A,
        TEL_P_CH22_TO_DC = 0x60,
        TEL_P_RECORD_WAVE = 0x70,
        TEL_P_WAVE = 0x71,
        TEL_P_WAVE_READY = 0x72,
        TEL_P_PLAY_WAVE = 0x74,
        TEL_P_SEND_WAVE = 0x75,
        TEL_P_GET_DIR = 0x76,
        TEL_P_SET_TIME = 0x77,
        TEL_P_GET_TIME = 0x78,
        /// <summary>
        /// The reply with the same name is TEL_A_GET_STATUS at 0x8B, 0x12 higher, while other pairs
        /// differ by other amounts, such as 0x3E to 0x95.
        /// </summary>
        TEL_P_GET_STATUS = 0x79,
        TEL_P_SOFT_RESET = 0x7A,
        TEL_P_CLEAR_RECORD_STATE = 0x7B,
        TEL_P_CONTINUE_DATA_TRANSFERE = 0x7C,// for data transfer, also to ask amp
        /// <summary>
        /// Pairs by name with TEL_A_GET_STATUS_EX at 0xA2.
        /// </summary>
        TEL_P_GET_STATUS_EX = 0x7D,
        TEL_P_POWER_DOWN = 0x7E,
        /*******************************************************************************      
        * telegrams from Amp to Pocket
        * this telegrams appear normally without previoues telegrams from pocket
        ******************************************************************************/
        TEL_A_STARTUP = 0x89,
        TEL_A_SHUTDOWN = 0x8A,
        /// <summary>
        /// Declared among the amplifier telegrams, yet 0x7F lies directly after the pocket range,
        /// which ends at 0x7E.
        /// </summary>
        TEL_P_DUMMY = 0x7F,
        TEL_A_INTERRUPT_DATA_TRANSFERE = 0x87,
        TEL_A_INTERRUPT_DATA_TRANSFERE_X = 0x88,
        TEL_A_RESTART_DATA_TRANSFERE = 0x8E,
        TEL_A_RESTART_READY = 0x8F,
        TEL_A_GET_RECORD_STATE = 0x85,
        TEL_A_IMP = 0x8D,
        TEL_A_PHOTO = 0x90,
        TEL_A_STOP_HTTP_SERVER = 0x91,
        TEL_A_SET_A_TIME = 0x92,
        TEL_A_START_ALARM = 0x93,
        TEL_A_DEACT_WLAN = 0x94,
        TEL_A_MASTER_SLAVE = 0x95,
        TEL_A_CHANNEL_SELECT = 0x96,
        TEL_A_LED_TEST = 0x97,
        TEL_A_SET_LED = 0x98,
        TEL_A_SET_LED_1_8 = 0x99,
        TEL_A_SET_LED_9_16 = 0x9A,
        TEL_A_SET_LED_17_22 = 0x9B,
        TEL_A_SET_CFG_BUF_1 = 0x9C,
        TEL_A_SET_CFG_BUF_2 = 0x9D,
        TEL_A_SET_CFG_BUF_3 = 0x9E,
        TEL_A_GET_CFG_BUF_1 = 0x9F,
        TEL_A_GET_CFG_BUF_2 = 0xA0,
        TEL_A_GET_CFG_BUF_3 = 0xA1,
        TEL_A_CH22_TO_DC = 0xA4,
        /// <summary>
        /// Amplifier codes are not declared in numeric order: 0x81 to 0x84 and 0x86 appear here
        /// after 0xA4, so search by value and not by position.
        /// </summary>
        TEL_A_WAVE_STARTED = 0x83,
        TEL_A_WAVE = 0x81,
        TEL_A_WAVE_READY = 0x82, 
        TEL_A_DIR = 0x84,
        TEL_A_GET_TIME = 0x86,
        TEL_A_GET_STATUS = 0x8B,
        TEL_A_CONTINUE_DATA_TRANSFERE = 0x8C,// for data transfer
        TEL_A_GET_STATUS_EX = 0xA2,
        /// <summary>
        /// 0xFE sits far above the other amplifier codes, which end at 0xA4.
        /// </summary>
        TEL_A_DUMMY = 0xfe,
    };
}
