/*
 * Maps event-type and filter settings objects to Entity Framework entities of the ConfigModel, and
 * maps them back. CfgEventType copies an EventType field by field in CopyFrom and rebuilds one in
 * ConvertToInfo, turning enums and the text flag LinkToMontage into stored ints and bools.
 * CfgFilter does the same for a Filter and stores NaN bounds as null. CfgFilterGroup reaches its
 * CfgFilter rows through the relationship manager, and its constructors give every filter they add
 * the group's id. Every scalar setter runs the same sequence of hooks and change reports, so the
 * object context sees each assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    [DataContract(IsReference = true)]
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgEventType")]
    public partial class CfgEventType : EntityObject, ICfgBase
    {
        #region Constructors

        /// <summary>
        /// Fills every copied property through its public setter, so each value passes
        /// SetValidValue and is reported to change tracking. A null item fails with a
        /// NullReferenceException at its first member access in CopyFrom.
        /// </summary>
        public CfgEventType(EventType item) {CopyFrom(item);}


        /// <summary>
        /// Leaves every field at its default: EventTypeId is Guid.Empty, strings are null and the
        /// nullable fields have no value. CreateCfgEventType starts from this constructor and then
        /// sets each non-nullable property.
        /// </summary>
        public CfgEventType()
        {
        }

        #endregion

        
        #region CopyFrom
        /// <summary>
        /// Overwrites this entity's properties from the settings object, one setter per field. The
        /// non-key setters do not compare old and new values, so each assignment is reported even
        /// when the value is equal. Abbrevation, Description and Enumeration are non-nullable
        /// strings here, so a null in any of them throws a ConstraintException partway through, and
        /// the fields copied before it keep their new values.
        /// </summary>
        public void CopyFrom(EventType item)
        {
            // The category and priority go into the Id properties unchanged, and ConvertToInfo
            // writes them back to EventCategory and EventPriority, so the mapping is symmetric.
            EventCategoryId = item.EventCategory;
            EventPriorityId = item.EventPriority;
            EventTypeId = item.EventTypeId;
            Abbrevation = item.Abbrevation;
            Description = item.Description;
            // The entity holds the color as a signed int, while ConvertToInfo passes it back as
            // uint. In the default unchecked context a uint above int.MaxValue wraps: 4278190080
            // is stored as -16777216 and casts back to 4278190080.
            Color = (int) item.Color;
            Duration = item.IsDuration;
            // Security is not read from the source, so every copied event type gets 0.
            Security = 0;
            // The enum is stored as its underlying integer, and ConvertToInfo casts it back to
            // EventType.EventEditType.
            EditType = (int)item.EditType;
            Hidden = item.Hidden;
            // LinkToMontage is text on the settings object but a bool on the entity. bool.TryParse
            // accepts "True" or "false" in any letter case and ignores surrounding white space.
            // Null, or any other text such as "yes" or "1", makes TryParse return false and leaves
            // b false. ConvertToInfo writes the flag back with bool.ToString, which gives "True"
            // or "False".
            bool b;
            bool.TryParse(item.LinkToMontage, out b);
            LinkToMontage = b;
            // The settings object's QuickDuration, IsDuration, IsPrune and IsContext appear here
            // under the entity's names, and ConvertToInfo applies the reverse mapping.
            QuickInsertDuration = item.QuickDuration;
            NumericalType = item.NumericalType;
            // The default value and the two range limits are copied as plain numbers. The entity
            // setters shown do not compare them with each other, unlike the order that
            // ConvertToInfo must follow when it pushes them into an EventType.
            DefaultValue = item.DefaultValue;
            NumericalMin = item.NumericalMin;
            NumericalMax = item.NumericalMax;
            Enumeration = item.Enumeration;
            Annotation = item.Annotation;
            Prune = item.IsPrune;
            // The PruneTypes enum becomes an int in a nullable column. This path always writes a
            // value, while ConvertToInfo reads a missing value as 0.
            PruneType = (int) item.PruneType;
            KeepSecondsBefore = item.KeepSecondsBefore;
            KeepSecondsAfter = item.KeepSecondsAfter;
            Context = item.IsContext;
        }

        #endregion

        #region OnCreated
        /// <summary>
        /// Produces a blank event type with a fresh EventTypeId, the placeholder abbreviation "New
        /// Event Type", empty description and enumeration, all flags false and all numbers 0.
        /// </summary>
        public CfgEventType OnCreated()
        {
            // Each argument is an assignment to one of this instance's own fields, so the call
            // also resets those fields on the instance it is called on. It does this without the
            // setters and therefore without change reports. The entity returned is a separate
            // object built by CreateCfgEventType. SensorName, PruneType and the keep-seconds
            // fields are not among the arguments, so the returned entity has them null.
            return CreateCfgEventType(_EventCategoryId = 0, _EventPriorityId =0, _EventTypeId = Guid.NewGuid(), 
                _Abbrevation = "New Event Type", _Description = "", _Color = 0, _Duration = false,
                _Security = 0, _EditType = 0, _Hidden = false, _LinkToMontage = false, _QuickInsertDuration = 0,
                _NumericalType = 0, _DefaultValue = 0, _NumericalMin = 0, _NumericalMax = 0, _Enumeration = "",
                _Annotation = false, _Prune = false, _Context = false);
        }
        #endregion

        #region ConvertToInfo
        /// <summary>
        /// Rebuilds an EventType from the backing fields, reading them directly rather than through
        /// the getters. Null PruneType and keep-seconds values become 0, and SensorName passes
        /// through as stored, possibly null. The numeric range and the default value are set after
        /// construction, in the order explained below.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            // The constructor receives EventEditType.None, but the object initializer runs after
            // the constructor and replaces it with the stored edit type. Duration likewise reaches
            // the EventType twice, once as a constructor argument and once as IsDuration.
            var eventType = new EventType(_EventTypeId, _Abbrevation, _Description, _Duration, (uint)_Color, EventType.EventEditType.None)
            {
                Annotation = _Annotation,
                EditType = (EventType.EventEditType)_EditType,
                EventCategory = _EventCategoryId,
                EventPriority = _EventPriorityId,
                Hidden = _Hidden,
                IsDuration = _Duration,
                NumericalType = _NumericalType,
                QuickDuration = _QuickInsertDuration,
                SensorName = _SensorName,
                Enumeration = _Enumeration,
                LinkToMontage = _LinkToMontage.ToString(),
                IsPrune = _Prune,
                PruneType = (PruneTypes)(_PruneType ?? 0),
                KeepSecondsBefore = _KeepSecondsBefore??0,
                KeepSecondsAfter = _KeepSecondsAfter??0,
                IsContext = _Context
            };
            // A fresh object has the range 0..0, so a stored range below 0 sets its min first, or
            // the max would be rejected against the old min. The default value goes in last.
            if (_NumericalMax < 0)
            {
                eventType.NumericalMin = _NumericalMin;
            }
            // A stored range of 2..8 sets the max to 8 and then the min to 2. A range of -8..-2
            // sets the min to -8, then the max to -2, then the min to -8 again, which changes
            // nothing. A range of -8..3 has a max that is not below 0, so the max 3 goes in first
            // against the starting min of 0, and then the min -8.
            eventType.NumericalMax = _NumericalMax;
            eventType.NumericalMin = _NumericalMin;
            eventType.DefaultValue = _DefaultValue;
            return eventType;
        } 
        #endregion

        #region Factory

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
        public static CfgEventType CreateCfgEventType(int eventCategoryId, int eventPriorityId, global::System.Guid eventTypeId, string abbrevation, string description, int color, bool duration, int security, int editType, bool hidden, bool linkToMontage, double quickInsertDuration, int numericalType, double defaultValue, double numericalMin, double numericalMax, string enumeration, bool annotation, bool prune, bool context)
        {
            // Goes through the public setters rather than the fields, so each value passes
            // SetValidValue, and a null abbrevation, description or enumeration throws a
            // ConstraintException. The parameters are exactly the non-nullable properties, so
            // SensorName, PruneType, KeepSecondsBefore and KeepSecondsAfter stay null.
            var cfgEventType = new CfgEventType();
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
            cfgEventType.NumericalMin = numericalMin;
            cfgEventType.NumericalMax = numericalMax;
            cfgEventType.Enumeration = enumeration;
            cfgEventType.Annotation = annotation;
            cfgEventType.Prune = prune;
            cfgEventType.Context = context;
            return cfgEventType;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// There are no comments for EventCategoryId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int EventCategoryId
        {
            get
            {
                return _EventCategoryId;
            }
            set
            {
                // Every scalar setter in this file keeps this order. The partial Changing hook
                // sees the new value first, and ReportPropertyChanging lets the change tracker
                // note the old state. SetValidValue then stores the value, after which
                // ReportPropertyChanged and the Changed hook run. Dropping either report call
                // would hide the change from the object context's change tracking.
                this.OnEventCategoryIdChanging(value);
                this.ReportPropertyChanging("EventCategoryId");
                this._EventCategoryId = StructuralObject.SetValidValue(value, "EventCategoryId");
                this.ReportPropertyChanged("EventCategoryId");
                this.OnEventCategoryIdChanged();
            }
        }
        private int _EventCategoryId;
        /// <summary>
        /// If no other part of the class implements these partial methods, the declarations and
        /// their calls have no effect; the same holds for every Changing and Changed pair below.
        /// </summary>
        partial void OnEventCategoryIdChanging(int value);
        partial void OnEventCategoryIdChanged();
    
        /// <summary>
        /// There are no comments for EventPriorityId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int EventPriorityId
        {
            get
            {
                return _EventPriorityId;
            }
            set
            {
                this.OnEventPriorityIdChanging(value);
                this.ReportPropertyChanging("EventPriorityId");
                this._EventPriorityId = StructuralObject.SetValidValue(value, "EventPriorityId");
                this.ReportPropertyChanged("EventPriorityId");
                this.OnEventPriorityIdChanged();
            }
        }
        private int _EventPriorityId;
        partial void OnEventPriorityIdChanging(int value);
        partial void OnEventPriorityIdChanged();
    
        /// <summary>
        /// There are no comments for EventTypeId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid EventTypeId
        {
            get
            {
                return _EventTypeId;
            }
            set
            {
                // The key setter runs its notifications only when the id really differs, so
                // assigning the same Guid does nothing; the non-key setters have no such check.
                if (_EventTypeId != value)
                {
                    this.OnEventTypeIdChanging(value);
                    this.ReportPropertyChanging("EventTypeId");
                    this._EventTypeId = StructuralObject.SetValidValue(value, "EventTypeId");
                    this.ReportPropertyChanged("EventTypeId");
                    this.OnEventTypeIdChanged();
                }
            }
        }
        /// <summary>
        /// This is the entity key. CopyFrom takes it from the source EventTypeId, and ConvertToInfo
        /// passes it to the EventType constructor, so an event type keeps its identity across the
        /// round trip.
        /// </summary>
        private global::System.Guid _EventTypeId;
        partial void OnEventTypeIdChanging(global::System.Guid value);
        partial void OnEventTypeIdChanged();
    
        /// <summary>
        /// There are no comments for Abbrevation in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Abbrevation
        {
            get
            {
                return _Abbrevation;
            }
            set
            {
                this.OnAbbrevationChanging(value);
                this.ReportPropertyChanging("Abbrevation");
                // The false argument marks the string as non-nullable, so SetValidValue throws a
                // ConstraintException for null. ReportPropertyChanging has already run by then.
                this._Abbrevation = StructuralObject.SetValidValue(value, false, "Abbrevation");
                this.ReportPropertyChanged("Abbrevation");
                this.OnAbbrevationChanged();
            }
        }
        private string _Abbrevation;
        partial void OnAbbrevationChanging(string value);
        partial void OnAbbrevationChanged();
    
        /// <summary>
        /// There are no comments for Description in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.OnDescriptionChanging(value);
                this.ReportPropertyChanging("Description");
                // The same non-null rule as Abbrevation applies here, and OnCreated passes an
                // empty string, which satisfies it.
                this._Description = StructuralObject.SetValidValue(value, false, "Description");
                this.ReportPropertyChanged("Description");
                this.OnDescriptionChanged();
            }
        }
        private string _Description;
        partial void OnDescriptionChanging(string value);
        partial void OnDescriptionChanged();
    
        /// <summary>
        /// There are no comments for Color in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Color
        {
            get
            {
                return _Color;
            }
            set
            {
                this.OnColorChanging(value);
                this.ReportPropertyChanging("Color");
                this._Color = StructuralObject.SetValidValue(value, "Color");
                this.ReportPropertyChanged("Color");
                this.OnColorChanged();
            }
        }
        /// <summary>
        /// The color is kept as a signed int; CopyFrom and ConvertToInfo convert between it and the
        /// uint used on the settings side.
        /// </summary>
        private int _Color;
        partial void OnColorChanging(int value);
        partial void OnColorChanged();
    
        /// <summary>
        /// There are no comments for Duration in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                this.OnDurationChanging(value);
                this.ReportPropertyChanging("Duration");
                this._Duration = StructuralObject.SetValidValue(value, "Duration");
                this.ReportPropertyChanged("Duration");
                this.OnDurationChanged();
            }
        }
        /// <summary>
        /// Mirrors EventType.IsDuration, and ConvertToInfo hands it to both the constructor and the
        /// IsDuration initializer.
        /// </summary>
        private bool _Duration;
        partial void OnDurationChanging(bool value);
        partial void OnDurationChanged();
    
        /// <summary>
        /// There are no comments for Security in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Security
        {
            get
            {
                return _Security;
            }
            set
            {
                this.OnSecurityChanging(value);
                this.ReportPropertyChanging("Security");
                this._Security = StructuralObject.SetValidValue(value, "Security");
                this.ReportPropertyChanged("Security");
                this.OnSecurityChanged();
            }
        }
        /// <summary>
        /// CopyFrom and OnCreated both set this to 0.
        /// </summary>
        private int _Security;
        partial void OnSecurityChanging(int value);
        partial void OnSecurityChanged();
    
        /// <summary>
        /// There are no comments for EditType in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int EditType
        {
            get
            {
                return _EditType;
            }
            set
            {
                this.OnEditTypeChanging(value);
                this.ReportPropertyChanging("EditType");
                this._EditType = StructuralObject.SetValidValue(value, "EditType");
                this.ReportPropertyChanged("EditType");
                this.OnEditTypeChanged();
            }
        }
        /// <summary>
        /// Holds the integer form of EventType.EventEditType. The setter accepts any int, and a
        /// value that names no member still casts to the enum type, since C# enum casts do not
        /// validate.
        /// </summary>
        private int _EditType;
        partial void OnEditTypeChanging(int value);
        partial void OnEditTypeChanged();
    
        /// <summary>
        /// There are no comments for Hidden in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Hidden
        {
            get
            {
                return _Hidden;
            }
            set
            {
                this.OnHiddenChanging(value);
                this.ReportPropertyChanging("Hidden");
                this._Hidden = StructuralObject.SetValidValue(value, "Hidden");
                this.ReportPropertyChanged("Hidden");
                this.OnHiddenChanged();
            }
        }
        private bool _Hidden;
        partial void OnHiddenChanging(bool value);
        partial void OnHiddenChanged();
    
        /// <summary>
        /// There are no comments for LinkToMontage in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool LinkToMontage
        {
            get
            {
                return _LinkToMontage;
            }
            set
            {
                this.OnLinkToMontageChanging(value);
                this.ReportPropertyChanging("LinkToMontage");
                this._LinkToMontage = StructuralObject.SetValidValue(value, "LinkToMontage");
                this.ReportPropertyChanged("LinkToMontage");
                this.OnLinkToMontageChanged();
            }
        }
        /// <summary>
        /// Holds the bool form of the settings object's text flag; CopyFrom parses the text with
        /// bool.TryParse.
        /// </summary>
        private bool _LinkToMontage;
        partial void OnLinkToMontageChanging(bool value);
        partial void OnLinkToMontageChanged();
    
        /// <summary>
        /// There are no comments for QuickInsertDuration in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double QuickInsertDuration
        {
            get
            {
                return _QuickInsertDuration;
            }
            set
            {
                this.OnQuickInsertDurationChanging(value);
                this.ReportPropertyChanging("QuickInsertDuration");
                this._QuickInsertDuration = StructuralObject.SetValidValue(value, "QuickInsertDuration");
                this.ReportPropertyChanged("QuickInsertDuration");
                this.OnQuickInsertDurationChanged();
            }
        }
        /// <summary>
        /// Mirrors EventType.QuickDuration in both directions, and OnCreated starts it at 0.
        /// </summary>
        private double _QuickInsertDuration;
        partial void OnQuickInsertDurationChanging(double value);
        partial void OnQuickInsertDurationChanged();
    
        /// <summary>
        /// There are no comments for NumericalType in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int NumericalType
        {
            get
            {
                return _NumericalType;
            }
            set
            {
                this.OnNumericalTypeChanging(value);
                this.ReportPropertyChanging("NumericalType");
                this._NumericalType = StructuralObject.SetValidValue(value, "NumericalType");
                this.ReportPropertyChanged("NumericalType");
                this.OnNumericalTypeChanged();
            }
        }
        /// <summary>
        /// Copied as is in both directions, and OnCreated starts it at 0.
        /// </summary>
        private int _NumericalType;
        partial void OnNumericalTypeChanging(int value);
        partial void OnNumericalTypeChanged();
    
        /// <summary>
        /// There are no comments for DefaultValue in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
            set
            {
                this.OnDefaultValueChanging(value);
                this.ReportPropertyChanging("DefaultValue");
                this._DefaultValue = StructuralObject.SetValidValue(value, "DefaultValue");
                this.ReportPropertyChanged("DefaultValue");
                this.OnDefaultValueChanged();
            }
        }
        /// <summary>
        /// The default value is stored without comparing it to NumericalMin or NumericalMax.
        /// ConvertToInfo assigns it after both limits.
        /// </summary>
        private double _DefaultValue;
        partial void OnDefaultValueChanging(double value);
        partial void OnDefaultValueChanged();
    
        /// <summary>
        /// There are no comments for NumericalMin in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double NumericalMin
        {
            get
            {
                return _NumericalMin;
            }
            set
            {
                this.OnNumericalMinChanging(value);
                this.ReportPropertyChanging("NumericalMin");
                this._NumericalMin = StructuralObject.SetValidValue(value, "NumericalMin");
                this.ReportPropertyChanged("NumericalMin");
                this.OnNumericalMinChanged();
            }
        }
        /// <summary>
        /// Stored without a range check; the relation between min and max only matters when
        /// ConvertToInfo pushes them into an EventType.
        /// </summary>
        private double _NumericalMin;
        partial void OnNumericalMinChanging(double value);
        partial void OnNumericalMinChanged();
    
        /// <summary>
        /// There are no comments for NumericalMax in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double NumericalMax
        {
            get
            {
                return _NumericalMax;
            }
            set
            {
                this.OnNumericalMaxChanging(value);
                this.ReportPropertyChanging("NumericalMax");
                this._NumericalMax = StructuralObject.SetValidValue(value, "NumericalMax");
                this.ReportPropertyChanged("NumericalMax");
                this.OnNumericalMaxChanged();
            }
        }
        /// <summary>
        /// A negative stored max is what makes ConvertToInfo set the min before the max.
        /// </summary>
        private double _NumericalMax;
        partial void OnNumericalMaxChanging(double value);
        partial void OnNumericalMaxChanged();
    
        /// <summary>
        /// There are no comments for Enumeration in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Enumeration
        {
            get
            {
                return _Enumeration;
            }
            set
            {
                this.OnEnumerationChanging(value);
                this.ReportPropertyChanging("Enumeration");
                this._Enumeration = StructuralObject.SetValidValue(value, false, "Enumeration");
                this.ReportPropertyChanged("Enumeration");
                this.OnEnumerationChanged();
            }
        }
        /// <summary>
        /// Non-nullable text, for which OnCreated uses an empty string.
        /// </summary>
        private string _Enumeration;
        partial void OnEnumerationChanging(string value);
        partial void OnEnumerationChanged();
    
        /// <summary>
        /// There are no comments for Annotation in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Annotation
        {
            get
            {
                return _Annotation;
            }
            set
            {
                this.OnAnnotationChanging(value);
                this.ReportPropertyChanging("Annotation");
                this._Annotation = StructuralObject.SetValidValue(value, "Annotation");
                this.ReportPropertyChanged("Annotation");
                this.OnAnnotationChanged();
            }
        }
        private bool _Annotation;
        partial void OnAnnotationChanging(bool value);
        partial void OnAnnotationChanged();
    
        /// <summary>
        /// There are no comments for SensorName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SensorName
        {
            get
            {
                return _SensorName;
            }
            set
            {
                this.OnSensorNameChanging(value);
                this.ReportPropertyChanging("SensorName");
                // The true argument marks SensorName as nullable, so null is stored without error,
                // unlike the other strings in this class.
                this._SensorName = StructuralObject.SetValidValue(value, true, "SensorName");
                this.ReportPropertyChanged("SensorName");
                this.OnSensorNameChanged();
            }
        }
        private string _SensorName;
        partial void OnSensorNameChanging(string value);
        partial void OnSensorNameChanged();
    
        /// <summary>
        /// There are no comments for Prune in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Prune
        {
            get
            {
                return _Prune;
            }
            set
            {
                this.OnPruneChanging(value);
                this.ReportPropertyChanging("Prune");
                this._Prune = StructuralObject.SetValidValue(value, "Prune");
                this.ReportPropertyChanged("Prune");
                this.OnPruneChanged();
            }
        }
        private bool _Prune;
        partial void OnPruneChanging(bool value);
        partial void OnPruneChanged();
    
        /// <summary>
        /// There are no comments for PruneType in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> PruneType
        {
            get
            {
                return _PruneType;
            }
            set
            {
                this.OnPruneTypeChanging(value);
                this.ReportPropertyChanging("PruneType");
                // Holds the nullable int form of PruneTypes. ConvertToInfo reads null as 0, while
                // CopyFrom always writes a value.
                this._PruneType = StructuralObject.SetValidValue(value, "PruneType");
                this.ReportPropertyChanged("PruneType");
                this.OnPruneTypeChanged();
            }
        }
        private Nullable<int> _PruneType;
        partial void OnPruneTypeChanging(Nullable<int> value);
        partial void OnPruneTypeChanged();
    
        /// <summary>
        /// There are no comments for KeepSecondsBefore in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<double> KeepSecondsBefore
        {
            get
            {
                return _KeepSecondsBefore;
            }
            set
            {
                this.OnKeepSecondsBeforeChanging(value);
                this.ReportPropertyChanging("KeepSecondsBefore");
                // ConvertToInfo reads null as 0, and both the factory and OnCreated leave this
                // null.
                this._KeepSecondsBefore = StructuralObject.SetValidValue(value, "KeepSecondsBefore");
                this.ReportPropertyChanged("KeepSecondsBefore");
                this.OnKeepSecondsBeforeChanged();
            }
        }
        private Nullable<double> _KeepSecondsBefore;
        partial void OnKeepSecondsBeforeChanging(Nullable<double> value);
        partial void OnKeepSecondsBeforeChanged();
    
        /// <summary>
        /// There are no comments for KeepSecondsAfter in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<double> KeepSecondsAfter
        {
            get
            {
                return _KeepSecondsAfter;
            }
            set
            {
                this.OnKeepSecondsAfterChanging(value);
                this.ReportPropertyChanging("KeepSecondsAfter");
                // This follows the same null-as-0 rule as KeepSecondsBefore when converted to an
                // EventType.
                this._KeepSecondsAfter = StructuralObject.SetValidValue(value, "KeepSecondsAfter");
                this.ReportPropertyChanged("KeepSecondsAfter");
                this.OnKeepSecondsAfterChanged();
            }
        }
        private Nullable<double> _KeepSecondsAfter;
        partial void OnKeepSecondsAfterChanging(Nullable<double> value);
        partial void OnKeepSecondsAfterChanged();
    
        /// <summary>
        /// There are no comments for Context in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Context
        {
            get
            {
                return _Context;
            }
            set
            {
                this.OnContextChanging(value);
                this.ReportPropertyChanging("Context");
                this._Context = StructuralObject.SetValidValue(value, "Context");
                this.ReportPropertyChanged("Context");
                this.OnContextChanged();
            }
        }
        /// <summary>
        /// Mirrors EventType.IsContext as a non-nullable bool, which OnCreated starts as false.
        /// </summary>
        private bool _Context;
        partial void OnContextChanging(bool value);
        partial void OnContextChanged();

        #endregion
    }
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgFilter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgFilter : EntityObject, ICfgBase
    {
        #region Constructors

        /// <summary>
        /// Every CfgFilter starts with a newly generated FilterId. The other constructor and
        /// CreateCfgFilter overwrite it when they have an id of their own, so the key is Guid.Empty
        /// only if that value is passed or assigned later.
        /// </summary>
        public CfgFilter() { FilterId = Guid.NewGuid(); }

        /// <summary>
        /// Copies a settings filter under the given group. A filter whose FilterId is Guid.Empty
        /// keeps the id generated by this(), so a new filter gets a fresh key while an existing one
        /// keeps its key. NaN bounds are stored as null: Lower NaN and Upper 50 become null and 50,
        /// and ConvertToInfo turns them back into NaN and 50.
        /// </summary>
        public CfgFilter(Filter filter, Guid filterGroupId)
            : this()
        {
            if (filter.FilterId != Guid.Empty)
                FilterId = filter.FilterId;
            FilterTypeId = filter.FilterTypeId;
            FilterGroupId = filterGroupId;
            if (Double.IsNaN(filter.Lower)) Lower = null;
            else Lower = filter.Lower;
            if (Double.IsNaN(filter.Upper)) Upper = null;
            else Upper = filter.Upper;
        }

        #endregion

        #region Convert
        /// <summary>
        /// Rebuilds a Filter and restores null bounds to NaN. FilterGroupId is not among the values
        /// passed to it.
        /// </summary>
        public ISettingsInfo ConvertToInfo() { return new Filter { FilterId = FilterId, FilterTypeId = FilterTypeId, Lower = Lower ?? Double.NaN, Upper = Upper ?? Double.NaN }; }
        #endregion

        #region Update
        /// <summary>
        /// Refreshes the type and bounds from a settings filter with the same NaN-to-null rule as
        /// the constructor. FilterId and FilterGroupId stay as they are, so the entity keeps its
        /// key and its group.
        /// </summary>
        public void Update(Filter filter)
        {
            FilterTypeId = filter.FilterTypeId;
            if (Double.IsNaN(filter.Upper)) Upper = null;
            else Upper = filter.Upper;
            if (Double.IsNaN(filter.Lower)) Lower = null;
            else Lower = filter.Lower;
        }
        #endregion
        #region factory

        /// <summary>
        /// Create a new CfgFilter object.
        /// </summary>
        /// <param name="filterId">Initial value of the FilterId property.</param>
        /// <param name="filterGroupId">Initial value of the FilterGroupId property.</param>
        /// <param name="filterTypeId">Initial value of the FilterTypeId property.</param>
        public static CfgFilter CreateCfgFilter(global::System.Guid filterId, global::System.Guid filterGroupId, short filterTypeId)
        {
            // The parameterless constructor generates an id first, and the next line replaces it
            // with filterId. Lower and Upper stay null, which ConvertToInfo reads as NaN.
            var cfgFilter = new CfgFilter();
            cfgFilter.FilterId = filterId;
            cfgFilter.FilterGroupId = filterGroupId;
            cfgFilter.FilterTypeId = filterTypeId;
            return cfgFilter;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// There are no comments for FilterId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid FilterId
        {
            get
            {
                return _FilterId;
            }
            set
            {
                // With this guard, the first assignment made by the parameterless constructor is
                // reported because it differs from the initial Guid.Empty, while assigning the
                // same id again is skipped.
                if (_FilterId != value)
                {
                    this.OnFilterIdChanging(value);
                    this.ReportPropertyChanging("FilterId");
                    this._FilterId = StructuralObject.SetValidValue(value, "FilterId");
                    this.ReportPropertyChanged("FilterId");
                    this.OnFilterIdChanged();
                }
            }
        }
        private global::System.Guid _FilterId;
        partial void OnFilterIdChanging(global::System.Guid value);
        partial void OnFilterIdChanged();
    
        /// <summary>
        /// There are no comments for FilterGroupId in the schema.
        /// </summary>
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
                this.OnFilterGroupIdChanging(value);
                this.ReportPropertyChanging("FilterGroupId");
                this._FilterGroupId = StructuralObject.SetValidValue(value, "FilterGroupId");
                this.ReportPropertyChanged("FilterGroupId");
                this.OnFilterGroupIdChanged();
            }
        }
        /// <summary>
        /// This is the foreign key to the owning CfgFilterGroup. The group constructors set it from
        /// the group's id, so it matches the group the filter is added to.
        /// </summary>
        private global::System.Guid _FilterGroupId;
        partial void OnFilterGroupIdChanging(global::System.Guid value);
        partial void OnFilterGroupIdChanged();
    
        /// <summary>
        /// There are no comments for FilterTypeId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public short FilterTypeId
        {
            get
            {
                return _FilterTypeId;
            }
            set
            {
                this.OnFilterTypeIdChanging(value);
                this.ReportPropertyChanging("FilterTypeId");
                this._FilterTypeId = StructuralObject.SetValidValue(value, "FilterTypeId");
                this.ReportPropertyChanged("FilterTypeId");
                this.OnFilterTypeIdChanged();
            }
        }
        /// <summary>
        /// Stored as a short, and passed unchanged to and from Filter.FilterTypeId.
        /// </summary>
        private short _FilterTypeId;
        partial void OnFilterTypeIdChanging(short value);
        partial void OnFilterTypeIdChanged();
    
        /// <summary>
        /// There are no comments for Lower in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<double> Lower
        {
            get
            {
                return _Lower;
            }
            set
            {
                this.OnLowerChanging(value);
                this.ReportPropertyChanging("Lower");
                this._Lower = StructuralObject.SetValidValue(value, "Lower");
                this.ReportPropertyChanged("Lower");
                this.OnLowerChanged();
            }
        }
        /// <summary>
        /// On the settings side null stands for NaN; the constructor, Update and ConvertToInfo each
        /// apply that rule.
        /// </summary>
        private Nullable<double> _Lower;
        partial void OnLowerChanging(Nullable<double> value);
        partial void OnLowerChanged();
    
        /// <summary>
        /// There are no comments for Upper in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<double> Upper
        {
            get
            {
                return _Upper;
            }
            set
            {
                this.OnUpperChanging(value);
                this.ReportPropertyChanging("Upper");
                this._Upper = StructuralObject.SetValidValue(value, "Upper");
                this.ReportPropertyChanged("Upper");
                this.OnUpperChanged();
            }
        }
        /// <summary>
        /// Follows the same null-for-NaN rule as Lower.
        /// </summary>
        private Nullable<double> _Upper;
        partial void OnUpperChanging(Nullable<double> value);
        partial void OnUpperChanged();

        #endregion
    }
    
    [DataContract(IsReference = true)]
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgFilterGroup")]
    public partial class CfgFilterGroup : EntityObject, ICfgBase
    {
        #region Constructors

        /// <summary>
        /// FilterGroupId stays Guid.Empty and no filters are added until a caller sets them.
        /// </summary>
        public CfgFilterGroup() { }

        /// <summary>
        /// Because the key setter ignores an unchanged value, passing Guid.Empty here leaves the
        /// field at its default and reports nothing.
        /// </summary>
        public CfgFilterGroup(Guid filtergroupId)
        {
            FilterGroupId = filtergroupId;
        }

        /// <summary>
        /// Wraps each filter in a CfgFilter carrying the same group id and adds it to CfgFilters.
        /// An empty sequence gives a group with no filters, and a null sequence throws a
        /// NullReferenceException in the foreach.
        /// </summary>
        public CfgFilterGroup(IEnumerable<Filter> filters, Guid filterGroupId) : this(filterGroupId)
        {
            foreach (Filter filter in filters) {
                var cfgFilter = new CfgFilter(filter, filterGroupId);
                CfgFilters.Add(cfgFilter);
            }
        }

        /// <summary>
        /// Generates a new group id before the loop, because each CfgFilter copies FilterGroupId
        /// when it is built. Filters created earlier would carry Guid.Empty instead.
        /// </summary>
        public CfgFilterGroup(IEnumerable<Filter> filters)
        {
            FilterGroupId = Guid.NewGuid();
            foreach (Filter filter in filters)
            {
                var cfgFilter = new CfgFilter(filter, FilterGroupId);
                CfgFilters.Add(cfgFilter);
            }
        }

        #endregion

        #region Factory

        /// <summary>
        /// Create a new CfgFilterGroup object.
        /// </summary>
        /// <param name="filterGroupId">Initial value of the FilterGroupId property.</param>
        public static CfgFilterGroup CreateCfgFilterGroup(global::System.Guid filterGroupId)
        {
            // Only the key is set here, and no filters are added.
            var cfgFilterGroup = new CfgFilterGroup();
            cfgFilterGroup.FilterGroupId = filterGroupId;
            return cfgFilterGroup;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// There are no comments for FilterGroupId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid FilterGroupId
        {
            get
            {
                return _FilterGroupId;
            }
            set
            {
                // This setter has the same guard as the other key setters, so an equal Guid
                // triggers neither the hooks nor the change reports.
                if (_FilterGroupId != value)
                {
                    this.OnFilterGroupIdChanging(value);
                    this.ReportPropertyChanging("FilterGroupId");
                    this._FilterGroupId = StructuralObject.SetValidValue(value, "FilterGroupId");
                    this.ReportPropertyChanged("FilterGroupId");
                    this.OnFilterGroupIdChanged();
                }
            }
        }
        private global::System.Guid _FilterGroupId;
        partial void OnFilterGroupIdChanging(global::System.Guid value);
        partial void OnFilterGroupIdChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [DataMemberAttribute()]
        [SoapIgnore]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Filter_FilterGroup", "CfgFilter")]
        public EntityCollection<CfgFilter> CfgFilters
        {
            // XmlIgnore and SoapIgnore keep this collection out of XML and SOAP serialization,
            // while DataMember keeps it in data-contract serialization.
            get
            {
                // The collection is read through the relationship manager by relationship and role
                // name rather than from a backing field, so these strings must match the
                // ConfigModel names in the attribute above.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgFilter>("ConfigModel.FK_Filter_FilterGroup", "CfgFilter");
            }
            set
            {
                // A null assignment is ignored and leaves the current collection in place; a
                // non-null collection is handed to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgFilter>("ConfigModel.FK_Filter_FilterGroup", "CfgFilter", value);
                }
            }
        }

        #endregion
    }
}
