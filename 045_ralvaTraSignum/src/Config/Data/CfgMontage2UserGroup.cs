/*
 * Represents one link between a montage and a user group as an Entity Framework entity whose
 * identity is the pair of both Guids. The factory sets both key values. Each setter runs its
 * partial Changing hook, reports the change to the entity's change tracking, stores the value,
 * reports completion and runs the Changed hook, in that order.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgMontage2UserGroup")]
    public partial class CfgMontage2UserGroup : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new CfgMontage2UserGroup object.
        /// </summary>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static CfgMontage2UserGroup CreateCfgMontage2UserGroup(global::System.Guid montageId, global::System.Guid userGroupId)
        {
            // The parameterless constructor leaves both keys at Guid.Empty, so passing Guid.Empty
            // to the factory leaves the setter's equality guard false and no change is reported.
            CfgMontage2UserGroup cfgMontage2UserGroup = new CfgMontage2UserGroup();
            cfgMontage2UserGroup.MontageId = montageId;
            cfgMontage2UserGroup.UserGroupId = userGroupId;
            return cfgMontage2UserGroup;
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid MontageId
        {
            get
            {
                return _MontageId;
            }
            set
            {
                // Assigning the value already held, for example the same Guid twice, returns
                // without any hook or notification, so an unchanged key never reaches the change
                // tracking.
                if (_MontageId != value)
                {
                    OnMontageIdChanging(value);
                    // Changing is reported before the field is written and Changed after, so
                    // listeners see the old value first and the new one afterwards.
                    ReportPropertyChanging("MontageId");
                    _MontageId = StructuralObject.SetValidValue(value, "MontageId");
                    ReportPropertyChanged("MontageId");
                    OnMontageIdChanged();
                }
            }
        }
        private global::System.Guid _MontageId;
        /// <summary>
        /// Without an implementing part in another file of this partial class, both hooks and their
        /// calls drop away; a Changing hook sees the incoming value while the field still holds the
        /// old one.
        /// </summary>
        partial void OnMontageIdChanging(global::System.Guid value);
        partial void OnMontageIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                // Same guard as MontageId: only a different Guid runs the hook and reporting
                // sequence.
                if (_UserGroupId != value)
                {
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
}
