/*
 * Defines the serialized settings records for event types, event priorities and event categories,
 * each a data contract derived from SignumDataBase that also gives a string key, a Guid sync key
 * and a last-updated stamp. EventType wraps its serialized fields in properties whose setters
 * mostly return early on an unchanged value and otherwise raise change notifications; some setters
 * also cascade into others or reject a value with an error message box. Its Enumerations list is
 * built lazily from the numeric range or the enumeration text and is cleared when that text
 * changes. CopyFrom pushes another instance's values through those same setters in an order that
 * keeps the min/max checks from rejecting valid ranges. Equality compares the stored values while
 * hash codes use only the identifier.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using ralvaTra.Localization;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.PellaNix;
using ralvaTra.Patient.Data;

using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{ 
    /// <summary>
    /// Serialized event type settings; the private fields carry the DataMember attributes, so the
    /// field names form the serialized contract.
    /// </summary>
    [DataContract]
    public class EventType : SignumDataBase , ISettingsInfo, INamedInfo, ISyncable
    {
        #region dev notes
        /// <summary>
        /// EventType have been extended with PruneType (enmmunration, where to prune from the current sample) 
        /// and KeepSecondsBefore and KeepSecondsAfter to tell precisly what should be kept.
        /// 
        /// 
        /// EventType don't has a CanOpen flag, this depends soly on the user of the system, and what events
        /// an operator is allowed to see in the event viewer
        /// </summary>
        #endregion

        #region Members
        public enum EventEditType { EventMarkerDeletable = 1, EventMarkerChangeable = 2, EventTypeEditable = 4, EventTypePalettable =8, EventTypeAlarmable = 16, All = 31 };
        
        [DataMember] private Guid _eventTypeId;
        [DataMember] private string _abbrevation;
        [DataMember] private string _description;
        [DataMember] private int _eventCategory;
        [DataMember] private int _eventPriority;
        [DataMember] private Boolean _duration;
        [DataMember] private uint _color;
        /// <summary>
        /// Optional in incoming data and omitted when zero, so data without it deserializes with 0
        /// here; the Color getter then falls back to _color.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)] private Int64 _longColor;
        /// <summary>
        /// Holds an EventEditType bit combination as a plain int.
        /// </summary>
        [DataMember] private Int32 _editType;
        [DataMember] private Boolean _hidden;
        [DataMember] private string _linkToMontage;
        [DataMember] private double _quickDuration;
        /// <summary>
        /// Values the code acts on: 0 means not numerical, 1 a numeric range, and 3 an enumeration
        /// parsed from _enumeration.
        /// </summary>
        [DataMember] private Int32 _numericalType;
        [DataMember] private double _defaultValue;
        [DataMember] private double _numericalMin;
        [DataMember] private double _numericalMax;
        /// <summary>
        /// Text form of the enumeration entries; the Enumerations getter parses it or writes it
        /// back.
        /// </summary>
        [DataMember] private string _enumeration; 
        [DataMember] private bool _annotation;
        [DataMember] private string _sensorName;
        [DataMember] private bool _isPrune;
        [DataMember] private double _keepSecsondsBefore;
        [DataMember] private double _keepSecondsAfter;
        [DataMember] private PruneTypes _pruneType;
        [DataMember] private Boolean _isContext;
        [DataMember] private Boolean _episode;

        /// <summary>
        /// Not a data member, so it is never serialized and is rebuilt on first read of
        /// Enumerations.
        /// </summary>
        private ObservableCollection<EventTypeEnumeration> _enumerations;

        /// <summary>
        /// Stays null until set, and a null value is left out of the serialized output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] private DateTime? _lastUpdated;
        #endregion
        #region Overrides
        public override string ToString()
        {
            // Name returns the abbreviation, so this reads "EventType: " followed by that text.
            return "EventType: "+Name;
        }
        #endregion

        #region CTOR
        /// <summary>
        /// Leaves every field at its default: empty id, no flags, zero color and ranges.
        /// </summary>
        public EventType()
        {
        }

        /// <summary>
        /// Both color fields take the same value; _color keeps only the low 32 bits, so 0x1000000FF
        /// stores 0xFF there while _longColor keeps the full value. The editType default of All
        /// sets all five flags (31).
        /// </summary>
        public EventType(Guid eventtypeId, string abbrevation, string description, Boolean duration, Int64 color, EventEditType editType = EventEditType.All)
        {
            _eventTypeId = eventtypeId;
            _abbrevation = abbrevation;
            _description = description;
            _duration = duration;
            _longColor = color;
            _color = (uint)color;
            _editType = (int)editType;

            // Only these three predefined ids start out flagged as annotations; every other id
            // leaves _annotation false.
            if (eventtypeId == EventTypes.Annotation || eventtypeId == EventTypes.AnnotationDuration || eventtypeId == EventTypes.MonitoringInspectionEvent)
            {
                _annotation = true;            
            }
        }
        #endregion
        #region Object Overrides

        /// <summary>
        /// Compares every serialized field plus LastUpdated; SeriesDescriptionId and the cached
        /// Enumerations list take no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as EventType;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Rejects a derived-type instance even though the "as" cast succeeded, so equality
            // stays symmetric between base and derived objects.
            if (GetType() != other.GetType())
            {
                return false;
            }
            return (_eventTypeId == other._eventTypeId
                && Tools.IsEqualHelper(_abbrevation, other._abbrevation)
                && Tools.IsEqualHelper(_description, other._description)
                && _eventCategory == other._eventCategory
                && _eventPriority == other._eventPriority
                && _duration == other._duration
                && _color == other._color
                && _longColor == other._longColor
                && _editType == other._editType
                && _hidden == other._hidden
                && Tools.IsEqualHelper(_linkToMontage, other._linkToMontage)
                && Tools.IsEqualHelper(_quickDuration, other._quickDuration)
                && _numericalType == other._numericalType
                && Tools.IsEqualHelper(_defaultValue, other._defaultValue)
                && Tools.IsEqualHelper(_numericalMin, other._numericalMin)
                && Tools.IsEqualHelper(_numericalMax, other._numericalMax)
                && Tools.IsEqualHelper(_enumeration, other._enumeration)
                && _annotation == other._annotation
                && Tools.IsEqualHelper(_sensorName, other._sensorName)
                && _isPrune == other._isPrune
                && Tools.IsEqualHelper(_keepSecsondsBefore, other._keepSecsondsBefore)
                && Tools.IsEqualHelper(_keepSecondsAfter, other._keepSecondsAfter)
                && _pruneType == other._pruneType
                && _isContext == other._isContext
                && LastUpdated == other.LastUpdated
                && _episode == other._episode
                );
        }

        /// <summary>
        /// Hashes only the id, which matches Equals because equal instances share an id. Changing
        /// EventTypeId while the object sits in a hash set or dictionary key moves its bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return _eventTypeId.GetHashCode();
        }
        #endregion

        #region Public properities

        public bool IsPredefined
        {
            get { return EventTypes.IsPredefined(EventTypeId); }
        }

        public bool IsPVCEvent
        {
            get { return EventTypes.IsPatientVideoCoverageEvent(EventTypeId); }

        }

        /// <summary>
        /// If the eventtype should be prune on sample of event creation or closure
        /// </summary>
        public PruneTypes PruneType
        {
            get
            {
                return _pruneType;
            }
            set
            {
                // Like most setters here, an unchanged value returns early so no change
                // notification is raised.
                if (_pruneType == value)
                {
                    return;
                }
                _pruneType = value;
                _SendPropertyChanged("PruneType");
            }
        }

        /// <summary>
        /// What samples should be kept after the PrunePoint
        /// </summary>
        public double KeepSecondsAfter
        {
            get
            {
                return _keepSecondsAfter;
            }
            set
            {
                if (_keepSecondsAfter == value)
                {
                    return;

                }
                _keepSecondsAfter = value;
                _SendPropertyChanged("KeepSecondsAfter");
            }
        }

        /// <summary>
        /// What samples should be kept before the PrunePoint
        /// </summary>
        public double KeepSecondsBefore
        {
            get
            {
                return _keepSecsondsBefore;
            }
            set
            {
                if(_keepSecsondsBefore == value){
                    return;
                    
                }
                _keepSecsondsBefore = value;
                _SendPropertyChanged("KeepSecondsBefore");
            }
        }

        

        /// <summary>
        /// Also feeds UniqueId, ISyncable.UniqueId and GetHashCode, which all derive from this id.
        /// </summary>
        public Guid EventTypeId
        {
            get
            {
                return _eventTypeId;
            }
            set
            {
                if (_eventTypeId == value)
                {
                    return;
                }

                _eventTypeId = value;
                _SendPropertyChanged("EventTypeId");
            }
        }

        /// <summary>
        /// If the event is Duration, this makes it possible to limit the samples
        /// before and after the end of the eventtype
        /// </summary>
        public bool IsPrune
        {
            get
            {
                return _isPrune;
            }
            set
            {
                if (_isPrune == value)
                {
                    return;
                }
                _isPrune = value;
                // Switching pruning on for a non-duration event sets one second on each side;
                // switching it off zeroes both; switching it on for a duration event keeps the
                // current values. For example, a point event with 0/0 becomes 1/1. These go
                // through the setters, so their notifications fire before the one for IsPrune.
                if (_isPrune == true && _duration == false)
                {
                    //This i a event that should be kept beyond it creation, so set keep seconds
                    this.KeepSecondsAfter = 1;
                    this.KeepSecondsBefore = 1;
                }
                else if (_isPrune == false)
                {
                    this.KeepSecondsBefore = 0;
                    this.KeepSecondsAfter = 0;

                }
                _SendPropertyChanged("IsPrune");
            }
        }

        public Boolean IsContext
        {
            get
            {
                return _isContext;
            }
            set
            {
                if (_isContext == value)
                {
                    return;
                }
                _isContext = value;
                _SendPropertyChanged("IsContext");
            }
        }

 		

        public ObservableCollection<EventTypeEnumeration> Enumerations
        {
            get
            {
                // Type 1 builds entries from the range with both bounds truncated to int (1.9
                // becomes 1); type 3 parses the enumeration text. Either happens only while the
                // cache is null, which the Enumeration setter restores.
                if (this.NumericalType == 1 && _enumerations == null)
                {
                    _enumerations = new ObservableCollection<EventTypeEnumeration>(EventTypeEnumeration.FromNumerical((int)_numericalMin, (int)_numericalMax));  
                }
                else if (this.NumericalType == 3 && _enumerations == null)
                {
                    _enumerations = new ObservableCollection<EventTypeEnumeration>(EventTypeEnumeration.FromString(_enumeration)); 
                }
                // Writes the text form back from the list without raising a notification, so
                // reading this property can change _enumeration and therefore the result of
                // Equals.
                if (_enumeration == null)
                {
                    _enumeration = EventTypeEnumeration.ToString(_enumerations); 
                }
                return _enumerations;
            }
        }

        public Int32 EventCategory
        {
            get
            {
                return _eventCategory;
            }
            set
            {
                if (_eventCategory == value)
                {
                    return;
                }
                _eventCategory = value;
                _SendPropertyChanged("EventCategory");
            }
        }

        public Int32 EventPriority
        {
            get
            {
                return _eventPriority;
            }
            set
            {
                if (_eventPriority == value)
                {
                    return;
                }
                _eventPriority = value;
                _SendPropertyChanged("EventPriority");
            }
        }

        public string Abbrevation
        {
            get
            {
                return _abbrevation;
            }
            set
            {
                if (_abbrevation == value)
                {
                    return;
                }
                _abbrevation = value;
                _SendPropertyChanged("Abbrevation");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description == value)
                {
                    return;
                }
                _description = value;
                _SendPropertyChanged("Description");
            }
        }

        public Boolean IsDuration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (_duration == value)
                {
                    return;
                }
                _duration = value;
                _SendPropertyChanged("IsDuration");
                // Listeners of QuickDuration are notified as well, although its stored value does
                // not change here.
                _SendPropertyChanged("QuickDuration");
            }
        }

        public Boolean Episode
        {
            get
            {
                return _episode;
            }
            set
            {
                if (_episode == value)
                {
                    return;
                }
                _episode = value;
                _SendPropertyChanged("Episode");
            }
        }

        public Int64 Color
        {
            get
            {
                // Handle old events where the long color is 0
                if (_longColor == 0 && (UInt32)_longColor != _color)
                {
                    return _color;
                }
                return _longColor;
            }
            set
            {
                // Only the 64-bit value decides whether anything changed; both fields are then
                // rewritten together.
                if (_longColor == value)
                {
                    return;
                }
                _longColor = value;
                _color = (UInt32)value; 
                _SendPropertyChanged("Color");
            }
        }

        public EventEditType EditType
        {
            get
            {
                // Any bits outside the named flags survive the cast unchanged.
                return (EventEditType)_editType;
            }
            set
            {
                if (_editType == (Int32)value)
                {
                    return;
                }
                _editType = (Int32)value;
                _SendPropertyChanged("EditType");
            }
        }

        public Boolean IsEventMarkerChangeable
        {
            // Each of these tests one bit of EditType; for example EditType 6 gives true for
            // changeable (2) and for EventTypeEditable (4), and false for deletable (1).
            get { return (EditType & EventEditType.EventMarkerChangeable) > 0; }
        }

        public Boolean IsEventMarkerEditAble
        {
            // Tests the EventTypeEditable bit (4), not a marker bit.
            get { return (EditType & EventEditType.EventTypeEditable) > 0; }
        }

        public Boolean IsEventMarkerDeletable
        {
            get { return (EditType & EventEditType.EventMarkerDeletable) > 0; }
        }

        public Boolean IsEventTypePalettable
        {
            get { return (EditType & EventEditType.EventTypePalettable) > 0; }
        }

        public Boolean Hidden
        {
            get
            {
                return _hidden;
            }
            set
            {
                if (_hidden == value)
                {
                    return;
                }
                _hidden = value;
                _SendPropertyChanged("Hidden");
            }
        }

        public String LinkToMontage
        {
            get { return _linkToMontage; }
            set
            {
                if (_linkToMontage == value)
                {
                    return;
                }
                _linkToMontage = value;
                _SendPropertyChanged("LinkToMontage");
            }
        }

        public Double QuickDuration
        {
            get { return _quickDuration; }
            set
            {
                if (_quickDuration == value)
                {
                    return;
                }
                _quickDuration = value;
                _SendPropertyChanged("QuickDuration");
            }
        }

        /// <summary>
        /// Not a data member, so it is not serialized; Equals and CopyFrom also leave it out.
        /// </summary>
        public Guid? SeriesDescriptionId { get; set; }


        #region Numerical

        public Boolean IsNumerical
        {
            // Any positive type counts as numerical, including values other than 1 and 3.
            get { return this.NumericalType > 0; }
        }

        public Boolean IsEnumeration
        {
            get { return this.NumericalType == 3; }
        }

        public Boolean IsNumericalRange
        {
            // True only for the two types from which Enumerations builds a list.
            get { return this.NumericalType == 1 || this.NumericalType == 3; }
        }


        public Int32 NumericalType
        {
            get
            {
                return _numericalType;
            }
            set
            {
                if (_numericalType == value)
                {
                    return;
                }
                _numericalType = value;
                _SendPropertyChanged("NumericalType");
                _SendPropertyChanged("IsNumerical");
                _SendPropertyChanged("IsEnumeration");
            }
        }

        public double DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                if (_defaultValue == value)
                {
                    return;
                }
                // The range is inclusive. With min 0 and max 10, setting 12 shows the error and
                // keeps the old value. The notification is still raised, so bound views re-read
                // and show the value that was kept.
                if (value > _numericalMax || value < _numericalMin)
                {
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.NumericalErrorString, String.Format(Strings.PleaseEnterValueBetweenString, _numericalMin, _numericalMax), null);
                }
                else
                {
                    _defaultValue = value;
                }
                _SendPropertyChanged("DefaultValue");
            }
        }

        public double NumericalMin
        {
            get { return _numericalMin; }
            set
            {
                if (_numericalMin == value)
                {
                    return;
                }
                // A minimum equal to the maximum is accepted; anything above it is refused with a
                // message box and the old value stays.
                if (value > _numericalMax)
                {
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.NumericalErrorString, Strings.NumericalMinGreaterThanNumericalMaxString, null);
                }
                else
                {
                    _numericalMin = value;
                }
                _SendPropertyChanged("NumericalMin");
            }
        }

        public double NumericalMax
        {
            get { return _numericalMax; }
            set
            {
                if (_numericalMax == value)
                {
                    return;
                }
                // Mirrors NumericalMin: a maximum below the current minimum is refused and the
                // notification still fires so views revert.
                if (value < _numericalMin)
                {
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.NumericalErrorString, Strings.NumericalMaxLessThanNumericalMinString, null);
                }
                else
                {
                    _numericalMax = value;
                }
                _SendPropertyChanged("NumericalMax");
            }
        }

        public string Enumeration
        {
            get { return _enumeration; }
            set
            {
                // Clearing the cache makes the next read of Enumerations parse the new text, and
                // both properties are announced.
                if (_enumeration != value)
                {
                    _enumeration = value;
                    _enumerations = null;
                    _SendPropertyChanged("Enumeration");
                    _SendPropertyChanged("Enumerations");
                }
            }
        }

        #endregion
        #region Misc

        public Boolean Annotation
        {
            get
            {
                return _annotation;
            }
            set
            {
                if (_annotation == value)
                {
                    return;
                }
                _annotation = value;
                _SendPropertyChanged("Annotation");
            }
        }

        public string SensorName
        {
            get { return _sensorName; }
            set
            {
                if (_sensorName == value)
                {
                    return;
                }
                _sensorName = value;
                _SendPropertyChanged("SensorName");
            }
        }
        #endregion
        #endregion

 
        #region ISettingsInfo Members

        public Guid InfoType
        {
            // Constant tag that identifies this record kind among settings infos.
            get { return InfoTypes.EventTypeInfo; }
        }

        #endregion

        #region IUniqueGetable Members

        public string UniqueId
        {
            // String key built from the Guid id, so it changes whenever EventTypeId does.
            get { return _eventTypeId.ToString(); }
        }

        #endregion

        #region INamedGetable Members

        public string Name
        {
            // Read-only view of the abbreviation; changing Abbrevation raises no notification
            // under the name Name.
            get { return _abbrevation; }
        }

        #endregion


        public void PreApply()
        {
        }

        /// <summary>
        /// Copies through the public setters, so each changed value raises its notifications and
        /// passes the same validation. other must not be null. LastUpdated and SeriesDescriptionId
        /// are not copied.
        /// </summary>
        public void CopyFrom(EventType other)
        {
            Abbrevation = other._abbrevation;
            Annotation = other._annotation;
            // Takes the source's raw 64-bit field, not its Color getter, so the source's legacy
            // _color fallback is not consulted.
            Color = other._longColor;
            Description = other._description;
            IsDuration = other._duration;
            EditType = other.EditType;
            Enumeration = other._enumeration;
            EventCategory = other._eventCategory;
            EventPriority = other._eventPriority;
            EventTypeId = other._eventTypeId;
            Hidden = other._hidden;
            IsContext = other._isContext;
            // Set before the keep seconds, so the 1/1 or 0/0 defaults IsPrune may apply are then
            // overwritten with the source's values.
            IsPrune = other._isPrune;
            KeepSecondsAfter = other._keepSecondsAfter;
            KeepSecondsBefore = other._keepSecsondsBefore;
            LinkToMontage = other._linkToMontage;
            // Orders the bound writes so neither is refused. Current 0..10 and source 20..30: the
            // maximum goes first (30 ≥ 0), then the minimum (20 ≤ 30). Current 50..100 and source
            // 0..10: since 10 < 50, the minimum goes first (0 ≤ 100), then the maximum (10 ≥ 0).
            if (other._numericalMax < _numericalMin)
            {
                NumericalMin = other._numericalMin;
                NumericalMax = other._numericalMax;
            }
            else
            {
                NumericalMax = other._numericalMax;
                NumericalMin = other._numericalMin;
            }
            // Runs after the new bounds are in place, so the default is checked against the copied
            // range.
            DefaultValue = other._defaultValue;
            NumericalType = other._numericalType;
            PruneType = other._pruneType;
            QuickDuration = other._quickDuration;
            SensorName = other._sensorName;
            Episode = other._episode;
        }

        #region ISyncable Members

        /// <summary>
        /// Unlike the other setters, this stores without an equality check or change notification;
        /// Equals still compares it.
        /// </summary>
        public DateTime? LastUpdated
        {
            get
            {
                return _lastUpdated;
            }
            set
            {
                _lastUpdated = value;
            }
        }

        /// <summary>
        /// Sync key is the event type Guid itself; it can only change through EventTypeId, and
        /// assigning through this interface throws.
        /// </summary>
        Guid ISyncable.UniqueId
        {
            get
            {
                return _eventTypeId;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion
    }


    /// <summary>
    /// Serialized priority record holding only an id, a name and the last-updated stamp.
    /// </summary>
    [DataContract]
    public class EventPriority : SignumDataBase, ISettingsInfo, INamedInfo, ISyncable
    {
        [DataMember]
        public int PriorityId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;
        #region ISettingsInfo Members

        public Guid InfoType
        {
            get { return InfoTypes.EventPriorityInfo; }
        }

        #endregion

        #region IUniqueGetable Members

        public string UniqueId
        {
            // For example, PriorityId 3 gives "EventPriority_3".
            get { return "EventPriority_" + PriorityId; }
        }

        #endregion

        #region INamedGetable Members

        [DataMember]
        public string Name { get; set; }

        #endregion

        #region Subscribable

        /// <summary>
        /// Change subscription is refused for this type.
        /// </summary>
        public override void SubscribeToChange()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Object Overrides

        public override string ToString()
        {
            return "EventPriority: "+Name;
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            var other = obj as EventPriority;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            // Compares id, name and stamp, while the hash below uses the id alone, which stays
            // consistent with this.
            return (PriorityId == other.PriorityId
                && Tools.IsEqualHelper(Name, other.Name)
                && LastUpdated == other.LastUpdated
                );
        }

        public override int GetHashCode()
        {
            return PriorityId.GetHashCode();
        }
        #endregion

        #region CTOR
        public EventPriority()
        {

        }

        #endregion

        public void PreApply()
        {

        }


        #region ISyncable Members

        public DateTime? LastUpdated
        {
            get
            {
                return _lastUpdated;
            }
            set
            {
                _lastUpdated = value;
            }
        }

        Guid ISyncable.UniqueId
        {
            get
            {
                // Packs the int id into the first four bytes in the platform's byte order and
                // leaves the other twelve zero. On a little-endian machine id 5 gives bytes 05 00
                // 00 00 then zeros, which reads as 00000005-0000-0000-0000-000000000000.
                byte[] array = new byte[16];
                BitConverter.GetBytes(PriorityId).CopyTo(array, 0);
                return new Guid(array);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion
    }

    /// <summary>
    /// Serialized category record with the same shape and rules as EventPriority, keyed by
    /// CategoryId.
    /// </summary>
    [DataContract]
    public class EventCategory : SignumDataBase, ISettingsInfo, INamedInfo, ISyncable
    {
        [DataMember]
        public int CategoryId {get; set;}
        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;
        #region ISettingsInfo Members

        public Guid InfoType
        {
            get { return InfoTypes.EventCategoryInfo; }
        }
        #endregion

        #region IUniqueGetable Members

        public string UniqueId
        {
            // For example, CategoryId 7 gives "EventCategory_7".
            get { return "EventCategory_" + CategoryId; }
        }

        #endregion

        #region INamedGetable Members
        [DataMember]
        public string Name { get; set; }
        #endregion

        #region Subscribable

        /// <summary>
        /// Change subscription is refused for this type as well.
        /// </summary>
        public override void SubscribeToChange()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Object Overrides

        public override string ToString()
        {
            return "EventCategory: "+Name;
        }
        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            var other = obj as EventCategory;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            // Same comparison as EventPriority: id, name and stamp; the hash below uses the id
            // only.
            return (CategoryId == other.CategoryId
                && Tools.IsEqualHelper(Name, other.Name)
                && LastUpdated == other.LastUpdated
                );
        }

        public override int GetHashCode()
        {
            return CategoryId.GetHashCode();
        }
        #endregion

        #region CTOR
        public EventCategory()
        {

        }

        #endregion

        public void PreApply()
        {

        }

        #region ISyncable Members

        public DateTime? LastUpdated
        {
            get
            {
                return _lastUpdated;
            }
            set
            {
                _lastUpdated = value;
            }
        }

        Guid ISyncable.UniqueId
        {
            get
            {
                // Same packing as EventPriority, so a category and a priority with the same
                // numeric id get the same Guid.
                byte[] array = new byte[16];
                BitConverter.GetBytes(CategoryId).CopyTo(array, 0);
                return new Guid(array);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion
    }
}
