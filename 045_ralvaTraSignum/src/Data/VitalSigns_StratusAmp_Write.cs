/*
 * Serializable message carrying a serial port number and a byte buffer to write, identified by the
 * write Guid from InfoTypes; only the two DataMember properties enter the data contract.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;
using VitalSignsCommon;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class VitalSigns_StratusAmp_Write : IInfoBase
    {
        public Guid InfoType
        {
            get { return InfoTypes.VitalSigns_StratusAmp_Write; }
        }

        public string UniqueId
        {
            get { return ""; }
        }

        [DataMember]
        public int SerialIOport { get; set; }

        [DataMember]
        public byte[] WriteBuffer { get; set; }
    }
}
