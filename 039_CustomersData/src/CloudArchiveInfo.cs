/*
 * Data contracts that carry access key, secret key, region, vault and user name for a cloud
 * archive as public serialized fields. CloudArchiveInfo3 adds a site id.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Runtime.Serialization;
    using global::System.ServiceModel;
    using Toolbox.Utils;
    using Toolbox.Utils.AmazonServices;

    #region CloudArchiveInfo
    [DataContract]
    public class CloudArchiveInfo
    {
        [DataMember] public string accessKey;
        [DataMember] public string secretKey;
        [DataMember] public string region;
        [DataMember] public string vault;
        [DataMember] public string userName;

        /// <summary>
        /// Only vault and region are written, so the key fields never show up in this text.
        /// </summary>
        public override string ToString()
        {
            return "Vault: " + vault + ", region: " + region; 
        }
    }
    #endregion

    #region CloudArchiveInfo3
    [DataContract]
    public class CloudArchiveInfo3 : CloudArchiveInfo
    {
        [DataMember] public Guid SiteId;
        /// <summary>
        /// Prefixes the site id to the base text.
        /// </summary>
        public override string ToString()
        {
            return "SiteId: " + SiteId.ToString() + ", " + base.ToString();
        }
    }
    #endregion
}
