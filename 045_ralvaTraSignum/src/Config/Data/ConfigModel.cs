/*
 * Entity Framework entity classes map three configuration records of the ConfigModel to objects:
 * overview setups, panel items and perspectives. Each class derives from EntityObject, so every
 * scalar setter brackets its write with ReportPropertyChanging and ReportPropertyChanged, and the
 * object context uses those calls to track changes. Related rows are reached through the
 * RelationshipManager by relationship name rather than through stored fields. Constructors taking
 * a ralvaTra.Signum.Data object copy settings into an entity, and ConvertToInfo copies an entity
 * back into a new ISettingsInfo object. That reverse step recursively converts related overviews
 * and the all-channel control.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// Persisted overview setup that owns a collection of CfgOverview rows through
    /// FK_Overview_OverviewSetup. ISyncable identity is exposed through UniqueId, which is backed
    /// by the entity key.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgOverviewSetup")]
    [DataContract(IsReference=true)]
    public class CfgOverviewSetup : EntityObject, ralvaTra.Signum.Data.ICfgBase, ralvaTra.Patient.Data.ISyncable
    {
        /// <summary>
        /// Used by the static factory and by Entity Framework when it materializes rows; every
        /// field keeps its default until set.
        /// </summary>
        public CfgOverviewSetup()
        {
        }

        /// <summary>
        /// Copies the scalar settings straight into the backing fields, so no change notifications
        /// are raised for them. Only UserId goes through its property and reports a change.
        /// LastUpdatedUserId and the CfgOverviews collection are not filled from the argument here.
        /// </summary>
        public CfgOverviewSetup(ralvaTra.Signum.Data.OverviewSetup overviewsetup)
        {
            _Name = overviewsetup.Name;
            _Height = overviewsetup.Height;
            _OverviewSetupId = overviewsetup.OverviewSetupId;
            _LastUpdated = overviewsetup.LastUpdated;
            _OverviewDurationSeconds = overviewsetup.OverviewDurationSeconds;
            _DisplayNumericalValues = overviewsetup.DisplayNumericalValues;
            UserId = overviewsetup.UserId;
        }


        /// <summary>
        /// Identity used by the ISyncable contract, always equal to the OverviewSetupId key.
        /// </summary>
        public Guid UniqueId
        {
            get { return OverviewSetupId; }
            // Assigning identity through the interface is rejected; the key can only change
            // through OverviewSetupId.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Builds a new OverviewSetup from the current scalar values, then appends one converted
        /// Overview per related CfgOverview. The null constructor argument is passed as is, and the
        /// returned object shares no references with this entity apart from what the nested
        /// conversions return.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            var overview = new ralvaTra.Signum.Data.OverviewSetup(null)
                        {
                            Name = Name,
                            Height = Height,
                            OverviewSetupId = OverviewSetupId,
                            LastUpdated = LastUpdated,
                            OverviewDurationSeconds = OverviewDurationSeconds,
                            DisplayNumericalValues = DisplayNumericalValues,
                            UserId = UserId
                        };
            // Items are taken in whatever order the collection yields them at call time. The
            // explicit cast throws InvalidCastException if a CfgOverview returns an ISettingsInfo
            // that is not an Overview.
            foreach (ralvaTra.Signum.Data.Overview t in CfgOverviews.Select(o => (ralvaTra.Signum.Data.Overview)o.ConvertToInfo()))
            {
                overview.Overviews.Add(t);
            }
            return overview;
        }

        /// <summary>
        /// Create a new CfgOverviewSetup object.
        /// </summary>
        /// <param name="overviewSetupId">Initial value of the OverviewSetupId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="height">Initial value of the Height property.</param>
        /// <param name="overviewDurationSeconds">Initial value of the OverviewDurationSeconds property.</param>
        /// <param name="displayNumericalValues">Initial value of the DisplayNumericalValues property.</param>
        public static CfgOverviewSetup CreateCfgOverviewSetup(System.Guid overviewSetupId, string name, int height, int overviewDurationSeconds, bool displayNumericalValues)
        {
            // Sets the non-nullable columns through their property setters, so each assignment
            // raises change notifications. Passing a null name makes the Name setter throw before
            // the object is returned.
            CfgOverviewSetup cfgOverviewSetup = new CfgOverviewSetup();
            cfgOverviewSetup.OverviewSetupId = overviewSetupId;
            cfgOverviewSetup.Name = name;
            cfgOverviewSetup.Height = height;
            cfgOverviewSetup.OverviewDurationSeconds = overviewDurationSeconds;
            cfgOverviewSetup.DisplayNumericalValues = displayNumericalValues;
            return cfgOverviewSetup;
        }
        #region Primitive Properties
    
        /// <summary>
        /// Primary key of the overview setup.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid OverviewSetupId
        {
            get
            {
                return _OverviewSetupId;
            }
            set
            {
                // A key setter reports a change only when the value actually differs. Re-assigning
                // the same key to an entity the context tracks therefore does not touch Entity
                // Framework's key-change check, which rejects modifying key members of an attached
                // entity.
                if (_OverviewSetupId != value)
                {
                    ReportPropertyChanging("OverviewSetupId");
                    _OverviewSetupId = StructuralObject.SetValidValue(value, "OverviewSetupId");
                    ReportPropertyChanged("OverviewSetupId");
                }
            }
        }
        /// <summary>
        /// Backing fields are grouped here and written directly by the copying constructor; every
        /// public setter writes them through StructuralObject.SetValidValue.
        /// </summary>
        private global::System.Guid _OverviewSetupId;
        private string _Name;
        private int _Height;
        private global::System.Nullable<global::System.DateTime> _LastUpdated;
        private int _OverviewDurationSeconds;
        private bool _DisplayNumericalValues;
        private global::System.Nullable<global::System.Guid> _UserId;
        /// <summary>
        /// Stays null unless set through the property, since neither the constructor nor the
        /// factory assigns it.
        /// </summary>
        private global::System.Nullable<global::System.Guid> _LastUpdatedUserId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Unlike the key, non-key setters report a change even when the new value equals
                // the old one.
                ReportPropertyChanging("Name");
                // The false argument marks the column as non-nullable, so SetValidValue throws a
                // ConstraintException when value is null and the field keeps its previous value.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                // Any int is accepted; no range check is made on the height.
                ReportPropertyChanging("Height");
                _Height = StructuralObject.SetValidValue(value, "Height");
                ReportPropertyChanged("Height");
            }
        }
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                // Nullable, so a setup with no recorded update keeps null here and ConvertToInfo
                // passes that null on.
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int OverviewDurationSeconds
        {
            get
            {
                return _OverviewDurationSeconds;
            }
            set
            {
                // Stored as a plain int of seconds with no lower or upper bound enforced.
                ReportPropertyChanging("OverviewDurationSeconds");
                _OverviewDurationSeconds = StructuralObject.SetValidValue(value, "OverviewDurationSeconds");
                ReportPropertyChanged("OverviewDurationSeconds");
            }
        }
        
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool DisplayNumericalValues
        {
            get 
            { 
                return _DisplayNumericalValues; 
            }
            set
            {
                ReportPropertyChanging("DisplayNumericalValues");
                _DisplayNumericalValues = StructuralObject.SetValidValue(value, "DisplayNumericalValues");
                ReportPropertyChanged("DisplayNumericalValues");
            }
        }

        /// <summary>
        /// Nullable owner reference; null passes through SetValidValue unchanged.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> UserId
        {
            get 
            { 
                return _UserId; 
            }
            set
            {
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
            }
        }
        
        /// <summary>
        /// Nullable like UserId, but only the property setter ever assigns it in this class.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> LastUpdatedUserId
        {
            get
            {
                return _LastUpdatedUserId;
            }
            set
            {
                ReportPropertyChanging("LastUpdatedUserId");
                _LastUpdatedUserId = StructuralObject.SetValidValue(value, "LastUpdatedUserId");
                ReportPropertyChanged("LastUpdatedUserId");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Child overviews of this setup. The getter asks the RelationshipManager for the
        /// collection on every call instead of caching it. Excluding it from XML and SOAP
        /// serialization while keeping DataMember lets only the data-contract serializer carry the
        /// children.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_Overview_OverviewSetup", "CfgOverview")]
        public EntityCollection<CfgOverview> CfgOverviews
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgOverview>("ConfigModel.FK_Overview_OverviewSetup", "CfgOverview");
            }
            set
            {
                // A null assignment is ignored, which keeps the existing collection. A non-null
                // collection is handed to InitializeRelatedCollection so a deserialized set can be
                // bound to this entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgOverview>("ConfigModel.FK_Overview_OverviewSetup", "CfgOverview", value);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Persisted expanded or collapsed state and position of one panel within a perspective. It
    /// implements ICfgBase but not ISyncable, so it has no UniqueId.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgPanelItem")]
    [DataContract(IsReference=true)]
    public class CfgPanelItem : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {
        public CfgPanelItem()
        {
        }

        /// <summary>
        /// Unlike the overview setup constructor, every value goes through its property setter, so
        /// each assignment raises change notifications.
        /// </summary>
        public CfgPanelItem(ralvaTra.Signum.Data.PanelItem panelItem)
        {
            PanelItemId = panelItem.PanelItemId;
            PerspectiveId = panelItem.PerspectiveId;
            // The data object's Index is stored in the IndexItem column and mapped back the same
            // way in ConvertToInfo.
            IndexItem = panelItem.Index;
            Expanded = panelItem.Expanded;
        }

        /// <summary>
        /// Returns a fresh PanelItem whose four fields mirror this entity; no related entities are
        /// involved.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            return new ralvaTra.Signum.Data.PanelItem()
                            {
                                PanelItemId = PanelItemId,
                                PerspectiveId = PerspectiveId,
                                Index = IndexItem,
                                Expanded = Expanded
                            };
        }

        /// <summary>
        /// Create a new CfgPanelItem object.
        /// </summary>
        /// <param name="panelItemId">Initial value of the PanelItemId property.</param>
        /// <param name="perspectiveId">Initial value of the PerspectiveId property.</param>
        /// <param name="expanded">Initial value of the Expanded property.</param>
        /// <param name="indexItem">Initial value of the IndexItem property.</param>
        public static CfgPanelItem CreateCfgPanelItem(System.Guid panelItemId, System.Guid perspectiveId, bool expanded, int indexItem)
        {
            // Sets all four columns through their setters, including both parts of the composite
            // key.
            CfgPanelItem cfgPanelItem = new CfgPanelItem();
            cfgPanelItem.PanelItemId = panelItemId;
            cfgPanelItem.PerspectiveId = perspectiveId;
            cfgPanelItem.Expanded = expanded;
            cfgPanelItem.IndexItem = indexItem;
            return cfgPanelItem;
        }
        #region Primitive Properties
    
        /// <summary>
        /// First half of the composite key; a panel item is identified by PanelItemId together with
        /// PerspectiveId.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid PanelItemId
        {
            get
            {
                return _PanelItemId;
            }
            set
            {
                if (_PanelItemId != value)
                {
                    ReportPropertyChanging("PanelItemId");
                    _PanelItemId = StructuralObject.SetValidValue(value, "PanelItemId");
                    ReportPropertyChanged("PanelItemId");
                }
            }
        }
        private global::System.Guid _PanelItemId;
    
        /// <summary>
        /// Second half of the composite key, so the same PanelItemId may appear once per
        /// perspective.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid PerspectiveId
        {
            get
            {
                return _PerspectiveId;
            }
            set
            {
                if (_PerspectiveId != value)
                {
                    ReportPropertyChanging("PerspectiveId");
                    _PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                    ReportPropertyChanged("PerspectiveId");
                }
            }
        }
        private global::System.Guid _PerspectiveId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool Expanded
        {
            get
            {
                return _Expanded;
            }
            set
            {
                // Plain flag; reassigning the same value still reports a change.
                ReportPropertyChanging("Expanded");
                _Expanded = StructuralObject.SetValidValue(value, "Expanded");
                ReportPropertyChanged("Expanded");
            }
        }
        private bool _Expanded;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int IndexItem
        {
            get
            {
                return _IndexItem;
            }
            set
            {
                // Position value taken from the data object's Index; any int is accepted.
                ReportPropertyChanging("IndexItem");
                _IndexItem = StructuralObject.SetValidValue(value, "IndexItem");
                ReportPropertyChanged("IndexItem");
            }
        }
        private int _IndexItem;

        #endregion
        #region Navigation Properties

        #endregion
    }

    /// <summary>
    /// Persisted perspective that references montages, palettes, layouts and setups by id. It owns
    /// links to one all-channel control, its user-group assignments and its available montages.
    /// ISyncable identity comes from PerspectiveId.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName="ConfigModel", Name="CfgPerspective")]
    [DataContract(IsReference=true)]
    public class CfgPerspective : EntityObject, ralvaTra.Signum.Data.ICfgBase, ralvaTra.Patient.Data.ISyncable
    {
        public CfgPerspective()
        {
        }

        /// <summary>
        /// Reads the PerspectiveId key; the setter below refuses writes so identity cannot be
        /// changed through ISyncable.
        /// </summary>
        public Guid UniqueId
        {
            get { return PerspectiveId; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Assembles a Perspective from this entity and three relationships. The user-group ids
        /// come from CfgPerspective2UserGroup, montage ids come from CfgMontages, and the
        /// all-channel control comes from its own conversion. Nullable ids are flattened to
        /// Guid.Empty or a default type, and the stored timebase pair becomes a Timebase object.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            // Only link rows whose PerspectiveId equals this perspective's key contribute a
            // user-group id. A link row from another perspective present in the collection is
            // skipped; the ids are passed as a lazy sequence.
            var perspective = new ralvaTra.Signum.Data.Perspective(PerspectiveId,
                                    this.CfgPerspective2UserGroup.Where(w => w.PerspectiveId == PerspectiveId).Select(u => u.UserGroupId))
                        {
                            MontageId = MontageId
                        };
            // ToArray takes a snapshot, so later changes to CfgMontages do not alter the returned
            // perspective.
            perspective.MontageIds = CfgMontages.Select(m => m.MontageId).ToArray();
            perspective.EventPaletteId = EventPaletteId;
            // CfgAllChannelControl must be set when this runs, since calling ConvertToInfo on a
            // null reference throws NullReferenceException. The as-cast yields null rather than
            // throwing if the conversion returns some other ISettingsInfo type.
            perspective.AllChannelControl = CfgAllChannelControl.ConvertToInfo() as ralvaTra.Signum.Data.AllChannelControl;
            perspective.Name = Name;
            // A missing id is mapped to Guid.Empty: a null OverviewSetupId gives Guid.Empty, while
            // a stored id is copied unchanged. LayoutId, SecondLayoutId, AmplifierSetupId and
            // LabelSystemId below follow the same rule.
            perspective.OverviewSetupId = OverviewSetupId ?? Guid.Empty;
            perspective.LayoutId = LayoutId ?? Guid.Empty;
            perspective.SecondLayoutId = SecondLayoutId ?? Guid.Empty;
            // The stored int is cast to TimeBaseUnitType without validation, so a value matching
            // no named member still produces an enum value. For example, TimebaseUnit 1 and
            // TimebaseValue 10.0 become a Timebase built from the unit member with value 1 and
            // 10.0.
            perspective.Timebase = new ralvaTra.Signum.Data.Timebase((ralvaTra.Signum.Data.TimeBaseUnitType)TimebaseUnit, TimebaseValue);
            perspective.AmplifierSetupId = AmplifierSetupId ?? Guid.Empty;
            // A perspective without a stored type is reported as a Review perspective rather than
            // with an empty id.
            perspective.PerspectiveTypeId = PerspectiveTypeId ?? ralvaTra.Signum.Data.PerspectiveTypes.Review;
            // Column names and target names differ: AlternativeEventPaletteId feeds the
            // operator-view palette and ThirdEventPaletteId feeds the patient-view palette. Both
            // stay nullable on the way out.
            perspective.OperatorViewEventPaletteId = AlternativeEventPaletteId;
            perspective.PatientViewEventPaletteId = ThirdEventPaletteId;
            perspective.LabelSystemId = LabelSystemId ?? Guid.Empty;
            // Passed through as nullable, unlike the other optional ids, which are replaced by
            // Guid.Empty.
            perspective.PhoticProgramId = PhoticProgramId;
            perspective.LastUpdated = LastUpdated;
            perspective.UserId = UserId;
            perspective.LastUpdatedUserId = LastUpdatedUserId;
            return perspective;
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
        public static CfgPerspective CreateCfgPerspective(System.Guid perspectiveId, string name, System.Guid montageId, System.Guid eventPaletteId, int timebaseUnit, double timebaseValue)
        {
            // Sets the non-nullable columns through their setters. The nullable ids and the
            // relationships stay unset, so ConvertToInfo on the result falls back to Guid.Empty
            // and Review for them.
            CfgPerspective cfgPerspective = new CfgPerspective();
            cfgPerspective.PerspectiveId = perspectiveId;
            cfgPerspective.Name = name;
            cfgPerspective.MontageId = montageId;
            cfgPerspective.EventPaletteId = eventPaletteId;
            cfgPerspective.TimebaseUnit = timebaseUnit;
            cfgPerspective.TimebaseValue = timebaseValue;
            return cfgPerspective;
        }
        #region Primitive Properties
    
        /// <summary>
        /// Primary key; also the value that UniqueId returns and that ConvertToInfo uses to filter
        /// user-group links.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid PerspectiveId
        {
            get
            {
                return _PerspectiveId;
            }
            set
            {
                if (_PerspectiveId != value)
                {
                    ReportPropertyChanging("PerspectiveId");
                    _PerspectiveId = StructuralObject.SetValidValue(value, "PerspectiveId");
                    ReportPropertyChanged("PerspectiveId");
                }
            }
        }
        private global::System.Guid _PerspectiveId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // Non-nullable string column; a null name makes SetValidValue throw a
                // ConstraintException.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid MontageId
        {
            get
            {
                return _MontageId;
            }
            set
            {
                ReportPropertyChanging("MontageId");
                _MontageId = StructuralObject.SetValidValue(value, "MontageId");
                ReportPropertyChanged("MontageId");
            }
        }
        private global::System.Guid _MontageId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid EventPaletteId
        {
            get
            {
                return _EventPaletteId;
            }
            set
            {
                ReportPropertyChanging("EventPaletteId");
                _EventPaletteId = StructuralObject.SetValidValue(value, "EventPaletteId");
                ReportPropertyChanged("EventPaletteId");
            }
        }
        private global::System.Guid _EventPaletteId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> OverviewSetupId
        {
            get
            {
                return _OverviewSetupId;
            }
            set
            {
                ReportPropertyChanging("OverviewSetupId");
                _OverviewSetupId = StructuralObject.SetValidValue(value, "OverviewSetupId");
                ReportPropertyChanged("OverviewSetupId");
            }
        }
        private global::System.Nullable<global::System.Guid> _OverviewSetupId;
    
        /// <summary>
        /// Raw integer form of the timebase unit, turned into TimeBaseUnitType only in
        /// ConvertToInfo.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int TimebaseUnit
        {
            get
            {
                return _TimebaseUnit;
            }
            set
            {
                ReportPropertyChanging("TimebaseUnit");
                _TimebaseUnit = StructuralObject.SetValidValue(value, "TimebaseUnit");
                ReportPropertyChanged("TimebaseUnit");
            }
        }
        private int _TimebaseUnit;
    
        /// <summary>
        /// Magnitude paired with TimebaseUnit; no range is checked here.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double TimebaseValue
        {
            get
            {
                return _TimebaseValue;
            }
            set
            {
                ReportPropertyChanging("TimebaseValue");
                _TimebaseValue = StructuralObject.SetValidValue(value, "TimebaseValue");
                ReportPropertyChanged("TimebaseValue");
            }
        }
        private double _TimebaseValue;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> AmplifierSetupId
        {
            get
            {
                return _AmplifierSetupId;
            }
            set
            {
                ReportPropertyChanging("AmplifierSetupId");
                _AmplifierSetupId = StructuralObject.SetValidValue(value, "AmplifierSetupId");
                ReportPropertyChanged("AmplifierSetupId");
            }
        }
        private global::System.Nullable<global::System.Guid> _AmplifierSetupId;
    
        /// <summary>
        /// When null, ConvertToInfo substitutes PerspectiveTypes.Review.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> PerspectiveTypeId
        {
            get
            {
                return _PerspectiveTypeId;
            }
            set
            {
                ReportPropertyChanging("PerspectiveTypeId");
                _PerspectiveTypeId = StructuralObject.SetValidValue(value, "PerspectiveTypeId");
                ReportPropertyChanged("PerspectiveTypeId");
            }
        }
        private global::System.Nullable<global::System.Guid> _PerspectiveTypeId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }
        private global::System.Nullable<global::System.DateTime> _LastUpdated;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> LabelSystemId
        {
            get
            {
                return _LabelSystemId;
            }
            set
            {
                ReportPropertyChanging("LabelSystemId");
                _LabelSystemId = StructuralObject.SetValidValue(value, "LabelSystemId");
                ReportPropertyChanged("LabelSystemId");
            }
        }
        private global::System.Nullable<global::System.Guid> _LabelSystemId;
    
        /// <summary>
        /// Exported as the patient-view event palette id.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> ThirdEventPaletteId
        {
            get
            {
                return _ThirdEventPaletteId;
            }
            set
            {
                ReportPropertyChanging("ThirdEventPaletteId");
                _ThirdEventPaletteId = StructuralObject.SetValidValue(value, "ThirdEventPaletteId");
                ReportPropertyChanged("ThirdEventPaletteId");
            }
        }
        private global::System.Nullable<global::System.Guid> _ThirdEventPaletteId;
    
        /// <summary>
        /// Exported as the operator-view event palette id.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> AlternativeEventPaletteId
        {
            get
            {
                return _AlternativeEventPaletteId;
            }
            set
            {
                ReportPropertyChanging("AlternativeEventPaletteId");
                _AlternativeEventPaletteId = StructuralObject.SetValidValue(value, "AlternativeEventPaletteId");
                ReportPropertyChanged("AlternativeEventPaletteId");
            }
        }
        private global::System.Nullable<global::System.Guid> _AlternativeEventPaletteId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> PhoticProgramId
        {
            get
            {
                return _PhoticProgramId;
            }
            set
            {
                ReportPropertyChanging("PhoticProgramId");
                _PhoticProgramId = StructuralObject.SetValidValue(value, "PhoticProgramId");
                ReportPropertyChanged("PhoticProgramId");
            }
        }
        private global::System.Nullable<global::System.Guid> _PhoticProgramId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> LayoutId
        {
            get
            {
                return _LayoutId;
            }
            set
            {
                ReportPropertyChanging("LayoutId");
                _LayoutId = StructuralObject.SetValidValue(value, "LayoutId");
                ReportPropertyChanged("LayoutId");
            }
        }
        private global::System.Nullable<global::System.Guid> _LayoutId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> SecondLayoutId
        {
            get
            {
                return _SecondLayoutId;
            }
            set
            {
                ReportPropertyChanging("SecondLayoutId");
                _SecondLayoutId = StructuralObject.SetValidValue(value, "SecondLayoutId");
                ReportPropertyChanged("SecondLayoutId");
            }
        }
        private global::System.Nullable<global::System.Guid> _SecondLayoutId;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> UserId
        {
            get 
            { 
                return _UserId; 
            }
            set
            {
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
            }
        }
        private global::System.Nullable<global::System.Guid> _UserId;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> LastUpdatedUserId
        {
            get
            {
                return _LastUpdatedUserId;
            }
            set
            {
                ReportPropertyChanging("LastUpdatedUserId");
                _LastUpdatedUserId = StructuralObject.SetValidValue(value, "LastUpdatedUserId");
                ReportPropertyChanged("LastUpdatedUserId");
            }
        }
        private global::System.Nullable<global::System.Guid> _LastUpdatedUserId;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Single related all-channel control, read and written through the reference's Value. The
        /// getter returns null when no related entity is present, which ConvertToInfo cannot
        /// handle.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl")]
        public CfgAllChannelControl CfgAllChannelControl
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl").Value;
            }
            // Assigning Value replaces the related entity in the RelationshipManager, which Entity
            // Framework uses to track the relationship change.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl").Value = value;
            }
        }
        /// <summary>
        /// Exposes the underlying EntityReference, for example to inspect or load the related
        /// control. Browsable(false) hides it from property grids.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<CfgAllChannelControl> CfgAllChannelControlReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl");
            }
            set
            {
                // Null is ignored; a non-null reference, such as one from deserialization, is
                // bound with InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgAllChannelControl>("ConfigModel.FK_CfgPerspective_CfgAllChannelControl", "CfgAllChannelControl", value);
                }
            }
        }
    
        /// <summary>
        /// Link rows assigning user groups to this perspective. ConvertToInfo reads it to fill the
        /// perspective's user-group ids.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective2UserGroup")]
        public EntityCollection<CfgPerspective2UserGroup> CfgPerspective2UserGroup
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgPerspective2UserGroup>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective2UserGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgPerspective2UserGroup>("ConfigModel.FK_CfgPerspective2UserGroup_CfgPerspective", "CfgPerspective2UserGroup", value);
                }
            }
        }
    
        /// <summary>
        /// Montages offered by this perspective through the Perspective2AvailableMontage
        /// relationship, separate from the single MontageId column. ConvertToInfo turns it into the
        /// MontageIds array.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ConfigModel", "Perspective2AvailableMontage", "CfgMontage")]
        public EntityCollection<CfgMontage> CfgMontages
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgMontage>("ConfigModel.Perspective2AvailableMontage", "CfgMontage");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgMontage>("ConfigModel.Perspective2AvailableMontage", "CfgMontage", value);
                }
            }
        }

        #endregion
    }
}
