/*
 * Maps a product, keyed by ProductId, to another product id held in OneTimeUnitsProductId, as a
 * change-tracked entity object. Scalar setters notify the base class so an attached object context
 * sees each change. The key setter ignores unchanged values. The Product navigation property and
 * ProductReference both resolve the same relationship name and role through the relationship
 * manager. They therefore read and write one shared reference.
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
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="ProductWithOneTimeUnitsProduct")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ProductWithOneTimeUnitsProduct : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ProductWithOneTimeUnitsProduct object.
        /// </summary>
        /// <param name="productId">Initial value of the ProductId property.</param>
        /// <param name="oneTimeUnitsProductId">Initial value of the OneTimeUnitsProductId property.</param>
        public static ProductWithOneTimeUnitsProduct CreateProductWithOneTimeUnitsProduct(global::System.Guid productId, global::System.Guid oneTimeUnitsProductId)
        {
            // Sets both ids through their setters. The Product reference is left empty until
            // assigned or loaded.
            ProductWithOneTimeUnitsProduct productWithOneTimeUnitsProduct = new ProductWithOneTimeUnitsProduct();
            productWithOneTimeUnitsProduct.ProductId = productId;
            productWithOneTimeUnitsProduct.OneTimeUnitsProductId = oneTimeUnitsProductId;
            return productWithOneTimeUnitsProduct;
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid OneTimeUnitsProductId
        {
            get
            {
                return _OneTimeUnitsProductId;
            }
            set
            {
                // Non-key, so there is no guard. Assigning the same id again still raises both
                // notifications. A Guid passes through SetValidValue unchanged.
                ReportPropertyChanging("OneTimeUnitsProductId");
                _OneTimeUnitsProductId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OneTimeUnitsProductId");
            }
        }
        private global::System.Guid _OneTimeUnitsProductId;

        #endregion

        #region Navigation Properties ASP.NET

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_ProductWithOneTimeUnitsProduct_Product", "Product")]
        public Product Product
        {
            get
            {
                // Returns the Value of the product reference for this relationship. Which of the
                // two ids backs the relationship is set by the model mapping, not by this class.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Product>("FENVEZACustomersModel.FK_ProductWithOneTimeUnitsProduct_Product", "Product").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Product>("FENVEZACustomersModel.FK_ProductWithOneTimeUnitsProduct_Product", "Product").Value = value;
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
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Product>("FENVEZACustomersModel.FK_ProductWithOneTimeUnitsProduct_Product", "Product");
            }
            set
            {
                // Null is ignored, so assigning null here neither clears nor replaces the existing
                // reference. A non-null reference is wired in through InitializeRelatedReference
                // under the same relationship name and role as the Product property.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Product>("FENVEZACustomersModel.FK_ProductWithOneTimeUnitsProduct_Product", "Product", value);
                }
            }
        }

        #endregion
    }
}
