using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadoc comments were found for this Entity object.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="DataBase")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DataBase : EntityObject
    {
        /// <summary>
        /// Create a new DataBase object.
        /// </summary>
        /// <param name="version">Initial value of Version.</param>
        /// <param name="databaseName">Initial value of DatabaseName.</param>
        /// <param name="lastChanged">Initial value of LastChanged.</param>
        public static DataBase CreateDataBase(global::System.String version, global::System.String databaseName, global::System.DateTime lastChanged)
        {
            // Assigns through the property setters, so each value passes SetValidValue and a null
            // string throws here instead of at save time.
            return new DataBase
            {
                Version = version,
                DatabaseName = databaseName,
                LastChanged = lastChanged
            };
        }

    #region Primitive Properties
    
        private global::System.String _Version;
        /// <summary>
        /// No Metadoc comments were found for this property.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable = false, EntityKeyProperty = true)]
        [DataMemberAttribute()]
        public global::System.String Version
        {
            get
            {
                return _Version;
            }
            set
            {
                // Skips the change notifications when the value is unchanged, so an equal
                // assignment does not mark the entity as modified.
                if (_Version != value)
                {
                    // ReportPropertyChanging must come before the field is written and
                    // ReportPropertyChanged after it, so change tracking sees the old and the new
                    // value in order.
                    ReportPropertyChanging("Version");
                    // The false argument marks the property as not nullable; a null version throws
                    // instead of being stored.
                    _Version = StructuralObject.SetValidValue(value, false, "Version");
                    ReportPropertyChanged("Version");
                }
            }
        }
    
        private global::System.String _DatabaseName;
        /// <summary>
        /// No Metadoc comments were found for this property.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable = false, EntityKeyProperty = true)]
        [DataMemberAttribute()]
        public global::System.String DatabaseName
        {
            get
            {
                return _DatabaseName;
            }
            set
            {
                if (_DatabaseName != value)
                {
                    ReportPropertyChanging("DatabaseName");
                    _DatabaseName = StructuralObject.SetValidValue(value, false, "DatabaseName");
                    ReportPropertyChanged("DatabaseName");
                }
            }
        }
    
        /// <summary>
        /// Together with Version and DatabaseName this forms the entity key, so changing any of the
        /// three on a tracked entity changes its identity.
        /// </summary>
        private global::System.DateTime _LastChanged;
        /// <summary>
        /// No Metadoc comments were found for this property.
        /// </summary>
        [EdmScalarPropertyAttribute(IsNullable = false, EntityKeyProperty = true)]
        [DataMemberAttribute()]
        public global::System.DateTime LastChanged
        {
            get
            {
                return _LastChanged;
            }
            set
            {
                if (_LastChanged != value)
                {
                    ReportPropertyChanging("LastChanged");
                    _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
                    ReportPropertyChanged("LastChanged");
                }
            }
        }

    #endregion

    
    }
}
