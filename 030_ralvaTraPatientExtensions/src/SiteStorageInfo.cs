/*
 * Carries a site identifier and a total size for data-contract serialization, with both properties
 * marked as data members.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
    [DataContract]
    public class SiteStorageInfo
    {
        [DataMember]
        public Guid SiteId { get; set; }

        [DataMember]
        public Int64 TotalSizeMb { get; set; }
    }
}
