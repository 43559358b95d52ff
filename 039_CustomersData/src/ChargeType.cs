/*
 * Entity Framework entity for one charge-type row, keyed by ChargeTypeId and holding a name.
 * OrderChargeType reads the id back as a ChargeTypes enum value. CreateChargeType fills both
 * columns through the property setters. Each setter wraps its store between ReportPropertyChanging
 * and ReportPropertyChanged so that an object context tracking the entity records the edit.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;

    #region ChargeType

    /// <summary>
    /// ChargeType
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="ChargeType")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ChargeType : EntityObject
    {
        #region Public properties

        /// <summary>
        /// Order charge type.
        /// </summary>
        public ChargeTypes OrderChargeType
        {
            // A plain cast with no range check, so an id with no matching ChargeTypes member still
            // comes back as an enum value holding that number.
            get { return (ChargeTypes)ChargeTypeId; }
        }

        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new ChargeType object.
        /// </summary>
        /// <param name="chargeTypeId">Initial value of ChargeTypeId.</param>
        /// <param name="chargeTypeName">Initial value of ChargeTypeName.</param>
        public static ChargeType CreateChargeType(int chargeTypeId, global::System.String chargeTypeName)
        {
            // The object initializer goes through the public setters, so both change notifications
            // fire even on a new object.
            return new ChargeType { ChargeTypeId = chargeTypeId, ChargeTypeName = chargeTypeName };
        }

        #endregion

        #region Primitive Properties

        private int _ChargeTypeId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int ChargeTypeId
        {
            get { return _ChargeTypeId; }
            set
            {
                // The key setter only reports and stores when the value actually differs, so
                // assigning the same id is a no-op.
                if (_ChargeTypeId != value)
                {
                    this.ReportPropertyChanging("ChargeTypeId");
                    _ChargeTypeId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("ChargeTypeId");
                }
            }
        }

        private string _ChargeTypeName;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ChargeTypeName
        {
            get { return _ChargeTypeName; }
            set
            {
                this.ReportPropertyChanging("ChargeTypeName");
                // Unlike the key, this setter reports on every assignment, even an unchanged one;
                // passing false to SetValidValue makes a null name throw instead of being stored.
                _ChargeTypeName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ChargeTypeName");
            }
        }

        #endregion
    }

    #endregion
}
