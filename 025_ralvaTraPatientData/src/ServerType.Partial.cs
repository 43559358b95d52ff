/*
 * Defines ServerType as an Entity Framework entity keyed by a Guid and carrying a required Name
 * string. Setters call partial hooks and report changes to the change tracker around each field
 * write. CreateServerType supplies both values, and a null name fails in the Name setter.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "ServerType")]
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public partial class ServerType : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ServerType object.
        /// </summary>
        /// <param name="serverTypeId">Initial value of the ServerTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static ServerType CreateServerType(System.Guid serverTypeId, string name)
        {
            // Plain assignments instead of an object initializer; the effect is the same, each
            // value passing through its setter and its hooks.
            ServerType serverType = new ServerType();
            serverType.ServerTypeId = serverTypeId;
            serverType.Name = name;
            return serverType;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid ServerTypeId
        {
            get
            {
                return _ServerTypeId;
            }
            set
            {
                // Equality guard: reassigning the same key raises no hooks or change reports.
                if (_ServerTypeId != value)
                {
                    OnServerTypeIdChanging(value);
                    ReportPropertyChanging("ServerTypeId");
                    _ServerTypeId = StructuralObject.SetValidValue(value, "ServerTypeId");
                    ReportPropertyChanged("ServerTypeId");
                    OnServerTypeIdChanged();
                }
            }
        }
        private System.Guid _ServerTypeId;
        partial void OnServerTypeIdChanging(System.Guid value);
        partial void OnServerTypeIdChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // Passing false as isNullable makes SetValidValue throw ConstraintException for
                // null: CreateServerType(id, null) throws here, after OnNameChanging and
                // ReportPropertyChanging have already run and before the field changes. An empty
                // string passes.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
        #endregion
    }
}
