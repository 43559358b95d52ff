/*
 * Eight-byte frame with the same layout as the OffsetSend classes, using command 0x2D and adding
 * its constructor value to byte 6.
 */
namespace TrackIt
{
    public class TrackitOffSend
    {
        private byte[] _packet = { 0x1C, 0x20, 0x20, 0x77, 0x20, 0x2D, 0x20, 0x0D };
        public TrackitOffSend(byte data)
        {
            _packet[6] += data;
        }
        /// <summary>
        /// Returns the instance's own array rather than a copy.
        /// </summary>
        public byte[] Packet
        {
            get
            {
                return _packet;
            }
        }
    }
}
