/*
 * Links one product to one order as a change-tracked entity object. The link records the unit
 * price, quantity and currency for that line. ProductId and OrderId together form the entity key,
 * and their setters act only on a changed value. The other scalar setters always notify. The
 * Currency and Product navigation properties go through the relationship manager. Each is paired
 * with an EntityReference property that resolves the same relationship and role. Price is computed
 * from the unit price and quantity and is not stored.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.ComponentModel;
    using global::System.Data.EntityClient;
    using global::System.Data.Objects;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;
    using global::System.Xml.Serialization;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="ProductToOrder")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ProductToOrder : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ProductToOrder object.
        /// </summary>
        /// <param name="productId">Initial value of the ProductId property.</param>
        /// <param name="orderId">Initial value of the OrderId property.</param>
        /// <param name="productUnitPrice">Initial value of the ProductUnitPrice property.</param>
        /// <param name="currencyId">Initial value of the CurrencyId property.</param>
        /// <param name="quantity">Initial value of the Quantity property.</param>
        public static ProductToOrder CreateProductToOrder(global::System.Guid productId, global::System.Guid orderId, global::System.Decimal productUnitPrice, global::System.Int32 currencyId, global::System.Int32 quantity)
        {
            // Sets only scalar values. The Currency and Product navigation references stay empty
            // until assigned or loaded. CurrencyId is set as a plain column value here.
            ProductToOrder productToOrder = new ProductToOrder();
            productToOrder.ProductId = productId;
            productToOrder.OrderId = orderId;
            productToOrder.ProductUnitPrice = productUnitPrice;
            productToOrder.CurrencyId = currencyId;
            productToOrder.Quantity = quantity;
            return productToOrder;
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
                // Part of the two-column key. Unchanged assignments are skipped so they raise no
                // notifications.
                if (_ProductId != value)
                {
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
        public global::System.Guid OrderId
        {
            get
            {
                return _OrderId;
            }
            set
            {
                if (_OrderId != value)
                {
                    ReportPropertyChanging("OrderId");
                    _OrderId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OrderId");
                }
            }
        }
        private global::System.Guid _OrderId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Decimal ProductUnitPrice
        {
            get
            {
                return _ProductUnitPrice;
            }
            set
            {
                // Non-key setter without a guard. Assigning the current price still raises both
                // notifications around the write.
                ReportPropertyChanging("ProductUnitPrice");
                _ProductUnitPrice = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ProductUnitPrice");
            }
        }
        private global::System.Decimal _ProductUnitPrice;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 CurrencyId
        {
            get
            {
                return _CurrencyId;
            }
            set
            {
                // Like the other non-key scalars, this setter notifies on every assignment, even
                // when the id is the same.
                ReportPropertyChanging("CurrencyId");
                _CurrencyId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CurrencyId");
            }
        }
        private global::System.Int32 _CurrencyId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {
                ReportPropertyChanging("Quantity");
                _Quantity = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Quantity");
            }
        }
        private global::System.Int32 _Quantity;

        #endregion

        #region Navigation Properties ASP.NET

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_ProductToOrder_Currency", "Currency")]
        public Currency Currency
        {
            get
            {
                // Looks up the EntityReference for the currency relationship and returns its
                // Value. CurrencyReference resolves the same relationship name and role, so both
                // properties work on one reference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Currency>("FENVEZACustomersModel.FK_ProductToOrder_Currency", "Currency").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Currency>("FENVEZACustomersModel.FK_ProductToOrder_Currency", "Currency").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Currency> CurrencyReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Currency>("FENVEZACustomersModel.FK_ProductToOrder_Currency", "Currency");
            }
            set
            {
                // A null assignment is ignored, so this setter cannot clear the reference. A
                // non-null reference is handed to InitializeRelatedReference, which wires it in as
                // this entity's reference for the relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Currency>("FENVEZACustomersModel.FK_ProductToOrder_Currency", "Currency", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_ProductToOrder_Product", "Product")]
        public Product Product
        {
            get
            {
                // Same pattern as Currency, but for the product relationship. ProductReference
                // shares this reference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Product>("FENVEZACustomersModel.FK_ProductToOrder_Product", "Product").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Product>("FENVEZACustomersModel.FK_ProductToOrder_Product", "Product").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Product> ProductReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Product>("FENVEZACustomersModel.FK_ProductToOrder_Product", "Product");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Product>("FENVEZACustomersModel.FK_ProductToOrder_Product", "Product", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the price. Price is a function of unit price &amp; quantity.
        /// </summary>
        /// <value>
        /// The price.
        /// </value>
        public decimal Price {
            // The line total is recomputed from the two stored fields on each read. For example,
            // 12.50 × 3 gives 37.50, and a quantity of 0 gives 0. Decimal multiplication is always
            // checked, so a product beyond the decimal range throws an OverflowException. The
            // property has no mapping or DataMember attribute, so it is neither stored nor
            // serialized.
            get { return this.ProductUnitPrice * this.Quantity; }
        }
    }
}
