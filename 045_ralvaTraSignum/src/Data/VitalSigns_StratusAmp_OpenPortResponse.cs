/*
 * Serializable message pairing a serial port number with a Boolean result, identified by the
 * open-port-response Guid from InfoTypes; InfoType and UniqueId are fixed getters outside the data
 * contract.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class VitalSigns_StratusAmp_OpenPortResponse : IInfoBase
    {
        public Guid InfoType
        {
            get { return InfoTypes.VitalSigns_StratusAmp_OpenPortResponse; }
        }

        public string UniqueId
        {
            get { return ""; }
        }

        [DataMember]
        public int SerialIOport { get; set; }

        [DataMember]
        public Boolean OpenPortResponse { get; set; }
    }
}
