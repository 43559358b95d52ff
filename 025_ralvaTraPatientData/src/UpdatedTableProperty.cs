/*
 * Holds four required values as an Entity Framework entity: a 64-bit Id that alone forms the key,
 * a Guid, a timestamp and a non-null string. CreateUpdatedTableProperty sets all four through
 * their setters, and each setter brackets its assignment with ReportPropertyChanging and
 * ReportPropertyChanged for change tracking.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// As in TaskView, IsReference=true keeps object identity when the entity is serialized with
    /// the data contract serializer.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="UpdatedTableProperty")]
    [DataContractAttribute(IsReference=true)]
    public class UpdatedTableProperty : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new UpdatedTableProperty object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="uniqeId">Initial value of the UniqeId property.</param>
        /// <param name="updateTimeStamp">Initial value of the UpdateTimeStamp property.</param>
        /// <param name="propertiesChanged">Initial value of the PropertiesChanged property.</param>
        public static UpdatedTableProperty CreateUpdatedTableProperty(global::System.Int64 id, global::System.Guid uniqeId, global::System.DateTime updateTimeStamp, global::System.String propertiesChanged)
        {
            // All four properties are non-nullable, so the factory takes each one.
            // PropertiesChanged must be non-null or SetValidValue rejects it.
            UpdatedTableProperty updatedTableProperty = new UpdatedTableProperty();
            updatedTableProperty.Id = id;
            updatedTableProperty.UniqeId = uniqeId;
            updatedTableProperty.UpdateTimeStamp = updateTimeStamp;
            updatedTableProperty.PropertiesChanged = propertiesChanged;
            return updatedTableProperty;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// Id is the only key property, unlike TaskView's seven-part key, so entity identity
        /// depends on this value alone.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Only the Id setter skips unchanged values. The three other setters report a
                // change on every assignment, even when the value is the same.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Int64 _Id;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UniqeId
        {
            get
            {
                return _UniqeId;
            }
            set
            {
                ReportPropertyChanging("UniqeId");
                _UniqeId = StructuralObject.SetValidValue(value, "UniqeId");
                ReportPropertyChanged("UniqeId");
            }
        }
        private global::System.Guid _UniqeId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime UpdateTimeStamp
        {
            get
            {
                return _UpdateTimeStamp;
            }
            set
            {
                ReportPropertyChanging("UpdateTimeStamp");
                // The timestamp is stored as given, with no conversion to local or universal time.
                _UpdateTimeStamp = StructuralObject.SetValidValue(value, "UpdateTimeStamp");
                ReportPropertyChanged("UpdateTimeStamp");
            }
        }
        private global::System.DateTime _UpdateTimeStamp;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String PropertiesChanged
        {
            get
            {
                return _PropertiesChanged;
            }
            set
            {
                ReportPropertyChanging("PropertiesChanged");
                // The false flag marks PropertiesChanged as non-nullable, matching
                // IsNullable=false. An empty string still passes, since only null is excluded.
                _PropertiesChanged = StructuralObject.SetValidValue(value, false, "PropertiesChanged");
                ReportPropertyChanged("PropertiesChanged");
            }
        }
        private global::System.String _PropertiesChanged;

        #endregion
    
    }
}
