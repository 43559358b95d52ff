/*
 * Stores one configuration parameter row as an Entity Framework entity with a Guid key and a
 * required string Name and Value, and implements ICfgBase. The factory fills all three.
 * ParameterId skips its setter body when unchanged. Name and Value always run the Changing hook,
 * the change reports, the non-null check and the Changed hook.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="Parameter")]
    public partial class Parameter : EntityObject, ICfgBase
    {
        #region Factory Method
        /// <summary>
        /// Create a new Parameter object.
        /// </summary>
        /// <param name="parameterId">Initial value of the ParameterId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static Parameter CreateParameter(global::System.Guid parameterId, global::System.String name, global::System.String value)
        {
            // A fresh Parameter has Guid.Empty as its key and a null Name and Value until the
            // factory assigns them.
            Parameter parameter = new Parameter();
            parameter.ParameterId = parameterId;
            // Name and Value have no equality guard, so a null here reaches the non-null check and
            // the factory throws instead of returning a half-filled row.
            parameter.Name = name;
            parameter.Value = value;
            return parameter;
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ParameterId
        {
            get
            {
                return _ParameterId;
            }
            set
            {
                // Only a changed key runs the reporting sequence; assigning Guid.Empty to a new
                // instance does nothing.
                if (_ParameterId != value)
                {
                    OnParameterIdChanging(value);
                    ReportPropertyChanging("ParameterId");
                    _ParameterId = StructuralObject.SetValidValue(value, "ParameterId");
                    ReportPropertyChanged("ParameterId");
                    OnParameterIdChanged();
                }
            }
        }
        private global::System.Guid _ParameterId;
        partial void OnParameterIdChanging(global::System.Guid value);
        partial void OnParameterIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument makes null invalid; an empty string passes, since only null
                // is rejected.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // This runs on every assignment, even for an identical string, so the property is
                // always reported as changed.
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.String _Value;
        partial void OnValueChanging(global::System.String value);
        partial void OnValueChanged();

        #endregion

    
        /// <summary>
        /// A single parameter row is no settings object of its own; GlobalParameters is built from
        /// several rows by the config domain.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            // Code that handles ICfgBase items generically must leave Parameter out or expect this
            // exception, because no ISettingsInfo is ever returned here.
            throw new System.NotSupportedException();
        }
    }

}
