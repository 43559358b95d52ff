/*
 * Stores the settings of one event type as an Entity Framework entity and translates them both
 * ways with the EventType settings object. CopyFrom, also run by the EventType constructor, writes
 * each mapped field through the tracked setters. ConvertToInfo reads the backing fields into a new
 * EventType and then sets its numerical range in a fixed order. Several values change shape across
 * that boundary: the montage link is text on EventType and a Boolean here, edit and prune types
 * are enums there and integers here, and missing prune settings become zero. The key doubles as
 * the sync identity, and a series description is reachable both as a scalar id and as a navigation
 * reference.
 */
namespace ralvaTra.Signum.Config.Data {
    using System;
    using System.ComponentModel;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgEventType")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgEventType : EntityObject, ralvaTra.Signum.Data.ICfgBase, ralvaTra.Patient.Data.ISyncable {
        /// <summary>
        /// Reading UniqueId returns EventTypeId, so the sync identity is the entity key itself and
        /// two rows with the same key share one identity.
        /// </summary>
        public Guid UniqueId { get { return EventTypeId; } set => throw new NotImplementedException(); }

        public CfgEventType() { }
        /// <summary>
        /// CopyFrom reads item at once, so a null item throws NullReferenceException before any
        /// property is written.
        /// </summary>
        public CfgEventType(EventType item)
        {
            CopyFrom(item);
        }

        /// <summary>
        /// Writes through the public setters, so each field runs its change hooks and tracker
        /// reports. Only the key setter compares first, so every other field is reported as changed
        /// even when the value is equal. SensorName and the CfgSeriesDescription reference are left
        /// as they were, while SeriesDescriptionId is overwritten.
        /// </summary>
        public void CopyFrom(EventType item)
        {
            // The item's EventCategory and EventPriority feed the two integer id columns.
            EventCategoryId = item.EventCategory;
            EventPriorityId = item.EventPriority;
            // Because the key setter compares first, copying from an item with the same id leaves
            // the key untouched and raises no key events.
            EventTypeId = item.EventTypeId;
            Abbrevation = item.Abbrevation;
            Description = item.Description;
            Color = item.Color;
            Duration = item.IsDuration;
            // Security does not come from the item; every copy resets it to 0, whatever it held
            // before.
            Security = 0;
            // The enum is stored as its integer value; ConvertToInfo casts the integer back to
            // EventEditType.
            EditType = (int)item.EditType;
            Hidden = item.Hidden;
            // The item holds the montage link as text. Boolean.TryParse accepts true or false in
            // any letter case and leaves l false for anything else, so null, an empty string or
            // "1" all store false. ConvertToInfo writes the value back with ToString, giving
            // "True" or "False", which parses to the same value again.
            Boolean l;
            Boolean.TryParse(item.LinkToMontage, out l);
            LinkToMontage = l;
            // QuickDuration on the item maps to QuickInsertDuration here.
            QuickInsertDuration = item.QuickDuration;
            // Range and default are copied one by one with no ordering check. The entity setters
            // compare nothing, so a min above max is stored exactly as given.
            NumericalType = item.NumericalType;
            NumericalMax = item.NumericalMax;
            NumericalMin = item.NumericalMin;
            DefaultValue = item.DefaultValue;
            Enumeration = item.Enumeration;
            Annotation = item.Annotation;
            Prune = item.IsPrune;
            // The column is nullable, but a copy always stores the enum's integer and never leaves
            // it null.
            PruneType = (int)item.PruneType;
            // Copied as given; ConvertToInfo reads a stored null back as 0.0.
            KeepSecondsBefore = item.KeepSecondsBefore;
            KeepSecondsAfter = item.KeepSecondsAfter;
            Context = item.IsContext;
            // The item's timestamp is kept as it is; the copy does not stamp the current time.
            LastUpdated = item.LastUpdated;
            Episode = item.Episode;
            SeriesDescriptionId = item.SeriesDescriptionId;
        }

