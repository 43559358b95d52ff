/*
 * Maps the cloud-archive record linked to one system, keyed by SystemId, with five required string
 * columns: AccessKey, SecretAccessKey, UserId, VaultId and RegionId. As in the System entity, each
 * setter wraps the field write between change-notification calls so the change tracker records
 * edits. Every column is non-nullable, so CreateSystemCloudArchiveInfo fills all of them, and a
 * null string for any of them throws.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Data.Objects.DataClasses;
    using global::System.Linq;
    using global::System.Xml.Serialization;
    using global::System.Runtime.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="SystemCloudArchiveInfo")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class SystemCloudArchiveInfo : EntityObject
    {
        /// <summary>
        /// Create a new SystemCloudArchiveInfo object.
        /// </summary>
        /// <param name="systemId">Initial value of the SystemId property.</param>
        /// <param name="accessKey">Initial value of the AccessKey property.</param>
        /// <param name="secretAccessKey">Initial value of the SecretAccessKey property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="vaultId">Initial value of the VaultId property.</param>
        /// <param name="regionId">Initial value of the RegionId property.</param>
        public static SystemCloudArchiveInfo CreateSystemCloudArchiveInfo(global::System.Guid systemId, string accessKey, string secretAccessKey, string userId, string vaultId, string regionId)
        {
            // Every column is required, so the factory sets all six; each goes through its setter,
            // where a null string is rejected.
            SystemCloudArchiveInfo systemCloudArchiveInfo = new SystemCloudArchiveInfo();
            systemCloudArchiveInfo.SystemId = systemId;
            systemCloudArchiveInfo.AccessKey = accessKey;
            systemCloudArchiveInfo.SecretAccessKey = secretAccessKey;
            systemCloudArchiveInfo.UserId = userId;
            systemCloudArchiveInfo.VaultId = vaultId;
            systemCloudArchiveInfo.RegionId = regionId;
            return systemCloudArchiveInfo;
        }
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SystemId
        {
            get
            {
                return _SystemId;
            }
            set
            {
                // Reports a change only when the key Guid actually differs; reassigning the same
                // value is a no-op.
                if (_SystemId != value)
                {
                    // Changing is reported before the write so the tracker sees the old key first.
                    ReportPropertyChanging("SystemId");
                    _SystemId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SystemId");
                }
            }
        }
        private global::System.Guid _SystemId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string AccessKey
        {
            get
            {
                return _AccessKey;
            }
            set
            {
                ReportPropertyChanging("AccessKey");
                // The false argument rejects null, matching IsNullable=false; this setter reports
                // a change even if the same string is assigned again.
                _AccessKey = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("AccessKey");
            }
        }
        private string _AccessKey;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string SecretAccessKey
        {
            get
            {
                return _SecretAccessKey;
            }
            set
            {
                ReportPropertyChanging("SecretAccessKey");
                // Same non-null rule as AccessKey; the value is stored and returned as given.
                _SecretAccessKey = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("SecretAccessKey");
            }
        }
        private string _SecretAccessKey;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                ReportPropertyChanging("UserId");
                // Required string; null throws from SetValidValue.
                _UserId = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("UserId");
            }
        }
        private string _UserId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string VaultId
        {
            get
            {
                return _VaultId;
            }
            set
            {
                ReportPropertyChanging("VaultId");
                // Required string; null throws from SetValidValue.
                _VaultId = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("VaultId");
            }
        }
        private string _VaultId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string RegionId
        {
            get
            {
                return _RegionId;
            }
            set
            {
                ReportPropertyChanging("RegionId");
                // Required string, like the other columns; null throws from SetValidValue.
                _RegionId = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("RegionId");
            }
        }
        private string _RegionId;

        #endregion

    }
}
