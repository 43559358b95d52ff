namespace Customers.Data
{
    using System;

    /// <summary>
    /// Storage size of a site, keyed by SiteId and thumbprint.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class SiteStorageInfo
    {
        #region Properties and fields.

        #region DataMembers.

        [System.Runtime.Serialization.DataMember]
        public Guid SiteId { get; set; }

        /// <summary>
        /// Size is counted in whole megabytes.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long TotalSizeMb { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Thumbprint { get; set; }

        #endregion DataMembers.

        #endregion Properties and fields.
    }
}