        /// <summary>
        /// Reads the backing fields directly, so building the result fires no hooks or change
        /// reports. Every call returns a new EventType with no link back to this entity.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            // Initializer values are applied after the constructor, so they win. The EditType
            // passed as All is replaced by the stored integer cast to EventEditType, and
            // IsDuration is set again from the same _Duration. Missing prune settings fall back to
            // zero: PruneType null gives (PruneTypes)0, KeepSecondsBefore null gives 0.0, and 2.5
            // stays 2.5. LinkToMontage true becomes the text "True".
            var eventType = new EventType(_EventTypeId, _Abbrevation, _Description, _Duration, _Color, ralvaTra.Signum.Data.EventType.EventEditType.All)
            { Annotation = _Annotation, EditType = (EventType.EventEditType)_EditType, 
              EventCategory = _EventCategoryId, 
              EventPriority = _EventPriorityId, Hidden = _Hidden, IsDuration = _Duration, 
              NumericalType = _NumericalType, 
              QuickDuration = _QuickInsertDuration, 
              SensorName = _SensorName, Enumeration = _Enumeration, 
              LinkToMontage = _LinkToMontage.ToString(), 
              IsPrune = _Prune, PruneType = (ralvaTra.Patient.Data.PruneTypes)(_PruneType.HasValue ? _PruneType.Value : 0), 
              KeepSecondsBefore = _KeepSecondsBefore.HasValue ? _KeepSecondsBefore.Value : 0.0, 
              KeepSecondsAfter = _KeepSecondsAfter.HasValue ? _KeepSecondsAfter.Value : 0.0, 
              IsContext = _Context, LastUpdated = _LastUpdated, 
              Episode = _Episode, 
              SeriesDescriptionId = _SeriesDescriptionId 
            };
            // A fresh object has the range 0..0, so a stored range below 0 sets its min first, or
            // the max would be rejected against the old min. The default value goes in last.
            if (_NumericalMax < 0)
            {
                // Worked cases: a stored min of -10 and max of -5 enters this branch and assigns
                // min -10, then max -5, then min -10 again. A stored min of 5 and max of 10 skips
                // it and assigns max 10, then min 5. A stored max of exactly 0 does not enter the
                // branch.
                eventType.NumericalMin = _NumericalMin;
            }
            // Max is assigned before min on both paths, so moving these two lines changes which
            // bound the EventType receives first.
            eventType.NumericalMax = _NumericalMax;
            // On the negative-max path this repeats the earlier assignment with the same value.
            eventType.NumericalMin = _NumericalMin;
            // This method does no clamping of its own; DefaultValue is passed exactly as stored.
            eventType.DefaultValue = _DefaultValue;
            return eventType;
        }

        public void DeleteSubItems(ref ConfigEntities context)
        {
            throw new NotImplementedException();
        }

        #region Factory Method
        
        /// <summary>
        /// Create a new CfgEventType object.
        /// </summary>
        /// <param name="eventCategoryId">Initial value of the EventCategoryId property.</param>
        /// <param name="eventPriorityId">Initial value of the EventPriorityId property.</param>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        /// <param name="abbrevation">Initial value of the Abbrevation property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="color">Initial value of the Color property.</param>
        /// <param name="duration">Initial value of the Duration property.</param>
        /// <param name="security">Initial value of the Security property.</param>
        /// <param name="editType">Initial value of the EditType property.</param>
        /// <param name="hidden">Initial value of the Hidden property.</param>
        /// <param name="linkToMontage">Initial value of the LinkToMontage property.</param>
        /// <param name="quickInsertDuration">Initial value of the QuickInsertDuration property.</param>
        /// <param name="numericalType">Initial value of the NumericalType property.</param>
        /// <param name="defaultValue">Initial value of the DefaultValue property.</param>
        /// <param name="numericalMin">Initial value of the NumericalMin property.</param>
        /// <param name="numericalMax">Initial value of the NumericalMax property.</param>
        /// <param name="enumeration">Initial value of the Enumeration property.</param>
        /// <param name="annotation">Initial value of the Annotation property.</param>
        /// <param name="prune">Initial value of the Prune property.</param>
        /// <param name="context">Initial value of the Context property.</param>
        /// <param name="episode">Initial value of the Episode property.</param>
        public static CfgEventType CreateCfgEventType(global::System.Int32 eventCategoryId, global::System.Int32 eventPriorityId, global::System.Guid eventTypeId, global::System.String abbrevation, global::System.String description, global::System.Int64 color, global::System.Boolean duration, global::System.Int32 security, global::System.Int32 editType, global::System.Boolean hidden, global::System.Boolean linkToMontage, global::System.Double quickInsertDuration, global::System.Int32 numericalType, global::System.Double defaultValue, global::System.Double numericalMin, global::System.Double numericalMax, global::System.String enumeration, global::System.Boolean annotation, global::System.Boolean prune, global::System.Boolean context, global::System.Boolean episode) {
            // Sets every non-nullable property, while SensorName, PruneType, KeepSecondsBefore,
            // KeepSecondsAfter, LastUpdated and SeriesDescriptionId stay null. A null abbrevation,
            // description or enumeration makes the matching setter throw.
            CfgEventType cfgEventType = new CfgEventType();
            cfgEventType.EventCategoryId = eventCategoryId;
            cfgEventType.EventPriorityId = eventPriorityId;
            cfgEventType.EventTypeId = eventTypeId;
            cfgEventType.Abbrevation = abbrevation;
            cfgEventType.Description = description;
            cfgEventType.Color = color;
            cfgEventType.Duration = duration;
            cfgEventType.Security = security;
            cfgEventType.EditType = editType;
            cfgEventType.Hidden = hidden;
            cfgEventType.LinkToMontage = linkToMontage;
            cfgEventType.QuickInsertDuration = quickInsertDuration;
            cfgEventType.NumericalType = numericalType;
            cfgEventType.DefaultValue = defaultValue;
            // The entity setters carry no cross-field check, so setting min before max here does
            // not matter; only ConvertToInfo orders the range assignments.
            cfgEventType.NumericalMin = numericalMin;
            cfgEventType.NumericalMax = numericalMax;
            cfgEventType.Enumeration = enumeration;
            cfgEventType.Annotation = annotation;
            cfgEventType.Prune = prune;
            cfgEventType.Context = context;
            cfgEventType.Episode = episode;
            return cfgEventType;
        }

        #endregion

        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 EventCategoryId {
            get {
                return _EventCategoryId;
            }
            set {
                // Non-key setters run the hooks and tracker reports on every assignment, equal
                // value or not. The same pattern repeats for each scalar below except EventTypeId.
                OnEventCategoryIdChanging(value);
                ReportPropertyChanging("EventCategoryId");
                _EventCategoryId = StructuralObject.SetValidValue(value, "EventCategoryId");
                ReportPropertyChanged("EventCategoryId");
                OnEventCategoryIdChanged();
            }
        }
        private global::System.Int32 _EventCategoryId;
        partial void OnEventCategoryIdChanging(global::System.Int32 value);
        partial void OnEventCategoryIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 EventPriorityId {
            get {
                return _EventPriorityId;
            }
            set {
                OnEventPriorityIdChanging(value);
                ReportPropertyChanging("EventPriorityId");
                _EventPriorityId = StructuralObject.SetValidValue(value, "EventPriorityId");
                ReportPropertyChanged("EventPriorityId");
                OnEventPriorityIdChanged();
            }
        }
        private global::System.Int32 _EventPriorityId;
        partial void OnEventPriorityIdChanging(global::System.Int32 value);
        partial void OnEventPriorityIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid EventTypeId {
            get {
                return _EventTypeId;
            }
            set {
                // EventTypeId is the only key property and the only setter in this class with an
                // equality guard; reassigning the same Guid raises nothing.
                if (_EventTypeId != value) {
                    OnEventTypeIdChanging(value);
                    ReportPropertyChanging("EventTypeId");
                    _EventTypeId = StructuralObject.SetValidValue(value, "EventTypeId");
                    ReportPropertyChanged("EventTypeId");
                    OnEventTypeIdChanged();
                }
            }
        }
        private global::System.Guid _EventTypeId;
        partial void OnEventTypeIdChanging(global::System.Guid value);
        partial void OnEventTypeIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Abbrevation {
            get {
                return _Abbrevation;
            }
            set {
                OnAbbrevationChanging(value);
                ReportPropertyChanging("Abbrevation");
                // With the flag false, SetValidValue throws on null, so Abbrevation must be a
                // non-null string. Description and Enumeration follow the same rule.
                _Abbrevation = StructuralObject.SetValidValue(value, false, "Abbrevation");
                ReportPropertyChanged("Abbrevation");
                OnAbbrevationChanged();
            }
        }
        private global::System.String _Abbrevation;
        partial void OnAbbrevationChanging(global::System.String value);
        partial void OnAbbrevationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Description {
            get {
                return _Description;
            }
            set {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 Color {
            // Kept as a 64-bit integer and passed straight to the EventType constructor without
            // conversion.
            get {
                return _Color;
            }
            set {
                OnColorChanging(value);
                ReportPropertyChanging("Color");
                _Color = StructuralObject.SetValidValue(value, "Color");
                ReportPropertyChanged("Color");
                OnColorChanged();
            }
        }
        private global::System.Int64 _Color;
        partial void OnColorChanging(global::System.Int64 value);
        partial void OnColorChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Duration {
            // Duration feeds both the constructor argument and IsDuration in ConvertToInfo, and
            // CopyFrom fills it from IsDuration.
            get {
                return _Duration;
            }
            set {
                OnDurationChanging(value);
                ReportPropertyChanging("Duration");
                _Duration = StructuralObject.SetValidValue(value, "Duration");
                ReportPropertyChanged("Duration");
                OnDurationChanged();
            }
        }
        private global::System.Boolean _Duration;
        partial void OnDurationChanging(global::System.Boolean value);
        partial void OnDurationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Security {
            // CopyFrom always writes 0 here, the factory writes its argument, and ConvertToInfo
            // does not read it.
            get {
                return _Security;
            }
            set {
                OnSecurityChanging(value);
                ReportPropertyChanging("Security");
                _Security = StructuralObject.SetValidValue(value, "Security");
                ReportPropertyChanged("Security");
                OnSecurityChanged();
            }
        }
        private global::System.Int32 _Security;
        partial void OnSecurityChanging(global::System.Int32 value);
        partial void OnSecurityChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 EditType {
            // Holds the integer value of EventType.EventEditType; ConvertToInfo casts it back
            // without range checking.
            get {
                return _EditType;
            }
            set {
                OnEditTypeChanging(value);
                ReportPropertyChanging("EditType");
                _EditType = StructuralObject.SetValidValue(value, "EditType");
                ReportPropertyChanged("EditType");
                OnEditTypeChanged();
            }
        }
        private global::System.Int32 _EditType;
        partial void OnEditTypeChanging(global::System.Int32 value);
        partial void OnEditTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Hidden {
            get {
                return _Hidden;
            }
            set {
                OnHiddenChanging(value);
                ReportPropertyChanging("Hidden");
                _Hidden = StructuralObject.SetValidValue(value, "Hidden");
                ReportPropertyChanged("Hidden");
                OnHiddenChanged();
            }
        }
        private global::System.Boolean _Hidden;
        partial void OnHiddenChanging(global::System.Boolean value);
        partial void OnHiddenChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean LinkToMontage {
            // Boolean here but text on EventType; CopyFrom parses the text and ConvertToInfo
            // formats it back.
            get {
                return _LinkToMontage;
            }
            set {
                OnLinkToMontageChanging(value);
                ReportPropertyChanging("LinkToMontage");
                _LinkToMontage = StructuralObject.SetValidValue(value, "LinkToMontage");
                ReportPropertyChanged("LinkToMontage");
                OnLinkToMontageChanged();
            }
        }
        private global::System.Boolean _LinkToMontage;
        partial void OnLinkToMontageChanging(global::System.Boolean value);
        partial void OnLinkToMontageChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double QuickInsertDuration {
            // Fed from the item's QuickDuration and returned to QuickDuration by ConvertToInfo.
            get {
                return _QuickInsertDuration;
            }
            set {
                OnQuickInsertDurationChanging(value);
                ReportPropertyChanging("QuickInsertDuration");
                _QuickInsertDuration = StructuralObject.SetValidValue(value, "QuickInsertDuration");
                ReportPropertyChanged("QuickInsertDuration");
                OnQuickInsertDurationChanged();
            }
        }
        private global::System.Double _QuickInsertDuration;
        partial void OnQuickInsertDurationChanging(global::System.Double value);
        partial void OnQuickInsertDurationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 NumericalType {
            get {
                return _NumericalType;
            }
            set {
                OnNumericalTypeChanging(value);
                ReportPropertyChanging("NumericalType");
                _NumericalType = StructuralObject.SetValidValue(value, "NumericalType");
                ReportPropertyChanged("NumericalType");
                OnNumericalTypeChanged();
            }
        }
        private global::System.Int32 _NumericalType;
        partial void OnNumericalTypeChanging(global::System.Int32 value);
        partial void OnNumericalTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double DefaultValue {
            get {
                return _DefaultValue;
            }
            set {
                OnDefaultValueChanging(value);
                ReportPropertyChanging("DefaultValue");
                _DefaultValue = StructuralObject.SetValidValue(value, "DefaultValue");
                ReportPropertyChanged("DefaultValue");
                OnDefaultValueChanged();
            }
        }
        private global::System.Double _DefaultValue;
        partial void OnDefaultValueChanging(global::System.Double value);
        partial void OnDefaultValueChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double NumericalMin {
            get {
                return _NumericalMin;
            }
            // No comparison with NumericalMax happens here; a min above max is stored as given.
            set {
                OnNumericalMinChanging(value);
                ReportPropertyChanging("NumericalMin");
                _NumericalMin = StructuralObject.SetValidValue(value, "NumericalMin");
                ReportPropertyChanged("NumericalMin");
                OnNumericalMinChanged();
            }
        }
        private global::System.Double _NumericalMin;
        partial void OnNumericalMinChanging(global::System.Double value);
        partial void OnNumericalMinChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double NumericalMax {
            get {
                return _NumericalMax;
            }
            // Its sign decides whether ConvertToInfo assigns the min once before the max.
            set {
                OnNumericalMaxChanging(value);
                ReportPropertyChanging("NumericalMax");
                _NumericalMax = StructuralObject.SetValidValue(value, "NumericalMax");
                ReportPropertyChanged("NumericalMax");
                OnNumericalMaxChanged();
            }
        }
        private global::System.Double _NumericalMax;
        partial void OnNumericalMaxChanging(global::System.Double value);
        partial void OnNumericalMaxChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Enumeration {
            get {
                return _Enumeration;
            }
            set {
                OnEnumerationChanging(value);
                ReportPropertyChanging("Enumeration");
                _Enumeration = StructuralObject.SetValidValue(value, false, "Enumeration");
                ReportPropertyChanged("Enumeration");
                OnEnumerationChanged();
            }
        }
        private global::System.String _Enumeration;
        partial void OnEnumerationChanging(global::System.String value);
        partial void OnEnumerationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Annotation {
            // Copied both ways unchanged between this column and EventType.Annotation.
            get {
                return _Annotation;
            }
            set {
                OnAnnotationChanging(value);
                ReportPropertyChanging("Annotation");
                _Annotation = StructuralObject.SetValidValue(value, "Annotation");
                ReportPropertyChanged("Annotation");
                OnAnnotationChanged();
            }
        }
        private global::System.Boolean _Annotation;
        partial void OnAnnotationChanging(global::System.Boolean value);
        partial void OnAnnotationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SensorName {
            // A nullable string: the true flag lets SetValidValue accept null. ConvertToInfo
            // passes it on, but CopyFrom never writes it.
            get {
                return _SensorName;
            }
            set {
                OnSensorNameChanging(value);
                ReportPropertyChanging("SensorName");
                _SensorName = StructuralObject.SetValidValue(value, true, "SensorName");
                ReportPropertyChanged("SensorName");
                OnSensorNameChanged();
            }
        }
        private global::System.String _SensorName;
        partial void OnSensorNameChanging(global::System.String value);
        partial void OnSensorNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Prune {
            // Maps to IsPrune on EventType in both directions.
            get {
                return _Prune;
            }
            set {
                OnPruneChanging(value);
                ReportPropertyChanging("Prune");
                _Prune = StructuralObject.SetValidValue(value, "Prune");
                ReportPropertyChanged("Prune");
                OnPruneChanged();
            }
        }
        private global::System.Boolean _Prune;
        partial void OnPruneChanging(global::System.Boolean value);
        partial void OnPruneChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> PruneType {
            get {
                return _PruneType;
            }
            // Null is allowed here; ConvertToInfo maps it to the PruneTypes value 0.
            set {
                OnPruneTypeChanging(value);
                ReportPropertyChanging("PruneType");
                _PruneType = StructuralObject.SetValidValue(value, "PruneType");
                ReportPropertyChanged("PruneType");
                OnPruneTypeChanged();
            }
        }
        private Nullable<global::System.Int32> _PruneType;
        partial void OnPruneTypeChanging(Nullable<global::System.Int32> value);
        partial void OnPruneTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> KeepSecondsBefore {
            get {
                return _KeepSecondsBefore;
            }
            // Null is read as 0.0 seconds by ConvertToInfo; KeepSecondsAfter below is handled the
            // same way.
            set {
                OnKeepSecondsBeforeChanging(value);
                ReportPropertyChanging("KeepSecondsBefore");
                _KeepSecondsBefore = StructuralObject.SetValidValue(value, "KeepSecondsBefore");
                ReportPropertyChanged("KeepSecondsBefore");
                OnKeepSecondsBeforeChanged();
            }
        }
        private Nullable<global::System.Double> _KeepSecondsBefore;
        partial void OnKeepSecondsBeforeChanging(Nullable<global::System.Double> value);
        partial void OnKeepSecondsBeforeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> KeepSecondsAfter {
            get {
                return _KeepSecondsAfter;
            }
            set {
                OnKeepSecondsAfterChanging(value);
                ReportPropertyChanging("KeepSecondsAfter");
                _KeepSecondsAfter = StructuralObject.SetValidValue(value, "KeepSecondsAfter");
                ReportPropertyChanged("KeepSecondsAfter");
                OnKeepSecondsAfterChanged();
            }
        }
        private Nullable<global::System.Double> _KeepSecondsAfter;
        partial void OnKeepSecondsAfterChanging(Nullable<global::System.Double> value);
        partial void OnKeepSecondsAfterChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Context {
            // Maps to IsContext on EventType in both directions.
            get {
                return _Context;
            }
            set {
                OnContextChanging(value);
                ReportPropertyChanging("Context");
                _Context = StructuralObject.SetValidValue(value, "Context");
                ReportPropertyChanged("Context");
                OnContextChanged();
            }
        }
        private global::System.Boolean _Context;
        partial void OnContextChanging(global::System.Boolean value);
        partial void OnContextChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated {
            // Carried through both conversions unchanged; nothing in this class sets it to the
            // current time.
            get {
                return _LastUpdated;
            }
            set {
                OnLastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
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
        public global::System.Boolean Episode {
            // Copied both ways unchanged between this column and EventType.Episode.
            get {
                return _Episode;
            }
            set {
                OnEpisodeChanging(value);
                ReportPropertyChanging("Episode");
                _Episode = StructuralObject.SetValidValue(value, "Episode");
                ReportPropertyChanged("Episode");
                OnEpisodeChanged();
            }
        }
        private global::System.Boolean _Episode;
        partial void OnEpisodeChanging(global::System.Boolean value);
        partial void OnEpisodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> SeriesDescriptionId {
            get {
                return _SeriesDescriptionId;
            }
            // The scalar id column for the series description, separate from the
            // CfgSeriesDescription navigation property below; both conversions copy only this id.
            set {
                OnSeriesDescriptionIdChanging(value);
                ReportPropertyChanging("SeriesDescriptionId");
                _SeriesDescriptionId = StructuralObject.SetValidValue(value, "SeriesDescriptionId");
                ReportPropertyChanged("SeriesDescriptionId");
                OnSeriesDescriptionIdChanged();
            }
        }
        private Nullable<global::System.Guid> _SeriesDescriptionId;
        partial void OnSeriesDescriptionIdChanging(Nullable<global::System.Guid> value);
        partial void OnSeriesDescriptionIdChanged();

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgSeriesDescription", "CfgSeriesDescription")]
        public CfgSeriesDescription CfgSeriesDescription
        {
            get
            {
                // Returns the Value of the related reference: the entity currently attached to it,
                // or null when none is.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgSeriesDescription", "CfgSeriesDescription").Value;
            }
            // Assigns Value directly, so null is passed through to the reference, unlike the
            // Reference setter, which skips null.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgSeriesDescription", "CfgSeriesDescription").Value = value;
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
                // Uses the same association name and role as the navigation property above, so
                // both properties work on one reference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgSeriesDescription", "CfgSeriesDescription");
            }
            set
            {
                // A null assignment is ignored; a non-null reference is handed to
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgSeriesDescription>("ConfigModel.FK_CfgSeriesDescription", "CfgSeriesDescription", value);
                }
            }
        }
        #endregion

    }
}
