#pragma warning disable 1591

using System;
using System.Linq;

namespace ralvaTra.Signum.Config.Data {

	#region CfgPerspectives
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgPerspective")]
	[global::System.Serializable()]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public class CfgPerspective : global::System.Data.Objects.DataClasses.EntityObject, ralvaTra.Signum.Data.ICfgBase
	{
        /// <summary>
        /// Convert this Perspective to ISettingsInfo.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            return new ralvaTra.Signum.Data.Perspective(
                this.PerspectiveId,
                from u in this.CfgPerspective2UserGroup select u.UserGroupId
            )
            {
                MontageId = this.MontageId,
                MontageIds = (from m in this.CfgMontages select m.MontageId).ToArray(),
                EventPaletteId = this.EventPaletteId,
                AllChannelControl = this.CfgAllChannelControl.ConvertToInfo() as ralvaTra.Signum.Data.AllChannelControl,
                Name = this.Name,
                OverviewSetupId = this.OverviewSetupId.HasValue ? this.OverviewSetupId.Value : Guid.Empty,
                Timebase = new ralvaTra.Signum.Data.Timebase((ralvaTra.Signum.Data.TimeBaseUnitType)this.TimebaseUnit, this.TimebaseValue),
                AmplifierSetupId = this.AmplifierSetupId.HasValue ? this.AmplifierSetupId.Value : Guid.Empty,
                PerspectiveTypeId = this.PerspectiveTypeId.HasValue ? this.PerspectiveTypeId.Value : ralvaTra.Signum.Data.PerspectiveTypes.Review,
                AlternativeEventPaletteId = this.AlternativeEventPaletteId.HasValue ? this.AlternativeEventPaletteId.Value : Guid.Empty
            };
        }
	
		/// <summary>
		/// Create a new CfgPerspective object.
		/// </summary>
		/// <param name="perspectiveId">Initial value of the PerspectiveId property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="montageId">Initial value of the MontageId property.</param>
		/// <param name="eventPaletteId">Initial value of the EventPaletteId property.</param>
		/// <param name="timebaseUnit">Initial value of the TimebaseUnit property.</param>
		/// <param name="timebaseValue">Initial value of the TimebaseValue property.</param>
		public static CfgPerspective CreateCfgPerspective(global::System.Guid perspectiveId, global::System.String name, global::System.Guid montageId, global::System.Guid eventPaletteId, global::System.Int32 timebaseUnit, global::System.Double timebaseValue)
		{
			CfgPerspective cfgPerspective = new CfgPerspective();
			cfgPerspective.PerspectiveId = perspectiveId;
			cfgPerspective.Name = name;
			cfgPerspective.MontageId = montageId;
			cfgPerspective.EventPaletteId = eventPaletteId;
			cfgPerspective.TimebaseUnit = timebaseUnit;
			cfgPerspective.TimebaseValue = timebaseValue;
			return cfgPerspective;
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid PerspectiveId
		{
			get
			{
				return this._PerspectiveId;
			}
			set
			{
				if (this._PerspectiveId != value)
				{
					this.ReportPropertyChanging("PerspectiveId");
					this._PerspectiveId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "PerspectiveId");
					this.ReportPropertyChanged("PerspectiveId");
				}
			}
		}
		private global::System.Guid _PerspectiveId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				this.ReportPropertyChanging("Name");
				this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
				this.ReportPropertyChanged("Name");
			}
		}
		private global::System.String _Name;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid MontageId
		{
			get
			{
				return this._MontageId;
			}
			set
			{
				this.ReportPropertyChanging("MontageId");
				this._MontageId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MontageId");
				this.ReportPropertyChanged("MontageId");
			}
		}
		private global::System.Guid _MontageId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid EventPaletteId
		{
			get
			{
				return this._EventPaletteId;
			}
			set
			{
				this.ReportPropertyChanging("EventPaletteId");
				this._EventPaletteId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventPaletteId");
				this.ReportPropertyChanged("EventPaletteId");
			}
		}
		private global::System.Guid _EventPaletteId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Nullable<global::System.Guid> OverviewSetupId
		{
			get
			{
				return this._OverviewSetupId;
			}
			set
			{
				this.ReportPropertyChanging("OverviewSetupId");
				this._OverviewSetupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "OverviewSetupId");
				this.ReportPropertyChanged("OverviewSetupId");
			}
		}
		private global::System.Nullable<global::System.Guid> _OverviewSetupId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 TimebaseUnit
		{
			get
			{
				return this._TimebaseUnit;
			}
			set
			{
				this.ReportPropertyChanging("TimebaseUnit");
				this._TimebaseUnit = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimebaseUnit");
				this.ReportPropertyChanged("TimebaseUnit");
			}
		}
		private global::System.Int32 _TimebaseUnit;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Double TimebaseValue
		{
			get
			{
				return this._TimebaseValue;
			}
			set
			{
				this.ReportPropertyChanging("TimebaseValue");
				this._TimebaseValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimebaseValue");
				this.ReportPropertyChanged("TimebaseValue");
			}
		}
		private global::System.Double _TimebaseValue;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Nullable<global::System.Guid> AmplifierSetupId
		{
			get
			{
				return this._AmplifierSetupId;
			}
			set
			{
				this.ReportPropertyChanging("AmplifierSetupId");
				this._AmplifierSetupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AmplifierSetupId");
				this.ReportPropertyChanged("AmplifierSetupId");
			}
		}
		private global::System.Nullable<global::System.Guid> _AmplifierSetupId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Nullable<global::System.Guid> AlternativeEventPaletteId
		{
			get
			{
				return this._AlternativeEventPaletteId;
			}
			set
			{
				this.ReportPropertyChanging("AlternativeEventPaletteId");
				this._AlternativeEventPaletteId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AlternativeEventPaletteId");
				this.ReportPropertyChanged("AlternativeEventPaletteId");
			}
		}
		private global::System.Nullable<global::System.Guid> _AlternativeEventPaletteId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Nullable<global::System.Guid> PerspectiveTypeId
		{
			get
			{
				return this._PerspectiveTypeId;
			}
			set
			{
				this.ReportPropertyChanging("PerspectiveTypeId");
				this._PerspectiveTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "PerspectiveTypeId");
				this.ReportPropertyChanged("PerspectiveTypeId");
			}
		}
		private global::System.Nullable<global::System.Guid> _PerspectiveTypeId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl")]
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public ralvaTra.Signum.Config.Data.CfgAllChannelControl CfgAllChannelControl
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<ralvaTra.Signum.Config.Data.CfgAllChannelControl> CfgAllChannelControlReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ralvaTra.Signum.Config.Data.CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective_CfgMontage", "CfgMontage")]
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		public ralvaTra.Signum.Config.Data.CfgMontage CfgMontage
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgMontage>("ConfigModel.FK_CfgPerspective_CfgMontage", "CfgMontage").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgMontage>("ConfigModel.FK_CfgPerspective_CfgMontage", "CfgMontage").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<ralvaTra.Signum.Config.Data.CfgMontage> CfgMontageReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgMontage>("ConfigModel.FK_CfgPerspective_CfgMontage", "CfgMontage");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ralvaTra.Signum.Config.Data.CfgMontage>("ConfigModel.FK_CfgPerspective_CfgMontage", "CfgMontage", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "Perspective2AvailableMontage", "CfgMontage")]
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		public global::System.Data.Objects.DataClasses.EntityCollection<ralvaTra.Signum.Config.Data.CfgMontage> CfgMontages
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ralvaTra.Signum.Config.Data.CfgMontage>("ConfigModel.Perspective2AvailableMontage", "CfgMontage");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ralvaTra.Signum.Config.Data.CfgMontage>("ConfigModel.Perspective2AvailableMontage", "CfgMontage", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective2UserGroup")]
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		public global::System.Data.Objects.DataClasses.EntityCollection<ralvaTra.Signum.Config.Data.CfgPerspective2UserGroup> CfgPerspective2UserGroup
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ralvaTra.Signum.Config.Data.CfgPerspective2UserGroup>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective2UserGroup");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ralvaTra.Signum.Config.Data.CfgPerspective2UserGroup>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective2UserGroup", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective_CfgAmplifierSetup", "CfgAmplifierSetup")]
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		public ralvaTra.Signum.Config.Data.CfgAmplifierSetup CfgAmplifierSetup
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierSetup>("ConfigModel.FK_CfgPerspective_CfgAmplifierSetup", "CfgAmplifierSetup").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierSetup>("ConfigModel.FK_CfgPerspective_CfgAmplifierSetup", "CfgAmplifierSetup").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<ralvaTra.Signum.Config.Data.CfgAmplifierSetup> CfgAmplifierSetupReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierSetup>("ConfigModel.FK_CfgPerspective_CfgAmplifierSetup", "CfgAmplifierSetup");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ralvaTra.Signum.Config.Data.CfgAmplifierSetup>("ConfigModel.FK_CfgPerspective_CfgAmplifierSetup", "CfgAmplifierSetup", value);
				}
			}
		}
	}
	
	#endregion
	#region CfgSeriesDescriptions
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgSeriesDescription")]
	[global::System.Serializable()]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public class CfgSeriesDescription : global::System.Data.Objects.DataClasses.EntityObject, ralvaTra.Signum.Data.ICfgBase
	{
        public double DefaultSensitivity
        {
            get 
            {
               return SeriesDescriptionId == ralvaTra.Signum.Data.SeriesDescriptions.FENVEZA ? 70 : 500;
            }
            set {}
        }

        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            return new ralvaTra.Signum.Data.SeriesDescription(
                this.SeriesDescriptionId,
                this.Name,
                this.Bipolar,
                this.Unit,
                (ralvaTra.Signum.Data.Polarity)this.DefaultPolarity,
                this.DefaultSensitivity,
                this.DefaultSamplingRate,
                this.DefaultSpecial,
                (ralvaTra.Signum.Data.SeriesDescription.ACDCType)this.ACDCType
            );
        }
	
		/// <summary>
		/// Create a new CfgSeriesDescription object.
		/// </summary>
		/// <param name="seriesDescriptionId">Initial value of the SeriesDescriptionId property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="bipolar">Initial value of the Bipolar property.</param>
		/// <param name="unit">Initial value of the Unit property.</param>
		/// <param name="defaultPolarity">Initial value of the DefaultPolarity property.</param>
		/// <param name="defaultSamplingRate">Initial value of the DefaultSamplingRate property.</param>
		/// <param name="defaultSpecial">Initial value of the DefaultSpecial property.</param>
		/// <param name="aCDCType">Initial value of the ACDCType property.</param>
		public static CfgSeriesDescription CreateCfgSeriesDescription(global::System.Guid seriesDescriptionId, global::System.String name, global::System.Boolean bipolar, global::System.String unit, global::System.Int32 defaultPolarity, global::System.Int32 defaultSamplingRate, global::System.Boolean defaultSpecial, global::System.Int32 aCDCType)
		{
			CfgSeriesDescription cfgSeriesDescription = new CfgSeriesDescription();
			cfgSeriesDescription.SeriesDescriptionId = seriesDescriptionId;
			cfgSeriesDescription.Name = name;
			cfgSeriesDescription.Bipolar = bipolar;
			cfgSeriesDescription.Unit = unit;
			cfgSeriesDescription.DefaultPolarity = defaultPolarity;
			cfgSeriesDescription.DefaultSamplingRate = defaultSamplingRate;
			cfgSeriesDescription.DefaultSpecial = defaultSpecial;
			cfgSeriesDescription.ACDCType = aCDCType;
			return cfgSeriesDescription;
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid SeriesDescriptionId
		{
			get
			{
				return this._SeriesDescriptionId;
			}
			set
			{
				if (this._SeriesDescriptionId != value)
				{
					this.ReportPropertyChanging("SeriesDescriptionId");
					this._SeriesDescriptionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SeriesDescriptionId");
					this.ReportPropertyChanged("SeriesDescriptionId");
				}
			}
		}
		private global::System.Guid _SeriesDescriptionId;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				this.ReportPropertyChanging("Name");
				this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
				this.ReportPropertyChanged("Name");
			}
		}
		private global::System.String _Name;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean Bipolar
		{
			get
			{
				return this._Bipolar;
			}
			set
			{
				this.ReportPropertyChanging("Bipolar");
				this._Bipolar = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Bipolar");
				this.ReportPropertyChanged("Bipolar");
			}
		}
		private global::System.Boolean _Bipolar;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Unit
		{
			get
			{
				return this._Unit;
			}
			set
			{
				this.ReportPropertyChanging("Unit");
				this._Unit = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Unit");
				this.ReportPropertyChanged("Unit");
			}
		}
		private global::System.String _Unit;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 DefaultPolarity
		{
			get
			{
				return this._DefaultPolarity;
			}
			set
			{
				this.ReportPropertyChanging("DefaultPolarity");
				this._DefaultPolarity = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DefaultPolarity");
				this.ReportPropertyChanged("DefaultPolarity");
			}
		}
		private global::System.Int32 _DefaultPolarity;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 DefaultSamplingRate
		{
			get
			{
				return this._DefaultSamplingRate;
			}
			set
			{
				this.ReportPropertyChanging("DefaultSamplingRate");
				this._DefaultSamplingRate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DefaultSamplingRate");
				this.ReportPropertyChanged("DefaultSamplingRate");
			}
		}
		private global::System.Int32 _DefaultSamplingRate;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean DefaultSpecial
		{
			get
			{
				return this._DefaultSpecial;
			}
			set
			{
				this.ReportPropertyChanging("DefaultSpecial");
				this._DefaultSpecial = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DefaultSpecial");
				this.ReportPropertyChanged("DefaultSpecial");
			}
		}
		private global::System.Boolean _DefaultSpecial;
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 ACDCType
		{
			get
			{
				return this._ACDCType;
			}
			set
			{
				this.ReportPropertyChanging("ACDCType");
				this._ACDCType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ACDCType");
				this.ReportPropertyChanged("ACDCType");
			}
		}
		private global::System.Int32 _ACDCType;
	}
	
	#endregion
}
