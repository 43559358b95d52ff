/*
 * Maps Entity Framework entities for events, filters, montages and per-trace display settings to
 * and from the matching ralvaTra.Signum.Data types. Each class derives from EntityObject. Each
 * mapped column is an attributed property whose setter passes the value through
 * StructuralObject.SetValidValue between ReportPropertyChanging and ReportPropertyChanged, so
 * Entity Framework is told of every assignment. Static Create methods fill the non-nullable
 * columns, copying constructors take values from the data types, and the To... methods build new
 * data objects from the stored values. Montage.ToMontage calls Filter.ToFilter for its filter
 * array, which joins the filter and montage mappings.
 */
namespace ralvaTra.Signum.Server.Data {
    using System;
    using System.Collections.Generic;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    /// <summary>
    /// Stored event row. StartTime and MeasureBoxContext carry no EdmScalarProperty or DataMember
    /// attribute, so they are neither mapped columns nor part of the data contract. They keep their
    /// defaults unless code assigns them directly.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="SignumFENVEZADataModel", Name="Event")]
    public class Event : EntityObject {
        /// <summary>
        /// CreateEvent takes no start time, so an event built there holds default(DateTime) until
        /// this is assigned; EventMarker passes the value on unchanged.
        /// </summary>
        public System.DateTime StartTime { get; set; }
        /// <summary>
        /// Optional; when it is null, EventMarker leaves the marker's MeasureBox as the marker
        /// constructor set it.
        /// </summary>
        public MeasureBox MeasureBoxContext { get; set; }
        /// <summary>
        /// Builds a new marker from the backing fields on every read, so two reads give two
        /// distinct objects and edits to a returned marker never flow back into this entity. The
        /// marker receives no TimeCursorReference or SleepManager value, and ContextId becomes its
        /// first argument.
        /// </summary>
        public ralvaTra.Signum.Data.EventMarker EventMarker { get
            {
                // Duration is stored as a plain double and goes through Tools.FromSeconds before
                // it reaches the marker; the nullable TraceId and the sensor strings go in as
                // stored, null included.
                var eventMarker = new ralvaTra.Signum.Data.EventMarker(this._ContextId, this._EventTypeId, this._Annotation, 
                    this.StartTime, 
                    Toolbox.Utils.Tools.FromSeconds(this._Duration), 
                    this._CreatedByUser, this._CreationDate, 
                    this._MontageId, this._NumericalValue, this._TraceId, this._ActiveSensor, this._ReferenceSensor, this._Command, this._SystemDetected);
                // Only MicroOffset and MicroHeight are copied into a new data-side MeasureBox, so
                // the marker does not share the entity's box object.
                if(this.MeasureBoxContext != null)
                    eventMarker.MeasureBox = new ralvaTra.Signum.Data.MeasureBox(this.MeasureBoxContext.MicroOffset, this.MeasureBoxContext.MicroHeight);
                return eventMarker;
            }
        }
        /// <summary>
        /// Fills every non-nullable mapped column through the property setters, so each assignment
        /// raises change reports and string checks. A null createdByUser or annotation makes its
        /// setter throw a ConstraintException partway through the method. TraceId, ActiveSensor,
        /// ReferenceSensor, StartTime and MeasureBoxContext are left unset.
        /// </summary>
        public static Event CreateEvent(global::System.Guid contextId, global::System.Guid eventTypeId, string createdByUser, global::System.DateTime creationDate, int command, bool systemDetected, double duration, global::System.Guid montageId, bool timeCursorReference, double numericalValue, short sleepManager, string annotation) {
            Event @event = new Event();
            // A new Event already holds Guid.Empty, so a contextId of Guid.Empty skips the key
            // setter's change reports entirely.
            @event.ContextId = contextId;
            @event.EventTypeId = eventTypeId;
            @event.CreatedByUser = createdByUser;
            @event.CreationDate = creationDate;
            @event.Command = command;
            @event.SystemDetected = systemDetected;
            @event.Duration = duration;
            @event.MontageId = montageId;
            @event.TimeCursorReference = timeCursorReference;
            @event.NumericalValue = numericalValue;
            @event.SleepManager = sleepManager;
            @event.Annotation = annotation;
            return @event;
        }
        /// <summary>
        /// Entity key of the event. Key setters are the only setters in these classes that compare
        /// before reporting, so assigning the value already held raises neither
        /// ReportPropertyChanging nor ReportPropertyChanged.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ContextId {
            get {
                return this._ContextId;
            }
            set {
                if (this._ContextId != value) {
                    this.ReportPropertyChanging("ContextId");
                    this._ContextId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ContextId");
                    this.ReportPropertyChanged("ContextId");
                }
            }
        }
        private global::System.Guid _ContextId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid EventTypeId {
            get {
                return this._EventTypeId;
            }
            // Non-key setters report on every assignment, even when the new value equals the old
            // one.
            set {
                this.ReportPropertyChanging("EventTypeId");
                this._EventTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EventTypeId");
                this.ReportPropertyChanged("EventTypeId");
            }
        }
        private global::System.Guid _EventTypeId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string CreatedByUser {
            get {
                return this._CreatedByUser;
            }
            set {
                this.ReportPropertyChanging("CreatedByUser");
                // Passing false to SetValidValue marks the column non-nullable, so a null user
                // name throws a ConstraintException here instead of being stored.
                this._CreatedByUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "CreatedByUser");
                this.ReportPropertyChanged("CreatedByUser");
            }
        }
        private string _CreatedByUser;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime CreationDate {
            get {
                return this._CreationDate;
            }
            set {
                this.ReportPropertyChanging("CreationDate");
                // SetValidValue returns value types unchanged; DateTime, Guid, numeric and bool
                // columns get no range or format check in these setters.
                this._CreationDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CreationDate");
                this.ReportPropertyChanged("CreationDate");
            }
        }
        private global::System.DateTime _CreationDate;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int Command {
            get {
                return this._Command;
            }
            set {
                this.ReportPropertyChanging("Command");
                // Stored and passed to the marker as a raw int; nothing in this class gives its
                // values a meaning.
                this._Command = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Command");
                this.ReportPropertyChanged("Command");
            }
        }
        private int _Command;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool SystemDetected {
            get {
                return this._SystemDetected;
            }
            set {
                this.ReportPropertyChanging("SystemDetected");
                this._SystemDetected = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SystemDetected");
                this.ReportPropertyChanged("SystemDetected");
            }
        }
        private bool _SystemDetected;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double Duration {
            get {
                return this._Duration;
            }
            set {
                this.ReportPropertyChanging("Duration");
                // No range check applies, so a negative or NaN duration is stored as given and
                // then handed to Tools.FromSeconds by EventMarker.
                this._Duration = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Duration");
                this.ReportPropertyChanged("Duration");
            }
        }
        private double _Duration;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid MontageId {
            get {
                return this._MontageId;
            }
            set {
                this.ReportPropertyChanging("MontageId");
                this._MontageId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MontageId");
                this.ReportPropertyChanged("MontageId");
            }
        }
        private global::System.Guid _MontageId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool TimeCursorReference {
            get {
                return this._TimeCursorReference;
            }
            set {
                this.ReportPropertyChanging("TimeCursorReference");
                // Filled by CreateEvent; EventMarker does not read this column.
                this._TimeCursorReference = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimeCursorReference");
                this.ReportPropertyChanged("TimeCursorReference");
            }
        }
        private bool _TimeCursorReference;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double NumericalValue {
            get {
                return this._NumericalValue;
            }
            set {
                this.ReportPropertyChanging("NumericalValue");
                this._NumericalValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumericalValue");
                this.ReportPropertyChanged("NumericalValue");
            }
        }
        private double _NumericalValue;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public short SleepManager {
            get {
                return this._SleepManager;
            }
            set {
                this.ReportPropertyChanging("SleepManager");
                // Like TimeCursorReference, it is set by CreateEvent and never passed to the
                // marker.
                this._SleepManager = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SleepManager");
                this.ReportPropertyChanged("SleepManager");
            }
        }
        private short _SleepManager;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Annotation {
            get {
                return this._Annotation;
            }
            set {
                this.ReportPropertyChanging("Annotation");
                // Non-nullable like CreatedByUser, so a null annotation throws here, including
                // when it arrives through CreateEvent.
                this._Annotation = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Annotation");
                this.ReportPropertyChanged("Annotation");
            }
        }
        private string _Annotation;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ActiveSensor {
            get {
                return this._ActiveSensor;
            }
            set {
                this.ReportPropertyChanging("ActiveSensor");
                // Passing true accepts null, so the sensor strings may be null; CreateEvent never
                // sets them, so a new event keeps null until they are assigned.
                this._ActiveSensor = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ActiveSensor");
                this.ReportPropertyChanged("ActiveSensor");
            }
        }
        private string _ActiveSensor;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ReferenceSensor {
            get {
                return this._ReferenceSensor;
            }
            set {
                this.ReportPropertyChanging("ReferenceSensor");
                this._ReferenceSensor = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ReferenceSensor");
                this.ReportPropertyChanged("ReferenceSensor");
            }
        }
        private string _ReferenceSensor;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> TraceId {
            get {
                return this._TraceId;
            }
            set {
                this.ReportPropertyChanging("TraceId");
                // Optional Guid; CreateEvent leaves it null, and EventMarker receives it as a
                // Nullable<Guid> without substituting a value.
                this._TraceId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TraceId");
                this.ReportPropertyChanged("TraceId");
            }
        }
        private global::System.Nullable<global::System.Guid> _TraceId;
    }
    /// <summary>
    /// Stored filter row. Only FilterTypeId, Lower and Upper travel between this entity and the
    /// data-side Filter; FilterId and FilterGroupId exist only on this side.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="SignumFENVEZADataModel", Name="Filter")]
    public class Filter : EntityObject {
        /// <summary>
        /// Declared because the copying constructor would otherwise remove the implicit
        /// parameterless one, which CreateFilter depends on.
        /// </summary>
        public Filter() {
        }

        /// <summary>
        /// Copies the three shared values through the setters, so each raises change reports.
        /// FilterId and FilterGroupId stay Guid.Empty, so the caller assigns them afterwards if the
        /// row needs its own key and group. A null argument throws a NullReferenceException on the
        /// first read.
        /// </summary>
        public Filter(ralvaTra.Signum.Data.Filter filter) {
            this.FilterTypeId = filter.FilterTypeId;
            this.Upper = filter.Upper;
            this.Lower = filter.Lower;
        }

        public ralvaTra.Signum.Data.Filter ToFilter()
        {
            // The data-side constructor takes the type, then lower, then upper; a row with Lower
            // 0.5 and Upper 70 yields a filter built with (type, 0.5, 70).
            var result = new ralvaTra.Signum.Data.Filter(this.FilterTypeId, this.Lower, this.Upper);

            return result;
        }

        /// <summary>
        /// Sets all five non-nullable columns, key included. Values are stored as given, so a lower
        /// bound above the upper bound is kept.
        /// </summary>
        public static Filter CreateFilter(global::System.Guid filterId, global::System.Guid filterGroupId, short filterTypeId, double lower, double upper) {
            Filter filter = new Filter();
            filter.FilterId = filterId;
            filter.FilterGroupId = filterGroupId;
            filter.FilterTypeId = filterTypeId;
            filter.Lower = lower;
            filter.Upper = upper;
            return filter;
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid FilterId {
            get {
                return this._FilterId;
            }
            set {
                // Same compare-first rule as the other key setters: reassigning the current
                // FilterId raises no change reports.
                if (this._FilterId != value) {
                    this.ReportPropertyChanging("FilterId");
                    this._FilterId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FilterId");
                    this.ReportPropertyChanged("FilterId");
                }
            }
        }
        private global::System.Guid _FilterId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid FilterGroupId {
            get {
                return this._FilterGroupId;
            }
            set {
                this.ReportPropertyChanging("FilterGroupId");
                this._FilterGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FilterGroupId");
                this.ReportPropertyChanged("FilterGroupId");
            }
        }
        private global::System.Guid _FilterGroupId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public short FilterTypeId {
            get {
                return this._FilterTypeId;
            }
            set {
                this.ReportPropertyChanging("FilterTypeId");
                this._FilterTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FilterTypeId");
                this.ReportPropertyChanged("FilterTypeId");
            }
        }
        private short _FilterTypeId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double Lower {
            get {
                return this._Lower;
            }
            set {
                this.ReportPropertyChanging("Lower");
                this._Lower = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Lower");
                this.ReportPropertyChanged("Lower");
            }
        }
        private double _Lower;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double Upper {
            get {
                return this._Upper;
            }
            set {
                this.ReportPropertyChanging("Upper");
                this._Upper = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Upper");
                this.ReportPropertyChanged("Upper");
            }
        }
        private double _Upper;
    }
    /// <summary>
    /// Stored montage row. Traces and Filters are plain arrays without EDM or DataMember
    /// attributes, so they lie outside the mapped columns and the data contract. Code that loads a
    /// montage fills them before ToMontage can carry traces or filters over.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="SignumFENVEZADataModel", Name="Montage")]
    public class Montage : EntityObject {
        /// <summary>
        /// Needed for CreateMontage, since declaring the copying constructor removes the implicit
        /// parameterless one.
        /// </summary>
        public Montage() {
        }

        /// <summary>
        /// Copies only the traces: each data trace is wrapped by the Trace constructor, and the
        /// list becomes the Traces array in the same order. ContextId, Name, Filters and the common
        /// values are not copied. ToMontage on the result therefore gives Guid.Empty, a null name,
        /// no filters and zero sensitivity and deflection, unless these are set afterwards. A null
        /// montage or trace list throws.
        /// </summary>
        public Montage(ralvaTra.Signum.Data.Montage montage) {
            var traces = new List<Trace>();
            foreach(var MontageTrace in montage.Traces)
                traces.Add(new Trace(MontageTrace));
            this.Traces = traces.ToArray();

        }
        public ralvaTra.Signum.Data.Montage ToMontage()
        {
            // A new data montage is built on each call, so callers never share state with this
            // entity through it.
            var montage = new ralvaTra.Signum.Data.Montage();
            montage.MontageId = this.ContextId;
            montage.Name = this.Name;
            // CommonSensitivity, CommonDeflection and the converted filters are gathered on one
            // AllChannelControl, which is attached to the montage only after it is filled.
            // CommonFilterGroupId is not carried over.
            var allchannelcontrol = new ralvaTra.Signum.Data.AllChannelControl();
            // A null Filters array is skipped, leaving the control's filter list as its
            // constructor made it; otherwise each Filter becomes a new data filter through
            // ToFilter, added in array order.
            if (this.Filters != null)
                foreach (Filter filter in this.Filters)
                    allchannelcontrol.Filters.Add(filter.ToFilter());
            allchannelcontrol.Sensitivity = this.CommonSensitivity;
            allchannelcontrol.Deflection = this.CommonDeflection;
            montage.AllChannelControl = allchannelcontrol;
            // A null Traces array is skipped the same way; otherwise each trace is converted by
            // ToMontageTrace and added in array order.
            if (this.Traces != null)
                foreach (var Traces in this.Traces)
                    montage.Traces.Add(Traces.ToMontageTrace());

            return montage;
        }

        /// <summary>
        /// Fills the five mapped columns only. Traces and Filters stay null, which ToMontage
        /// handles by skipping them.
        /// </summary>
        public static Montage CreateMontage(global::System.Guid contextId, string name, global::System.Guid commonFilterGroupId, double commonSensitivity, double commonDeflection) {
            Montage montage = new Montage();
            montage.ContextId = contextId;
            montage.Name = name;
            montage.CommonFilterGroupId = commonFilterGroupId;
            montage.CommonSensitivity = commonSensitivity;
            montage.CommonDeflection = commonDeflection;
            return montage;
        }

        /// <summary>
        /// Null until assigned; the copying constructor is the only code here that sets it.
        /// </summary>
        public Trace[] Traces { get; set; }
        public Filter[] Filters { get; set; }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ContextId {
            get {
                return this._ContextId;
            }
            set {
                // Key setter with the same compare-first rule; ToMontage hands this value out as
                // the data montage's MontageId.
                if (this._ContextId != value) {
                    this.ReportPropertyChanging("ContextId");
                    this._ContextId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ContextId");
                    this.ReportPropertyChanged("ContextId");
                }
            }
        }
        private global::System.Guid _ContextId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name {
            get {
                return this._Name;
            }
            set {
                this.ReportPropertyChanging("Name");
                // Non-nullable string, so a null name throws a ConstraintException here, also when
                // it comes through CreateMontage.
                this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Name;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid CommonFilterGroupId {
            get {
                return this._CommonFilterGroupId;
            }
            set {
                this.ReportPropertyChanging("CommonFilterGroupId");
                // Stored and set by CreateMontage, but neither conversion reads or writes it.
                this._CommonFilterGroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CommonFilterGroupId");
                this.ReportPropertyChanged("CommonFilterGroupId");
            }
        }
        private global::System.Guid _CommonFilterGroupId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double CommonSensitivity {
            get {
                return this._CommonSensitivity;
            }
            set {
                this.ReportPropertyChanging("CommonSensitivity");
                this._CommonSensitivity = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CommonSensitivity");
                this.ReportPropertyChanged("CommonSensitivity");
            }
        }
        private double _CommonSensitivity;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double CommonDeflection {
            get {
                return this._CommonDeflection;
            }
            set {
                this.ReportPropertyChanging("CommonDeflection");
                this._CommonDeflection = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CommonDeflection");
                this.ReportPropertyChanged("CommonDeflection");
            }
        }
        private double _CommonDeflection;
    }
    /// <summary>
    /// Stored display settings keyed by TraceId, so there is at most one row per TraceId.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="SignumFENVEZADataModel", Name="MontageDisplayParameter")]
    public class MontageDisplayParameter : EntityObject {
        /// <summary>
        /// Needed for CreateMontageDisplayParameter, since the copying constructor removes the
        /// implicit parameterless one.
        /// </summary>
        public MontageDisplayParameter()
        {
        }

        /// <summary>
        /// Enum values are narrowed to the stored column types. The display type goes to a short
        /// and the polarity to an int, so each display-type value must fit in a short. Sensitivity
        /// is copied by this constructor, and ToMontageDisplayParameter reads it.
        /// </summary>
        public MontageDisplayParameter(ralvaTra.Signum.Data.MontageDisplayParameter montageDisplayParameter)
        {
            // The data side's BaseLine maps onto Baseline here. TraceId, AudioOn and On are not
            // touched, so they stay Guid.Empty and false until the caller assigns them.
            this.Baseline = montageDisplayParameter.BaseLine;
            this.Sensitivity = montageDisplayParameter.Sensitivity;
            this.Deflection = montageDisplayParameter.Deflection;
            this.DisplayType = (short)montageDisplayParameter.DisplayType;
            this.GraticuleIncrement = montageDisplayParameter.GraticuleIncrement;
            this.GraticuleMax = montageDisplayParameter.GraticuleMax;
            this.GraticuleMin = montageDisplayParameter.GraticuleMin;
            this.NumDecPlaces = montageDisplayParameter.NumDecPlaces;
            this.Polarity = (int)montageDisplayParameter.Polarity;
            this.SampleOffset = montageDisplayParameter.SampleOffset;
            this.ShowUnits = montageDisplayParameter.ShowUnits;
            this.UpdatePeriod = montageDisplayParameter.UpdatePeriod;
        }

        public ralvaTra.Signum.Data.MontageDisplayParameter ToMontageDisplayParameter()
        {
            // Builds a new data object on each call. Sensitivity and Deflection go to its
            // constructor, and the other ten values are set afterwards.
            var montageDisplayParameter = new ralvaTra.Signum.Data.MontageDisplayParameter(this.Sensitivity, this.Deflection);
            montageDisplayParameter.BaseLine = this.Baseline;
            // A cast from short to the enum succeeds for any stored number, including one that
            // names no member, so an unknown DisplayType arrives as an unnamed enum value rather
            // than an error.
            montageDisplayParameter.DisplayType = (ralvaTra.Signum.Data.DisplayTypes.DisplayTypeEnum)this.DisplayType;
            montageDisplayParameter.GraticuleIncrement = this.GraticuleIncrement;
            montageDisplayParameter.GraticuleMax = this.GraticuleMax;
            montageDisplayParameter.GraticuleMin = this.GraticuleMin;
            montageDisplayParameter.NumDecPlaces = this.NumDecPlaces;
            // The int-to-Polarity cast behaves the same way: any stored int converts without a
            // check.
            montageDisplayParameter.Polarity = (ralvaTra.Signum.Data.Polarity)this.Polarity;
            montageDisplayParameter.SampleOffset = this.SampleOffset;
            montageDisplayParameter.ShowUnits = this.ShowUnits;
            montageDisplayParameter.UpdatePeriod = this.UpdatePeriod;
            return montageDisplayParameter;
        }

        /// <summary>
        /// Fills all fifteen mapped columns with the key first; unlike the copying constructor, it
        /// also sets AudioOn and On.
        /// </summary>
        public static MontageDisplayParameter CreateMontageDisplayParameter(global::System.Guid traceId, double sensitivity, double deflection, int sampleOffset, double baseline, short displayType, int polarity, bool audioOn, double graticuleMin, double graticuleMax, double graticuleIncrement, bool showUnits, short numDecPlaces, double updatePeriod, bool on) {
            MontageDisplayParameter montageDisplayParameter = new MontageDisplayParameter();
            montageDisplayParameter.TraceId = traceId;
            montageDisplayParameter.Sensitivity = sensitivity;
            montageDisplayParameter.Deflection = deflection;
            montageDisplayParameter.SampleOffset = sampleOffset;
            montageDisplayParameter.Baseline = baseline;
            montageDisplayParameter.DisplayType = displayType;
            montageDisplayParameter.Polarity = polarity;
            montageDisplayParameter.AudioOn = audioOn;
            montageDisplayParameter.GraticuleMin = graticuleMin;
            montageDisplayParameter.GraticuleMax = graticuleMax;
            montageDisplayParameter.GraticuleIncrement = graticuleIncrement;
            montageDisplayParameter.ShowUnits = showUnits;
            montageDisplayParameter.NumDecPlaces = numDecPlaces;
            montageDisplayParameter.UpdatePeriod = updatePeriod;
            montageDisplayParameter.On = on;
            return montageDisplayParameter;
        }
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid TraceId {
            get {
                return this._TraceId;
            }
            set {
                // Compare-first key setter like the others; an entity built by the copying
                // constructor keeps Guid.Empty here until it is assigned.
                if (this._TraceId != value) {
                    this.ReportPropertyChanging("TraceId");
                    this._TraceId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TraceId");
                    this.ReportPropertyChanged("TraceId");
                }
            }
        }
        private global::System.Guid _TraceId;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double Sensitivity {
            get {
                return this._Sensitivity;
            }
            set {
                this.ReportPropertyChanging("Sensitivity");
                this._Sensitivity = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Sensitivity");
                this.ReportPropertyChanged("Sensitivity");
            }
        }
        private double _Sensitivity;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double Deflection {
            get {
                return this._Deflection;
            }
            set {
                this.ReportPropertyChanging("Deflection");
                this._Deflection = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Deflection");
                this.ReportPropertyChanged("Deflection");
            }
        }
        private double _Deflection;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int SampleOffset {
            get {
                return this._SampleOffset;
            }
            set {
                this.ReportPropertyChanging("SampleOffset");
                this._SampleOffset = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SampleOffset");
                this.ReportPropertyChanged("SampleOffset");
            }
        }
        private int _SampleOffset;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double Baseline {
            get {
                return this._Baseline;
            }
            set {
                this.ReportPropertyChanging("Baseline");
                this._Baseline = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Baseline");
                this.ReportPropertyChanged("Baseline");
            }
        }
        private double _Baseline;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public short DisplayType {
            get {
                return this._DisplayType;
            }
            set {
                this.ReportPropertyChanging("DisplayType");
                this._DisplayType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DisplayType");
                this.ReportPropertyChanged("DisplayType");
            }
        }
        private short _DisplayType;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int Polarity {
            get {
                return this._Polarity;
            }
            set {
                this.ReportPropertyChanging("Polarity");
                this._Polarity = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Polarity");
                this.ReportPropertyChanged("Polarity");
            }
        }
        private int _Polarity;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool AudioOn {
            get {
                return this._AudioOn;
            }
            set {
                this.ReportPropertyChanging("AudioOn");
                this._AudioOn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AudioOn");
                this.ReportPropertyChanged("AudioOn");
            }
        }
        private bool _AudioOn;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double GraticuleMin {
            get {
                return this._GraticuleMin;
            }
            set {
                this.ReportPropertyChanging("GraticuleMin");
                this._GraticuleMin = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GraticuleMin");
                this.ReportPropertyChanged("GraticuleMin");
            }
        }
        private double _GraticuleMin;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double GraticuleMax {
            get {
                return this._GraticuleMax;
            }
            set {
                this.ReportPropertyChanging("GraticuleMax");
                this._GraticuleMax = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GraticuleMax");
                this.ReportPropertyChanged("GraticuleMax");
            }
        }
        private double _GraticuleMax;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double GraticuleIncrement {
            get {
                return this._GraticuleIncrement;
            }
            set {
                this.ReportPropertyChanging("GraticuleIncrement");
                this._GraticuleIncrement = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GraticuleIncrement");
                this.ReportPropertyChanged("GraticuleIncrement");
            }
        }
        private double _GraticuleIncrement;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool ShowUnits {
            get {
                return this._ShowUnits;
            }
            set {
                this.ReportPropertyChanging("ShowUnits");
                this._ShowUnits = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ShowUnits");
                this.ReportPropertyChanged("ShowUnits");
            }
        }
        private bool _ShowUnits;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public short NumDecPlaces {
            get {
                return this._NumDecPlaces;
            }
            set {
                this.ReportPropertyChanging("NumDecPlaces");
                this._NumDecPlaces = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumDecPlaces");
                this.ReportPropertyChanged("NumDecPlaces");
            }
        }
        private short _NumDecPlaces;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public double UpdatePeriod {
            get {
                return this._UpdatePeriod;
            }
            set {
                this.ReportPropertyChanging("UpdatePeriod");
                this._UpdatePeriod = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UpdatePeriod");
                this.ReportPropertyChanged("UpdatePeriod");
            }
        }
        private double _UpdatePeriod;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool On {
            get {
                return this._On;
            }
            set {
                this.ReportPropertyChanging("On");
                this._On = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "On");
                this.ReportPropertyChanged("On");
            }
        }
        private bool _On;
    }
}
