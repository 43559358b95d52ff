/*
 * Recording states stored as a signed byte, with zero or positive for normal states and a distinct
 * negative value from -1 to -8 for each failure cause.
 */
namespace TelviTra
{
    public enum TELLERA_RecordState : sbyte
    {
		SS_STOPPED              =  0,
        SS_STARTED              =  1,
        SS_RESTART              =  2,
        SS_TM_FINISHED          =  3,
        SS_ERROR                = -1,
        SS_BUFFER_OVERFLOW      = -2,
        SS_MAX_STORETIME_REACHED= -3,
        SS_SD_READ_ERROR        = -4,
        SS_SD_WRITE_ERROR       = -5,
        SS_BATTERY_EMPTY        = -6,
        SS_POWERSWITCH_OFF      = -7,
        SS_AQUISITION_ERROR     = -8
    }
}
