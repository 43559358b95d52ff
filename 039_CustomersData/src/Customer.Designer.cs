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
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="Customer")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Customer : EntityObject {
        /// <summary>
        /// Create a new Customer object.
        /// </summary>
        /// <param name="customerId">Initial value of the CustomerId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="address">Initial value of the Address property.</param>
        /// <param name="discountLevel">Initial value of the DiscountLevel property.</param>
        /// <param name="distributorId">Initial value of the DistributorId property.</param>
        public static Customer CreateCustomer(global::System.Guid customerId, global::System.String name, global::System.String address, global::System.Double discountLevel, global::System.Guid distributorId) {
            Customer customer = new Customer();
            customer.CustomerId = customerId;
            customer.Name = name;
            customer.Address = address;
            customer.DiscountLevel = discountLevel;
            customer.DistributorId = distributorId;
            return customer;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid CustomerId {
            get {
                return this._CustomerId;
            }
            set {
                if ((this._CustomerId != value)) {
                    this.CustomerIdChanging(value);
                    this.ReportPropertyChanging("CustomerId");
                    this._CustomerId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("CustomerId");
                    this.CustomerIdChanged();
                }
            }
        }
        private global::System.Guid _CustomerId;
        partial void CustomerIdChanging(global::System.Guid value);
        partial void CustomerIdChanged();
        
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
        public global::System.Double DiscountLevel {
            get {
                return this._DiscountLevel;
            }
            set {
                this.OnDiscountLevelChanging(value);
                this.ReportPropertyChanging("DiscountLevel");
                this._DiscountLevel = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DiscountLevel");
                this.OnDiscountLevelChanged();
            }
        }
        private global::System.Double _DiscountLevel;
        partial void OnDiscountLevelChanging(global::System.Double value);
        partial void OnDiscountLevelChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid DistributorId {
            get {
                return this._DistributorId;
            }
            set {
                this.OnDistributorIdChanging(value);
                this.ReportPropertyChanging("DistributorId");
                this._DistributorId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DistributorId");
                this.OnDistributorIdChanged();
            }
        }
        private global::System.Guid _DistributorId;
        partial void OnDistributorIdChanging(global::System.Guid value);
        partial void OnDistributorIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Billing {
            get {
                return this._Billing;
            }
            set {
                this.OnBillingChanging(value);
                this.ReportPropertyChanging("Billing");
                this._Billing = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Billing");
                this.OnBillingChanged();
            }
        }
        private Nullable<global::System.Boolean> _Billing;
        partial void OnBillingChanging(Nullable<global::System.Boolean> value);
        partial void OnBillingChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Customer_Distributor", "Distributor")]
        public Distributor Distributor {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Distributor>("FENVEZACustomersModel.FK_Customer_Distributor", "Distributor").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Distributor>("FENVEZACustomersModel.FK_Customer_Distributor", "Distributor").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Distributor> DistributorReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Distributor>("FENVEZACustomersModel.FK_Customer_Distributor", "Distributor");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Distributor>("FENVEZACustomersModel.FK_Customer_Distributor", "Distributor", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_System_Customer", "System")]
        public EntityCollection<global::Customers.Data.System> Systems {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::Customers.Data.System>("FENVEZACustomersModel.FK_System_Customer", "System");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::Customers.Data.System>("FENVEZACustomersModel.FK_System_Customer", "System", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Site_Customer", "Site")]
        public EntityCollection<Site> Sites {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Site>("FENVEZACustomersModel.FK_Site_Customer", "Site");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Site>("FENVEZACustomersModel.FK_Site_Customer", "Site", value);
                }
            }
        }
    }
}
