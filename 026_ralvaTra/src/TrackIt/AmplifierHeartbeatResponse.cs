/*
 * Wraps a heartbeat reply's bytes and reads them as a TrackitStatus starting at offset 0, with a
 * hex log string of three status bytes.
 */
using ralvaTra.Signum.Data;
using log4net;

namespace TrackIt
{
    public class AmplifierHeartbeatResponse : HeartbeatResponse
    {

        public TrackitStatus TrackitStatus
        {
            get
            {
                // A new TrackitStatus is parsed from Data on every read.
                return new TrackitStatus(Data, 0);
            }
        }

        public AmplifierHeartbeatResponse(byte[] status)
            : base(status)
        {

        }


        public override string ToString()
        {
            return "HACK: S1=0x" + ((byte)TrackitStatus.Status1).ToString("X2") + " S2=0x" + ((byte)TrackitStatus.Status2).ToString("X2") + " S3=0x" + ((byte)TrackitStatus.Status3).ToString("X2");
        }
    }
}
