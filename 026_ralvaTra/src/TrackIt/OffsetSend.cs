/*
 * Defines eight-byte command frames that share one layout and differ only in the command value in
 * byte 5. Byte 6 carries a parameter offset by 0x20. OngoingsOffsetSend is a fixed frame whose
 * parameter is 1. Each of the other classes adds its constructor argument to 0x20 in an array
 * owned by that instance, and Packet returns that same array rather than a copy. Changes a caller
 * makes to the returned array therefore show up in later reads from the same object.
 */
namespace TrackIt
{
    public static class OngoingsOffsetSend
    {
        public static byte[] Packet = new byte[] { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x26, 0x21, 0x0D };
    }

    public class NumberOngoingsSend
    {
        /// <summary>
        /// The field initializer gives each instance its own array, so one constructor's addition
        /// never leaks into another object.
        /// </summary>
        private byte[] _packet = { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x25, 0x20, 0x0D };
        public NumberOngoingsSend(byte number)
        {
            // For example, number 5 makes byte 6 equal to 0x20 + 5 = 0x25.
            _packet[6] += number;
        }
        public byte[] Packet
        {
            get
            {
                return _packet;
            }
        }
    }

    /// <summary>
    /// Same pattern with command 0x21; data 2 yields byte 6 = 0x22.
    /// </summary>
    public class AcquireSend
    {
        private byte[] _packet = { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x21, 0x20, 0x0D };
        public AcquireSend(byte data)
        {
            _packet[6] += data;
        }
        public byte[] Packet
        {
            get
            {
                return _packet;
            }
        }
    }

    /// <summary>
    /// Same pattern with command 0x32.
    /// </summary>
    public class HeadboxSend
    {
        private byte[] _packet = { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x32, 0x20, 0x0D };
        public HeadboxSend(byte data)
        {
            _packet[6] += data;
        }
        public byte[] Packet
        {
            get
            {
                return _packet;
            }
        }
    }

    /// <summary>
    /// Same pattern with command 0x24.
    /// </summary>
    public class RecordOnOffSend
    {
        private byte[] _packet = { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x24, 0x20, 0x0D };
        public RecordOnOffSend(byte data)
        {
            _packet[6] += data;
        }
        public byte[] Packet
        {
            get
            {
                return _packet;
            }
        }
    }

    /// <summary>
    /// Same pattern with command 0x27.
    /// </summary>
    public class ImpedanceSend
    {
        private byte[] _packet = { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x27, 0x20, 0x0D };
        public ImpedanceSend(byte data)
        {
            _packet[6] += data;
        }
        public byte[] Packet
        {
            get
            {
                return _packet;
            }
        }
    }

    /// <summary>
    /// Same pattern with command 0x28.
    /// </summary>
    public class CalibrationSend
    {
        private byte[] _packet = { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x28, 0x20, 0x0D };
        public CalibrationSend(byte data)
        {
            _packet[6] += data;
        }
        public byte[] Packet
        {
            get
            {
                return _packet;
            }
        }
    }
}
