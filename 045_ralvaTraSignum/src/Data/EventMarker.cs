/*
 * Holds one timed event marker: its identity, type id, notes, start and duration, creator, sensor
 * trace, measured values and status codes, serialized through DataContract. Property changes are
 * reported through _SendPropertyChanged. The resolved EventType is attached separately. It decides
 * whether Duration is kept, how the description text is built and, for prune types, how far the
 * effective start and end are widened. EffectiveStartTime and EffectiveEndTime are computed lazily
 * and cached, with DateTime.MinValue marking a value not yet computed, so every member that
 * changes the start, duration or type clears both caches.
 */
using System;
using System.Linq;
using System.Text;
using Toolbox.PellaNix.Interfaces;

using System.Runtime.Serialization;

using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Principal;

using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ExtensionMethods;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Only members marked DataMember are serialized. EventType, the cached effective times, the
    /// on-screen flag and IsNotAddedToFenveza are not, so a deserialized marker has a null EventType
    /// until one is assigned.
    /// </summary>
    [DataContract]
    public class EventMarker : SignumDataBase, IInfoBase, IRange<DateTime>
    {
        #region Data members

        /// <summary>
        /// Optional on read, and left out of the payload while it is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public AmplifierSetupChanges AmplifierSetupChanges { get; set; }

        [DataMember(EmitDefaultValue = false)]
        private ExamContext _context;

        /// <summary>
        /// Guid.Empty when the marker was built without a session; because EmitDefaultValue is
        /// false, that empty id is not written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] 
        private Guid _analysisSessionId;

        [DataMember]
        private Guid _eventId;

        [DataMember]
        private Guid _eventTypeId;

        [DataMember]
        private String _notes;

        [DataMember]
        private DateTime _startTime;

        [DataMember]
        private TimeSpan _duration;

        [DataMember]
        private string _createdBy;

        [DataMember]
        private DateTime _creationDate;

        [DataMember(EmitDefaultValue = false)]
        private DateTimeOffset? _creationDateOffset;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;

        [DataMember(EmitDefaultValue = false)]
        private Guid _montageId;

        [DataMember(EmitDefaultValue = false)]
        private double _numericalValue;

        [DataMember(EmitDefaultValue = false)]
        private string _enumerationValue;

        [DataMember(EmitDefaultValue = false)]
        private int _keyboardCommand;

        [DataMember(EmitDefaultValue = false)]
        private bool _systemInserted;

        [DataMember(EmitDefaultValue = false)]
        private MeasureBox _measureBox;
        
        [DataMember(EmitDefaultValue = false)]
        private Guid? _traceId;

        [DataMember(EmitDefaultValue = false)]
        private string _activeSensor;

        [DataMember(EmitDefaultValue = false)]
        private string _referenceSensor;

        [DataMember(EmitDefaultValue = false)]
        private ImpedanceResults _impedance;

        [DataMember(EmitDefaultValue = false)]
        private float _probability;

        /// <summary>
        /// The status codes are stored as plain ints and cast to their enums by the properties
        /// below. They start at each enum's Unknown member, but the two long constructors overwrite
        /// them, with 0 when the optional arguments are omitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] 
        private int _amplifierStatus = (int)AmplifierStatusInspection.Unknown;

        [DataMember(EmitDefaultValue = false)]
        private int _cameraStatus = (int)CameraStatusInspection.Unknown;

        [DataMember(EmitDefaultValue = false)]
        private int _patientStatus = (int)PatientStatusInspection.Unknown;

        [DataMember(EmitDefaultValue = false)]
        private int _fenvezaQualityStatus = (int)FENVEZAQualityStatusInspection.Unknown;

        /// <summary>
        /// Plain DataMember, so it is written even when it holds its default value, unlike most
        /// optional fields here.
        /// </summary>
        [DataMember]
        private ralvaTra.Patient.Data.PruneVideoTypes _pruneVideo;

        /// <summary>
        /// Cached effective window. DateTime.MinValue means it is not computed yet: the getters
        /// then recompute it, and changes to the start, duration or type set it back to MinValue.
        /// </summary>
        private DateTime _effectiveStartTime;
        private DateTime _effectiveEndTime;

        /// <summary>
        /// Null is allowed. Duration then returns the stored value, the effective times follow the
        /// raw ones, and Name and Description are empty strings.
        /// </summary>
        private EventType _eventType;
        #endregion

        public override string ToString()
        {
            return Description;
        }

        #region Calculated properties

        public string MarkerInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // {0:t} is the culture's short time pattern, so a marker described as "Spike"
                // reads like "10:15 Spike", without date or seconds.
                sb.AppendFormat("{0:t} {1}", StartTime, Description);

                return sb.ToString();
            }
        }

        public string FormattedDuration
        {
            get { return GetFormattedTimeSpan(Duration, true); }
        }

        /// <summary>
        /// A duration formatter for consistent display purposes
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public static string GetFormattedTimeSpan(TimeSpan span, bool showFraction)
        {
            // Picks the largest unit that has at least one whole step: 1 day 2 h gives
            // "01.02:00:00", 1 h 2 min 3 s gives "01:02:03" and 90 s gives "01:30". Shorter spans,
            // and negative ones (whose whole-unit casts are never above zero), fall through to the
            // seconds branches below.
            if ((int)span.TotalDays > 0)
            {
                return String.Format("{0:dd\\.hh\\:mm\\:ss}", span);
            }
            else if ((int)span.TotalHours > 0)
            {
                return String.Format("{0:hh\\:mm\\:ss}", span);
            }
            else if ((int)span.TotalMinutes > 0)
            {
                return String.Format("{0:mm\\:ss}", span);
            }
            
            if (showFraction)
            {
                // TotalSeconds with three decimals, so 2.5 s gives "2.500s" with the culture's
                // decimal and group separators.
                return String.Format("{0:N3}s", span.TotalSeconds);
            }

            // Seconds is only the seconds component, which is the whole value here because the
            // span is under a minute; 2.9 s gives "2s", since the fraction is truncated.
            return String.Format("{0:N0}s", span.Seconds);
        }

        public static TimeSpan DefaultDuration
        {
            get { return TimeSpan.FromSeconds(1); }
        }

        /// <summary>
        /// Copies the trace id and its active and reference sensor names together, or clears all
        /// three when trace is null, so the three always describe the same trace. No notification
        /// is raised because these setters send none.
        /// </summary>
        public void SetTrace(MontageTrace trace)
        {
            if (trace != null)
            {
                this.TraceId = trace.TraceId;
                this.ActiveSensor = trace.ActiveName;
                this.ReferenceSensor = trace.ReferenceName;
            }
            else
            {
                this.TraceId = null;
                this.ActiveSensor = null;
                this.ReferenceSensor = null;
            }
        }

        public static TimeSpan MinimumDuration
        {
            get { return TimeSpan.FromSeconds(0.1); }
        }


        /// <summary>
        /// The live length starts at MinimumDuration (100 ms) and is only returned by LiveDuration
        /// while IsLive is true.
        /// </summary>
        private TimeSpan _liveDuration = MinimumDuration;


        #endregion

        #region Constructors

        public EventMarker()
        {

        }

        /// <summary>
        /// Rebuilds a stored marker with no analysis session. The session id becomes Guid.Empty and
        /// omitted status codes become 0.
        /// </summary>
        public EventMarker(
            Guid eventId,
            Guid eventType,
            string notes,
            DateTime start,
            TimeSpan duration,
            String createdby,
            DateTime createdate,
            Guid montageId,
            double numericalValue,
            Guid? traceId,
            string active,
            string reference,
            int keyboard,
            bool system,
            string enumerationValue = null,
            int amplifierStatus = 0,
            int cameraStatus = 0,
            int patientStatus = 0,
            int fenvezaQualityStatus = 0)
        {
            
            _InitializeComponent(
                eventId,
                Guid.Empty,
                eventType,
                notes,
                start,
                duration,
                createdby,
                createdate,
                montageId,
                numericalValue,
                traceId,
                active,
                reference,
                keyboard,
                system,
                enumerationValue,
                amplifierStatus,
                cameraStatus,
                patientStatus,
                fenvezaQualityStatus);
        }

        /// <summary>
        /// Same as the previous overload but with an explicit analysis session and no defaults, so
        /// every argument must be passed.
        /// </summary>
        public EventMarker(
            Guid eventId,
            Guid analysisSessionId,
            Guid eventType,
            string notes,
            DateTime start,
            TimeSpan duration,
            String createdby,
            DateTime createdate,
            Guid montageId,
            double numericalValue,
            Guid? traceId,
            string active,
            string reference,
            int keyboard,
            bool system,
            string enumerationValue,
            int amplifierStatus,
            int cameraStatus,
            int patientStatus,
            int fenvezaQualityStatus)
        {

            _InitializeComponent(
                eventId,
                analysisSessionId,
                eventType,
                notes,
                start,
                duration,
                createdby,
                createdate,
                montageId,
                numericalValue,
                traceId,
                active,
                reference,
                keyboard,
                system,
                enumerationValue,
                amplifierStatus,
                cameraStatus,
                patientStatus,
                fenvezaQualityStatus);
        }

        /// <summary>
        /// Shared field assignment for both full constructors. Writing fields directly raises no
        /// notifications, and the effective caches stay at MinValue, so they are computed once
        /// EventType is set. CreationDateOffset, LastUpdated, MeasureBox and Impedance are not set
        /// here.
        /// </summary>
        private void _InitializeComponent(
            Guid eventId,
            Guid analysisSessionId,
            Guid eventType,
            string notes,
            DateTime start,
            TimeSpan duration,
            String createdby,
            DateTime createdate,
            Guid montageId,
            double numericalValue,
            Guid? traceId,
            string active,
            string reference,
            int keyboard,
            bool system,
            string enumerationValue,
            int amplifierStatus,
            int cameraStatus,
            int patientStatus,
            int fenvezaQualityStatus)
        {
            _eventId = eventId;
            _analysisSessionId = analysisSessionId;
            _eventTypeId = eventType;
            _notes = notes;
            _startTime = start;
            _duration = duration;
            _createdBy = createdby;
            _creationDate = createdate;
            _montageId = montageId;
            _numericalValue = numericalValue;
            _enumerationValue = enumerationValue;
            _keyboardCommand = keyboard;
            _systemInserted = system;
            _activeSensor = active;
            _referenceSensor = reference;
            _traceId = traceId;
            _amplifierStatus = amplifierStatus;
            _cameraStatus = cameraStatus;
            _patientStatus = patientStatus;
            _fenvezaQualityStatus = fenvezaQualityStatus;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventMarker"/> class all the parameters.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="notes">The display string.</param>
        /// <param name="createdBy">The created by.</param>
        public EventMarker(DateTime start, TimeSpan duration, Guid eventType, string notes = null, string createdBy = null, bool timeStampIsPcTime = false, bool isAutoGenerated = false)
        {
            IsAutoGenerated = isAutoGenerated;
            // A new marker gets a fresh random id, and the creator falls back to the current OS
            // user name when none is given.
            _eventId = Guid.NewGuid();
            _startTime = start;
            _eventTypeId = eventType;
            _notes = notes;

            _duration = duration;
            _createdBy = createdBy ?? Environment.UserName;
            // The local wall-clock time is stored with its Kind cleared to Unspecified. The offset
            // field takes its own reading of the local time with its UTC offset.
            _creationDate = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            _creationDateOffset = DateTimeOffset.Now;

            // Serialized flag; nothing in this class reads it.
            this.TimestampIsPcTime = timeStampIsPcTime;
        }




        #endregion

        #region Public members

        /// <summary>
        /// Made by the system (e.g. photic stimulation) rather than by a user.
        /// </summary>
        public bool IsAutoGenerated { get; private set; }

        public ExamContext Context
        {
            get { return _context; }

            set 
            { 
                // Always notifies, even when the same context is assigned again.
                _context = value;
                _SendPropertyChanged("Context");
            }
        }
        public Guid AnalysisSessionId
        {
            get 
            {
                return _analysisSessionId;
            }
            set
            {
                // As in most setters here, an unchanged value returns early so no PropertyChanged
                // event is raised.
                if (value == _analysisSessionId)
                {
                    return;
                }

                _analysisSessionId = value;
                _SendPropertyChanged("AnalysisSessionId");
            }
        
        }

        public DateTime EffectiveStartTime
        {
            get
            {
                // Computed on first read and cached. For a prune type the start is rounded to a
                // second and moved back by KeepSecondsBefore, so a start of 10:00:07 with 5
                // seconds kept gives 10:00:02. Other types, or no type, use the raw start. The
                // result is rounded to a second again in both cases.
                if (_effectiveStartTime == DateTime.MinValue)
                {
                    if (EventType != null && EventType.IsPrune)
                    {
                        // A prune marker with no start set leaves the cache at MinValue, so the
                        // whole block runs again on every read.
                        if (!_startTime.Equals(DateTime.MinValue))
                        {
                            _effectiveStartTime = _startTime.RoundToSecond().AddSeconds(-EventType.KeepSecondsBefore);
                        }
                    }
                    else
                    {
                        _effectiveStartTime = _startTime;
                    }

                    _effectiveStartTime = _effectiveStartTime.RoundToSecond();
                }

                return _effectiveStartTime;
            }

            set
            {
                // Overrides the cached start until the next reset. The end cache is cleared so
                // that its one-second check runs again against this value.
                _effectiveStartTime = value;
                _effectiveEndTime = DateTime.MinValue;
            }
        }

        public Guid EventId
        {
            get { return _eventId; }
            set
            {
                if (value != _eventId)
                {
                    _eventId = value;
                    _SendPropertyChanged("EventId");
                }
            }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                if (value == _startTime)
                {
                    return;
                }

                _startTime = value;
                // Both caches are reset here, since the end follows the start.
                _effectiveStartTime = DateTime.MinValue;
                _effectiveEndTime = DateTime.MinValue;

                // Only start-related names and MarkerInfo are announced; EffectiveEndTime and
                // EndTime are not.
                _SendPropertyChanged("StartTime");
                _SendPropertyChanged("EffectiveStartTime");
                _SendPropertyChanged("MarkerInfo");
            }
        }

        /// <summary>
        /// A unique FENVEZA trace associated with the event
        /// </summary>
        public Guid? TraceId
        {
            get
            {

                return _traceId;
            }
            set
            {
               
                // Unlike most setters here, TraceId and the two sensor name setters raise no
                // change notification.
                _traceId = value;
               
            }
        }

        public string ActiveSensor
        {
            get 
            {
               

                return _activeSensor;
            }
            set
            {
                
                _activeSensor = value;
               
            }
        }

        public string ReferenceSensor
        {
            get 
            {
               

                return _referenceSensor;
            }
            set
            {
                
                _referenceSensor = value;
                
            }
        }


        public Guid EventTypeId
        {
            get { return _eventTypeId; }
            set
            {
                if (value == _eventTypeId)
                {
                    return;
                }

                _eventTypeId = value;
                _SendPropertyChanged("EventTypeId");
            }
        }

        public string Annotation
        {
            get { return _notes; }
            set
            {

                if (value == _notes)
                {
                    return;
                }

                _notes = value;

                _SendPropertyChanged("Annotation");
                _SendPropertyChanged("Description");
                _SendPropertyChanged("MarkerInfo");
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Non-duration types always report zero, whatever is stored, so EndTime equals
                // StartTime for them. With no EventType the stored value is returned, and the
                // setter still stores what it is given in every case.
                if (EventType != null && !EventType.IsDuration)
                {
                    return TimeSpan.Zero;
                }


                return _duration; 
            }
            set
            {
                if (value == _duration)
                {
                    return;
                }

                _duration = value;

                // Only the end depends on the duration, so the start cache is kept.
                _effectiveEndTime = DateTime.MinValue;

                _SendPropertyChanged("Duration");
                _SendPropertyChanged("MarkerInfo");
            }
        }

        /// <summary>
        /// Silent form of the Duration setter: it stores the value and clears the end cache but
        /// raises no notifications.
        /// </summary>
        public void SetDuration(TimeSpan value)
        {
            if (value == _duration)
            {
                return;
            }

            _duration = value;
            _effectiveEndTime = DateTime.MinValue;
        }


        public string CreatedBy
        {
            get { return _createdBy; }
            set
            {
                if (value == _createdBy)
                {
                    return;
                }

                _createdBy = value;
                _SendPropertyChanged("CreatedBy");
            }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set
            {
                if (value == _creationDate)
                {
                    return;
                }

                _creationDate = value;
                _SendPropertyChanged("CreationDate");
            }
        }

        public DateTimeOffset? CreationDateOffset
        {
            get { return _creationDateOffset; }
            set
            {
                if (value == _creationDateOffset)
                {
                    return;
                }

                _creationDateOffset = value;
                _SendPropertyChanged("CreationDateOffset");
            }
        }

        public DateTime LastUpdated
        {
            // A missing update time reads as DateTime.MinValue. Assigning any value, even
            // MinValue, makes it present for ModifiedDate.
            get { return _lastUpdated ?? DateTime.MinValue; }
            set
            {
                _lastUpdated = value;
                _SendPropertyChanged("LastUpdated");
            }
        }

        public DateTime ModifiedDate
        {
            get 
            {
                // Returns the last update time once one has been set, otherwise the creation date.
                if (_lastUpdated.HasValue && _lastUpdated.HasValue)
                {
                    return _lastUpdated.Value;
                }

                return _creationDate; 
            }
        }


        public Guid MontageId
        {
            get { return _montageId; }
            set
            {
                if (value == _montageId)
                {
                    return;
                }

                _montageId = value;
                _SendPropertyChanged("MontageId");
            }
        }

        public double NumericalValue
        {
            get { return _numericalValue; }
            set
            {
                if (value == _numericalValue)
                {
                    return;
                }

                _numericalValue = value;

                _SendPropertyChanged("NumericalValue");
                _SendPropertyChanged("Description");
                _SendPropertyChanged("MarkerInfo");
            }
        }

        public string EnumerationValue
        {
            get { return _enumerationValue; }
            set
            {
                if (value == _enumerationValue)
                {
                    return;
                }

                _enumerationValue = value;

                _SendPropertyChanged("EnumerationValue");
                _SendPropertyChanged("Description");
                _SendPropertyChanged("MarkerInfo");
            }
        }

        public AmplifierStatusInspection AmplifierStatus
        {
            get 
            {
                // The stored int is cast as it is, so a code outside the enum's named members
                // comes back as an unnamed enum value; every setter below always notifies.
                return (AmplifierStatusInspection)_amplifierStatus;
            }
            set
            {
                _amplifierStatus = (int)value;
                _SendPropertyChanged("AmplifierStatus");
            }
        }

        public CameraStatusInspection CameraStatus
        {
            get
            {
                return (CameraStatusInspection)_cameraStatus;
            }
            set
            {
                _cameraStatus = (int)value;
                _SendPropertyChanged("CameraStatus");
            }
        }

        public PatientStatusInspection PatientStatus
        {
            get
            {
                return (PatientStatusInspection)_patientStatus;
            }
            set
            {
                _patientStatus = (int)value;
                _SendPropertyChanged("PatientStatus");
            }
        }


        public FENVEZAQualityStatusInspection FENVEZAQualityStatus
        {
            get
            {
                return (FENVEZAQualityStatusInspection)_fenvezaQualityStatus;
            }
            set
            {
                _fenvezaQualityStatus = (int)value;
                _SendPropertyChanged("FENVEZAQualityStatus");
            }
        }  

        public int KeyboardCommand
        {
            get { return _keyboardCommand; }
            set
            {
                if (value == _keyboardCommand)
                {
                    return;
                }

                _keyboardCommand = value;
                _SendPropertyChanged("KeyboardCommand");
            }
        }

        public bool SystemInserted
        {
            get { return _systemInserted; }
            set
            {
                if (value == _systemInserted)
                {
                    return;
                }

                _systemInserted = value;
                _SendPropertyChanged("SystemInserted");
            }
        }

        public string UniqueId
        {
            // The Guid in its default hyphenated form; StartTimeAndEventType and Equals rely on
            // this text.
            get { return _eventId.ToString(); }
        }

        public DateTime EffectiveEndTime
        {
            get
            {
                // Computed on first read from EndTime (start plus Duration) through
                // RoundToSecond(true, 100). Prune types then move it forward by KeepSecondsAfter,
                // so a rounded end of 10:00:09 with 3 seconds kept gives 10:00:12.
                if (_effectiveEndTime == DateTime.MinValue)
                {
                    if (EventType != null && EventType.IsPrune)
                    {
                        _effectiveEndTime = EndTime.RoundToSecond(true, 100).AddSeconds(EventType.KeepSecondsAfter);

                        // This reads the cached start field, so the one-second extension happens
                        // only when EffectiveStartTime was computed first and holds the same
                        // instant.
                        if (_effectiveEndTime == _effectiveStartTime)
                        {
                            // If a prune is inserted less than a second away, make the duration one second!
                            _effectiveEndTime = _effectiveEndTime.AddSeconds(1);
                        }
                    }
                    else
                    {
                        _effectiveEndTime = EndTime.RoundToSecond(true, 100);
                    }
                }

                return _effectiveEndTime;
            }

            set
            {
                _effectiveEndTime = value;
            }
        }

        public DateTime EndTime
        {
            // Uses the Duration property, so a marker of a non-duration type ends exactly at its
            // start.
            get { return this.StartTime + this.Duration; }
        }

        public Guid InfoType 
        {
            get { return InfoTypes.EventInfo; }
        }

        public string Name
        {
            get
            {
                if (EventType == null)
                {
                    return String.Empty;
                }

                return EventType.Name;
            }
        }

        /// <summary>
        /// Moves and resizes the marker, changes its trace and sensors and replaces the measure box
        /// in one step. Fields are written directly, both caches are cleared, and a single
        /// "EventMarker" notification replaces the per-property ones.
        /// </summary>
        public void Update(DateTime startTime, TimeSpan duration, Guid? traceId, string activeSensor, string referenceSensor, MeasureBox box)
        {
            _startTime = startTime;
            _duration = duration;
            _traceId = traceId;
            _activeSensor = activeSensor;
            _referenceSensor = referenceSensor;
            _measureBox = box;
            _effectiveStartTime = DateTime.MinValue;
            _effectiveEndTime = DateTime.MinValue;

            _SendPropertyChanged("EventMarker");
        }

        /// <summary>
        /// Same as above but leaves the measure box unchanged.
        /// </summary>
        public void Update(DateTime startTime, TimeSpan duration, Guid? traceId, string activeSensor, string referenceSensor)
        {
            _startTime = startTime;
            _effectiveStartTime = DateTime.MinValue;
            _effectiveEndTime = DateTime.MinValue;
            _duration = duration;
            _traceId = traceId;
            _activeSensor = activeSensor;
            _referenceSensor = referenceSensor;

            _SendPropertyChanged("EventMarker");
        }

        /// <summary>
        /// Moves the marker and changes its trace but keeps the current duration.
        /// </summary>
        public void Update(DateTime startTime, Guid? traceId, string activeSensor, string referenceSensor)
        {
            _startTime = startTime;
            _effectiveStartTime = DateTime.MinValue;
            _effectiveEndTime = DateTime.MinValue;
            _traceId = traceId;
            _activeSensor = activeSensor;
            _referenceSensor = referenceSensor;

            _SendPropertyChanged("EventMarker");
        }

        /// <summary>
        /// Goes through the public setters, so each changed value raises its own notifications and
        /// resets the caches. The "EventMarker" notification follows even when nothing changed.
        /// </summary>
        public void Update(DateTime startTime, TimeSpan duration)
        {
            this.StartTime = startTime;
            this.Duration = duration;

            _SendPropertyChanged("EventMarker");
        }

        
        /// <summary>
        /// The type this event belongs to
        /// </summary>
        public EventType EventType
        {
            get { return _eventType; }
            set
            {
                // A new type can switch prune widening and duration handling, so both effective
                // caches are cleared. The setter notifies even when the same type is assigned.
                _eventType = value;

                _effectiveStartTime = DateTime.MinValue;
                _effectiveEndTime = DateTime.MinValue;

                _SendPropertyChanged("EventType");
                _SendPropertyChanged("Description");
                _SendPropertyChanged("MarkerInfo");
            }
        }

        /// <summary>
        /// Sets the type and clears both caches without raising any notification.
        /// </summary>
        public void SetEventType(EventType type)
        {
            _eventType = type;

            _effectiveStartTime = DateTime.MinValue;
            _effectiveEndTime = DateTime.MinValue;
        }

        public ralvaTra.Patient.Data.PruneVideoTypes PruneVideo
        {
            get { return _pruneVideo; }
            set
            {
                // Stores through SetPruneVideo and then always notifies, even when the value is
                // unchanged.
                SetPruneVideo(value);
                _SendPropertyChanged("PruneVideo");
            }
        }

        public void SetPruneVideo(ralvaTra.Patient.Data.PruneVideoTypes value)
        {
            _pruneVideo = value;
        }

        #endregion

        #region Database Operations

        public override void SubscribeToChange()
        {
        }

        public void PreApply()
        {
        }

        #endregion

        #region IRange<DateTime> Members

        /// <summary>
        /// Range users see the effective window, so prune markers appear widened by their keep
        /// seconds. Setting through the interface replaces the cached values until the next reset.
        /// </summary>
        DateTime IRange<DateTime>.End { get { return EffectiveEndTime; } set { EffectiveEndTime = value; } }
        DateTime IRange<DateTime>.Start { get { return EffectiveStartTime; } set { EffectiveStartTime = value; } }

        #endregion

        public string TruncatedDescription
        {
            // Description cut at its first line break, with the duration shown in whole seconds.
            get { return GetDescriptionString(null, true, false); }
        }

        public string Description
        {
            get { return GetDescriptionString(); }
        }

        /// <summary>
        /// Builds the type name, then " - " with the enumeration value (for enumeration types that
        /// have one) or the numeric value, then the notes, then the duration in brackets for
        /// duration types. For example, "Spike" with numeric value 3, notes "left" then a newline
        /// and "right", truncate set and a 2 s duration gives "Spike - 3 - left (2s)".
        /// </summary>
        public string GetDescriptionString(TimeSpan? span = null, bool truncate = false, bool showFraction = false)
        {
            var sb = new StringBuilder();

            sb.Append(Name);

            if (EventType != null)
            {
                if (EventType.IsEnumeration && !String.IsNullOrEmpty(EnumerationValue))
                {
                    sb.AppendFormat(" - {0}", EnumerationValue);
                }
                else if (EventType.IsNumerical)
                {
                    sb.AppendFormat(" - {0}", NumericalValue);
                }

                if (EventType.Annotation && !String.IsNullOrEmpty(Annotation))
                {
                    // When the type's Annotation flag is set and notes exist, the notes replace
                    // the name and values entirely, and no truncation is applied.
                    sb.Clear();
                    sb.Append(Annotation);
                }
                else if (!string.IsNullOrEmpty(Annotation))
                {
                    sb.AppendFormat(" - {0}", Annotation);

                    if (truncate)
                    {
                        // Splitting on the newline characters keeps everything before the first CR
                        // or LF of the whole text built so far.
                        var strArray = sb.ToString().Split(Environment.NewLine.ToCharArray());

                        sb.Clear();
                        sb.Append(strArray[0]);
                    }
                }

                if (EventType.IsDuration)
                {
                    // A given span is shown instead of the marker's own Duration.
                    sb.AppendFormat(" ({0})", GetFormattedTimeSpan(span ?? Duration, showFraction));
                }
            }

            return sb.ToString();
        }

        public string SearchableText
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Four lines for text search: the name, the notes (an empty line when there are
                // none), and the start in the culture's general "G" and full "F" patterns.
                sb.AppendLine(Name);
                sb.AppendLine(Annotation);
                sb.AppendLine(StartTime.ToString("G"));
                sb.AppendLine(StartTime.ToString("F"));

                return sb.ToString();
            }
        }

        /// <summary>
        /// A string composed of start time and marker type guid with min unit of millisecond
        /// </summary>
        public string StartTimeAndEventType
        {
            get 
            {
                // The start to the millisecond, with a colon before the milliseconds, followed
                // directly by the type id with no separator. Two markers of one type starting in
                // the same millisecond give the same string.
                return String.Format("{0:yyyy-MM-dd HH:mm:ss:fff}{1}", StartTime, EventTypeId);
            }
        }

        [DataMember(EmitDefaultValue = false, IsRequired=false)]
        public bool IsLive { get; set; }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public bool TimestampIsPcTime { get; set; }

        /// <summary>
        /// EmitDefaultValue is true, so false is written as well.
        /// </summary>
        [DataMember(EmitDefaultValue = true, IsRequired = false)]
        public bool Deleted { get; set; }

        /// <summary>
        /// Live marker duration maybe adjusted while marker increase
        /// </summary>
        public TimeSpan LiveDuration
        {
            get 
            {
                // Outside live mode the settable live value is ignored and Duration is returned.
                if (!IsLive)
                {
                    return Duration;
                }

                return _liveDuration; 
            }
            set { _liveDuration = value; }
        }


        private bool _isOnScreen;
        public bool IsOnScreen
        {
            get { return _isOnScreen; }
            set
            {
                _isOnScreen = value;
                _SendPropertyChanged("IsOnScreen");
            }
        }

        public MeasureBox MeasureBox
        {
            get { return _measureBox; }
            set { _measureBox = value; }
        }
        
        public ImpedanceResults Impedance
        {
            get { return _impedance; }
            set { _impedance = value; }
        }

        public bool IsNotAddedToFenveza { get; set; }
        public float Probability
        {
            get { return _probability; }
            set { _probability = value; }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null, or an object that is not an EventMarker, returns false, and markers of
            // different runtime types never compare equal.
            EventMarker eventMarker = obj as EventMarker;

            if (eventMarker == null)
            {
                return false;
            }

            if (this == eventMarker)
            {
                return true;
            }
            else if (GetType() != eventMarker.GetType())
            {
                return false;
            }

            // Added this for a check for live marker and database marker
            if (
                this.UniqueId != eventMarker.UniqueId ||
                this.StartTime != eventMarker.StartTime ||
                this.Duration != eventMarker.Duration ||
                this.ActiveSensor != eventMarker.ActiveSensor ||
                this.ReferenceSensor != eventMarker.ReferenceSensor ||
                this.Name != eventMarker.Name ||
                this.Annotation != eventMarker.Annotation ||
                this.TraceId != eventMarker.TraceId ||
                this.EventTypeId != eventMarker.EventTypeId ||
                this.NumericalValue !=eventMarker.NumericalValue||
                this.EnumerationValue !=eventMarker.EnumerationValue              
                )
            {
                return false;
            }            

            // Only the fields listed above are compared, so creator, dates, montage, status codes,
            // measure box and impedance may differ between equal markers. Duration and Name are
            // read through EventType, so for a non-duration type different stored durations still
            // compare equal.
            return true;
        }
    }
}
