/*
 * Holds one product type as a change-tracked entity object. It is keyed by ProductTypeId and
 * carries a required name. Setters report each change to the base class so an attached object
 * context can track it.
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
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="ProductType")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ProductType : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ProductType object.
        /// </summary>
        /// <param name="productTypeId">Initial value of the ProductTypeId property.</param>
        /// <param name="productTypeName">Initial value of the ProductTypeName property.</param>
        public static ProductType CreateProductType(global::System.Guid productTypeId, global::System.String productTypeName)
        {
            // The key setter skips unchanged values. The name setter always runs, so a null
            // productTypeName throws here.
            ProductType productType = new ProductType();
            productType.ProductTypeId = productTypeId;
            productType.ProductTypeName = productTypeName;
            return productType;
        }

        #endregion

        #region Scalar Properties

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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ProductTypeName
        {
            get
            {
                return _ProductTypeName;
            }
            set
            {
                // No equality guard. SetValidValue with false throws a ConstraintException for
                // null, so every null assignment fails, including the first one from the factory.
                // A non-null value is reported even when it equals the current name.
                ReportPropertyChanging("ProductTypeName");
                _ProductTypeName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ProductTypeName");
            }
        }
        private global::System.String _ProductTypeName;

        #endregion
    }
}
