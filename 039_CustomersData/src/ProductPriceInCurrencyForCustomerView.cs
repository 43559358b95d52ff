/*
 * Holds one row of a per-customer price list for a product in one currency, as a change-tracked
 * entity object. The factory fills the nine required columns through the property setters.
 * Together, those nine columns form the entity key. Each setter tells the base class before and
 * after it writes the backing field. That way, an object context holding the instance can track
 * the change. Units is the only optional, non-key column. PriceString is a read-only property that
 * is not mapped to a column. It combines ProductTypeId, CurrencyId and Price into display text.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Data.EntityClient;
    using global::System.Data.Objects;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;
    using global::System.Xml.Serialization;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="ProductPriceInCurrencyForCustomerView")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ProductPriceInCurrencyForCustomerView : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ProductPriceInCurrencyForCustomerView object.
        /// </summary>
        /// <param name="productId">Initial value of the ProductId property.</param>
        /// <param name="productName">Initial value of the ProductName property.</param>
        /// <param name="productCode">Initial value of the ProductCode property.</param>
        /// <param name="productTypeId">Initial value of the ProductTypeId property.</param>
        /// <param name="active">Initial value of the Active property.</param>
        /// <param name="customerId">Initial value of the CustomerId property.</param>
        /// <param name="currencyCode">Initial value of the CurrencyCode property.</param>
        /// <param name="currencyId">Initial value of the CurrencyId property.</param>
        /// <param name="price">Initial value of the Price property.</param>
        public static ProductPriceInCurrencyForCustomerView CreateProductPriceInCurrencyForCustomerView(global::System.Guid productId, global::System.String productName, global::System.String productCode, global::System.Guid productTypeId, global::System.Boolean active, global::System.Guid customerId, global::System.String currencyCode, global::System.Int32 currencyId, global::System.Decimal price)
        {
            // Builds a detached instance and assigns each required value through its public
            // setter, so the same null and change checks apply as for later writes. Units is not a
            // parameter and stays null. The string fields start null, and key setters only run
            // their body when the new value differs. So a null productName, productCode or
            // currencyCode leaves the field null without reaching the null check in SetValidValue.
            ProductPriceInCurrencyForCustomerView productPriceInCurrencyForCustomerView = new ProductPriceInCurrencyForCustomerView();
            productPriceInCurrencyForCustomerView.ProductId = productId;
            productPriceInCurrencyForCustomerView.ProductName = productName;
            productPriceInCurrencyForCustomerView.ProductCode = productCode;
            productPriceInCurrencyForCustomerView.ProductTypeId = productTypeId;
            productPriceInCurrencyForCustomerView.Active = active;
            productPriceInCurrencyForCustomerView.CustomerId = customerId;
            productPriceInCurrencyForCustomerView.CurrencyCode = currencyCode;
            productPriceInCurrencyForCustomerView.CurrencyId = currencyId;
            productPriceInCurrencyForCustomerView.Price = price;
            return productPriceInCurrencyForCustomerView;
        }

        #endregion

        #region Scalar Properties ASP.NET

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ProductId
        {
            get
            {
                return _ProductId;
            }
            set
            {
                // Key setters skip the notifications and the write when the value is unchanged.
                // Assigning the same ProductId again therefore leaves the tracked state untouched.
                if (_ProductId != value)
                {
                    // The changing/changed pair must bracket the write. The object context uses
                    // the first call to record the value before the change and the second to mark
                    // the property modified. Writing the field outside this pair would hide the
                    // change from tracking.
                    ReportPropertyChanging("ProductId");
                    _ProductId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ProductId");
                }
            }
        }
        private global::System.Guid _ProductId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (_ProductName != value)
                {
                    ReportPropertyChanging("ProductName");
                    // Passing false declares the column non-nullable. SetValidValue throws a
                    // ConstraintException for null instead of storing it, so the entity never
                    // holds a null name once a real change reaches this line.
                    _ProductName = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("ProductName");
                }
            }
        }
        private global::System.String _ProductName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ProductCode
        {
            get
            {
                return _ProductCode;
            }
            set
            {
                // String inequality here is ordinal and case-sensitive. A code differing only in
                // letter case counts as a change and is reported.
                if (_ProductCode != value)
                {
                    ReportPropertyChanging("ProductCode");
                    _ProductCode = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("ProductCode");
                }
            }
        }
        private global::System.String _ProductCode;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ProductTypeId
        {
            get
            {
                return _ProductTypeId;
            }
            set
            {
                if (_ProductTypeId != value)
                {
                    ReportPropertyChanging("ProductTypeId");
                    _ProductTypeId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ProductTypeId");
                }
            }
        }
        private global::System.Guid _ProductTypeId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Active
        {
            get
            {
                return _Active;
            }
            set
            {
                if (_Active != value)
                {
                    ReportPropertyChanging("Active");
                    _Active = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Active");
                }
            }
        }
        private global::System.Boolean _Active;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid CustomerId
        {
            get
            {
                return _CustomerId;
            }
            set
            {
                if (_CustomerId != value)
                {
                    ReportPropertyChanging("CustomerId");
                    _CustomerId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CustomerId");
                }
            }
        }
        private global::System.Guid _CustomerId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String CurrencyCode
        {
            get
            {
                return _CurrencyCode;
            }
            set
            {
                if (_CurrencyCode != value)
                {
                    ReportPropertyChanging("CurrencyCode");
                    _CurrencyCode = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("CurrencyCode");
                }
            }
        }
        private global::System.String _CurrencyCode;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 CurrencyId
        {
            get
            {
                return _CurrencyId;
            }
            set
            {
                if (_CurrencyId != value)
                {
                    ReportPropertyChanging("CurrencyId");
                    _CurrencyId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CurrencyId");
                }
            }
        }
        private global::System.Int32 _CurrencyId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Decimal Price
        {
            get
            {
                return _Price;
            }
            set
            {
                // Decimal equality ignores scale. With 1.0m stored, assigning 1.00m compares
                // equal, so the setter does nothing and the stored value keeps its original scale
                // of one digit.
                if (_Price != value)
                {
                    ReportPropertyChanging("Price");
                    _Price = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Price");
                }
            }
        }
        private global::System.Decimal _Price;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Units
        {
            get
            {
                return _Units;
            }
            set
            {
                // Units is neither a key nor required, so its setter has no equality guard.
                // Assigning the current value still raises both notifications. Null is accepted,
                // because the nullable overload of SetValidValue has no null rule.
                ReportPropertyChanging("Units");
                _Units = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Units");
            }
        }
        private Nullable<global::System.Int32> _Units;

        #endregion

        /// <summary>
        /// Has no EdmScalarProperty or DataMember attribute. It is never read from or written to
        /// the store, and it is left out when the data contract is serialized. It is recomputed
        /// from the current fields on every read, and each read creates a new Currency from
        /// CurrencyId.
        /// </summary>
        public string PriceString
        {
            get
            {
                // Only products whose type equals ProductTypes.MonthlyUnits get a suffix. For
                // those, the formatted amount F becomes "F per month". Every other type falls
                // through to the unsuffixed text below.
                if (this.ProductTypeId == Customers.Data.ProductTypes.MonthlyUnits)
                {
                    return string.Format("{0} per month", new Customers.Data.Currency(this.CurrencyId).GetFormattedCurrencyString(this.Price));
                }

                // Same formatting as the monthly branch but without the suffix. The Currency built
                // from CurrencyId alone decides how Price is rendered.
                return new Customers.Data.Currency(this.CurrencyId).GetFormattedCurrencyString(this.Price);
            }
        }
    }
}
