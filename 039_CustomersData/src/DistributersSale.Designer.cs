namespace Customers.Data {
    using global::System;
    using global::System.Data.Objects;
    using global::System.Data.Objects.DataClasses;
    using global::System.Xml.Serialization;
    using global::System.Runtime.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="DistributersSale")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class DistributersSale : EntityObject {
        /// <summary>
        /// Create a new DistributersSale object.
        /// </summary>
        /// <param name="distributorName">Initial value of the DistributorName property.</param>
        /// <param name="distributorId">Initial value of the DistributorId property.</param>
        public static DistributersSale CreateDistributersSale(global::System.String distributorName, global::System.Guid distributorId) {
            DistributersSale distributersSale = new DistributersSale();
            distributersSale.DistributorName = distributorName;
            distributersSale.DistributorId = distributorId;
            return distributersSale;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String DistributorName {
            get {
                return this._DistributorName;
            }
            set {
                if ((this._DistributorName != value)) {
                    this.OnDistributorNameChanging(value);
                    this.ReportPropertyChanging("DistributorName");
                    this._DistributorName = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("DistributorName");
                    this.OnDistributorNameChanged();
                }
            }
        }
        private global::System.String _DistributorName;
        partial void OnDistributorNameChanging(global::System.String value);
        partial void OnDistributorNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Decimal> OrderTotal {
            get {
                return this._OrderTotal;
            }
            set {
                this.OnOrderTotalChanging(value);
                this.ReportPropertyChanging("OrderTotal");
                this._OrderTotal = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("OrderTotal");
                this.OnOrderTotalChanged();
            }
        }
        private Nullable<global::System.Decimal> _OrderTotal;
        partial void OnOrderTotalChanging(Nullable<global::System.Decimal> value);
        partial void OnOrderTotalChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> ProductsTotal {
            get {
                return this._ProductsTotal;
            }
            set {
                this.OnProductsTotalChanging(value);
                this.ReportPropertyChanging("ProductsTotal");
                this._ProductsTotal = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ProductsTotal");
                this.OnProductsTotalChanged();
            }
        }
        private Nullable<global::System.Int32> _ProductsTotal;
        partial void OnProductsTotalChanging(Nullable<global::System.Int32> value);
        partial void OnProductsTotalChanged();
        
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
    }
}
