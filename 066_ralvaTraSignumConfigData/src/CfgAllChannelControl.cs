/*
 * Maps one all-channel-control configuration row, keyed by a perspective, onto an Entity Framework
 * entity and turns it into a settings object. ConvertToInfo reads the scalar sensitivity and
 * deflection, follows the CfgFilterGroup navigation to its filters, and converts each filter
 * through its own ConvertToInfo. Every scalar setter wraps the store in ReportPropertyChanging and
 * ReportPropertyChanged so the object context can track edits. The filter-group link lives in the
 * relationship manager rather than in a field.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    

    [Serializable]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgAllChannelControl")]
    public class CfgAllChannelControl : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {
        private Guid _PerspectiveId;
        private Guid _FilterGroupId;
        private double _Sensitivity;
        private double _Deflection;

        /// <summary>
        /// Needs CfgFilterGroup to be loaded or loadable; if the navigation yields null, the call
        /// throws. The Select is deferred, so each filter's ConvertToInfo runs only when the filter
        /// sequence is enumerated, not here. An element whose conversion is not a Filter becomes
        /// null rather than failing.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo() {
            return new ralvaTra.Signum.Data.AllChannelControl(this.Sensitivity, this.Deflection, this.CfgFilterGroup.CfgFilters.Select<CfgFilter, ralvaTra.Signum.Data.Filter>(f => f.ConvertToInfo() as ralvaTra.Signum.Data.Filter), this.FilterGroupId, this.PerspectiveId);
        }

        /// <summary>
        /// Sets only the four non-nullable scalars and leaves the filter-group navigation empty, so
        /// a group must be attached before ConvertToInfo is called.
        /// </summary>
        public static CfgAllChannelControl CreateCfgAllChannelControl(Guid perspectiveId, Guid filterGroupId, double sensitivity, double deflection)
        {
            return new CfgAllChannelControl {
				PerspectiveId = perspectiveId, 
				FilterGroupId = filterGroupId, 
				Sensitivity = sensitivity, 
				Deflection = deflection
			};
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember()]
        public Guid PerspectiveId
        {
            get
            {
                return this._PerspectiveId;
            }
            set
            {
                // The key setter raises no change reports when the same Guid is assigned again.
                // The other setters in this class report a change on every assignment, even when
                // the value is unchanged.
                if (this._PerspectiveId != value)
                {
                    this.ReportPropertyChanging("PerspectiveId");
                    this._PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                    this.ReportPropertyChanged("PerspectiveId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public Guid FilterGroupId
        {
            get
            {
                return this._FilterGroupId;
            }
            set
            {
                this.ReportPropertyChanging("FilterGroupId");
                this._FilterGroupId = StructuralObject.SetValidValue(value, "FilterGroupId");
                this.ReportPropertyChanged("FilterGroupId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public double Sensitivity
        {
            get
            {
                return this._Sensitivity;
            }
            set
            {
                this.ReportPropertyChanging("Sensitivity");
                this._Sensitivity = StructuralObject.SetValidValue(value, "Sensitivity");
                this.ReportPropertyChanged("Sensitivity");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
        public double Deflection
        {
            get
            {
                return this._Deflection;
            }
            set
            {
                this.ReportPropertyChanging("Deflection");
                this._Deflection = StructuralObject.SetValidValue(value, "Deflection");
                this.ReportPropertyChanged("Deflection");
            }
        }

        /// <summary>
        /// Reads and writes the related group through the relationship manager. Null here means the
        /// group is not loaded or not linked, and assigning null clears the link.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_AllChannelControl_FilterGroup", "CfgFilterGroup")]
        public CfgFilterGroup CfgFilterGroup
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup").Value = value;
            }
        }

        [DataMember()]
        [System.ComponentModel.Browsable(false)]
        public EntityReference<CfgFilterGroup> CfgFilterGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup");
            }
            set
            {
                // A null assignment is ignored, and the current reference stays in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgFilterGroup>("ConfigModel.FK_AllChannelControl_FilterGroup", "CfgFilterGroup", value);
                }
            }
        }
    }
}
