namespace Customers.Data {
    using global::System;
    using global::System.Data.Objects;
    using global::System.Data.Objects.DataClasses;
    using global::System.Xml.Serialization;
    using global::System.Runtime.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="CustomerSystemDistributorView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CustomerSystemDistributorView : EntityObject {
        /// <summary>
        /// Create a new CustomerSystemDistributorView object.
        /// </summary>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="currentVersion">Initial value of the CurrentVersion property.</param>
        /// <param name="installDate">Initial value of the InstallDate property.</param>
        /// <param name="distributorId">Initial value of the DistributorId property.</param>
        /// <param name="customerId">Initial value of the CustomerId property.</param>
        /// <param name="address">Initial value of the Address property.</param>
        /// <param name="discountLevel">Initial value of the DiscountLevel property.</param>
        public static CustomerSystemDistributorView CreateCustomerSystemDistributorView(global::System.String name, global::System.String currentVersion, global::System.DateTime installDate, global::System.Guid distributorId, global::System.Guid customerId, global::System.String address, global::System.Double discountLevel) {
            CustomerSystemDistributorView customerSystemDistributorView = new CustomerSystemDistributorView();
            customerSystemDistributorView.Name = name;
            customerSystemDistributorView.CurrentVersion = currentVersion;
            customerSystemDistributorView.InstallDate = installDate;
            customerSystemDistributorView.DistributorId = distributorId;
            customerSystemDistributorView.CustomerId = customerId;
            customerSystemDistributorView.Address = address;
            customerSystemDistributorView.DiscountLevel = discountLevel;
            return customerSystemDistributorView;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name {
            get {
                return this._Name;
            }
            set {
                if ((this._Name != value)) {
                    this.OnNameChanging(value);
                    this.ReportPropertyChanging("Name");
                    this._Name = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("Name");
                    this.OnNameChanged();
                }
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> CurrentMonthUsage {
            get {
                return this._CurrentMonthUsage;
            }
            set {
                this.OnCurrentMonthUsageChanging(value);
                this.ReportPropertyChanging("CurrentMonthUsage");
                this._CurrentMonthUsage = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CurrentMonthUsage");
                this.OnCurrentMonthUsageChanged();
            }
        }
        private Nullable<global::System.Int32> _CurrentMonthUsage;
        partial void OnCurrentMonthUsageChanging(Nullable<global::System.Int32> value);
        partial void OnCurrentMonthUsageChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String CurrentVersion {
            get {
                return this._CurrentVersion;
            }
            set {
                if ((this._CurrentVersion != value)) {
                    this.OnCurrentVersionChanging(value);
                    this.ReportPropertyChanging("CurrentVersion");
                    this._CurrentVersion = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("CurrentVersion");
                    this.OnCurrentVersionChanged();
                }
            }
        }
        private global::System.String _CurrentVersion;
        partial void OnCurrentVersionChanging(global::System.String value);
        partial void OnCurrentVersionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime InstallDate {
            get {
                return this._InstallDate;
            }
            set {
                if ((this._InstallDate != value)) {
                    this.OnInstallDateChanging(value);
                    this.ReportPropertyChanging("InstallDate");
                    this._InstallDate = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("InstallDate");
                    this.OnInstallDateChanged();
                }
            }
        }
        private global::System.DateTime _InstallDate;
        partial void OnInstallDateChanging(global::System.DateTime value);
        partial void OnInstallDateChanged();
        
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
                    this.OnDistributorIdChanging(value);
                    this.ReportPropertyChanging("DistributorId");
                    this._DistributorId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("DistributorId");
                    this.OnDistributorIdChanged();
                }
            }
        }
        private global::System.Guid _DistributorId;
        partial void OnDistributorIdChanging(global::System.Guid value);
        partial void OnDistributorIdChanged();
        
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
                    this.OnCustomerIdChanging(value);
                    this.ReportPropertyChanging("CustomerId");
                    this._CustomerId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("CustomerId");
                    this.OnCustomerIdChanged();
                }
            }
        }
        private global::System.Guid _CustomerId;
        partial void OnCustomerIdChanging(global::System.Guid value);
        partial void OnCustomerIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Address {
            get {
                return this._Address;
            }
            set {
                if ((this._Address != value)) {
                    this.OnAddressChanging(value);
                    this.ReportPropertyChanging("Address");
                    this._Address = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("Address");
                    this.OnAddressChanged();
                }
            }
        }
        private global::System.String _Address;
        partial void OnAddressChanging(global::System.String value);
        partial void OnAddressChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double DiscountLevel {
            get {
                return this._DiscountLevel;
            }
            set {
                if ((this._DiscountLevel != value)) {
                    this.OnDiscountLevelChanging(value);
                    this.ReportPropertyChanging("DiscountLevel");
                    this._DiscountLevel = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("DiscountLevel");
                    this.OnDiscountLevelChanged();
                }
            }
        }
        private global::System.Double _DiscountLevel;
        partial void OnDiscountLevelChanging(global::System.Double value);
        partial void OnDiscountLevelChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> CurrentMonthLastUpdated {
            get {
                return this._CurrentMonthLastUpdated;
            }
            set {
                this.OnCurrentMonthLastUpdatedChanging(value);
                this.ReportPropertyChanging("CurrentMonthLastUpdated");
                this._CurrentMonthLastUpdated = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CurrentMonthLastUpdated");
                this.OnCurrentMonthLastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _CurrentMonthLastUpdated;
        partial void OnCurrentMonthLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnCurrentMonthLastUpdatedChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> CurrentYearLastUpdated {
            get {
                return this._CurrentYearLastUpdated;
            }
            set {
                this.OnCurrentYearLastUpdatedChanging(value);
                this.ReportPropertyChanging("CurrentYearLastUpdated");
                this._CurrentYearLastUpdated = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CurrentYearLastUpdated");
                this.OnCurrentYearLastUpdatedChanged();
            }
        }
        private Nullable<global::System.Int32> _CurrentYearLastUpdated;
        partial void OnCurrentYearLastUpdatedChanging(Nullable<global::System.Int32> value);
        partial void OnCurrentYearLastUpdatedChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String DistributorName {
            get {
                return this._DistributorName;
            }
            set {
                this.OnDistributorNameChanging(value);
                this.ReportPropertyChanging("DistributorName");
                this._DistributorName = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("DistributorName");
                this.OnDistributorNameChanged();
            }
        }
        private global::System.String _DistributorName;
        partial void OnDistributorNameChanging(global::System.String value);
        partial void OnDistributorNameChanged();
    }
}
