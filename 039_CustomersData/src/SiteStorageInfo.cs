/*
 * Data contract that reports one site's Guid, total size and thumbprint. Each property carries
 * DataMember, so all three are serialized.
 */
namespace Customers.Data
{
    using global::System;

    [global::System.Runtime.Serialization.DataContract]
    public class SiteStorageInfo
    {
        #region Properties and fields.

        #region DataMembers.

        [global::System.Runtime.Serialization.DataMember]
        public Guid SiteId { get; set; }

        /// <summary>
        /// Declared as long, so sizes beyond int.MaxValue still fit.
        /// </summary>
        [global::System.Runtime.Serialization.DataMember]
        public long TotalSizeMb { get; set; }

        [global::System.Runtime.Serialization.DataMember]
        public string Thumbprint { get; set; }

        #endregion DataMembers.

        #endregion Properties and fields.
    }
}
