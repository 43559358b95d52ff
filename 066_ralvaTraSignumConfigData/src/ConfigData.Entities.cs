/*
 * Maps configuration data between Entity Framework entities of the ConfigModel and the in-memory
 * settings objects Label, LabelSystem, MeasurementTool and Montage. Outward conversion goes
 * through ConvertToInfo, which rebuilds a settings object from the stored values and, where there
 * is one, the related rows; some entities are also built from a settings object through a
 * constructor or Initialize. Labels nest: a label system holds labels, a label refers to a series
 * description and holds weighted combination items, and a montage holds traces and user group
 * links. The Update methods copy values from a second entity onto an existing one. Property
 * setters report each write to the change tracker through the ReportPropertyChanging and
 * ReportPropertyChanged pair, while code that writes backing fields directly produces no such
 * reports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Linq;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgLabel")]
    public partial class CfgLabel : EntityObject, ICfgBase
    {
        #region Factory Method

        /// <summary>
        /// Create a new CfgLabel object.
        /// </summary>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="seriesDescriptionId">Initial value of the SeriesDescriptionId property.</param>
        /// <param name="azimuth">Initial value of the Azimuth property.</param>
        /// <param name="longitude">Initial value of the Longitude property.</param>
        /// <param name="defaultColor">Initial value of the DefaultColor property.</param>
        /// <param name="unitsPerMicroVolt">Initial value of the UnitsPerMicroVolt property.</param>
        /// <param name="offset">Initial value of the Offset property.</param>
        public static CfgLabel CreateCfgLabel(String name, System.Guid seriesDescriptionId, Double azimuth, Double longitude, Int32 defaultColor, Double unitsPerMicroVolt, Double offset)
        {
            // Each value goes through its property setter, so the string key is checked for null
            // and every assignment is reported. The new entity is not attached to any context.
            CfgLabel cfgLabel = new CfgLabel();
            cfgLabel.Name = name;
            cfgLabel.SeriesDescriptionId = seriesDescriptionId;
            cfgLabel.Azimuth = azimuth;
            cfgLabel.Longitude = longitude;
            cfgLabel.DefaultColor = defaultColor;
            cfgLabel.UnitsPerMicroVolt = unitsPerMicroVolt;
            cfgLabel.Offset = offset;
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
                // The key setter reports a change only when the value differs, so assigning the
                // same Name again raises no notifications.
                if (_Name != value)
                {
                    ReportPropertyChanging("Name");
                    // The false argument marks Name as not nullable, so
                    // StructuralObject.SetValidValue throws rather than storing null.
                    _Name = StructuralObject.SetValidValue(value, false, "Name");
                    ReportPropertyChanged("Name");
                }
            }
        }
        private global::System.String _Name;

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
                // Unlike the key setter, this non-key setter reports a change on every assignment,
                // even when the value is the same.
                ReportPropertyChanging("SeriesDescriptionId");
                _SeriesDescriptionId = StructuralObject.SetValidValue(value, "SeriesDescriptionId");
                ReportPropertyChanged("SeriesDescriptionId");
            }
        }
        private global::System.Guid _SeriesDescriptionId;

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
                ReportPropertyChanging("Azimuth");
                _Azimuth = StructuralObject.SetValidValue(value, "Azimuth");
                ReportPropertyChanged("Azimuth");
            }
        }
        private global::System.Double _Azimuth;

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
                ReportPropertyChanging("Longitude");
                _Longitude = StructuralObject.SetValidValue(value, "Longitude");
                ReportPropertyChanged("Longitude");
            }
        }
        private global::System.Double _Longitude;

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
                ReportPropertyChanging("DefaultColor");
                _DefaultColor = StructuralObject.SetValidValue(value, "DefaultColor");
                ReportPropertyChanged("DefaultColor");
            }
        }
        private global::System.Int32 _DefaultColor;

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
                ReportPropertyChanging("UnitsPerMicroVolt");
                _UnitsPerMicroVolt = StructuralObject.SetValidValue(value, "UnitsPerMicroVolt");
                ReportPropertyChanged("UnitsPerMicroVolt");
            }
        }
        private global::System.Double _UnitsPerMicroVolt;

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
                ReportPropertyChanging("Offset");
                _Offset = StructuralObject.SetValidValue(value, "Offset");
                ReportPropertyChanged("Offset");
            }
        }
        private global::System.Double _Offset;

        #endregion
        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgLabel_CfgSensorType1", "CfgSeriesDescription")]
        public CfgSeriesDescription CfgSeriesDescription
        {
            get
            {
                // Reads the entity on the far side of the relationship. It is null when no series
                // description is attached or the reference has not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSensorType1", "CfgSeriesDescription").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSensorType1", "CfgSeriesDescription").Value = value;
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
                // Returns the EntityReference itself, so callers can load or inspect the
                // relationship without reading Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSensorType1", "CfgSeriesDescription");
            }
            set
            {
                // A null value is ignored, and the existing reference object stays in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgLabel_CfgSensorType1", "CfgSeriesDescription", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_LabelCombination_Label", "CfgLabelCombination")]
        public EntityCollection<CfgLabelCombination> CfgLabelCombinations
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgLabelCombination>("ConfigModel.FK_LabelCombination_Label", "CfgLabelCombination");
            }
            set
            {
                // As with the reference above, a null collection is ignored rather than clearing
                // the relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgLabelCombination>("ConfigModel.FK_LabelCombination_Label", "CfgLabelCombination", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Parameterless constructor, used by the factory method and by Entity Framework when it
        /// materializes rows.
        /// </summary>
        public CfgLabel()
        {
        }

        /// <summary>
        /// Copies a Label into a new, detached entity by writing the backing fields directly. This
        /// skips the change reports and the null check that the property setters make.
        /// </summary>
        public CfgLabel(Label label)
        {
            _Name = label.Name;
            _SeriesDescriptionId = label.SeriesDescriptionId;
            _Longitude = label.Longitude;
            _Azimuth = label.Azimuth;

            // The Int32 field carries the color as its bit pattern. If the source holds an
            // unsigned value such as 4294967295, the default unchecked cast stores -1, and the
            // (uint) cast in GetLabel turns -1 back into 4294967295.
            _DefaultColor = (Int32)label.DefaultColor;
            // Combination rows are created only when both the combination and its item list exist.
            // Otherwise the label gets no combination rows.
            if (label.LabelCombination != null && label.LabelCombination.Items != null)
            {
                CfgLabelCombination cfg;
                foreach (LabelCombinationItem item in label.LabelCombination.Items)
                {
                    // Each item becomes its own CfgLabelCombination entity, which is added to this
                    // label's related collection.
                    cfg = new CfgLabelCombination(item);
                    CfgLabelCombinations.Add(cfg);
                }
            }
            _UnitsPerMicroVolt = label.UnitsPerMicroVolt;
            _Offset = label.Offset;
        }

        /// <summary>
        /// Trims whitespace around the key by writing the field directly, so the change tracker
        /// sees no modification. It needs Name to be set.
        /// </summary>
        private void OnLoaded()
        {
            _Name = _Name.Trim();
        }

        /// <summary>
        /// Rebuilds the in-memory Label from this entity, its related series description and its
        /// combination rows.
        /// </summary>
        public Label GetLabel()
        {
            // The series description must be loaded. If the navigation property returns null,
            // reading its fields on the next line throws.
            CfgSeriesDescription cfgseriesdescription = this.CfgSeriesDescription;
            // The stored numbers are cast back to Polarity and to the SeriesDescription.ACDCType
            // enum, and the sampling rate is cast to double, rebuilding the sensor description
            // from the related row.
            SeriesDescription sensor = new SeriesDescription(cfgseriesdescription.SeriesDescriptionId, cfgseriesdescription.Name, cfgseriesdescription.Bipolar, cfgseriesdescription.Unit, (Polarity)cfgseriesdescription.DefaultPolarity, cfgseriesdescription.DefaultSensitivity, (double)cfgseriesdescription.DefaultSamplingRate, cfgseriesdescription.DefaultSpecial, (SeriesDescription.ACDCType)cfgseriesdescription.ACDCType);
            LabelCombination labelCombination = null;

            // A combination is built only when at least one item exists, so a label stored without
            // items comes back with a null combination. The combination is named after the label's
            // Name.
            if (CfgLabelCombinations.Count > 0)
            {
                labelCombination = new LabelCombination(Name);
                // Each item converts through CfgLabelCombination.ConvertToInfo, which yields a
                // LabelCombinationItem.
                foreach (CfgLabelCombination cfgLabelCombination in CfgLabelCombinations)
                    labelCombination.Items.Add(cfgLabelCombination.ConvertToInfo() as LabelCombinationItem);
            }

            // The Label constructor takes Longitude before Azimuth, the reverse of the factory
            // method's parameter order.
            Label result = new Label(Name, sensor, labelCombination, _Longitude, _Azimuth, (uint)_DefaultColor, _UnitsPerMicroVolt, _Offset);
            return result;
        }

        #region ICfgBase Members

        /// <summary>
        /// Gives the same result as GetLabel, with the same need for a loaded series description.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            return GetLabel();
        }

        /// <summary>
        /// Copies every value except Name from cfg onto this entity. Name is the key and is left
        /// unchanged, so this label keeps its identity.
        /// </summary>
        public void Update(CfgLabel cfg)
        {
            Azimuth = cfg.Azimuth;
            // Existing combinations are detached first, so the result holds exactly cfg's items
            // rather than a merge of both sets.
            CfgLabelCombinations.Clear();
            // The loop enumerates a copy of cfg's collection, because an item belongs to only one
            // label and adding it here removes it from cfg's collection.
            foreach(CfgLabelCombination c in cfg.CfgLabelCombinations.ToList())
            {
                CfgLabelCombinations.Add(c);   
            }
            DefaultColor = cfg.DefaultColor;
            Longitude = cfg.Longitude;
            Offset = cfg.Offset;
            // Only the id is copied. The CfgSeriesDescription navigation property is not touched
            // here.
            SeriesDescriptionId = cfg.SeriesDescriptionId;
            UnitsPerMicroVolt = cfg.UnitsPerMicroVolt;

        }

        #endregion
        /// <summary>
        /// Two labels are equal when their Names match, whatever their other values. A null
        /// argument or one that is not a CfgLabel gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            CfgLabel item = obj as CfgLabel;
            return item != null && this.Name == item.Name;
        }

        /// <summary>
        /// The hash code comes from Name, the value Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            // A null Name hashes to 0, which agrees with Equals treating two null names as equal.
            return this.Name == null ? 0 : this.Name.GetHashCode();
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgLabelCombination")]
    public partial class CfgLabelCombination : EntityObject, ICfgBase, IConvertToCfg
    {
        #region Factory Method

        /// <summary>
        /// Create a new CfgLabelCombination object.
        /// </summary>
        /// <param name="combinationLabelName">Initial value of the CombinationLabelName property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="weight">Initial value of the Weight property.</param>
        public static CfgLabelCombination CreateCfgLabelCombination(String combinationLabelName, String name, Double weight)
        {
            // Both key parts pass through their setters, which reject null and report the
            // assignment.
            CfgLabelCombination cfgLabelCombination = new CfgLabelCombination();
            cfgLabelCombination.CombinationLabelName = combinationLabelName;
            cfgLabelCombination.Name = name;
            cfgLabelCombination.Weight = weight;
            return cfgLabelCombination;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String CombinationLabelName
        {
            get
            {
                return _CombinationLabelName;
            }
            set
            {
                // CombinationLabelName and Name together form the key, and each key setter reports
                // only real changes.
                if (_CombinationLabelName != value)
                {
                    ReportPropertyChanging("CombinationLabelName");
                    _CombinationLabelName = StructuralObject.SetValidValue(value, false, "CombinationLabelName");
                    ReportPropertyChanged("CombinationLabelName");
                }
            }
        }
        private global::System.String _CombinationLabelName;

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
                if (_Name != value)
                {
                    ReportPropertyChanging("Name");
                    _Name = StructuralObject.SetValidValue(value, false, "Name");
                    ReportPropertyChanged("Name");
                }
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                ReportPropertyChanging("Weight");
                _Weight = StructuralObject.SetValidValue(value, "Weight");
                ReportPropertyChanged("Weight");
            }
        }
        private global::System.Double _Weight;
        #endregion

        /// <summary>
        /// Parameterless constructor, used by the factory method, by Initialize callers and by
        /// Entity Framework materialization.
        /// </summary>
        public CfgLabelCombination()
        {
            
        }
        /// <summary>
        /// Builds the entity from a combination item through the same path Initialize uses, but
        /// without its type check.
        /// </summary>
        public CfgLabelCombination(LabelCombinationItem item)
        {
            _Initialize(item);
        }

        /// <summary>
        /// LabelName is a second view of the Name key field. It reads and writes _Name directly, so
        /// setting it reports no change and makes no null check.
        /// </summary>
        public string LabelName
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public ISettingsInfo ConvertToInfo()
        {
            // Arguments are passed in the order combination label name, label name, weight,
            // matching the order in which _Initialize reads them from an item.
            return new LabelCombinationItem(CombinationLabelName,LabelName,Weight);
        }

        /// <summary>
        /// The body is empty: this entity has no related collections of its own to remove.
        /// </summary>
        public void DeleteSubItems(ref ConfigEntities context)
        {
            
        }

        #region IConvertToCfg Members

        public void Initialize(ISettingsInfo info, params object[] extraInfo)
        {
            // Any argument that is not a LabelCombinationItem, including null, throws
            // NotSupportedException. The extraInfo argument is ignored.
            if (!(info is LabelCombinationItem))
                throw new NotSupportedException();
            LabelCombinationItem inf = info as LabelCombinationItem;
            _Initialize(inf);

        }

        /// <summary>
        /// Weight and CombinationLabelName go through their reporting setters, while the label name
        /// goes through LabelName and is written without a report.
        /// </summary>
        private void _Initialize(LabelCombinationItem item)
        {
            Weight = item.Weight;
            CombinationLabelName = item.CombinationLabelName;
            LabelName = item.LabelName;
        }

        #endregion

    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgLabelSystem")]
    public partial class CfgLabelSystem : EntityObject, ICfgBase
    {
        #region Factory Method

        /// <summary>
        /// Create a new CfgLabelSystem object.
        /// </summary>
        /// <param name="labelSystemId">Initial value of the LabelSystemId property.</param>
        /// <param name="labelSystem">Initial value of the LabelSystem property.</param>
        public static CfgLabelSystem CreateCfgLabelSystem(global::System.Guid labelSystemId, String labelSystem)
        {
            // The id is the key, and the name setter rejects null.
            CfgLabelSystem cfgLabelSystem = new CfgLabelSystem();
            cfgLabelSystem.LabelSystemId = labelSystemId;
            cfgLabelSystem.LabelSystem = labelSystem;
            return cfgLabelSystem;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid LabelSystemId
        {
            get
            {
                return _LabelSystemId;
            }
            set
            {
                // The key setter reports only real changes. A Guid key needs no null check.
                if (_LabelSystemId != value)
                {
                    ReportPropertyChanging("LabelSystemId");
                    _LabelSystemId = StructuralObject.SetValidValue(value, "LabelSystemId");
                    ReportPropertyChanged("LabelSystemId");
                }
            }
        }
        private global::System.Guid _LabelSystemId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String LabelSystem
        {
            get
            {
                return _LabelSystem;
            }
            set
            {
                ReportPropertyChanging("LabelSystem");
                _LabelSystem = StructuralObject.SetValidValue(value, false, "LabelSystem");
                ReportPropertyChanged("LabelSystem");
            }
        }
        private global::System.String _LabelSystem;

        #endregion
        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "CfgLabelToLabelSystem", "CfgLabel")]
        public EntityCollection<CfgLabel> CfgLabels
        {
            get
            {
                // Labels that belong to this system, reached through the CfgLabelToLabelSystem
                // relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgLabel>("ConfigModel.CfgLabelToLabelSystem", "CfgLabel");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgLabel>("ConfigModel.CfgLabelToLabelSystem", "CfgLabel", value);
                }
            }
        }

        #endregion

        public CfgLabelSystem()
        {
        }

        /// <summary>
        /// Unlike the CfgLabel constructor, this one goes through the setters, so the name is
        /// null-checked and both assignments are reported. No labels are copied from the system.
        /// </summary>
        public CfgLabelSystem(LabelSystem system)
        {
            LabelSystem = system.LabelSystemName;
            LabelSystemId = system.LabelSystemId;
        }

        public ISettingsInfo ConvertToInfo()
        {
            // Each stored label converts through CfgLabel.ConvertToInfo, so every label needs its
            // series description loaded.
            List<Label> labels = new List<Label>();
            foreach (CfgLabel cfg in CfgLabels)
            {
                labels.Add(cfg.ConvertToInfo() as Label);
            }
            // The id is set after construction through an object initializer, because the
            // constructor takes only the labels and the name.
            return new LabelSystem(labels.ToArray(), LabelSystem) { LabelSystemId = _LabelSystemId };
        }

        /// <summary>
        /// Brings this system in line with cfg. The name is copied, then labels missing from cfg
        /// are removed and labels found only in cfg are added. Labels in both are left as they are,
        /// and the id is not copied.
        /// </summary>
        public void Update(CfgLabelSystem cfg)
        {
            LabelSystem = cfg.LabelSystem;
            // ToList takes a snapshot, because removing items while enumerating the collection
            // itself would invalidate the enumerator.
            foreach (CfgLabel item in CfgLabels.ToList())
            {
                if (!cfg.CfgLabels.Contains(item))
                {
                    CfgLabels.Remove(item);
                }
            }
            // Additions run after removals. If cfg holds labels A and B and this system holds B
            // and C, then C is removed and A is added, leaving A and B.
            foreach (CfgLabel item in cfg.CfgLabels)
            {
                if (!CfgLabels.Contains(item))
                {
                    CfgLabels.Add(item);
                }
            }
        }
    }
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgMeasurementTool")]
    public partial class CfgMeasurementTool : EntityObject, ICfgBase
    {
        /// <summary>
        /// Maps the three stored values straight onto a new MeasurementTool. This entity has no
        /// related rows to convert.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            MeasurementTool result = new MeasurementTool(MeasurementToolId, Name, EventTypeId);
            return result;
        }
        #region Factory Method

        /// <summary>
        /// Create a new CfgMeasurementTool object.
        /// </summary>
        /// <param name="measurementToolId">Initial value of the MeasurementToolId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        public static CfgMeasurementTool CreateCfgMeasurementTool(global::System.Guid measurementToolId, String name, global::System.Guid eventTypeId)
        {
            CfgMeasurementTool cfgMeasurementTool = new CfgMeasurementTool();
            cfgMeasurementTool.MeasurementToolId = measurementToolId;
            cfgMeasurementTool.Name = name;
            cfgMeasurementTool.EventTypeId = eventTypeId;
            return cfgMeasurementTool;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid MeasurementToolId
        {
            get
            {
                return _MeasurementToolId;
            }
            set
            {
                if (_MeasurementToolId != value)
                {
                    ReportPropertyChanging("MeasurementToolId");
                    _MeasurementToolId = StructuralObject.SetValidValue(value, "MeasurementToolId");
                    ReportPropertyChanged("MeasurementToolId");
                }
            }
        }
        private global::System.Guid _MeasurementToolId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Unlike the key setter above it, the Name setter reports on every write, and it
                // rejects null.
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid EventTypeId
        {
            get
            {
                return _EventTypeId;
            }
            set
            {
                ReportPropertyChanging("EventTypeId");
                _EventTypeId = StructuralObject.SetValidValue(value, "EventTypeId");
                ReportPropertyChanged("EventTypeId");
            }
        }
        private global::System.Guid _EventTypeId;

        #endregion
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgMontage")]
    public partial class CfgMontage : EntityObject, ICfgBase, IConvertToCfg
    {
        #region Factory Method

        /// <summary>
        /// Create a new CfgMontage object.
        /// </summary>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="displayId">Initial value of the DisplayId property.</param>
        /// <param name="index">Initial value of the Index property.</param>
        public static CfgMontage CreateCfgMontage(global::System.Guid montageId, String name, global::System.Guid displayId, Int32 index)
        {
            CfgMontage cfgMontage = new CfgMontage();
            cfgMontage.MontageId = montageId;
            cfgMontage.Name = name;
            cfgMontage.DisplayId = displayId;
            cfgMontage.Index = index;
            return cfgMontage;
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
                if (_MontageId != value)
                {
                    ReportPropertyChanging("MontageId");
                    _MontageId = StructuralObject.SetValidValue(value, "MontageId");
                    ReportPropertyChanged("MontageId");
                }
            }
        }
        private global::System.Guid _MontageId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid DisplayId
        {
            get
            {
                return _DisplayId;
            }
            set
            {
                ReportPropertyChanging("DisplayId");
                _DisplayId = StructuralObject.SetValidValue(value, "DisplayId");
                ReportPropertyChanged("DisplayId");
            }
        }
        private global::System.Guid _DisplayId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Index
        {
            get
            {
                return _Index;
            }
            set
            {
                ReportPropertyChanging("Index");
                _Index = StructuralObject.SetValidValue(value, "Index");
                ReportPropertyChanged("Index");
            }
        }
        private global::System.Int32 _Index;

        #endregion
        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Trace_Montage", "CfgTrace")]
        public EntityCollection<CfgTrace> CfgTraces
        {
            // Traces of this montage. Their order comes from each trace's Index, not from the
            // collection.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgTrace>("ConfigModel.FK_Trace_Montage", "CfgTrace");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgTrace>("ConfigModel.FK_Trace_Montage", "CfgTrace", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgMontage2UserGroup_CfgMontage", "CfgMontage2UserGroup")]
        public EntityCollection<CfgMontage2UserGroup> CfgMontage2UserGroup
        {
            get
            {
                // Link rows for the user groups permitted on this montage. Each row pairs
                // MontageId with a UserGroupId.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgMontage2UserGroup>("ConfigModel.FK_CfgMontage2UserGroup_CfgMontage", "CfgMontage2UserGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgMontage2UserGroup>("ConfigModel.FK_CfgMontage2UserGroup_CfgMontage", "CfgMontage2UserGroup", value);
                }
            }
        }

        #endregion

        public CfgMontage()
        {
        }

        /// <summary>
        /// Builds a montage entity and its child rows from a Montage. It goes through the setters,
        /// so each assignment is reported.
        /// </summary>
        public CfgMontage(Montage montage)
        {
            Name = montage.Name;
            Index = montage.Index;
            DisplayId = montage.DisplayId;
            // MontageId is set before the loops, because each CfgTrace and each user group link is
            // created with it.
            MontageId = montage.MontageId;

            foreach (MontageTrace item in montage.Traces)
            {
                // Traces without a Name are skipped. For a montage with three traces, one of them
                // unnamed, two CfgTrace rows result.
                if (item.Name != null)
                {
                    var t = new CfgTrace(item,MontageId);
                    CfgTraces.Add(t);
                }
            }
            foreach (Guid gid in montage.PermittedUserGroupIds)
            {
                // The factory is called through the full type name because, inside this class, the
                // simple name CfgMontage2UserGroup resolves to the collection property of the same
                // name.
                CfgMontage2UserGroup.Add(
                ralvaTra.Signum.Config.Data.CfgMontage2UserGroup.CreateCfgMontage2UserGroup(MontageId, gid));
            }
        }

        public ISettingsInfo ConvertToInfo()
        {
            List<MontageTrace> traces = new List<MontageTrace>();
            // Traces are sorted by Index, so the MontageTrace array follows Index order whatever
            // order the collection holds them in.
            foreach (var item in CfgTraces.OrderBy(c=>c.Index))
            {
                traces.Add(item.ConvertToInfo() as MontageTrace);
            }
            // The user group ids are passed as a deferred Select over the link collection, which
            // is evaluated only when it is enumerated.
            var result = new Montage(_Name, _MontageId, _DisplayId, traces.ToArray(), _Index,
                this.CfgMontage2UserGroup.Select(u=>u.UserGroupId));
            return result;
        }

        /// <summary>
        /// Fills this entity from a Montage. Any other info type, or null, leaves it unchanged
        /// without an error, and extraInfo is ignored. Permitted user groups are not read in this
        /// method.
        /// </summary>
        public void Initialize(ISettingsInfo info, params object[] extraInfo)
        {
            if (info is Montage)
            {
                var montage = info as Montage;
                this.MontageId = montage.MontageId;
                this.Name = montage.Name;
                // Index is copied, as in the Montage constructor.
                this.Index = montage.Index;
                this.DisplayId = montage.DisplayId;
                var cfgTraces = new List<CfgTrace>();
                foreach (MontageTrace item in montage.Traces)
                {
                    // Here a trace is kept only when it has at least one combination, which is a
                    // different filter from the constructor's non-null Name check.
                    if (item.Combinations!= null && item.Combinations.Count > 0)
                    {
                        CfgTrace trace = new CfgTrace();
                        // Each trace receives the whole montage as extra information along with
                        // its own MontageTrace.
                        trace.Initialize(item, montage);
                        cfgTraces.Add(trace);
                    }
                }
                // A new EntityCollection is handed to the CfgTraces setter, which passes it to
                // InitializeRelatedCollection. The traces are then added in Index order, and
                // because ConvertToInfo sorts again, reading back does not depend on this
                // insertion order.
                this.CfgTraces = new EntityCollection<CfgTrace>();
                foreach (var item in cfgTraces.OrderBy(c=>c.Index))
                {
                    this.CfgTraces.Add(item);
                }

            }
        }
    }

    #endregion
  
}
