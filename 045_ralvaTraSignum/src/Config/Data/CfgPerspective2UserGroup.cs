/*
 * Links a perspective to a user group as an Entity Framework entity keyed by both Guids, and also
 * exposes the related CfgPerspective through the relationship named
 * FK_CfgPerspective2UserGroup_CfgPerspective. The scalar setters follow the guarded hook, report,
 * write, report, hook sequence. The navigation properties keep no field of their own; they read
 * and write through the entity's RelationshipManager, using the full relationship name and the
 * CfgPerspective role.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgPerspective2UserGroup")]
    public partial class CfgPerspective2UserGroup : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new CfgPerspective2UserGroup object.
        /// </summary>
        /// <param name="perspectiveId">Initial value of the PerspectiveId property.</param>
        /// <param name="userGroupId">Initial value of the UserGroupId property.</param>
        public static CfgPerspective2UserGroup CreateCfgPerspective2UserGroup(global::System.Guid perspectiveId, global::System.Guid userGroupId)
        {
            // Only the keys are set; CfgPerspective stays empty until it is assigned or loaded
            // through the relationship.
            CfgPerspective2UserGroup cfgPerspective2UserGroup = new CfgPerspective2UserGroup();
            cfgPerspective2UserGroup.PerspectiveId = perspectiveId;
            cfgPerspective2UserGroup.UserGroupId = userGroupId;
            return cfgPerspective2UserGroup;
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PerspectiveId
        {
            get
            {
                return _PerspectiveId;
            }
            set
            {
                // Reassigning the current Guid, including Guid.Empty on a fresh instance, skips
                // the hooks and notifications.
                if (_PerspectiveId != value)
                {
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
        public global::System.Guid UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                // Same guard as PerspectiveId: an identical Guid leaves the entity untouched.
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

    
        #region Navigation Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective")]
        public CfgPerspective CfgPerspective
        {
            get
            {
                // Looks up the reference by relationship name and target role; Value is whatever
                // related CfgPerspective the reference currently holds, and it is null when none
                // has been loaded or attached.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgPerspective>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective").Value;
            }
            // The setter goes through the same reference object as the getter, so an assignment
            // here is what CfgPerspectiveReference then shows.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgPerspective>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgPerspective> CfgPerspectiveReference
        {
            // Hands out the EntityReference itself rather than only the related object, so callers
            // can load the perspective or read its key through it.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgPerspective>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective");
            }
            set
            {
                // A null assignment is ignored and the existing reference stays. A non-null one is
                // passed to InitializeRelatedReference under the same relationship name and role.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgPerspective>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective", value);
                }
            }
        }

        #endregion

    }
}
