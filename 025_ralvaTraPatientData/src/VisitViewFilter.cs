/*
 * Holds the criteria of a visit list filter: free text, workflow state, exam type, bed, a recorded
 * date range, and the assigned-to-me, include-archive and ready-to-transfer switches. It raises
 * Changed when any of them changes. Each setter stores its value, updates the matching filter-on
 * flag and sends a property notification, and the overridden _OnSendPropertyChanged turns that
 * notification into a Changed call unless SupressSearch is set or a deferral is open. Compound
 * updates wrap their nested changes in _DeferRaiseChanged, so listeners see one Changed per
 * update. The period code and the date bounds stay in step: choosing a code sets both bounds, and
 * setting a bound by hand switches the code to -2.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class VisitViewFilter : NotifyPropertyChanged
    {
        #region private

        private string _freeText;
        private bool _includeArchive;
        private bool _assignedToMe;
        private bool _readyToTransfer;
        /// <summary>
        /// These raw fields are what gets serialized, with DateTime.MinValue and DateTime.MaxValue
        /// meaning no lower or upper bound.
        /// </summary>
        [DataMember(Name = "RecordedFrom")] private DateTime _recordedFrom;
        [DataMember(Name = "RecordedTo")] private DateTime _recordedTo;
        private Guid? _workflowStateId = null;
        private Guid? _examTypeId = null;
        /// <summary>
        /// Count of open deferrals; while it is above zero, _RaiseChanged stays silent.
        /// </summary>
        private ushort _suspendRaiseChanged = 0;
        private readonly object _suspendRaiseChangedLock = new object();
        /// <summary>
        /// While true, property notifications still go out but Changed is not raised.
        /// </summary>
        public bool SupressSearch = false;
        public event Action Changed;
        private bool _isSearchFilterOn = false;
        private bool _isTimeFilterOn = false;
        private bool _isStateFilterOn = false;
        private bool _isExamFilterOn = false;
        private bool _isBedFilterOn = false;
        private bool _isFilterOn = false;
        private WorkflowState _workflowState = null;
        private ExamType _examType = null;
        /// <summary>
        /// Period code: -1 all, -2 custom range, 1 day, 2 week, 3 month, 4 year.
        /// </summary>
        private int _numberOfDaysSinceRecorded = 0;
        /// <summary>
        /// True while NumberOfDaysSinceRecorded fills in the bounds, so the bound setters do not
        /// switch the code to -2.
        /// </summary>
        private bool _changingDaysNumber = false;
        private Guid? _bedId = null;
        #endregion

        #region public

        public VisitViewFilter()
        {
            _assignedToMe = true;
            _includeArchive = false;
            _freeText = null;
            _workflowStateId = null;
            // Assigned through the property, not the field. The field starts at 0, so the -1
            // branch runs and sets _recordedTo to DateTime.MaxValue, which the RecordedTo getter
            // reports as null. Left at its default, _recordedTo would hold MinValue and read back
            // as a real upper bound.
            NumberOfDaysSinceRecorded = -1;
            _isSearchFilterOn = false;
            _isTimeFilterOn = false;
            _isStateFilterOn = false;
            _isExamFilterOn = false;
            _isBedFilterOn = false;
            _isFilterOn = false;
            SupressSearch = false;
        }

        public WorkflowState WorkflowState
        {
            get { return _workflowState; }
            set
            {
                if (_workflowState == value)
                {
                    return;
                }

                _workflowState = value;
                // The id is written to the field, not through WorkflowStateId, so no
                // WorkflowStateId notification goes out. A null state or an empty id leaves the id
                // null and turns the state filter off.
                _workflowStateId = null;
                if (_workflowState != null && _workflowState.WorkflowStateId != Guid.Empty)
                {
                    _isStateFilterOn = true;
                    _workflowStateId = _workflowState.WorkflowStateId;

                    // Choosing the archived state also switches IncludeArchive on, with its own
                    // notification; choosing another state later does not switch it off.
                    if (_workflowStateId == FixedWorkflowStates.Archived)
                        IncludeArchive = true;

                }
                else
                {
                    _isStateFilterOn = false;
                }
                _SendPropertyChanged("WorkflowState");
            }
        }

        public ExamType ExamType
        {
            get { return _examType; }
            set
            {
                if (_examType == value)
                {
                    return;
                }
                _examType = value;
                _examTypeId = null;
                if (_examType != null && _examType.ExamTypeId != Guid.Empty)
                {
                    _isExamFilterOn = true;
                    _examTypeId = _examType.ExamTypeId;
                }
                else
                {
                    _isExamFilterOn = false;
                }
                _SendPropertyChanged("ExamType");
            }
        }

        public int NumberOfDaysSinceRecorded
        {
            get
            {
                // Reading has a side effect: once both bounds are cleared, the code resets to -1
                // and the time filter turns off, whatever was stored before.
                if (!RecordedFrom.HasValue && !RecordedTo.HasValue)
                {
                    _numberOfDaysSinceRecorded = -1;
                    _isTimeFilterOn = false;
                }

                return _numberOfDaysSinceRecorded;
            }
            set
            {
                if (_numberOfDaysSinceRecorded == value)
                {
                    return;
                }
                try
                {
                    // These assignments happen before the code is checked. An unsupported value
                    // such as 5 therefore stays stored, with the time filter on, when the
                    // NotSupportedException below is thrown; the finally resets only
                    // _changingDaysNumber.
                    _isTimeFilterOn = true;
                    _changingDaysNumber = true;
                    _numberOfDaysSinceRecorded = value;

                    // Example for 2 (week): each bound setter opens its own nested deferral, so
                    // its notifications pass without raising Changed. When this outer deferral is
                    // released the counter returns to zero, and the final
                    // NumberOfDaysSinceRecorded notification raises Changed once.
                    using (_DeferRaiseChanged("NumberOfDaysSinceRecorded"))
                    {
                        // -1 == All
                        if (_numberOfDaysSinceRecorded == -1)
                        {
                            RecordedFrom = DateTime.MinValue;
                            RecordedTo = DateTime.MaxValue;
                            // After the MinValue and MaxValue markers are stored, both getters
                            // return null, so choosing All leaves the time filter off.
                            if (!RecordedFrom.HasValue && !RecordedTo.HasValue)
                            {
                                _isTimeFilterOn = false;
                            }
                        }
                        // -2 == Period info
                        else if (_numberOfDaysSinceRecorded == -2)
                        {
                            ; // all in set RecordedFrom, RecordedTo above
                        }
                        // 2 == Week
                        else if (_numberOfDaysSinceRecorded == 2)
                        {
                            RecordedFrom = DateFilter.GetFirstDayOfWeek(DateTime.Now);
                            RecordedTo = DateFilter.GetLastDayOfWeek(DateTime.Now);
                        }
                        // 3 == Month
                        else if (_numberOfDaysSinceRecorded == 3)
                        {
                            RecordedFrom = DateFilter.GetFirstDayOfMonth(DateTime.Now);
                            RecordedTo = DateFilter.GetLastDayOfMonth(DateTime.Now);
                        }
                        // 4 == Year
                        else if (_numberOfDaysSinceRecorded == 4)
                        {
                            RecordedFrom = DateFilter.GetFirstDayOfYear(DateTime.Now);
                            RecordedTo = DateFilter.GetLastDayOfYear(DateTime.Now);
                        }
                        // 1 == Day
                        else if (_numberOfDaysSinceRecorded == 1)
                        {
                            var now = DateTime.Now;
                            RecordedFrom = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                            // Day covers today from 00:00:00 to 23:59:59, local time.
                            RecordedTo = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                        }
                        else
                        {
                            throw new NotSupportedException("This DateFilter.DateFilterValue is not supported!");
                        }
                    }
                }
                finally
                {
                    _changingDaysNumber = false;
                }
            }
        }

        [DataMember]
        public Guid? WorkflowStateId
        {
            get { return _workflowStateId; }
            set
            {
                // Changes only the id; the WorkflowState object and the state filter flag keep
                // their values.
                if (_workflowStateId == value)
                {
                    return;
                }
                _workflowStateId = value;
                _SendPropertyChanged("WorkflowStateId");
            }
        }

        [DataMember]
        public Guid? ExamTypeId
        {
            get { return _examTypeId; }
            set
            {
                if (_examTypeId == value)
                {
                    return;
                }
                _examTypeId = value;
                _SendPropertyChanged("ExamTypeId");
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
                // There is no equality check here, so every assignment, even of the same value,
                // sends a notification and raises Changed. Any non-null id turns the bed filter
                // on.
                _bedId = value;
                _isBedFilterOn = _bedId != null;
                _SendPropertyChanged("BedId");
            }
        }

        [DataMember]
        public string FreeText
        {
            // An empty string reads back as null.
            get { return string.IsNullOrEmpty(_freeText) ? null : _freeText; }
            set
            {
                if (_freeText == value)
                {
                    return;
                }
                _freeText = value;
                // The notification goes out before _isSearchFilterOn is updated, so a Changed
                // handler that reads IsFilterOn at that moment still sees the previous search
                // state.
                _SendPropertyChanged("FreeText");
                _isSearchFilterOn = !string.IsNullOrEmpty(_freeText);
            }
        }

        /// <summary>
        /// Clears the five tracked flags without sending a notification. AssignedToMe,
        /// IncludeArchive and ReadyToTransfer are untouched, so IsFilterOn can still be true
        /// afterwards.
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
                // Recomputed on every read. AssignedToMe starts true, so a new filter reports true
                // here.
                _isFilterOn = _isSearchFilterOn || _isTimeFilterOn || _isStateFilterOn || _isExamFilterOn || _assignedToMe || _includeArchive ||
                              _readyToTransfer || _isBedFilterOn;
                return _isFilterOn;
            }
            set
            {
                if (_isFilterOn == value)
                {
                    return;
                }
                _isFilterOn = value;
            }
        }


        [DataMember]
        public bool IncludeArchive
        {
            get { return _includeArchive; }
            set
            {
                if (_includeArchive == value)
                {
                    return;
                }
                _includeArchive = value;
                _SendPropertyChanged("IncludeArchive");
            }
        }

        [DataMember]
        public bool AssignedToMe
        {
            get { return _assignedToMe; }
            set
            {
                if (_assignedToMe == value)
                {
                    return;
                }
                _assignedToMe = value;
                _SendPropertyChanged("AssignedToMe");
            }
        }

        [DataMember]
        public bool ReadyToTransfer
        {
            get { return _readyToTransfer; }
            set
            {
                if (_readyToTransfer == value)
                {
                    return;
                }
                _readyToTransfer = value;
                _SendPropertyChanged("ReadyToTransfer");
            }
        }

        /// <summary>
        /// Null is stored as DateTime.MinValue and read back as null.
        /// </summary>
        public DateTime? RecordedFrom
        {
            get { return _recordedFrom == DateTime.MinValue ? (DateTime?)null : _recordedFrom; }
            set { _SetRecordedFrom(value ?? DateTime.MinValue); }
        }

        private void _SetRecordedFrom(DateTime value)
        {
            if (_recordedFrom == value)
            {
                return;
            }

            using (_DeferRaiseChanged("RecordedFrom"))
            {
                // A bound set directly, outside the period setter, switches the code to -2
                // (custom) and turns the time filter on.
                if (!_changingDaysNumber && _numberOfDaysSinceRecorded != -2)
                {
                    _isTimeFilterOn = true;
                    _numberOfDaysSinceRecorded = -2;
                }
                _recordedFrom = value;
                // Sent inside the deferral, so it reaches property listeners without raising
                // Changed until the enclosing update ends.
                _SendPropertyChanged("NumberOfDaysSinceRecorded");
            }
        }

        /// <summary>
        /// Null is stored as DateTime.MaxValue and read back as null.
        /// </summary>
        public DateTime? RecordedTo
        {
            get { return _recordedTo == DateTime.MaxValue ? (DateTime?)null : _recordedTo; }
            set { _SetRecordedTo(value ?? DateTime.MaxValue); }
        }

        private void _SetRecordedTo(DateTime value)
        {
            if (_recordedTo == value)
            {
                return;
            }

            using (_DeferRaiseChanged("RecordedTo"))
            {
                if (!_changingDaysNumber && _numberOfDaysSinceRecorded != -2)
                {
                    _isTimeFilterOn = true;
                    _numberOfDaysSinceRecorded = -2;
                }
                _recordedTo = value;
                _SendPropertyChanged("NumberOfDaysSinceRecorded");
            }
        }

        protected override void _OnSendPropertyChanged(string name)
        {
            // Changed is raised before the base handling of the same name.
            _RaiseChanged();
            base._OnSendPropertyChanged(name);

        }

        private void _RaiseChanged()
        {
            if (SupressSearch)
                return;
            // Stays silent while SupressSearch is set, while any deferral is open, or when nothing
            // is subscribed.
            if (_suspendRaiseChanged == 0 && Changed != null)
            {
                Changed();
            }
        }

        private IDisposable _DeferRaiseChanged(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            // Callers use the returned object in a using block. The first delegate raises the
            // counter; the second lowers it and sends one notification for propertyName, which
            // raises Changed if no outer deferral remains. Both delegates are handed to Locker
            // with _suspendRaiseChangedLock.
            return new Locker(_suspendRaiseChangedLock,
                              () => _suspendRaiseChanged++,
                              () =>
                              {
                                  _suspendRaiseChanged--;
                                  _SendPropertyChanged(propertyName);
                              });
        }

        #endregion

    }
}
