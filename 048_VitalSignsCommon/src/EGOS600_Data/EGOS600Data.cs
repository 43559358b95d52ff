/*
 * Codes for EGOS600 states, one-byte message identifiers, the float layout of one channel, and
 * alarm bits.
 */
namespace EGOS600_Data
{
    /// <summary>
    /// The bits can be combined, but 3 has no name and, without [Flags], prints as 3.
    /// </summary>
    public enum EGOS600_AlarmStatus
    {
        Normal=0,
        LowTOI = 1 << 0,
        HighTOI = 1 << 1,
    }

    /// <summary>
    /// The five floats of one channel in a measuring message, in message order.
    /// </summary>
    public enum EGOS600_ChannelData
    {
        NIRS,
        STATUS,
        AMBIENT_LIGHT,
        COM_MODE_SIG,
        GROIN_LEVEL,
        Count
    }

    public enum EGOS600_State
    {
        Unknown,
        Standby,
        Starting,
        Measuring,
        Alarm,
        Stop,
    }


    /// <summary>
    /// The five message kinds use the consecutive bytes '!' to '&amp;' (0x21 to 0x26).
    /// </summary>
    public enum EGOS600_Message : byte
    {
        UnknownMessage = 0x00,
        StandbyMessage = (byte)'!',
        StartingMessage = (byte)'"',
        MeasuringMessage = (byte)'#',
        MarkMessage = (byte)'$',
        AlarmMessage = (byte)'%',
        StopMessage = (byte)'&',
        BadChecksum = 0xff,
    }
}
