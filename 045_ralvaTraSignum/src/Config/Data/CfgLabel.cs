/*
 * Maps a label row of the configuration model to and from the Label settings object. A label is
 * keyed by its Name and holds display and scaling values, a SeriesDescriptionId with a matching
 * navigation reference, and relationship collections to combinations, amplifier inputs, trace
 * combinations and label systems. The constructor that takes a Label copies values into the
 * backing fields and builds combination children. GetLabel goes the other way by reading the
 * related series description and the combinations, and Update copies settings from another
 * CfgLabel. Equality and hashing use only Name.
 */
using System;
using System.ComponentModel;
using Signum.VitalSigns.CMS;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Config.Data
{
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgLabel")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
	public partial class CfgLabel : EntityObject, ICfgBase, ISyncable
	{
        public Guid UniqueId
        {
            get { return Guid.Empty; }
            set { throw new NotImplementedException(); }
        }

		#region Factory Method
	
		/// <summary>
		/// Create a new CfgLabel object.
		/// </summary>
        public static CfgLabel CreateCfgLabel(global::System.String name, global::System.Guid seriesDescriptionId, global::System.Double azimuth, global::System.Double longitude, global::System.Int32 defaultColor, global::System.Double unitsPerMicroVolt, global::System.Double offset, global::System.Int32 labelFlags)
		{
			// Every column that cannot be null is set here; the nullable LastUpdated is left null.
			CfgLabel cfgLabel = new CfgLabel();
			cfgLabel.Name = name;
			cfgLabel.SeriesDescriptionId = seriesDescriptionId;
			cfgLabel.Azimuth = azimuth;
			cfgLabel.Longitude = longitude;
			cfgLabel.DefaultColor = defaultColor;
			cfgLabel.UnitsPerMicroVolt = unitsPerMicroVolt;
			cfgLabel.Offset = offset;
			cfgLabel.LabelFlags = labelFlags;
			return cfgLabel;
		}

		#endregion
		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.String Name
		{
			get
			{
				return _Name;
			}
			set
			{
				// Name is the entity key; like the other key setters it does nothing when the
				// value is unchanged, while the non-key setters below always report a change.
				if (_Name != value)
				{
					OnNameChanging(value);
					ReportPropertyChanging("Name");
					// The false argument marks the value as not nullable, so Entity Framework
					// rejects a null Name here instead of storing it.
					_Name = StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("Name");
					OnNameChanged();
				}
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
		public global::System.Guid SeriesDescriptionId
		{
			get
			{
				return _SeriesDescriptionId;
			}
			set
			{
				OnSeriesDescriptionIdChanging(value);
				ReportPropertyChanging("SeriesDescriptionId");
				_SeriesDescriptionId = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("SeriesDescriptionId");
				OnSeriesDescriptionIdChanged();
			}
		}
		/// <summary>
		/// Holds the foreign key of the series description; GetLabel does not use this id and reads
		/// the related entity through the CfgSeriesDescription navigation property instead.
		/// </summary>
		private global::System.Guid _SeriesDescriptionId;
		partial void OnSeriesDescriptionIdChanging(global::System.Guid value);
		partial void OnSeriesDescriptionIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Double Azimuth
		{
			get
			{
				return _Azimuth;
			}
			set
			{
				OnAzimuthChanging(value);
				ReportPropertyChanging("Azimuth");
				_Azimuth = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Azimuth");
				OnAzimuthChanged();
			}
		}
		private global::System.Double _Azimuth;
		partial void OnAzimuthChanging(global::System.Double value);
		partial void OnAzimuthChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Double Longitude
		{
			get
			{
				return _Longitude;
			}
			set
			{
				OnLongitudeChanging(value);
				ReportPropertyChanging("Longitude");
				_Longitude = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Longitude");
				OnLongitudeChanged();
			}
		}
		private global::System.Double _Longitude;
		partial void OnLongitudeChanging(global::System.Double value);
		partial void OnLongitudeChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Int32 DefaultColor
		{
			get
			{
				return _DefaultColor;
			}
			set
			{
				OnDefaultColorChanging(value);
				ReportPropertyChanging("DefaultColor");
				_DefaultColor = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("DefaultColor");
				OnDefaultColorChanged();
			}
		}
		/// <summary>
		/// Stored as a signed int; the Label constructor casts the colour to int and GetLabel casts
		/// it to uint, so in an unchecked context the bit pattern carries over unchanged, for
		/// example 4278190080 as a uint is stored as -16777216.
		/// </summary>
		private global::System.Int32 _DefaultColor;
		partial void OnDefaultColorChanging(global::System.Int32 value);
		partial void OnDefaultColorChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Double UnitsPerMicroVolt
		{
			get
			{
				return _UnitsPerMicroVolt;
			}
			set
			{
				OnUnitsPerMicroVoltChanging(value);
				ReportPropertyChanging("UnitsPerMicroVolt");
				_UnitsPerMicroVolt = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("UnitsPerMicroVolt");
				OnUnitsPerMicroVoltChanged();
			}
		}
		private global::System.Double _UnitsPerMicroVolt;
		partial void OnUnitsPerMicroVoltChanging(global::System.Double value);
		partial void OnUnitsPerMicroVoltChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Double Offset
		{
			get
			{
				return _Offset;
			}
			set
			{
				OnOffsetChanging(value);
				ReportPropertyChanging("Offset");
				_Offset = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Offset");
				OnOffsetChanged();
			}
		}
		private global::System.Double _Offset;
		partial void OnOffsetChanging(global::System.Double value);
		partial void OnOffsetChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
		public Nullable<global::System.DateTime> LastUpdated
		{
			get
			{
				return _LastUpdated;
			}
			set
			{
				OnLastUpdatedChanging(value);
				ReportPropertyChanging("LastUpdated");
				_LastUpdated = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("LastUpdated");
				OnLastUpdatedChanged();
			}
		}
		private Nullable<global::System.DateTime> _LastUpdated;
		partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
		partial void OnLastUpdatedChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Int32 LabelFlags
		{
			get
			{
				return _LabelFlags;
			}
			set
			{
				OnLabelFlagsChanging(value);
				ReportPropertyChanging("LabelFlags");
				_LabelFlags = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("LabelFlags");
				OnLabelFlagsChanged();
			}
		}
		/// <summary>
		/// Holds the LabelFlags enum value as an int; GetLabel casts it back to LabelFlags.
		/// </summary>
		private global::System.Int32 _LabelFlags;
		partial void OnLabelFlagsChanging(global::System.Int32 value);
		partial void OnLabelFlagsChanged();
    

		#endregion
		#region Navigation Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgAmplifierInput_CfgLabel", "CfgAmplifierSetupInput")]
		public EntityCollection<CfgAmplifierSetupInput> CfgAmplifierSetupInputs
		{
			get
			{
				// Each navigation property below reads its related entities through the
				// relationship manager by relationship name and role, with no backing field, and
				// the collection setters ignore null.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgAmplifierSetupInput>("ConfigModel.FK_CfgAmplifierInput_CfgLabel", "CfgAmplifierSetupInput");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgAmplifierSetupInput>("ConfigModel.FK_CfgAmplifierInput_CfgLabel", "CfgAmplifierSetupInput", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgLabel_CfgSeriesDescription", "CfgSeriesDescription")]
		public CfgSeriesDescription CfgSeriesDescription
		{
			get
			{
				// Value is null when the related series description has not been loaded or
				// attached, and GetLabel dereferences it without a check.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSeriesDescription", "CfgSeriesDescription").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSeriesDescription", "CfgSeriesDescription").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<CfgSeriesDescription> CfgSeriesDescriptionReference
		{
			get
			{
				// Exposes the EntityReference itself, whose Load method can fetch the related
				// series description when it is not yet in the context.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSeriesDescription", "CfgSeriesDescription");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSeriesDescription", "CfgSeriesDescription", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_LabelCombination_Label", "CfgLabelCombination")]
		public EntityCollection<CfgLabelCombination> CfgLabelCombinations
		{
			get
			{
				// Two relationships, FK_LabelCombination_Label and FK_LabelCombination_Label1,
				// both link this label to CfgLabelCombination; the constructor, GetLabel and
				// Update use only this first one.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgLabelCombination>("ConfigModel.FK_LabelCombination_Label", "CfgLabelCombination");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgLabelCombination>("ConfigModel.FK_LabelCombination_Label", "CfgLabelCombination", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_LabelCombination_Label1", "CfgLabelCombination")]
		public EntityCollection<CfgLabelCombination> CfgLabelCombinations1
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgLabelCombination>("ConfigModel.FK_LabelCombination_Label1", "CfgLabelCombination");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgLabelCombination>("ConfigModel.FK_LabelCombination_Label1", "CfgLabelCombination", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Tracecombination_Label", "CfgTraceCombination")]
		public EntityCollection<CfgTraceCombination> CfgTraceCombinations
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgTraceCombination>("ConfigModel.FK_Tracecombination_Label", "CfgTraceCombination");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgTraceCombination>("ConfigModel.FK_Tracecombination_Label", "CfgTraceCombination", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ConfigModel", "CfgLabelToLabelSystem", "CfgLabelSystem")]
		public EntityCollection<CfgLabelSystem> CfgLabelSystems
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgLabelSystem>("ConfigModel.CfgLabelToLabelSystem", "CfgLabelSystem");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgLabelSystem>("ConfigModel.CfgLabelToLabelSystem", "CfgLabelSystem", value);
				}
			}
		}

        #endregion

        /// <summary>
        /// Leaves every field at its default and adds no children; the factory method and entity
        /// materialization use it.
        /// </summary>
        public CfgLabel()
        {

        }

        /// <summary>
        /// Returns the key name, which stays null on an instance made with the empty constructor
        /// until Name is set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Writes the backing fields directly, so no partial hooks or change notifications are
        /// raised and the null check of the Name setter is bypassed. Only SeriesDescriptionId is
        /// set; the CfgSeriesDescription navigation entity is left unset.
        /// </summary>
        public CfgLabel(Label label)
        {
            this._Name = label.Name;
            this._SeriesDescriptionId = label.SeriesDescriptionId;
            this._Longitude = label.Longitude;
            this._Azimuth = label.Azimuth;
            this._DefaultColor = (int)label.DefaultColor;
            this._LastUpdated = label.LastUpdated;
            this._LabelFlags = (int)label.LabelFlag;
            // Combination children are built only when the label has a combination with a non-null
            // item list; each item becomes one CfgLabelCombination in CfgLabelCombinations.
            if (label.LabelCombination != null && label.LabelCombination.Items != null)
            {
                foreach (var item in label.LabelCombination.Items)
                {
                    var cfgLabelCombination = new CfgLabelCombination(item);
                    this.CfgLabelCombinations.Add(cfgLabelCombination);
                }
            }
            
            _UnitsPerMicroVolt = label.UnitsPerMicroVolt;
            _Offset = label.Offset;
        }

        private void OnLoaded()
        {
            // Writing the field bypasses the Name setter, so the trim raises no change
            // notification; a null _Name would make Trim throw.
            _Name = _Name.Trim();

        }

        public Label GetLabel()
        {
            // The related series description must be reachable here, because a null reference
            // throws on the next line. Its columns become the SeriesDescription constructor
            // arguments, with casts for the polarity, ACDC and acquisition enums.
            var labelSeriesDescription = this.CfgSeriesDescription;
            var seriesDescription = new SeriesDescription(labelSeriesDescription.SeriesDescriptionId, labelSeriesDescription.Name, labelSeriesDescription.Bipolar, labelSeriesDescription.Unit, (Polarity)labelSeriesDescription.DefaultPolarity,
                         labelSeriesDescription.DefaultSensitivity, labelSeriesDescription.DefaultSamplingRate, labelSeriesDescription.DefaultSpecial, (SeriesDescription.ACDCType)labelSeriesDescription.ACDCType, labelSeriesDescription.HiddenFromUI, (SeriesDescription.AcquisitionType)labelSeriesDescription.AcquisitionType)
            {
                LastUpdated = labelSeriesDescription.LastUpdated
            };
            LabelCombination combination = null;
            // A label without combination rows gets a null LabelCombination rather than an empty
            // one; otherwise the combination is named after this label and holds one item per row,
            // in collection order.
            if (this.CfgLabelCombinations.Count > 0)
            {
                combination = new LabelCombination(Name);
                foreach (var cfgLabelCombination in this.CfgLabelCombinations)
                {
                    combination.Items.Add(cfgLabelCombination.ConvertToInfo() as LabelCombinationItem);
                }
            }
            // Reads the backing fields, so the values stored on this entity pass unchanged, apart
            // from the casts of DefaultColor and LabelFlags back from their int columns.
            return new Label(Name, seriesDescription, combination, this._Longitude, this._Azimuth, (uint)_DefaultColor, this._UnitsPerMicroVolt, this._Offset, (LabelFlags)this._LabelFlags)
            {
                LastUpdated = this._LastUpdated
            };


        }
        /// <summary>
        /// Satisfies ICfgBase by returning the Label built by GetLabel, so it has the same
        /// preconditions.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            return this.GetLabel();
        }
        public void DeleteSubItems(ref ConfigEntities context)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Copies every setting except Name and LastUpdated from cfg through the public setters, so
        /// change tracking records each one; the key and the timestamp of this row are left as they
        /// were.
        /// </summary>
        public void Update(CfgLabel cfg)
        {
            this.Azimuth = cfg.Azimuth;

            // Clear removes the relationships between this label and its combinations; it does not
            // call DeleteObject on those combination objects.
            this.CfgLabelCombinations.Clear();
            // The loop runs over a copy, so it stays valid even if adding a combination here also
            // removes it from cfg's collection through relationship fixup.
            foreach (var comb in new System.Collections.Generic.List<CfgLabelCombination>(cfg.CfgLabelCombinations))
            {
                this.CfgLabelCombinations.Add(comb);
            }

            this.DefaultColor = cfg.DefaultColor;
            this.Longitude = cfg.Longitude;
            this.Offset = cfg.Offset;
            this.SeriesDescriptionId = cfg.SeriesDescriptionId;
            this.UnitsPerMicroVolt = cfg.UnitsPerMicroVolt;
            this.LabelFlags = cfg.LabelFlags;
        }

        public override bool Equals(object obj)
        {
            // Two labels are equal when their Names match, whatever their other values; null and
            // objects of other types are never equal to a label.
            var cfgLabel = obj as CfgLabel;
            return cfgLabel != null && this.Name == cfgLabel.Name;
        }

        public override int GetHashCode()
        {
            // Hashes only Name to match Equals; a label with a null Name hashes to 0.
            return this.Name == null ? 0 : this.Name.GetHashCode();
        }
    }
}
