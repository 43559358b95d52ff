namespace Customers.Data
{
    #region Entities
    
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="Site")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class Site : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Site object.
        /// </summary>
        /// <param name="siteId">Initial value of the SiteId property.</param>
        /// <param name="siteName">Initial value of the SiteName property.</param>
        /// <param name="createDate">Initial value of the CreateDate property.</param>
        /// <param name="systemId">Initial value of the SystemId property.</param>
        /// <param name="customerId">Initial value of the CustomerId property.</param>
        public static Site CreateSite(global::System.Guid siteId, global::System.String siteName, global::System.DateTime createDate, global::System.Guid systemId, global::System.Guid customerId)
        {
            Site site = new Site();
            site.SiteId = siteId;
            site.SiteName = siteName;
            site.CreateDate = createDate;
            site.SystemId = systemId;
            site.CustomerId = customerId;
            return site;
        }
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                if (_SiteId != value)
                {
                    this.ReportPropertyChanging("SiteId");
                    _SiteId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("SiteId");
                }
            }
        }
        private global::System.Guid _SiteId;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String SiteName
        {
            get
            {
                return _SiteName;
            }
            set
            {
                this.ReportPropertyChanging("SiteName");
                _SiteName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("SiteName");
            }
        }
        private global::System.String _SiteName;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime CreateDate
        {
            get
            {
                return _CreateDate;
            }
            set
            {
                this.ReportPropertyChanging("CreateDate");
                _CreateDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CreateDate");
            }
        }
        private global::System.DateTime _CreateDate;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SystemId
        {
            get
            {
                return _SystemId;
            }
            set
            {
                this.ReportPropertyChanging("SystemId");
                _SystemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SystemId");
            }
        }
        private global::System.Guid _SystemId;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid CustomerId
        {
            get
            {
                return _CustomerId;
            }
            set
            {
                this.ReportPropertyChanging("CustomerId");
                _CustomerId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CustomerId");
            }
        }
        private global::System.Guid _CustomerId;

        #region Navigation Properties
    
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Site_Customer", "Customer")]
        public Customer Customer
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("FENVEZACustomersModel.FK_Site_Customer", "Customer").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("FENVEZACustomersModel.FK_Site_Customer", "Customer").Value = value;
            }
        }
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Customer> CustomerReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("FENVEZACustomersModel.FK_Site_Customer", "Customer");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Customer>("FENVEZACustomersModel.FK_Site_Customer", "Customer", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Site_System", "System")]
        public System System
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<System>("FENVEZACustomersModel.FK_Site_System", "System").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<System>("FENVEZACustomersModel.FK_Site_System", "System").Value = value;
            }
        }
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<System> SystemReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<System>("FENVEZACustomersModel.FK_Site_System", "System");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<System>("FENVEZACustomersModel.FK_Site_System", "System", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Order_Site", "Order")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Order> Orders
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Order>("FENVEZACustomersModel.FK_Order_Site", "Order");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Order>("FENVEZACustomersModel.FK_Order_Site", "Order", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_SiteCloudArchiveInfo_Site", "SiteCloudArchiveInfo")]
        public global::System.Data.Objects.DataClasses.EntityCollection<SiteCloudArchiveInfo> SiteCloudArchiveInfoes
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SiteCloudArchiveInfo>("FENVEZACustomersModel.FK_SiteCloudArchiveInfo_Site", "SiteCloudArchiveInfo");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SiteCloudArchiveInfo>("FENVEZACustomersModel.FK_SiteCloudArchiveInfo_Site", "SiteCloudArchiveInfo", value);
                }
            }
        }

        #endregion

    }
    
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="SiteCloudArchiveInfo")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class SiteCloudArchiveInfo : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new SiteCloudArchiveInfo object.
        /// </summary>
        /// <param name="systemId">Initial value of the SystemId property.</param>
        /// <param name="siteId">Initial value of the SiteId property.</param>
        /// <param name="accessKey">Initial value of the AccessKey property.</param>
        /// <param name="secretAccessKey">Initial value of the SecretAccessKey property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="vaultId">Initial value of the VaultId property.</param>
        /// <param name="regionId">Initial value of the RegionId property.</param>
        /// <param name="isCustomerAccount">Initial value of the IsCustomerAccount property.</param>
        public static SiteCloudArchiveInfo CreateSiteCloudArchiveInfo(global::System.Guid systemId, global::System.Guid siteId, global::System.String accessKey, global::System.String secretAccessKey, global::System.String userId, global::System.String vaultId, global::System.String regionId, global::System.Boolean isCustomerAccount)
        {
            SiteCloudArchiveInfo siteCloudArchiveInfo = new SiteCloudArchiveInfo();
            siteCloudArchiveInfo.SystemId = systemId;
            siteCloudArchiveInfo.SiteId = siteId;
            siteCloudArchiveInfo.AccessKey = accessKey;
            siteCloudArchiveInfo.SecretAccessKey = secretAccessKey;
            siteCloudArchiveInfo.UserId = userId;
            siteCloudArchiveInfo.VaultId = vaultId;
            siteCloudArchiveInfo.RegionId = regionId;
            siteCloudArchiveInfo.IsCustomerAccount = isCustomerAccount;
            return siteCloudArchiveInfo;
        }
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SystemId
        {
            get
            {
                return _SystemId;
            }
            set
            {
                if (_SystemId != value)
                {
                    this.ReportPropertyChanging("SystemId");
                    _SystemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("SystemId");
                }
            }
        }
        private global::System.Guid _SystemId;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                if (_SiteId != value)
                {
                    this.ReportPropertyChanging("SiteId");
                    _SiteId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("SiteId");
                }
            }
        }
        private global::System.Guid _SiteId;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String AccessKey
        {
            get
            {
                return _AccessKey;
            }
            set
            {
                this.ReportPropertyChanging("AccessKey");
                _AccessKey = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("AccessKey");
            }
        }
        private global::System.String _AccessKey;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String SecretAccessKey
        {
            get
            {
                return _SecretAccessKey;
            }
            set
            {
                this.ReportPropertyChanging("SecretAccessKey");
                _SecretAccessKey = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("SecretAccessKey");
            }
        }
        private global::System.String _SecretAccessKey;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                this.ReportPropertyChanging("UserId");
                _UserId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserId");
            }
        }
        private global::System.String _UserId;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String VaultId
        {
            get
            {
                return _VaultId;
            }
            set
            {
                this.ReportPropertyChanging("VaultId");
                _VaultId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("VaultId");
            }
        }
        private global::System.String _VaultId;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String RegionId
        {
            get
            {
                return _RegionId;
            }
            set
            {
                this.ReportPropertyChanging("RegionId");
                _RegionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("RegionId");
            }
        }
        private global::System.String _RegionId;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String CreatedBy
        {
            get
            {
                return _CreatedBy;
            }
            set
            {
                this.ReportPropertyChanging("CreatedBy");
                _CreatedBy = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("CreatedBy");
            }
        }
        private global::System.String _CreatedBy;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean IsCustomerAccount
        {
            get
            {
                return _IsCustomerAccount;
            }
            set
            {
                this.ReportPropertyChanging("IsCustomerAccount");
                _IsCustomerAccount = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsCustomerAccount");
            }
        }
        private global::System.Boolean _IsCustomerAccount;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> CreatedDate
        {
            get
            {
                return _CreatedDate;
            }
            set
            {
                this.ReportPropertyChanging("CreatedDate");
                _CreatedDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CreatedDate");
            }
        }
        private global::System.Nullable<global::System.DateTime> _CreatedDate;
    }

    #endregion
    
}
