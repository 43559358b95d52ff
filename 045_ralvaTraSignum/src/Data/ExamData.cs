/*
 * Serializable block of raw exam bytes tagged with a Guid naming their type.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class ExamData
    {
        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public Guid Type { get; set; }
    }
}
