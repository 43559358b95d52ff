/*
 * Builds a fixed seven-byte read packet framed by SOP and EOP, with the constructor's argument
 * added to the byte at index 4.
 */
namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
    public class EDFSend
    {
        private byte[] _packet = new byte[] {
            Constants.SOP, Constants.ENC,
            Constants.ENC, 0x72, Constants.ENC, Constants.ENC,
            Constants.EOP};

        public EDFSend( byte data )
        {
            // DD - 96 is 100 - 96 = 4, so data 5 turns the 0x20 there into 0x25.
            _packet[Constants.DD - 96] += data;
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
