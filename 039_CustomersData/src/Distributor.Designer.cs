namespace Customers.Data {
    using global::System;
    using global::System.ComponentModel;
    using global::System.Data.Objects;
    using global::System.Data.Objects.DataClasses;
    using global::System.Xml.Serialization;
    using global::System.Runtime.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="Distributor")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Distributor : EntityObject {
        /// <summary>
        /// Create a new Distributor object.
        /// </summary>
        /// <param name="distributorId">Initial value of the DistributorId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="address">Initial value of the Address property.</param>
        /// <param name="region">Initial value of the Region property.</param>
        /// <param name="currencyId">Initial value of the CurrencyId property.</param>
        public static Distributor CreateDistributor(global::System.Guid distributorId, global::System.String name, global::System.String address, global::System.String region, global::System.Int32 currencyId) {
            Distributor distributor = new Distributor();
            distributor.DistributorId = distributorId;
            distributor.Name = name;
            distributor.Address = address;
            distributor.Region = region;
            distributor.CurrencyId = currencyId;
            return distributor;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid DistributorId {
            get {
                return this._DistributorId;
            }
            set {
                if ((this._DistributorId != value)) {
                    this.DistributorIdChanging(value);
                    this.ReportPropertyChanging("DistributorId");
                    this._DistributorId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("DistributorId");
                    this.DistributorIdChanged();
                }
            }
        }
        private global::System.Guid _DistributorId;
        partial void DistributorIdChanging(global::System.Guid value);
        partial void DistributorIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name {
            get {
                return this._Name;
            }
            set {
                this.OnNameChanging(value);
                this.ReportPropertyChanging("Name");
                this._Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
                this.OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Address {
            get {
                return this._Address;
            }
            set {
                this.OnAddressChanging(value);
                this.ReportPropertyChanging("Address");
                this._Address = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Address");
                this.OnAddressChanged();
            }
        }
        private global::System.String _Address;
        partial void OnAddressChanging(global::System.String value);
        partial void OnAddressChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Region {
            get {
                return this._Region;
            }
            set {
                this.OnRegionChanging(value);
                this.ReportPropertyChanging("Region");
                this._Region = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Region");
                this.OnRegionChanged();
            }
        }
        private global::System.String _Region;
        partial void OnRegionChanging(global::System.String value);
        partial void OnRegionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] Logo {
            get
            {
                return StructuralObject.GetValidValue(this._Logo);
            }
            set
            {
                this.OnLogoChanging(value);
                this.ReportPropertyChanging("Logo");
                this._Logo = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Logo");
                this.OnLogoChanged();
            }
        }
        private global::System.Byte[] _Logo;
        partial void OnLogoChanging(global::System.Byte[] value);
        partial void OnLogoChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 CurrencyId {
            get {
                return this._CurrencyId;
            }
            set {
                this.OnCurrencyIdChanging(value);
                this.ReportPropertyChanging("CurrencyId");
                this._CurrencyId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CurrencyId");
                this.OnCurrencyIdChanged();
            }
        }
        private global::System.Int32 _CurrencyId;
        partial void OnCurrencyIdChanging(global::System.Int32 value);
        partial void OnCurrencyIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Customer_Distributor", "Customer")]
        public EntityCollection<Customer> Customers {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Customer>("FENVEZACustomersModel.FK_Customer_Distributor", "Customer");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Customer>("FENVEZACustomersModel.FK_Customer_Distributor", "Customer", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Person_Distributor", "Person")]
        public EntityCollection<Person> People {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Person>("FENVEZACustomersModel.FK_Person_Distributor", "Person");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Person>("FENVEZACustomersModel.FK_Person_Distributor", "Person", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Distributor_Currency", "Currency")]
        public Currency Currency {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Currency>("FENVEZACustomersModel.FK_Distributor_Currency", "Currency").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Currency>("FENVEZACustomersModel.FK_Distributor_Currency", "Currency").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Currency> CurrencyReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Currency>("FENVEZACustomersModel.FK_Distributor_Currency", "Currency");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Currency>("FENVEZACustomersModel.FK_Distributor_Currency", "Currency", value);
                }
            }
        }
    }
}
