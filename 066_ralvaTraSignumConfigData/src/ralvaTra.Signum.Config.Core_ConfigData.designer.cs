namespace ralvaTra.Signum.Config.Data {
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    
    #region Contexts
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public partial class ConfigEntities : ObjectContext {
        
        #region Constructors
        
        /// <summary>
        /// Initializes a new ConfigEntities object using the connection string found in the 'ConfigEntities' section of the application configuration file.
        /// </summary>
        public ConfigEntities() : 
                base("name=ConfigEntities", "ConfigEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
            OnContextCreated();
        }
        
        /// <summary>
        /// Initialize a new ConfigEntities object.
        /// </summary>
        public ConfigEntities(string connectionString) : 
                base(connectionString, "ConfigEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
            OnContextCreated();
        }
        
        /// <summary>
        /// Initialize a new ConfigEntities object.
        /// </summary>
        public ConfigEntities(EntityConnection connection) : 
                base(connection, "ConfigEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
            OnContextCreated();
        }
        
        #endregion
        
        #region Partial Methods
        
        partial void OnContextCreated();
        
        #endregion

    }
    #endregion

    
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgMontage2UserGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgMontage2UserGroup : EntityObject {
        /// <summary>
        /// Create a new CfgMontage2UserGroup object.
        /// </summary>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static CfgMontage2UserGroup CreateCfgMontage2UserGroup(global::System.Guid montageId, global::System.Guid userGroupId) {
            CfgMontage2UserGroup cfgMontage2UserGroup = new CfgMontage2UserGroup();
            cfgMontage2UserGroup.MontageId = montageId;
            cfgMontage2UserGroup.UserGroupId = userGroupId;
            return cfgMontage2UserGroup;
        }
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid MontageId {
            get {
                return _MontageId;
            }
            set {
                if (_MontageId != value) {
                    OnMontageIdChanging(value);
                    ReportPropertyChanging("MontageId");
                    _MontageId = StructuralObject.SetValidValue(value, "MontageId");
                    ReportPropertyChanged("MontageId");
                    OnMontageIdChanged();
                }
            }
        }
        private global::System.Guid _MontageId;
        partial void OnMontageIdChanging(global::System.Guid value);
        partial void OnMontageIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserGroupId {
            get {
                return _UserGroupId;
            }
            set {
                if (_UserGroupId != value) {
                    OnUserGroupIdChanging(value);
                    ReportPropertyChanging("UserGroupId");
                    _UserGroupId = StructuralObject.SetValidValue(value, "UserGroupId");
                    ReportPropertyChanged("UserGroupId");
                    OnUserGroupIdChanged();
                }
            }
        }
        private global::System.Guid _UserGroupId;
        partial void OnUserGroupIdChanging(global::System.Guid value);
        partial void OnUserGroupIdChanged();
        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgOverviewParameter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgOverviewParameter : EntityObject {
        /// <summary>
        /// Create a new CfgOverviewParameter object.
        /// </summary>
        /// <param name="overivewId">Initial value of the OverivewId property.</param>
        /// <param name="parameterName">Initial value of the ParameterName property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static CfgOverviewParameter CreateCfgOverviewParameter(global::System.Guid overivewId, global::System.String parameterName, global::System.Double value) {
            CfgOverviewParameter cfgOverviewParameter = new CfgOverviewParameter();
            cfgOverviewParameter.OverivewId = overivewId;
            cfgOverviewParameter.ParameterName = parameterName;
            cfgOverviewParameter.Value = value;
            return cfgOverviewParameter;
        }
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid OverivewId {
            get {
                return _OverivewId;
            }
            set {
                if (_OverivewId != value) {
                    OnOverivewIdChanging(value);
                    ReportPropertyChanging("OverivewId");
                    _OverivewId = StructuralObject.SetValidValue(value, "OverivewId");
                    ReportPropertyChanged("OverivewId");
                    OnOverivewIdChanged();
                }
            }
        }
        private global::System.Guid _OverivewId;
        partial void OnOverivewIdChanging(global::System.Guid value);
        partial void OnOverivewIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ParameterName {
            get {
                return _ParameterName;
            }
            set {
                if (_ParameterName != value) {
                    OnParameterNameChanging(value);
                    ReportPropertyChanging("ParameterName");
                    _ParameterName = StructuralObject.SetValidValue(value, false, "ParameterName");
                    ReportPropertyChanged("ParameterName");
                    OnParameterNameChanged();
                }
            }
        }
        private global::System.String _ParameterName;
        partial void OnParameterNameChanging(global::System.String value);
        partial void OnParameterNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Value {
            get {
                return _Value;
            }
            set {
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.Double _Value;
        partial void OnValueChanging(global::System.Double value);
        partial void OnValueChanged();
        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgPerspective2UserGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgPerspective2UserGroup : EntityObject {
        /// <summary>
        /// Create a new CfgPerspective2UserGroup object.
        /// </summary>
        /// <param name="perspectiveId">Initial value of the PerspectiveId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static CfgPerspective2UserGroup CreateCfgPerspective2UserGroup(global::System.Guid perspectiveId, global::System.Guid userGroupId) {
            CfgPerspective2UserGroup cfgPerspective2UserGroup = new CfgPerspective2UserGroup();
            cfgPerspective2UserGroup.PerspectiveId = perspectiveId;
            cfgPerspective2UserGroup.UserGroupId = userGroupId;
            return cfgPerspective2UserGroup;
        }
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PerspectiveId {
            get {
                return _PerspectiveId;
            }
            set {
                if (_PerspectiveId != value) {
                    OnPerspectiveIdChanging(value);
                    ReportPropertyChanging("PerspectiveId");
                    _PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                    ReportPropertyChanged("PerspectiveId");
                    OnPerspectiveIdChanged();
                }
            }
        }
        private global::System.Guid _PerspectiveId;
        partial void OnPerspectiveIdChanging(global::System.Guid value);
        partial void OnPerspectiveIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserGroupId {
            get {
                return _UserGroupId;
            }
            set {
                if (_UserGroupId != value) {
                    OnUserGroupIdChanging(value);
                    ReportPropertyChanging("UserGroupId");
                    _UserGroupId = StructuralObject.SetValidValue(value, "UserGroupId");
                    ReportPropertyChanged("UserGroupId");
                    OnUserGroupIdChanged();
                }
            }
        }
        private global::System.Guid _UserGroupId;
        partial void OnUserGroupIdChanging(global::System.Guid value);
        partial void OnUserGroupIdChanged();
        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="Parameter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Parameter : EntityObject {
        /// <summary>
        /// Create a new Parameter object.
        /// </summary>
        /// <param name="parameterId">Initial value of the ParameterId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static Parameter CreateParameter(global::System.Guid parameterId, global::System.String name, global::System.String value) {
            Parameter parameter = new Parameter();
            parameter.ParameterId = parameterId;
            parameter.Name = name;
            parameter.Value = value;
            return parameter;
        }
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ParameterId {
            get {
                return _ParameterId;
            }
            set {
                if (_ParameterId != value) {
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
        public global::System.String Name {
            get {
                return _Name;
            }
            set {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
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
        public global::System.String Value {
            get {
                return _Value;
            }
            set {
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

    }
    #endregion

    
}
