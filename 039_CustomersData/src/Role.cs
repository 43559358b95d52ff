/*
 * Holds one role as a change-tracked entity object. It is keyed by RoleId, with a required
 * RoleName and an optional Description. Each setter brackets its write with change notifications
 * so an attached object context can record the update. The key setter acts only on a changed
 * value.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.ComponentModel;
    using global::System.Data.EntityClient;
    using global::System.Data.Objects;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;
    using global::System.Xml.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="Role")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class Role : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Role object.
        /// </summary>
        /// <param name="roleId">Initial value of the RoleId property.</param>
        /// <param name="roleName">Initial value of the RoleName property.</param>
        public static Role CreateRole(global::System.Guid roleId, global::System.String roleName)
        {
            // Description is not a parameter and stays null. A null roleName throws, because the
            // RoleName setter has no guard.
            Role role = new Role();
            role.RoleId = roleId;
            role.RoleName = roleName;
            return role;
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid RoleId
        {
            get
            {
                return _RoleId;
            }
            set
            {
                if (_RoleId != value)
                {
                    ReportPropertyChanging("RoleId");
                    _RoleId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("RoleId");
                }
            }
        }
        private global::System.Guid _RoleId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String RoleName
        {
            get
            {
                return _RoleName;
            }
            set
            {
                // Always notifies. SetValidValue with false throws a ConstraintException for null,
                // so a role can never be given a null name through this setter.
                ReportPropertyChanging("RoleName");
                _RoleName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("RoleName");
            }
        }
        private global::System.String _RoleName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // True allows null, so null clears the description without error. Every assignment
                // raises the notifications, even when the value is unchanged.
                _Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;

        #endregion
    }
}
