namespace ralvaTra.Patient.Data {
    using System;
    using System.Data.EntityClient;
    using System.ComponentModel;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;
    using Toolbox.Utils;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="User")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class User : EntityObject, ISyncable, ralvaTra.Patient.Extensions.IUserInfo, IValidationInfo, System.ComponentModel.IDataErrorInfo {
        private const uint _userNameMaxLength = 128u;
        private const uint _loginNameMaxLength = 50u;
        private const uint _minMemberGroupsCount = 0u;
        private const uint _emailMaxLength = 50u;

        #region Factory Method
        
        /// <summary>
        /// Create a new User object.
        /// </summary>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="login">Initial value of the Login property.</param>
        /// <param name="deleted">Initial value of the Deleted property.</param>
        /// <param name="roleId">Initial value of the RoleId property.</param>
        /// <param name="admin">Initial value of the Admin property.</param>
        /// <param name="domainUser">Initial value of the DomainUser property.</param>
        /// <param name="passwordChangeDate">Initial value of the PasswordChangeDate property.</param>
        /// <param name="wrongPasswordEntries">Initial value of the WrongPasswordEntries property.</param>
        /// <param name="lockedOut">Initial value of the LockedOut property.</param>
        /// <param name="userSettingId">Initial value of the UserSettingId property.</param>
        public static User CreateUser(global::System.Guid userId, global::System.String userName, global::System.String login, global::System.Boolean deleted, global::System.Guid roleId, global::System.Boolean admin, global::System.Boolean domainUser, global::System.DateTime passwordChangeDate, global::System.Int32 wrongPasswordEntries, global::System.Boolean lockedOut, global::System.Guid userSettingId) {
            User user = new User();
            user.UserId = userId;
            user.UserName = userName;
            user.Login = login;
            user.Deleted = deleted;
            user.RoleId = roleId;
            user.Admin = admin;
            user.DomainUser = domainUser;
            user.PasswordChangeDate = passwordChangeDate;
            user.WrongPasswordEntries = wrongPasswordEntries;
            user.LockedOut = lockedOut;
            user.UserSettingId = userSettingId;
            return user;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid UserId {
            get {
                return _UserId;
            }
            set {
                if (_UserId != value) {
                    ReportPropertyChanging("UserId");
                    _UserId = StructuralObject.SetValidValue(value, "UserId");
                    ReportPropertyChanged("UserId");
                }
            }
        }
        private global::System.Guid _UserId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.String UserName {
            get {
                return _UserName;
            }
            set {
                ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false, "UserName");
                ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.String Login {
            get {
                return _Login;
            }
            set {
                ReportPropertyChanging("Login");
                _Login = StructuralObject.SetValidValue(value, false, "Login");
                ReportPropertyChanged("Login");
            }
        }
        private global::System.String _Login;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Boolean Deleted {
            get {
                return _Deleted;
            }
            set {
                ReportPropertyChanging("Deleted");
                _Deleted = StructuralObject.SetValidValue(value, "Deleted");
                ReportPropertyChanged("Deleted");
            }
        }
        private global::System.Boolean _Deleted;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid RoleId {
            get {
                return _RoleId;
            }
            set {
                ReportPropertyChanging("RoleId");
                _RoleId = StructuralObject.SetValidValue(value, "RoleId");
                ReportPropertyChanged("RoleId");
            }
        }
        private global::System.Guid _RoleId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String Password {
            get {
                return _Password;
            }
            set {
                ReportPropertyChanging("Password");
                _Password = StructuralObject.SetValidValue(value, true, "Password");
                ReportPropertyChanged("Password");
            }
        }
        private global::System.String _Password;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Boolean Admin {
            get {
                return _Admin;
            }
            set {
                ReportPropertyChanging("Admin");
                _Admin = StructuralObject.SetValidValue(value, "Admin");
                ReportPropertyChanged("Admin");
            }
        }
        private global::System.Boolean _Admin;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String Email {
            get {
                return _Email;
            }
            set {
                ReportPropertyChanging("Email");
                _Email = StructuralObject.SetValidValue(value, true, "Email");
                ReportPropertyChanged("Email");
            }
        }
        private global::System.String _Email;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Boolean DomainUser {
            get {
                return _DomainUser;
            }
            set {
                ReportPropertyChanging("DomainUser");
                _DomainUser = StructuralObject.SetValidValue(value, "DomainUser");
                ReportPropertyChanged("DomainUser");
            }
        }
        private global::System.Boolean _DomainUser;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime PasswordChangeDate {
            get {
                return _PasswordChangeDate;
            }
            set {
                ReportPropertyChanging("PasswordChangeDate");
                _PasswordChangeDate = StructuralObject.SetValidValue(value, "PasswordChangeDate");
                ReportPropertyChanged("PasswordChangeDate");
            }
        }
        private global::System.DateTime _PasswordChangeDate;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 WrongPasswordEntries {
            get {
                return _WrongPasswordEntries;
            }
            set {
                ReportPropertyChanging("WrongPasswordEntries");
                _WrongPasswordEntries = StructuralObject.SetValidValue(value, "WrongPasswordEntries");
                ReportPropertyChanged("WrongPasswordEntries");
            }
        }
        private global::System.Int32 _WrongPasswordEntries;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Boolean LockedOut {
            get {
                return _LockedOut;
            }
            set {
                ReportPropertyChanging("LockedOut");
                _LockedOut = StructuralObject.SetValidValue(value, "LockedOut");
                ReportPropertyChanged("LockedOut");
            }
        }
        private global::System.Boolean _LockedOut;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid UserSettingId {
            get {
                return _UserSettingId;
            }
            set {
                ReportPropertyChanging("UserSettingId");
                _UserSettingId = StructuralObject.SetValidValue(value, "UserSettingId");
                ReportPropertyChanged("UserSettingId");
            }
        }
        private global::System.Guid _UserSettingId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> DefaultGroupId {
            get {
                return _DefaultGroupId;
            }
            set {
                ReportPropertyChanging("DefaultGroupId");
                _DefaultGroupId = StructuralObject.SetValidValue(value, "DefaultGroupId");
                ReportPropertyChanged("DefaultGroupId");
            }
        }
        private Nullable<global::System.Guid> _DefaultGroupId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> LastUpdated {
            get {
                return _LastUpdated;
            }
            set {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String Salt {
            get {
                return _Salt;
            }
            set {
                ReportPropertyChanging("Salt");
                _Salt = StructuralObject.SetValidValue(value, true, "Salt");
                ReportPropertyChanged("Salt");
            }
        }
        private global::System.String _Salt;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String Password2 {
            get {
                return _Password2;
            }
            set {
                ReportPropertyChanging("Password2");
                _Password2 = StructuralObject.SetValidValue(value, true, "Password2");
                ReportPropertyChanged("Password2");
            }
        }
        private global::System.String _Password2;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> SiteId {
            get {
                return _SiteId;
            }
            set {
                ReportPropertyChanging("SiteId");
                _SiteId = StructuralObject.SetValidValue(value, "SiteId");
                ReportPropertyChanged("SiteId");
            }
        }
        private Nullable<global::System.Guid> _SiteId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Boolean> SiteAdmin {
            get {
                return _SiteAdmin;
            }
            set {
                ReportPropertyChanging("SiteAdmin");
                _SiteAdmin = StructuralObject.SetValidValue(value, "SiteAdmin");
                ReportPropertyChanged("SiteAdmin");
            }
        }
        private Nullable<global::System.Boolean> _SiteAdmin;

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "User2UserGroup", "UserGroup")]
        public EntityCollection<UserGroup> UserGroups {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserGroup>("ralvaTra.Patient.Data.PatManModel.User2UserGroup", "UserGroup");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserGroup>("ralvaTra.Patient.Data.PatManModel.User2UserGroup", "UserGroup", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_User_UserGroup", "UserGroup")]
        public UserGroup DefaultGroup {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("ralvaTra.Patient.Data.PatManModel.FK_User_UserGroup", "UserGroup").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("ralvaTra.Patient.Data.PatManModel.FK_User_UserGroup", "UserGroup").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<UserGroup> DefaultGroupReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("ralvaTra.Patient.Data.PatManModel.FK_User_UserGroup", "UserGroup");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<UserGroup>("ralvaTra.Patient.Data.PatManModel.FK_User_UserGroup", "UserGroup", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_User_UserSetting", "UserSetting")]
        public UserSetting UserSetting {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserSetting>("ralvaTra.Patient.Data.PatManModel.FK_User_UserSetting", "UserSetting").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserSetting>("ralvaTra.Patient.Data.PatManModel.FK_User_UserSetting", "UserSetting").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<UserSetting> UserSettingReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserSetting>("ralvaTra.Patient.Data.PatManModel.FK_User_UserSetting", "UserSetting");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<UserSetting>("ralvaTra.Patient.Data.PatManModel.FK_User_UserSetting", "UserSetting", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// This method provides a better summary of the user entity.
        /// </summary>
        public override string ToString() {
            return Login;
        }

        private Role _role;

        #region ralvaTra.Patient.Extensions.IUserInfo Members

        public Role Role {
            get { return _role; }
            set {
                if (value != null && value.RoleId != _RoleId) {
                    RoleId = value.RoleId;
                }
                _role = value;
                OnPropertyChanged("Role");
            }
        }

        Site _site;

        public Site Site {
            get { return _site; }
            set {
                if (_site != value) {
                    if (value != null) {
                        if (value.SiteId != _SiteId) {
                            SiteId = value.SiteId;
                        }
                    }
                    _site = value;
                    OnPropertyChanged("Site");
                }
            }
        }

        /// <summary>
        /// Display two concatenated strings in combox box.
        /// </summary>
        public string NameWithStatus {
            get {
                if (Deleted) {
                    return string.Format("{0} (Deleted)", UserName);
                }
                return UserName;
            }
        }

        public string UserGroupNames {
            get {
                lock (this) {
                    if (UserGroups == null || UserGroups.Count == 0) {
                        return string.Empty;
                    }
                    var result = new StringBuilder();
                    foreach (var ug in UserGroups) {
                        result.AppendFormat("{0}, ", ug.GroupName.Trim());
                    }
                    return result.ToString().TrimEnd(' ', ',');
                }
            }
        }

        public Guid UniqueId {
            get { return UserId; }
            set { }
        }

        public void SendRefresh(string name) {
            OnPropertyChanged(name);
        }

        #endregion

        public User() {
        }

        public void Populate(UserGroup[] usergroups) {
            lock (this) {
                var source = UserGroups;
                foreach (var group in usergroups) {
                    var existing = UserGroups.SingleOrDefault(s => s.UserGroupId == group.UserGroupId);
                    if (existing == null)
                        source.Add(group);
                }

                if (DefaultGroupId.HasValue) {
                    var ug = UserGroups.FirstOrDefault(s => s.UserGroupId == DefaultGroupId.Value);
                    DefaultGroup = ug;
                }
            }
        }

        /// <summary>
        /// Refresh properties dependent upon UserGroups.
        /// </summary>
        public void NotifyUserGroupsChanged() {
            try {
                ReportPropertyChanged("UserGroupNames");
                ReportPropertyChanged("UserGroupIds");
                ReportPropertyChanged("DefaultGroup");
            }
            catch {
            }
        }

        public Guid Id {
            get { return UserId; }
        }

        public Guid[] UserGroupIds {
            get {
                lock (this) {
                    return UserGroups.Select(u => u.UserGroupId).ToArray();
                }
            }
        }

        public string Name {
            get { return UserName; }
        }

        ///<summary>
        ///Helper method for checking if user is an admin or a site admin
        ///</summary>
        public bool IsAdminOrSiteAdmin {
            get { return Admin || SiteAdmin==true; }
        }

        ///<summary>
        ///Helper field to determine if user can be saved 
        ///</summary>
        public bool CanSave {
            get { return string.IsNullOrEmpty(Error) && UserId != Users.AdminUserId; }
        }

    	public string Error {
            get {
                var errors = new StringBuilder();
                if (this["UserName"].Length > 0) {
                    errors.AppendLine(this["UserName"]);
                }
                if (this["Login"].Length > 0) {
                    errors.AppendLine(this["Login"]);
                }
                if (this["RoleId"].Length > 0) {
                    errors.AppendLine(this["RoleId"]);
                }
                if (this["UserGroupNames"].Length > 0) {
                    errors.AppendLine(this["UserGroupNames"]);
                }
                if (this["Email"].Length > 0) {
                    errors.AppendLine(this["Email"]);
                }
                if (this["DefaultGroup"].Length > 0) {
                    errors.AppendLine(this["DefaultGroup"]);
                }
                return errors.ToString();
            }
        }

        public string this[string columnName] {
            get { return _GetErrorMessage(columnName); }
        }

        private string _GetErrorMessage(string columnName) {
            var result = string.Empty;
            var message = string.Empty;
            if (columnName == "UserName") {
                if (string.IsNullOrWhiteSpace(UserName) || UserName.Length > _userNameMaxLength) {
                    if (TranslatedErrorMessages) {
                        message = Localization.Strings.InvalidUserNameString;
                    } else {
                        message = "The user's full name must be specified and cannot exceed {0} characters";
                    }
                    result = string.Format(message, _userNameMaxLength);
                }
            }
            if (columnName == "Login") {
                if (Login == null || Login.Length == 0 || Login.Length > _loginNameMaxLength) {
                    if (TranslatedErrorMessages) {
                        message = Localization.Strings.InvalidUserLoginNameString;
                    }
                    else {
                        message = "The user's login name must be specified and cannot exceed {0} characters";
                    }
                    result = string.Format(message, _loginNameMaxLength);
                }
            }
            if (columnName == "RoleId" || columnName == "Role") {
                if (RoleId == Guid.Empty) {
                    if (TranslatedErrorMessages) {
                        message = Localization.Strings.InvalidUserRoleMustBeAssignedString;
                    }
                    else {
                        message = "The user must have a role assigned";
                    }
                    result = message;
                }
            }
            if (columnName == "UserGroupNames") {
                if (UserGroups == null || UserGroups.Count < _minMemberGroupsCount) {
                    if (TranslatedErrorMessages) {
                        message = Localization.Strings.InvalidUserMustBeMemberOfGroupsString;
                    }
                    else {
                        message = "The user must be a member of at least {0} user group(s)";
                    }
                    result = string.Format(message, _minMemberGroupsCount);
                }
            }
            if (columnName == "Email" && Email != null) {
                if (Email.Length > _emailMaxLength) {
                    if (TranslatedErrorMessages) {
                        message = Localization.Strings.InvalidUserEmailTooLongString;
                    }
                    else {
                        message = "The e-mail address cannot exceed {0} characters";
                    }
                    result = string.Format(message, _emailMaxLength);
                }
                else if (Email.Length > 0 && !new Regex(
                        "[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?",
                        RegexOptions.IgnoreCase
                    ).IsMatch(Email)) {
                    if (TranslatedErrorMessages) {
                        message = Localization.Strings.InvalidEmailString;
                    }
                    else {
                        message = "The e-mail address is not valid";
                    }
                    result = message;
                }
            }
            else if (columnName == "DefaultGroup") {
                if (!DefaultGroupId.HasValue) {
                    if (TranslatedErrorMessages) {
                        message = StringLoader.LoadString("InvalidUserDefaultGroupMustBeAssignedString");
                    }
                    else {
                        message = "The user must have a default group assigned";
                    }
                    result = message;
                }
            }
            return result;
        }

        ///<summary>
        ///If true message will use resource strings to report any erros, otherwise devault strings will be used
        ///</summary>
        public bool TranslatedErrorMessages { get; set; }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="User2UserGroupView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class User2UserGroupView : EntityObject {
        #region Factory Method
        
        /// <summary>
        /// Create a new User2UserGroupView object.
        /// </summary>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static User2UserGroupView CreateUser2UserGroupView(global::System.Guid userId, global::System.Guid userGroupId) {
            User2UserGroupView user2UserGroupView = new User2UserGroupView();
            user2UserGroupView.UserId = userId;
            user2UserGroupView.UserGroupId = userGroupId;
            return user2UserGroupView;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId {
            get {
                return _UserId;
            }
            set {
                if (_UserId != value) {
                    ReportPropertyChanging("UserId");
                    _UserId = StructuralObject.SetValidValue(value, "UserId");
                    ReportPropertyChanged("UserId");
                }
            }
        }
        private global::System.Guid _UserId;
        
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
                    ReportPropertyChanging("UserGroupId");
                    _UserGroupId = StructuralObject.SetValidValue(value, "UserGroupId");
                    ReportPropertyChanged("UserGroupId");
                }
            }
        }
        private global::System.Guid _UserGroupId;

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="UserGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class UserGroup : EntityObject, IValidationInfo, System.ComponentModel.IDataErrorInfo, ISyncable {
        private const uint _groupNameMaxLength = 50u;

        #region Factory Method
        
        /// <summary>
        /// Create a new UserGroup object.
        /// </summary>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        /// <param name="groupName">Initial value of the GroupName property.</param>
        /// <param name="tP">Initial value of the TP property.</param>
        public static UserGroup CreateUserGroup(global::System.Guid userGroupId, global::System.String groupName, global::System.Int32 tP) {
            UserGroup UserGroup = new UserGroup();
            UserGroup.UserGroupId = userGroupId;
            UserGroup.GroupName = groupName;
            UserGroup.TP = tP;
            return UserGroup;
        }

        #endregion

        #region Primitive Properties
        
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
                    ReportPropertyChanging("UserGroupId");
                    _UserGroupId = StructuralObject.SetValidValue(value, "UserGroupId");
                    ReportPropertyChanged("UserGroupId");
                }
            }
        }
        private global::System.Guid _UserGroupId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String GroupName {
            get {
                return _GroupName;
            }
            set {
                ReportPropertyChanging("GroupName");
                _GroupName = StructuralObject.SetValidValue(value, false, "GroupName");
                ReportPropertyChanged("GroupName");
            }
        }
        private global::System.String _GroupName;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated {
            get {
                return _LastUpdated;
            }
            set {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Deleted {
            get {
                return _Deleted;
            }
            set {
                ReportPropertyChanging("Deleted");
                _Deleted = StructuralObject.SetValidValue(value, "Deleted");
                ReportPropertyChanged("Deleted");
            }
        }
        private Nullable<global::System.Boolean> _Deleted;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> MonitoringTypeId {
            get {
                return _MonitoringTypeId;
            }
            set {
                ReportPropertyChanging("MonitoringTypeId");
                _MonitoringTypeId = StructuralObject.SetValidValue(value, "MonitoringTypeId");
                ReportPropertyChanged("MonitoringTypeId");
            }
        }
        private Nullable<global::System.Guid> _MonitoringTypeId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ActiveDirectoryGroup {
            get {
                return _ActiveDirectoryGroup;
            }
            set {
                ReportPropertyChanging("ActiveDirectoryGroup");
                _ActiveDirectoryGroup = StructuralObject.SetValidValue(value, true, "ActiveDirectoryGroup");
                ReportPropertyChanged("ActiveDirectoryGroup");
            }
        }
        private global::System.String _ActiveDirectoryGroup;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> SiteId {
            get {
                return _SiteId;
            }
            set {
                ReportPropertyChanging("SiteId");
                _SiteId = StructuralObject.SetValidValue(value, "SiteId");
                ReportPropertyChanged("SiteId");
            }
        }
        private Nullable<global::System.Guid> _SiteId;
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TP {
            get {
                return _TP;
            }
            set {
                ReportPropertyChanging("TP");
                _TP = StructuralObject.SetValidValue(value, "TP");
                ReportPropertyChanged("TP");
            }
        }
        private global::System.Int32 _TP;

        #endregion

        public UserGroup() {
        }

        private MonitoringType _monitoringType;

        public MonitoringType MonitoringType {
            get { return _monitoringType; }
            set {
                if (value != null) {
                    if (value.MonitoringTypeId != _MonitoringTypeId) {
                        MonitoringTypeId = value.MonitoringTypeId;
                    }
                }
                _monitoringType = value;
                OnPropertyChanged("MonitoringType");
            }
        }

        /// <summary>
        /// This method provides a better summary of the user group entity.
        /// </summary>
        public override string ToString() {
            return Name;
        }

        public string Error {
            get { return this["GroupName"]; }
        }

        public string this[string columnName] {
            get { return _GetErrorMessage(columnName); }
        }

        private string _GetErrorMessage(string columnName) {
            var result = string.Empty;
            var message = string.Empty;
            if (columnName == "GroupName") {
                if (string.IsNullOrWhiteSpace(GroupName) || GroupName.Length > _groupNameMaxLength) {
                    if (TranslatedErrorMessages) {
                        message = Localization.Strings.InvalidUserGroupNameString;
                    } else {
                        message = "The user group name must be specified and cannot exceed {0} characters";
                    }
                    result = string.Format(message, _groupNameMaxLength);
                }
            }
            return result;
        }

        ///<summary>
        ///If true message will use resource strings to report any erros, otherwise devault strings will be used
        ///</summary>
        public bool TranslatedErrorMessages { get; set; }

        public string Name {
            get { return GroupName; }
            set { GroupName = value; }
        }

        public Guid UniqueId {
            get { return _UserGroupId; }
            set { }
        }
    }
}
