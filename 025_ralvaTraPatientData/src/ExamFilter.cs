/*
 * Holds the criteria for filtering a list of exams (free text, bed, date range, workflow state,
 * exam type, assignment and archive flags) and reports edits through property-change notifications
 * and a parameterless Changed event. Setters of the filter values also update private flags, and
 * IsFilterOn ORs those flags together. The date range is tied to ScheduleInterval: choosing an
 * interval writes From and To, while writing From or To directly switches the interval to Custom,
 * and _changingDaysNumber tells the two paths apart. Setters that change several values run inside
 * _DeferRaiseChanged, whose counter holds Changed back until the outer change ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Only members marked DataMember are serialized, so ScheduleInterval, WorkflowState, ExamType
    /// and IsFilterOn are not carried in the serialized form, while WorkflowStateId, ExamTypeId and
    /// the raw From/To fields are.
    /// </summary>
    [DataContract]
    public class ExamFilter : NotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging
    {
        private string _freeText;
        /// <summary>
        /// These flags are set as side effects of the matching setters and are read only by
        /// IsFilterOn; MarkFilterOff clears them without changing the values they describe.
        /// </summary>
        private bool _isSearchFilterOn;
        private bool _isTimeFilterOn;
        private bool _isStateFilterOn;
        private bool _isExamFilterOn;
        private bool _isBedFilterOn;
        private bool _isFilterOn;

        /// <summary>
        /// Counts the open _DeferRaiseChanged scopes; _RaiseChanged fires Changed only while this
        /// is zero.
        /// </summary>
        private UInt16 _suspendRaiseChanged = 0;

        /// <summary>
        /// Raised with no arguments, so handlers learn that some filter value changed but not which
        /// one.
        /// </summary>
        public event Action Changed;

        private readonly object _suspendRaiseChangedLock = new object();


        /// <summary>
        /// Set to true while ScheduleInterval rewrites From and To, so that _SetRecordedFrom and
        /// _SetRecordedTo leave it true instead of resetting it halfway through; each supported
        /// interval case sets it back to false.
        /// </summary>
        public bool SupressSearch = false;
        private Guid? _bedId;

        /// <summary>
        /// Holding _changingDaysNumber true lets To = null and From = null store the
        /// DateTime.MaxValue/MinValue sentinels without switching the interval to Custom.
        /// ScheduleInterval = -1 equals the field's initial value, so that setter returns at once.
        /// The finally resets the guard even if a setter throws.
        /// </summary>
        public ExamFilter()
        {
            try
            {
                ScheduleInterval = -1;
                _changingDaysNumber = true;
                To = null;
                From = null;
                _freeText = null;
                _isSearchFilterOn = false;
                _isTimeFilterOn = false;
                _isStateFilterOn = false;
                _isExamFilterOn = false;
                _isBedFilterOn = false;
                _isFilterOn = false;
                SupressSearch = false;
            }
            finally
            {
                _changingDaysNumber = false;
            }
        }
      
        [DataMember]
        public string FreeText
        {
            get
            {
                // An empty string reads back as null, so callers test only for null; for example,
                // setting "" stores "" and reads null.
                if (string.IsNullOrEmpty(_freeText))
                {
                    return null;
                }
                return _freeText;
            }
            set
            {
                // The comparison is against the stored field, not the getter, so going from null
                // to "" still counts as a change and notifies.
                if (this._freeText == value)
                {
                    return;
                }
                _freeText = value;
                this._SendPropertyChanged("FreeText");
                // The flag is updated after the notification is sent, so a handler that reads
                // IsFilterOn during that notification sees the previous search state.
                this._isSearchFilterOn = !string.IsNullOrEmpty(_freeText);
            }
        }

        [DataMember]
        public Guid? BedId
        {
            get
            {
                return _bedId;
            }
            set
            {
                // There is no equality check, so every assignment, including one with the same
                // value, sends a BedId change; any non-null id turns the bed filter on.
                _bedId = value;
                _isBedFilterOn = _bedId != null;
                this._SendPropertyChanged("BedId");
            }
        }

        private bool _changingDaysNumber = false;
        private int _scheduleInterval = -1;
        public int ScheduleInterval
        {
            get
            {
                // Reading the interval resets it to -1 and clears the time flag whenever From and
                // To both read as null (their sentinel values), so this getter has a side effect.
                if (From == null && To == null)
                {
                    _scheduleInterval = -1;
                    _isTimeFilterOn = false;
                }
                return _scheduleInterval;
            }
            set
            {
                if (this._scheduleInterval == value)
                {
                    return;
                }
                try
                {
                    // The time flag and _changingDaysNumber are set before From and To are
                    // written, so their setters keep the chosen interval instead of switching it
                    // to Custom.
                    this._isTimeFilterOn = true;
                    _changingDaysNumber = true;
                    this._scheduleInterval = value;

                    // This scope holds Changed back while From and To are rewritten; when it is
                    // disposed it sends a single ScheduleInterval change.
                    using (this._DeferRaiseChanged("ScheduleInterval"))
                    {
                        SupressSearch = true;
                        if (_scheduleInterval == -1)
                        {
                            // -1 means no range. Example: From = DateTime.MinValue reaches
                            // _SetRecordedFrom, which stores MinValue, and the From getter maps it
                            // to null; To works the same way, so the check below always clears the
                            // time flag.
                            From = DateTime.MinValue;
                            To = DateTime.MaxValue;
                            if (From == null && To == null)
                            {
                                _isTimeFilterOn = false;
                            }
                            SupressSearch = false;
                            return;
                        }
                        // Custom keeps whatever From and To already hold.
                        if (_scheduleInterval == (int)DateFilter.DateFilterValues.Custom)
                        {
                            SupressSearch = false;
                            return;
                        }
                        if (_scheduleInterval == (int)DateFilter.DateFilterValues.ThisWeek)
                        {
                            // Each preset computes both ends from DateTime.Now at the moment of
                            // assignment; nothing here recomputes the stored range afterwards.
                            this.From = DateFilter.GetFirstDayOfWeek(DateTime.Now);
                            this.To = DateFilter.GetLastDayOfWeek(DateTime.Now);
                        }
                        else if (_scheduleInterval == (int)DateFilter.DateFilterValues.ThisMonth)
                        {
                            this.From = DateFilter.GetFirstDayOfMonth(DateTime.Now);
                            this.To = DateFilter.GetLastDayOfMonth(DateTime.Now);
                        }
                        else if (_scheduleInterval == (int)DateFilter.DateFilterValues.ThisYear)
                        {
                            this.From = DateFilter.GetFirstDayOfYear(DateTime.Now);
                            this.To = DateFilter.GetLastDayOfYear(DateTime.Now);
                        }
                        else if (_scheduleInterval == (int)DateFilter.DateFilterValues.Today)
                        {
                            DateTime t = DateTime.Now;
                            // Example: at 14:30 on any day, From becomes 00:00:00 and To becomes
                            // 23:59:59 of that same day.
                            this.From = new DateTime(t.Year, t.Month, t.Day, 0, 0, 0);
                            this.To = new DateTime(t.Year, t.Month, t.Day, 23, 59, 59);
                        }
                        else
                        {
                            // Any interval value not handled above throws NotSupportedException;
                            // the finally still clears _changingDaysNumber.
                            throw new NotSupportedException("This DateFilter.DateFilterValue is not supported!");
                        }
                        SupressSearch = false;
                    }
                }
                finally
                {
                    _changingDaysNumber = false;
                }
            }
        }

        private bool? _assignedToMe;

        [DataMember]
        public bool? AssignedToMe
        {
            get { return _assignedToMe; }
            set
            {
                // Only true counts toward IsFilterOn; both false and null leave it off.
                if (_assignedToMe == value)
                {
                    return;
                }
                _assignedToMe = value;
                this._SendPropertyChanged("AssignedToMe");
            }
        }

        /// <summary>
        /// The private field, not the property, is serialized under the name From, so the stored
        /// value can be the DateTime.MinValue sentinel instead of null.
        /// </summary>
        [DataMember(Name = "From")]
        private DateTime? _from;

        public DateTime? From
        {
            // DateTime.MinValue is the stored "no lower bound" sentinel and reads as null; setting
            // null stores that sentinel through GetValueOrDefault.
            get { return (_from == DateTime.MinValue) ? null : _from; }
            set { _SetRecordedFrom(value.GetValueOrDefault(DateTime.MinValue)); }
        }
        private void _SetRecordedFrom(DateTime value)
        {
            if (_from == value)
            {
                return;
            }
            using (this._DeferRaiseChanged("From"))
            {
                // A direct edit of From, outside a ScheduleInterval change, turns the time filter
                // on and switches the interval to Custom. Example: with ThisMonth chosen, setting
                // From to an earlier day leaves To unchanged and makes ScheduleInterval read
                // Custom.
                if (!_changingDaysNumber && _scheduleInterval != (int)DateFilter.DateFilterValues.Custom)
                {
                    this._isTimeFilterOn = true;
                    _scheduleInterval = (int)DateFilter.DateFilterValues.Custom;
                }
                this._from = value;
                // If SupressSearch is already true, the caller owns it and it is left alone;
                // otherwise it is set only around this notification and then restored to false.
                if (SupressSearch)
                {
                    this._SendPropertyChanged("ScheduleInterval");
                }
                else
                {
                    SupressSearch = true;
                    this._SendPropertyChanged("ScheduleInterval");
                    SupressSearch = false;
                }
            }
        }


        [DataMember(Name = "To")]
        private DateTime? _to;
        public DateTime? To
        {
            // DateTime.MaxValue plays the same sentinel role for the upper bound that MinValue
            // plays for From.
            get { return (_to == DateTime.MaxValue) ? null : _to; }
            set { _SetRecordedTo(value.GetValueOrDefault(DateTime.MaxValue)); }
        }
        private void _SetRecordedTo(DateTime value)
        {
            if (_to == value)
            {
                return;
            }
            using (this._DeferRaiseChanged("To"))
            {
                // The same rule as in _SetRecordedFrom applies: a direct edit switches the
                // interval to Custom unless ScheduleInterval is the one writing the value.
                if (!_changingDaysNumber && _scheduleInterval != (int)DateFilter.DateFilterValues.Custom)
                {
                    this._isTimeFilterOn = true;
                    _scheduleInterval = (int)DateFilter.DateFilterValues.Custom;
                }
                this._to = value;
                if (SupressSearch)
                {
                    this._SendPropertyChanged("ScheduleInterval");
                }
                else
                {
                    SupressSearch = true;
                    this._SendPropertyChanged("ScheduleInterval");
                    SupressSearch = false;
                }
            }
        }


        private Guid? _workflowStateIdFrom;
        [DataMember]
        public Guid? FixedWorkflowStateIdFrom
        {
            get
            {
                return this._workflowStateIdFrom;
            }
            set
            {
                // Null clears the bound; a non-null id that FixedWorkflowStates.IsFixed rejects
                // throws NotSupportedException before anything is stored.
                if (value != null && !FixedWorkflowStates.IsFixed((Guid)value))
                {
                    throw new NotSupportedException("A Fixed Worflow State must be supplied!");
                }
                this._workflowStateIdFrom = value;
                // The change is sent under the name WorkflowStateIdFrom, not under the property's
                // own name, so listeners must match that string.
                this._SendPropertyChanged("WorkflowStateIdFrom");
            }
        }



        private Guid? _workflowStateIdTo;
        [DataMember]
        public Guid? FixedWorkflowStateIdTo
        {
            get
            {
                return this._workflowStateIdTo;
            }
            set
            {
                if (value != null && !FixedWorkflowStates.IsFixed((Guid)value))
                {
                    throw new NotSupportedException("A Fixed Worflow State must be supplied!");
                }
                this._workflowStateIdTo = value;
                this._SendPropertyChanged("WorkflowStateIdTo");
            }
        }

        private bool? _includeArchived;

        [DataMember]
        public bool? IncludeArchived
        {
            get { return this._includeArchived; }
            set
            {
                // There is no equality check, so every assignment notifies; only true counts
                // toward IsFilterOn.
                this._includeArchived = value;
                this._SendPropertyChanged("IncludeArchived");
            }
        }

        private Guid? _workflowStateId;
        [DataMember]
        public Guid? WorkflowStateId
        {
            get
            {
                return this._workflowStateId;
            }
            set
            {
                if (this._workflowStateId == value)
                {
                    return;
                }
                this._workflowStateId = value;

                this._SendPropertyChanged("WorkflowStateId");
            }
        }

        private Guid? _examTypeId;
        [DataMember]
        public Guid? ExamTypeId
        {
            get
            {
                return this._examTypeId;
            }
            set
            {
                if (this._examTypeId == value)
                {
                    return;
                }
                this._examTypeId = value;
                this._SendPropertyChanged("ExamTypeId");
            }
        }

        private WorkflowState _workflowState;
        public WorkflowState WorkflowState
        {
            get
            {
                return this._workflowState;
            }
            set
            {
                // The objects are compared as references, so an equal but distinct WorkflowState
                // object is still treated as a change.
                if ((object)this._workflowState == (object)value)
                {
                    return;
                }
                _workflowState = value;
                // The id field is written directly rather than through WorkflowStateId, so no
                // WorkflowStateId change is sent. A null state, or one with an empty id, clears
                // both the id and the state flag.
                this._workflowStateId = null;
                if (_workflowState != null && _workflowState.WorkflowStateId != Guid.Empty)
                {
                    _isStateFilterOn = true;
                    this._workflowStateId = _workflowState.WorkflowStateId;
                }
                else
                {
                    _isStateFilterOn = false;
                }
                // Choosing the Archived fixed state forces IncludeArchived to true, which sends
                // its own change before the WorkflowState change is sent.
                if (value != null && value.WorkflowStateId == FixedWorkflowStates.Archived)
                {
                    if (!IncludeArchived.HasValue || !IncludeArchived.Value)
                    {
                        IncludeArchived = true;
                    }
                }
                this._SendPropertyChanged("WorkflowState");
            }
        }

        private ExamType _examType;
        public ExamType ExamType
        {
            get
            {
                return this._examType;
            }
            set
            {
                // This follows the same pattern as WorkflowState: a reference comparison, a direct
                // write to _examTypeId without an ExamTypeId notification, and an empty id treated
                // as no filter.
                if ((object)this._examType == (object)value)
                {
                    return;
                }
                _examType = value;
                _examTypeId = null;
                if (_examType != null && _examType.ExamTypeId != Guid.Empty)
                {
                    _isExamFilterOn = true;
                    this._examTypeId = _examType.ExamTypeId;
                }
                else
                {
                    _isExamFilterOn = false;
                }
                this._SendPropertyChanged("ExamType");
            }
        }

        /// <summary>
        /// Only the five tracked flags are cleared. IsFilterOn reads AssignedToMe and
        /// IncludeArchived directly, so a true value in either keeps IsFilterOn true. No
        /// notification is sent, and the filter values themselves are kept.
        /// </summary>
        public void MarkFilterOff()
        {
            _isSearchFilterOn = false;
            _isTimeFilterOn = false;
            _isStateFilterOn = false;
            _isExamFilterOn = false;
            _isBedFilterOn = false;
        }

        public bool IsFilterOn
        {
            get
            {
                // The value is recomputed on every read from the flags plus AssignedToMe and
                // IncludeArchived, so anything written through the setter is replaced at the next
                // read.
                _isFilterOn = _isSearchFilterOn || _isTimeFilterOn || _isStateFilterOn || _isExamFilterOn || (_assignedToMe.HasValue && _assignedToMe.Value) || (_includeArchived.HasValue && _includeArchived.Value) || _isBedFilterOn;
                return _isFilterOn;
            }
            set
            {
                if (this._isFilterOn == value)
                {
                    return;
                }
                this._isFilterOn = value;
            }
        }

        [DataMember]
        private ralvaTra.Patient.Extensions.AccessLevel _requiredAccess;
        public ralvaTra.Patient.Extensions.AccessLevel RequiredAccess
        {
            get
            {
                return _requiredAccess;
            }
            set
            {
                _requiredAccess = value;
                this._SendPropertyChanged("RequiredAccess");
            }
        }

        [DataMember]
        private bool? _hideExistingFiles = null;
        public bool HideExistingFiles
        {
            get
            {
                // The nullable backing field keeps the member optional in serialized data; null
                // reads as false.
                return _hideExistingFiles ?? false;
            }
            set
            {
                _hideExistingFiles = value;
                this._SendPropertyChanged("HideExistingFiles");
            }
        }

        /// <summary>
        /// With EmitDefaultValue = false, a null field is left out of the serialized data, and
        /// IsRequired = false lets data without it load with null, which reads as false.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        private bool? _hideExamsLockedOnOtherSystems = null;
        public bool HideExamsLockedOnOtherSystems
        {
            get
            {
                return _hideExamsLockedOnOtherSystems ?? false;
            }
            set
            {
                _hideExamsLockedOnOtherSystems = value;
                this._SendPropertyChanged("HideExamsLockedOnOtherSystems");
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        protected void _SendPropertyChanging(string name)
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, new PropertyChangingEventArgs(name));
            }
        }

        /// <summary>
        /// Changed is raised, unless suspended, before the base notification runs, so Changed
        /// handlers see the change first.
        /// </summary>
        protected override void _OnSendPropertyChanged(string name)
        {
            _RaiseChanged();
            base._OnSendPropertyChanged(name);
        }

        private void _RaiseChanged()
        {
            if ((_suspendRaiseChanged == 0)
                        && Changed != null)
            {
                Changed();
            }
        }

        /// <summary>
        /// Builds a disposable Locker from the shared lock object and two actions: one increments
        /// the suspension counter, the other decrements it and then sends propertyName, so Changed
        /// can fire once the count is back to zero. A null name throws before the counter is
        /// touched.
        /// </summary>
        private IDisposable _DeferRaiseChanged(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            return new Locker(
                _suspendRaiseChangedLock,
                () =>
                {
                    _suspendRaiseChanged++;
                },
                () =>
                {
                    _suspendRaiseChanged--;
                    this._SendPropertyChanged(propertyName);
                });
        }
    }
}
