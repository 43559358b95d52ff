/*
 * Defines Server as an Entity Framework entity with a Guid key, a required ServerTypeId Guid and
 * an optional LicenseSchema string. Each setter calls a partial Changing hook and
 * ReportPropertyChanging before the field write, then ReportPropertyChanged and a partial Changed
 * hook after it, so the change tracker sees every assignment. CreateServer fills the two required
 * Guids through those setters.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "Server")]
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public partial class Server : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Server object.
        /// </summary>
        /// <param name="serverId">Initial value of the ServerId property.</param>
        /// <param name="serverTypeId">Initial value of the ServerTypeId property.</param>
        public static Server CreateServer(System.Guid serverId, System.Guid serverTypeId)
        {
            // Both Guids are assigned through the setters, so hooks and change events fire;
            // LicenseSchema starts null, which its IsNullable=true mapping allows.
            return new Server
                   {
                       ServerId = serverId, 
                       ServerTypeId = serverTypeId, 
                   };
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid ServerId
        {
            get
            {
                return _ServerId;
            }
            set
            {
                // Only the key setter compares before writing; assigning the current ServerId
                // again raises nothing.
                if (_ServerId != value)
                {
                    OnServerIdChanging(value);
                    ReportPropertyChanging("ServerId");
                    _ServerId = StructuralObject.SetValidValue(value, "ServerId");
                    ReportPropertyChanged("ServerId");
                    OnServerIdChanged();
                }
            }
        }
        private System.Guid _ServerId;
        partial void OnServerIdChanging(System.Guid value);
        partial void OnServerIdChanged();
    
        /// <summary>
        /// ServerTypeId is a plain Guid with no navigation property in this class, so nothing here
        /// checks that a matching row exists; it has no equality guard, so every assignment is
        /// reported.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public System.Guid ServerTypeId
        {
            get
            {
                return _ServerTypeId;
            }
            set
            {
                OnServerTypeIdChanging(value);
                ReportPropertyChanging("ServerTypeId");
                _ServerTypeId = StructuralObject.SetValidValue(value, "ServerTypeId");
                ReportPropertyChanged("ServerTypeId");
                OnServerTypeIdChanged();
            }
        }
        private global::System.Guid _ServerTypeId;
        partial void OnServerTypeIdChanging(global::System.Guid value);
        partial void OnServerTypeIdChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string LicenseSchema
        {
            get
            {
                return _LicenseSchema;
            }
            set
            {
                OnLicenseSchemaChanging(value);
                ReportPropertyChanging("LicenseSchema");
                // Passing true as isNullable lets null through; empty strings and long strings are
                // stored without checks here.
                _LicenseSchema = StructuralObject.SetValidValue(value, true, "LicenseSchema");
                ReportPropertyChanged("LicenseSchema");
                OnLicenseSchemaChanged();
            }
        }
        private string _LicenseSchema;
        partial void OnLicenseSchemaChanging(string value);
        partial void OnLicenseSchemaChanged();

        #endregion

    }
}
