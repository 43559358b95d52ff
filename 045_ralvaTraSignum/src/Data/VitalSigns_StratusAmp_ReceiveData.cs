/*
 * Serializable message carrying received bytes for a serial port plus a sample counter;
 * SampleCounter is a public field rather than a property, but its DataMember attribute still puts
 * it in the contract.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class VitalSigns_StratusAmp_ReceiveData : IInfoBase
    {
        public Guid InfoType
        {
            get { return InfoTypes.VitalSigns_StratusAmp_ReceiveData; }
        }

        public string UniqueId
        {
            get { return ""; }
        }

        [DataMember]
        public int SerialIOport { get; set; }

        [DataMember]
        public byte[] ReceivedDataBuffer { get; set; }

        [DataMember]
        public UInt64 SampleCounter;
    }
}
