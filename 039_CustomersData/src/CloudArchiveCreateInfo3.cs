namespace Customers.Data
{
    using global::System;
    using global::System.Runtime.Serialization;
    using global::System.ServiceModel;
    using Toolbox.Utils;
    using Toolbox.Utils.AmazonServices;

    #region CloudArchiveCreateInfo3
    [DataContract]
    public class CloudArchiveCreateInfo3
    {
        [DataMember] public Guid SiteId { get; set; }
        [DataMember] public string SiteName { get; set; }
        [DataMember] public string Region { get; set; }
        /// <summary>
        /// When UseFenmerioAccount is false, Account, AccessKey and SecretKey carry the customer's
        /// own account and credentials for the given Region.
        /// </summary>
        [DataMember] public bool UseFenmerioAccount { get; set; }
        [DataMember] public string Account { get; set; }
        [DataMember] public string AccessKey { get; set; }
        [DataMember] public string SecretKey { get; set; }
    }
    #endregion
}
