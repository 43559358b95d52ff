/*
 * Serializable record that pairs an info type Guid with that info's raw bytes and an up-to-date
 * flag.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class ConfigInfo
    {
        [DataMember]
        public Guid InfoType { get; set; }

        [DataMember]
        public byte[] Info { get; set; }

        [DataMember]
        public bool IsUpToDate { get; set; }
    }
}
