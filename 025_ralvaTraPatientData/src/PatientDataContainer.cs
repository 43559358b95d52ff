/*
 * Carries one serializable patient data payload as raw bytes, tagged with a type Guid and a
 * freshness flag.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class PatientDataContainer: IDisposable
    {
        [DataMember]
        public Guid PatientDataType { get; set; }

        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public bool IsUpToDate { get; set; }

        public void Dispose()
        {
            // Dispose only drops the reference, so Data reads as null afterwards; other properties
            // keep their values.
            Data = null;
        }
    }
}
