/*
 * Maps the LoginLog entity type of PatManModel as an Entity Framework EntityObject keyed by a
 * single Int64, KeyColumn. CreateLoginLog fills the key and the five required members; Version is
 * the only nullable member and stays null until set. The setters follow the same hook, report,
 * store, report, hook sequence as the other entities in this namespace, and only the key setter
 * returns early when the value is unchanged.
 */
using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="LoginLog")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class LoginLog : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new LoginLog object.
        /// </summary>
        /// <param name="keyColumn">Initial value of the KeyColumn property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="lastUpdated">Initial value of the LastUpdated property.</param>
        /// <param name="loginType">Initial value of the LoginType property.</param>
        /// <param name="applicationType">Initial value of the ApplicationType property.</param>
        /// <param name="instanceId">Initial value of the InstanceId property.</param>
        public static LoginLog CreateLoginLog(global::System.Int64 keyColumn, global::System.Guid userId, global::System.DateTime lastUpdated, global::System.Int32 loginType, global::System.Int32 applicationType, global::System.Int32 instanceId)
        {
            // Assigns every non-nullable member through its setter and leaves Version null.
            // Nothing here adds the object to an ObjectContext.
            LoginLog loginLog = new LoginLog();
            loginLog.KeyColumn = keyColumn;
            loginLog.UserId = userId;
            loginLog.LastUpdated = lastUpdated;
            loginLog.LoginType = loginType;
            loginLog.ApplicationType = applicationType;
            loginLog.InstanceId = instanceId;
            return loginLog;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 KeyColumn
        {
            get
            {
                return _KeyColumn;
            }
            set
            {
                // Example: on a new object KeyColumn is 0, so a factory call with keyColumn 0
                // skips the setter body entirely, while 42 runs the full sequence and stores 42.
                if (_KeyColumn != value)
                {
                    OnKeyColumnChanging(value);
                    ReportPropertyChanging("KeyColumn");
                    // An Int64 key, so it allows values beyond Int32.MaxValue.
                    _KeyColumn = StructuralObject.SetValidValue(value, "KeyColumn");
                    ReportPropertyChanged("KeyColumn");
                    OnKeyColumnChanged();
                }
            }
        }
        /// <summary>
        /// Starts at 0 until the factory or the setter assigns another value.
        /// </summary>
        private global::System.Int64 _KeyColumn;
        partial void OnKeyColumnChanging(global::System.Int64 value);
        partial void OnKeyColumnChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                OnUserIdChanging(value);
                ReportPropertyChanging("UserId");
                // Required Guid with no equality guard; writing the same value still runs both
                // hooks and both notifications.
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
                OnUserIdChanged();
            }
        }
        private global::System.Guid _UserId;
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                OnLastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                // Nothing in this class sets LastUpdated to the current time; it holds only what
                // the factory or a caller assigns, and DateTime.MinValue if neither does.
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                OnLastUpdatedChanged();
            }
        }
        private global::System.DateTime _LastUpdated;
        partial void OnLastUpdatedChanging(global::System.DateTime value);
        partial void OnLastUpdatedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 LoginType
        {
            get
            {
                return _LoginType;
            }
            set
            {
                OnLoginTypeChanging(value);
                ReportPropertyChanging("LoginType");
                // Stored as a plain Int32 with no enum mapping or range check in this class.
                _LoginType = StructuralObject.SetValidValue(value, "LoginType");
                ReportPropertyChanged("LoginType");
                OnLoginTypeChanged();
            }
        }
        private global::System.Int32 _LoginType;
        partial void OnLoginTypeChanging(global::System.Int32 value);
        partial void OnLoginTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ApplicationType
        {
            get
            {
                return _ApplicationType;
            }
            set
            {
                OnApplicationTypeChanging(value);
                ReportPropertyChanging("ApplicationType");
                // A plain Int32 like LoginType, and set independently of it.
                _ApplicationType = StructuralObject.SetValidValue(value, "ApplicationType");
                ReportPropertyChanged("ApplicationType");
                OnApplicationTypeChanged();
            }
        }
        private global::System.Int32 _ApplicationType;
        partial void OnApplicationTypeChanging(global::System.Int32 value);
        partial void OnApplicationTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Version
        {
            get
            {
                return _Version;
            }
            set
            {
                OnVersionChanging(value);
                ReportPropertyChanging("Version");
                // The only nullable member: the true argument lets null through, and the factory
                // does not set it.
                _Version = StructuralObject.SetValidValue(value, true, "Version");
                ReportPropertyChanged("Version");
                OnVersionChanged();
            }
        }
        private global::System.String _Version;
        partial void OnVersionChanging(global::System.String value);
        partial void OnVersionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 InstanceId
        {
            get
            {
                return _InstanceId;
            }
            set
            {
                OnInstanceIdChanging(value);
                ReportPropertyChanging("InstanceId");
                // Required Int32, narrower than the Int64 key; this setter stores it without any
                // bounds check.
                _InstanceId = StructuralObject.SetValidValue(value, "InstanceId");
                ReportPropertyChanged("InstanceId");
                OnInstanceIdChanged();
            }
        }
        private global::System.Int32 _InstanceId;
        partial void OnInstanceIdChanging(global::System.Int32 value);
        partial void OnInstanceIdChanged();

        #endregion

    
    }
}
