/*
 * Maps one stored all-channel-control row of the ConfigModel entity model to the runtime settings
 * type. The four scalar properties hold the row's values, with PerspectiveId as the entity key.
 * Each setter wraps its assignment in change reports so the Entity Framework context tracks the
 * edit. CfgFilterGroup and CfgFilterGroupReference reach the related filter group through the
 * relationship manager. ConvertToInfo reads that group's filters to build an AllChannelControl
 * settings object.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// DataContract with IsReference keeps object identity when a graph is serialized, so a filter
    /// group shared by several rows is written once and referenced after that.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgAllChannelControl")]
    [DataContractAttribute(IsReference=true)]
    public class CfgAllChannelControl : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {
        /// <summary>
        /// Builds the runtime settings object from the scalars and the linked group's filters.
        /// CfgFilterGroup must be non-null when this runs, because its CfgFilters collection is
        /// read at once. LINQ defers the per-filter ConvertToInfo calls until the resulting
        /// sequence is enumerated. Any result that is not a Filter becomes null through the as
        /// cast.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo() {
            return new ralvaTra.Signum.Data.AllChannelControl(Sensitivity, Deflection, from f in CfgFilterGroup.CfgFilters select (f.ConvertToInfo() as ralvaTra.Signum.Data.Filter), FilterGroupId, PerspectiveId);
        }

        /// <summary>
        /// Sets the key and the three required scalars through their setters. The CfgFilterGroup
        /// navigation stays unset, so ConvertToInfo cannot run until a group is attached or loaded.
        /// </summary>
        public static CfgAllChannelControl CreateCfgAllChannelControl(System.Guid perspectiveId, System.Guid filterGroupId, double sensitivity, double deflection) {
            return new CfgAllChannelControl { PerspectiveId = perspectiveId, FilterGroupId = filterGroupId, Sensitivity = sensitivity, Deflection = deflection };
        }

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
                // Only the key setter skips its change reports when the value is unchanged, so
                // assigning the same PerspectiveId again raises neither ReportPropertyChanging nor
                // ReportPropertyChanged.
                if (_PerspectiveId != value)
                {
                    ReportPropertyChanging("PerspectiveId");
                    _PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                    ReportPropertyChanged("PerspectiveId");
                }
            }
        }
        private global::System.Guid _PerspectiveId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid FilterGroupId
        {
            get
            {
                return _FilterGroupId;
            }
            set
            {
                // Unlike PerspectiveId, this setter reports a change on every assignment, even
                // when the new value is equal to the old one.
                ReportPropertyChanging("FilterGroupId");
                _FilterGroupId = StructuralObject.SetValidValue(value, "FilterGroupId");
                ReportPropertyChanged("FilterGroupId");
            }
        }
        private global::System.Guid _FilterGroupId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Sensitivity
        {
            get
            {
                return _Sensitivity;
            }
            set
            {
                ReportPropertyChanging("Sensitivity");
                _Sensitivity = StructuralObject.SetValidValue(value, "Sensitivity");
                ReportPropertyChanged("Sensitivity");
            }
        }
        private global::System.Double _Sensitivity;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Deflection
        {
            get
            {
                return _Deflection;
            }
            set
            {
                ReportPropertyChanging("Deflection");
                _Deflection = StructuralObject.SetValidValue(value, "Deflection");
                ReportPropertyChanged("Deflection");
            }
        }
        private global::System.Double _Deflection;

        #region Navigation Properties
        
        /// <summary>
        /// XmlIgnore and SoapIgnore keep the related group out of XML and SOAP serialization, while
        /// DataMember still includes it in data-contract serialization.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_AllChannelControl_FilterGroup", "CfgFilterGroup")]
        public global::ralvaTra.Signum.Config.Data.CfgFilterGroup CfgFilterGroup
        {
            get
            {
                // Returns null while the related group is neither attached nor loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Signum.Config.Data.CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Signum.Config.Data.CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::ralvaTra.Signum.Config.Data.CfgFilterGroup> CfgFilterGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::ralvaTra.Signum.Config.Data.CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup");
            }
            set
            {
                // A null assignment is ignored, so this setter cannot detach or replace the
                // reference with nothing.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::ralvaTra.Signum.Config.Data.CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup", value);
                }
            }
        }

        #endregion

    }
}
