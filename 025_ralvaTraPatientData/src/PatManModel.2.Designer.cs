using System;

namespace ralvaTra.Patient.Data
{
    #region Complex Types
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="GetUser2UserGroups_Result")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class GetUser2UserGroups_Result : global::System.Data.Objects.DataClasses.ComplexObject
    {
        #region Factory Method
        /// <summary>Create a new GetUser2UserGroups_Result object.</summary>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static GetUser2UserGroups_Result CreateGetUser2UserGroups_Result(global::System.Guid userId, global::System.Guid userGroupId)
        {
            GetUser2UserGroups_Result getUser2UserGroups_Result = new GetUser2UserGroups_Result();
            getUser2UserGroups_Result.UserId = userId;
            getUser2UserGroups_Result.UserGroupId = userGroupId;
            return getUser2UserGroups_Result;
        }

        #endregion
        #region Scalar Properties
        private global::System.Guid _UserId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                this.ReportPropertyChanging("UserId");
                _UserId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserId");
                this.ReportPropertyChanged("UserId");
            }
        }
        private global::System.Guid _UserGroupId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                this.ReportPropertyChanging("UserGroupId");
                _UserGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserGroupId");
                this.ReportPropertyChanged("UserGroupId");
            }
        }

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="GetUser2UserGroupsForChangedUsers_Result")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class GetUser2UserGroupsForChangedUsers_Result : global::System.Data.Objects.DataClasses.ComplexObject
    {
        #region Factory Method
        /// <summary>Create a new GetUser2UserGroupsForChangedUsers_Result object.</summary>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static GetUser2UserGroupsForChangedUsers_Result CreateGetUser2UserGroupsForChangedUsers_Result(global::System.Guid userId, global::System.Guid userGroupId)
        {
            GetUser2UserGroupsForChangedUsers_Result getUser2UserGroupsForChangedUsers_Result = new GetUser2UserGroupsForChangedUsers_Result();
            getUser2UserGroupsForChangedUsers_Result.UserId = userId;
            getUser2UserGroupsForChangedUsers_Result.UserGroupId = userGroupId;
            return getUser2UserGroupsForChangedUsers_Result;
        }

        #endregion
        #region Scalar Properties
        private global::System.Guid _UserId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                this.ReportPropertyChanging("UserId");
                _UserId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserId");
                this.ReportPropertyChanged("UserId");
            }
        }
        private global::System.Guid _UserGroupId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                this.ReportPropertyChanging("UserGroupId");
                _UserGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserGroupId");
                this.ReportPropertyChanged("UserGroupId");
            }
        }

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="GetVisitPermissionsToDelete_Result")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class GetVisitPermissionsToDelete_Result : global::System.Data.Objects.DataClasses.ComplexObject
    {
        #region Factory Method
        /// <summary>Create a new GetVisitPermissionsToDelete_Result object.</summary>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        /// <param name="visitId">Initial value of the VisitId property.</param>
        /// <param name="accessLevel">Initial value of the AccessLevel property.</param>
        /// <param name="serverId">Initial value of the ServerId property.</param>
        public static GetVisitPermissionsToDelete_Result CreateGetVisitPermissionsToDelete_Result(global::System.Guid userGroupId, global::System.Guid visitId, global::System.Int32 accessLevel, global::System.Guid serverId)
        {
            GetVisitPermissionsToDelete_Result getVisitPermissionsToDelete_Result = new GetVisitPermissionsToDelete_Result();
            getVisitPermissionsToDelete_Result.UserGroupId = userGroupId;
            getVisitPermissionsToDelete_Result.VisitId = visitId;
            getVisitPermissionsToDelete_Result.AccessLevel = accessLevel;
            getVisitPermissionsToDelete_Result.ServerId = serverId;
            return getVisitPermissionsToDelete_Result;
        }

        #endregion
        #region Scalar Properties
        private global::System.Guid _UserGroupId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                this.ReportPropertyChanging("UserGroupId");
                _UserGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserGroupId");
                this.ReportPropertyChanged("UserGroupId");
            }
        }
        private global::System.Guid _VisitId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid VisitId
        {
            get
            {
                return _VisitId;
            }
            set
            {
                this.ReportPropertyChanging("VisitId");
                _VisitId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "VisitId");
                this.ReportPropertyChanged("VisitId");
            }
        }
        private global::System.Int32 _AccessLevel;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 AccessLevel
        {
            get
            {
                return _AccessLevel;
            }
            set
            {
                this.ReportPropertyChanging("AccessLevel");
                _AccessLevel = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AccessLevel");
                this.ReportPropertyChanged("AccessLevel");
            }
        }
        private Nullable<global::System.Boolean> _Deleted;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Boolean> Deleted
        {
            get
            {
                return _Deleted;
            }
            set
            {
                this.ReportPropertyChanging("Deleted");
                _Deleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Deleted");
                this.ReportPropertyChanged("Deleted");
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                this.ReportPropertyChanging("LastUpdated");
                _LastUpdated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }
        private global::System.Guid _ServerId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ServerId
        {
            get
            {
                return _ServerId;
            }
            set
            {
                this.ReportPropertyChanging("ServerId");
                _ServerId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ServerId");
                this.ReportPropertyChanged("ServerId");
            }
        }

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="User2UserGroupItems")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class User2UserGroupItems : global::System.Data.Objects.DataClasses.ComplexObject
    {
        #region Factory Method
        /// <summary>Create a new User2UserGroupItems object.</summary>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static User2UserGroupItems CreateUser2UserGroupItems(global::System.Guid userId, global::System.Guid userGroupId)
        {
            User2UserGroupItems user2UserGroupItems = new User2UserGroupItems();
            user2UserGroupItems.UserId = userId;
            user2UserGroupItems.UserGroupId = userGroupId;
            return user2UserGroupItems;
        }

        #endregion
        #region Scalar Properties
        private global::System.Guid _UserId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                this.ReportPropertyChanging("UserId");
                _UserId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserId");
                this.ReportPropertyChanged("UserId");
            }
        }
        private global::System.Guid _UserGroupId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                this.ReportPropertyChanging("UserGroupId");
                _UserGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserGroupId");
                this.ReportPropertyChanged("UserGroupId");
            }
        }

        #endregion

    }

    #endregion
}
