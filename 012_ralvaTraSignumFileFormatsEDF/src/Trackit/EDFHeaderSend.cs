/*
 * Turns header fields into TPU write packets: _GetTrimmedByteString makes each field fixed-width
 * ASCII, and the fields sit between a six-byte prefix and EOP. GetEDFHeader sends every header
 * field, while GetEDFPartHeader sends only the patient, the recording id and a file name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;

namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
    public class EDFHeaderSend : EDFHeader
    {
        protected static ILog slogger = LogManager.GetLogger(typeof(EDFHeaderSend));
        public EDFHeaderSend()
        {

        }

        public byte[] GetEDFPartHeader(string filename)
        {
            // The packet is 175 bytes in all: 6 prefix bytes, 80 + 80 + 8 field bytes, and EOP.
            var packet = new List<byte> { Constants.SOP, Constants.ENC, Constants.ENC, Constants.WD, 0x2F, 0x21 };
            packet.AddRange(_GetTrimmedByteString(_patient, EDF_HEADER_PATIENT_SIZE));
            packet.AddRange(_GetTrimmedByteString(_id, EDF_HEADER_ID_SIZE));
            packet.AddRange(_GetTrimmedByteString(filename, EDF_FILENAME_SIZE));
            packet.Add(Constants.EOP);
            var retVal = packet.ToArray();
            slogger.InfoFormat("Writing EDFPartHeader, size = {0}, bytes = {1}", packet.Count, ASCIIEncoding.ASCII.GetString(retVal));
            return retVal;
        }


        public byte[] GetEDFHeader( byte channels )
        {
            // SignalCount is overwritten so that the last field matches the channel byte. The
            // sixth byte is 0x20 plus channels, so 4 channels give 0x24. The full packet is 6 +
            // 256 + 1 = 263 bytes.
            SignalCount = channels.ToString();
            var packet = new List<byte>
         {
          Constants.SOP, Constants.ENC, Constants.ENC, Constants.WD, 0x21, (byte)(0x20 + channels)
         };
            packet.AddRange(_GetTrimmedByteString(_version, EDF_HEADER_VERSION_SIZE));
            packet.AddRange(_GetTrimmedByteString(_patient, EDF_HEADER_PATIENT_SIZE));
            packet.AddRange(_GetTrimmedByteString(_id, EDF_HEADER_ID_SIZE));
            packet.AddRange(_GetTrimmedByteString(_startdate, EDF_HEADER_STARTDATE_SIZE));
            packet.AddRange(_GetTrimmedByteString(_starttime, EDF_HEADER_STARTTIME_SIZE));
            packet.AddRange(_GetTrimmedByteString(_headersize, EDF_HEADER_HEADERSIZE_SIZE));
            packet.AddRange(_GetTrimmedByteString(_reserved, EDF_HEADER_RESERVED_SIZE));
            packet.AddRange(_GetTrimmedByteString(_datarecords, EDF_HEADER_DATARECORDS_SIZE));
            packet.AddRange(_GetTrimmedByteString(_duration, EDF_HEADER_DURATION_SIZE));
            packet.AddRange(_GetTrimmedByteString(_signalcount, EDF_HEADER_SIGNALCOUNT_SIZE));
            packet.Add(Constants.EOP);
            return packet.ToArray();
        }

        private byte[] _GetTrimmedByteString( string info, int maxLength )
        {
            // Every field comes out exactly maxLength bytes long, cut or padded with spaces: "0"
            // at length 8 becomes "0" plus seven spaces. A string that contains the checked marker
            // has its first byte replaced by 0xFF before sizing.
            var byteArray = Encoding.ASCII.GetBytes( info ).ToList();
            if(info.Contains("BIOSEMI"))
            {
                byteArray[0] = 0xff;
            }
            if( info.Length > maxLength )
            {
                return byteArray.GetRange( 0, maxLength ).ToArray();
            }
            byte[] newBytes = Encoding.ASCII.GetBytes( new string( ' ', maxLength - byteArray.Count ) );
            byteArray.AddRange( newBytes );
            return byteArray.ToArray();
        }

    }
}
