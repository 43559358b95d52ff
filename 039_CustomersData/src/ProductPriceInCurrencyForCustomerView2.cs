/*
 * Holds one row of a per-customer price list in one currency, as a change-tracked entity object.
 * The nine required columns, all part of the entity key, are set through guarded setters. Two
 * optional non-key columns, Units and OneTimeUnitPrice, are written without a guard. Price is a
 * double here rather than a decimal, so it follows floating-point equality. There is no computed
 * display property. Every setter brackets its write with change notifications to the base class.
 * An object context that holds the instance can then record the modification.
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
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="ProductPriceInCurrencyForCustomerView2")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ProductPriceInCurrencyForCustomerView2 : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ProductPriceInCurrencyForCustomerView2 object.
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
        public static ProductPriceInCurrencyForCustomerView2 CreateProductPriceInCurrencyForCustomerView2(global::System.Guid productId, global::System.String productName, global::System.String productCode, global::System.Guid productTypeId, global::System.Boolean active, global::System.Guid customerId, global::System.String currencyCode, global::System.Int32 currencyId, global::System.Double price)
        {
            // Creates a detached instance and routes each required value through its setter. Units
            // and OneTimeUnitPrice are not parameters and remain null until set. The string fields
            // start null and key setters act only on a changed value. So passing null for a string
            // argument leaves that field null, and SetValidValue's null check is never reached.
            ProductPriceInCurrencyForCustomerView2 productPriceInCurrencyForCustomerView2 = new ProductPriceInCurrencyForCustomerView2();
            productPriceInCurrencyForCustomerView2.ProductId = productId;
            productPriceInCurrencyForCustomerView2.ProductName = productName;
            productPriceInCurrencyForCustomerView2.ProductCode = productCode;
            productPriceInCurrencyForCustomerView2.ProductTypeId = productTypeId;
            productPriceInCurrencyForCustomerView2.Active = active;
            productPriceInCurrencyForCustomerView2.CustomerId = customerId;
            productPriceInCurrencyForCustomerView2.CurrencyCode = currencyCode;
            productPriceInCurrencyForCustomerView2.CurrencyId = currencyId;
            productPriceInCurrencyForCustomerView2.Price = price;
            return productPriceInCurrencyForCustomerView2;
        }

        #endregion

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
                // Key setters return without notifying when the value is unchanged. This avoids a
                // changing/changed pair for an assignment that alters nothing.
                if (_ProductId != value)
                {
                    // The object context reads the old value at the changing call and marks the
                    // property modified at the changed call. Keep the field write between the two
                    // calls, or tracking will miss it.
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
                    // The false argument marks the column non-nullable. A null that differs from
                    // the stored name makes SetValidValue throw a ConstraintException, and nothing
                    // is written.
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
                // No equality guard for this optional column. Re-assigning the same count, or
                // null, still raises both notifications, and null is stored as-is.
                ReportPropertyChanging("Units");
                _Units = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Units");
            }
        }
        private Nullable<global::System.Int32> _Units;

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
                // Ordinal, case-sensitive inequality decides whether the code changed. Two codes
                // differing only in case count as different.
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
                // An int compare. The same id assigned again is a no-op.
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
        public global::System.Double Price
        {
            get
            {
                return _Price;
            }
            set
            {
                // Double inequality has two edge cases. NaN never equals itself, so assigning NaN
                // over NaN still notifies and writes. 0.0 and -0.0 compare equal, so switching the
                // sign of zero is skipped and the old sign is kept.
                if (_Price != value)
                {
                    ReportPropertyChanging("Price");
                    // For a double, SetValidValue has no range or null rule to apply, so the value
                    // is stored as given.
                    _Price = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Price");
                }
            }
        }
        private global::System.Double _Price;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> OneTimeUnitPrice
        {
            get
            {
                return _OneTimeUnitPrice;
            }
            set
            {
                // Optional and non-key, so there is no guard. Every assignment, including null or
                // the current value, raises the notifications and replaces the field.
                ReportPropertyChanging("OneTimeUnitPrice");
                _OneTimeUnitPrice = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OneTimeUnitPrice");
            }
        }
        private Nullable<global::System.Double> _OneTimeUnitPrice;
    }
}
