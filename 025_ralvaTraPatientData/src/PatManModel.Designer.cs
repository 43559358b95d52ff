using System;

namespace ralvaTra.Patient.Data
{
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamsToScheduleView")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ExamsToScheduleView : global::System.Data.Objects.DataClasses.EntityObject, Toolbox.Utils.ScheduleControl.IScheduleItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Create a new ExamsToScheduleView object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="examTypeId">Initial value of the ExamTypeId property.</param>
        /// <param name="bedId">Initial value of the BedId property.</param>
        /// <param name="workflowStateId">Initial value of the WorkflowStateId property.</param>
        /// <param name="expectedDurationInSeconds">Initial value of the ExpectedDurationInSeconds property.</param>
        /// <param name="visitId">Initial value of the VisitId property.</param>
        public static ExamsToScheduleView CreateExamsToScheduleView(global::System.Guid examId, global::System.Guid examTypeId, global::System.Guid bedId, global::System.Guid workflowStateId, long expectedDurationInSeconds, global::System.Guid visitId)
        {
            ExamsToScheduleView examsToScheduleView = new ExamsToScheduleView();
            examsToScheduleView.ExamId = examId;
            examsToScheduleView.ExamTypeId = examTypeId;
            examsToScheduleView.BedId = bedId;
            examsToScheduleView.WorkflowStateId = workflowStateId;
            examsToScheduleView.ExpectedDurationInSeconds = expectedDurationInSeconds;
            examsToScheduleView.VisitId = visitId;
            return examsToScheduleView;
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                if (_ExamId != value)
                {
                    this.ReportPropertyChanging("ExamId");
                    this._ExamId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamId");
                    this.ReportPropertyChanged("ExamId");
                }
            }
        }
        private global::System.Guid _ExamId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName
        {
            get
            {
                return _FirstName;
            }
            set
            {
                this.ReportPropertyChanging("FirstName");
                this._FirstName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "FirstName");
                this.ReportPropertyChanged("FirstName");
            }
        }
        private string _FirstName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName
        {
            get
            {
                return _LastName;
            }
            set
            {
                this.ReportPropertyChanging("LastName");
                this._LastName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "LastName");
                this.ReportPropertyChanged("LastName");
            }
        }
        private string _LastName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ExamTypeId
        {
            get
            {
                return _ExamTypeId;
            }
            set
            {
                if (_ExamTypeId != value)
                {
                    this.ReportPropertyChanging("ExamTypeId");
                    this._ExamTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamTypeId");
                    this.ReportPropertyChanged("ExamTypeId");
                }
            }
        }
        private global::System.Guid _ExamTypeId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Id
        {
            get
            {
                return _Id;
            }
            set
            {
                this.ReportPropertyChanging("Id");
                this._Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Id");
                this.ReportPropertyChanged("Id");
            }
        }
        private string _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> ScheduledDate
        {
            get
            {
                return _ScheduledDate;
            }
            set
            {
                this.ReportPropertyChanging("ScheduledDate");
                this._ScheduledDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ScheduledDate");
                this.ReportPropertyChanged("ScheduledDate");
            }
        }
        private Nullable<global::System.DateTime> _ScheduledDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid BedId
        {
            get
            {
                return _BedId;
            }
            set
            {
                if (_BedId != value)
                {
                    this.ReportPropertyChanging("BedId");
                    this._BedId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "BedId");
                    this.ReportPropertyChanged("BedId");
                }
            }
        }
        private global::System.Guid _BedId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid WorkflowStateId
        {
            get
            {
                return _WorkflowStateId;
            }
            set
            {
                if (_WorkflowStateId != value)
                {
                    this.ReportPropertyChanging("WorkflowStateId");
                    this._WorkflowStateId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "WorkflowStateId");
                    this.ReportPropertyChanged("WorkflowStateId");
                }
            }
        }
        private global::System.Guid _WorkflowStateId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long ExpectedDurationInSeconds
        {
            get
            {
                return _ExpectedDurationInSeconds;
            }
            set
            {
                if (_ExpectedDurationInSeconds != value)
                {
                    this.ReportPropertyChanging("ExpectedDurationInSeconds");
                    this._ExpectedDurationInSeconds = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExpectedDurationInSeconds");
                    this.ReportPropertyChanged("ExpectedDurationInSeconds");
                }
            }
        }
        private long _ExpectedDurationInSeconds;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid VisitId
        {
            get
            {
                return _VisitId;
            }
            set
            {
                if (_VisitId != value)
                {
                    this.ReportPropertyChanging("VisitId");
                    this._VisitId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "VisitId");
                    this.ReportPropertyChanged("VisitId");
                }
            }
        }
        private global::System.Guid _VisitId;

        #endregion


        public System.Windows.Input.ICommand CancelScheduleCommand { get; set; }

        /// <summary>
        /// Start time
        /// </summary>
        public DateTime? ScheduleItemDateTime
        {
            get { return ScheduledDate; }
            set
            {
                if (ScheduledDate == value) return;
                ScheduledDate = value;
                OnPropertyChanged("ScheduleItemDateTime");
            }
        }

        /// <summary>
        /// Schedule Item Caption
        /// </summary>
        public string ScheduleItemCaption
        {
            get
            {
                if (!ScheduledDate.HasValue)
                    return string.Empty;
                if (ScheduleItemExpectedDuration.TotalSeconds > 0)
                {
                    DateTime dtStart = ScheduledDate.Value;
                    DateTime dtEnd = ScheduledDate.Value + ScheduleItemExpectedDuration;
                    if (dtEnd.Date == dtStart.Date)
                        return string.Format("{0:t} - {1}", ScheduledDate.Value, (ScheduledDate.Value + ScheduleItemExpectedDuration).ToString("HH:mm"));
                    return string.Format("{0:m}, {0:t} - {1:m}, {1:t}", ScheduledDate.Value, (ScheduledDate.Value + ScheduleItemExpectedDuration));
                }
                return ScheduledDate.Value.ToString("HH:mm");
            }
        }

        /// <summary>
        /// Schedule Item Description
        /// </summary>
        public string ScheduleItemDescription
        {
            get { return Id + "\n" + PatientFullName + "\n" + (ExamType != null ? ExamType.ExamTypeName : "") + "\n" + (Bed != null ? Bed.BedName : ""); }
            set { }
        }

        /// <summary>
        /// Schedule Item Category
        /// </summary>
        public Nullable<Guid> ScheduleItemCategoryId
        {
            get { return _BedId; }
            set
            {
                if (value.HasValue && value.Value == _BedId) return;
                if (value.HasValue)
                    _BedId = value.Value;
                else _BedId = Guid.Empty;
                OnPropertyChanged("ScheduleItemCategoryId");
            }
        }

        public string PatientFullName
        {
            get
            {
                bool lastNameIsValid = false;
                bool firstNameIsValid = false;
                if (!string.IsNullOrWhiteSpace(LastName))
                    lastNameIsValid = true;
                if (!string.IsNullOrWhiteSpace(FirstName))
                    firstNameIsValid = true;
                if (lastNameIsValid && firstNameIsValid)
                    return LastName + ", " + FirstName;
                else if (lastNameIsValid)
                    return LastName;
                else if (firstNameIsValid)
                    return FirstName;
                return "";
            }
        }

        public string PatientFullNameWithId
        {
            get
            {
                bool lastNameIsValid = false;
                bool firstNameIsValid = false;
                if (!string.IsNullOrWhiteSpace(LastName) && !string.IsNullOrEmpty(LastName))
                    lastNameIsValid = true;
                if (!string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrEmpty(FirstName))
                    firstNameIsValid = true;
                if (lastNameIsValid && firstNameIsValid)
                    return _Id + " - " + LastName + ", " + FirstName;
                else if (lastNameIsValid)
                    return _Id + " - " + LastName;
                else if (firstNameIsValid)
                    return _Id + " - " + FirstName;
                return _Id;
            }
        }

        public System.Windows.Media.Color ScheduleItemCategoryColor
        {
            get { return _categoryColor; }
            set
            {
                _categoryColor = value;
                OnPropertyChanged("CategoryColor");
            }
        }
        private System.Windows.Media.Color _categoryColor;

        /// <summary>
        /// Exam Type
        /// </summary>
        public ExamType ExamType { get; set; }

        public Bed Bed
        {
            get { return _bed; }
            set
            {
                _bed = value;
                OnPropertyChanged("Bed");

                if (Bed == null)
                    ScheduleItemCategoryColor = System.Windows.Media.Colors.Transparent;
                else
                    ScheduleItemCategoryColor = Bed.ScheduleItemCategoryColor;
                OnPropertyChanged("ScheduleItemDescription");
            }
        }
        private Bed _bed;

        public Guid ScheduleItemId
        {
            get { return this.ExamId; }
        }

        public bool IsProcessed
        {
            get { return _isProcessed; }
            set
            {
                if (value == _isProcessed) return;
                _isProcessed = value;
                OnPropertyChanged("IsProcessed");
            }
        }
        private bool _isProcessed = false;

        public TimeSpan ScheduleItemExpectedDuration
        {
            get
            {
                return TimeSpan.FromSeconds(ExpectedDurationInSeconds);
            }
            set
            {
                ExpectedDurationInSeconds = (long) value.TotalSeconds;
            }
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamType")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ExamType : global::System.Data.Objects.DataClasses.EntityObject, IValidationInfo, System.ComponentModel.IDataErrorInfo, ISyncable
    {
        private const uint _examTypeNameMaxLength = 50;

        #region Factory Method
    
        /// <summary>
        /// Create a new ExamType object.
        /// </summary>
        /// <param name="examTypeId">Initial value of the ExamTypeId property.</param>
        /// <param name="examTypeName">Initial value of the ExamTypeName property.</param>
        /// <param name="modalityId">Initial value of the ModalityId property.</param>
        public static ExamType CreateExamType(global::System.Guid examTypeId, global::System.String examTypeName, global::System.Guid modalityId)
        {
            ExamType examType = new ExamType();
            examType.ExamTypeId = examTypeId;
            examType.ExamTypeName = examTypeName;
            examType.ModalityId = modalityId;
            return examType;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ExamTypeId
        {
            get
            {
                return _ExamTypeId;
            }
            set
            {
                if (_ExamTypeId != value)
                {
                    this.ReportPropertyChanging("ExamTypeId");
                    this._ExamTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamTypeId");
                    this.ReportPropertyChanged("ExamTypeId");
                }
            }
        }
        private global::System.Guid _ExamTypeId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ExamTypeName
        {
            get
            {
                return _ExamTypeName;
            }
            set
            {
                this.ReportPropertyChanging("ExamTypeName");
                this._ExamTypeName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ExamTypeName");
                this.ReportPropertyChanged("ExamTypeName");
            }
        }
        private global::System.String _ExamTypeName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<long> ExpectedDurationInSeconds
        {
            get
            {
                return _ExpectedDurationInSeconds;
            }
            set
            {
                this.ReportPropertyChanging("ExpectedDurationInSeconds");
                this._ExpectedDurationInSeconds = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExpectedDurationInSeconds");
                this.ReportPropertyChanged("ExpectedDurationInSeconds");
            }
        }
        private Nullable<global::System.Int64> _ExpectedDurationInSeconds;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ModalityId
        {
            get
            {
                return _ModalityId;
            }
            set
            {
                this.ReportPropertyChanging("ModalityId");
                this._ModalityId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ModalityId");
                this.ReportPropertyChanged("ModalityId");
            }
        }
        private global::System.Guid _ModalityId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> DefaultPerspectiveId
        {
            get
            {
                return _DefaultPerspectiveId;
            }
            set
            {
                this.ReportPropertyChanging("DefaultPerspectiveId");
                this._DefaultPerspectiveId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DefaultPerspectiveId");
                this.ReportPropertyChanged("DefaultPerspectiveId");
            }
        }
        private Nullable<global::System.Guid> _DefaultPerspectiveId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> Disabled
        {
            get
            {
                return _Disabled;
            }
            set
            {
                this.ReportPropertyChanging("Disabled");
                this._Disabled = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Disabled");
                this.ReportPropertyChanged("Disabled");
                this.OnDisabledChanged();
            }
        }
        private Nullable<global::System.Boolean> _Disabled;
        private void OnDisabledChanged()
        {
            OnPropertyChanged("IsDisabled");
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                this.ReportPropertyChanging("LastUpdated");
                this._LastUpdated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }
        private global::System.Nullable<global::System.DateTime> _LastUpdated;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> AcquisitionPerspectiveId
        {
            get
            {
                return _AcquisitionPerspectiveId;
            }
            set
            {
                this.ReportPropertyChanging("AcquisitionPerspectiveId");
                this._AcquisitionPerspectiveId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AcquisitionPerspectiveId");
                this.ReportPropertyChanged("AcquisitionPerspectiveId");
            }
        }
        private global::System.Nullable<global::System.Guid> _AcquisitionPerspectiveId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> MonitoringTypeId
        {
            get
            {
                return _MonitoringTypeId;
            }
            set
            {
                this.ReportPropertyChanging("MonitoringTypeId");
                this._MonitoringTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MonitoringTypeId");
                this.ReportPropertyChanged("MonitoringTypeId");
            }
        }
        private global::System.Nullable<global::System.Guid> _MonitoringTypeId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<int> RecordingSplitType
        {
            get
            {
                return _RecordingSplitType;
            }
            set
            {
                this.ReportPropertyChanging("RecordingSplitType");
                this._RecordingSplitType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RecordingSplitType");
                this.ReportPropertyChanged("RecordingSplitType");
            }
        }
        private global::System.Nullable<int> _RecordingSplitType;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<int> RecordingSplitValue
        {
            get
            {
                return _RecordingSplitValue;
            }
            set
            {
                this.ReportPropertyChanging("RecordingSplitValue");
                this._RecordingSplitValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RecordingSplitValue");
                this.ReportPropertyChanged("RecordingSplitValue");
            }
        }
        private global::System.Nullable<int> _RecordingSplitValue;

        #endregion

        public bool IsDisabled
        {
            get { return this.Disabled.GetValueOrDefault(); }
            set { this.Disabled = value; }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public Modality Modality
        {
            get { return _modality; }
            set
            {
                if (value != null && value.ModalityId != this._ModalityId)
                {
                    this.ModalityId = value.ModalityId;
                }
                _modality = value;
                OnPropertyChanged("Modality");
            }
        }
        private Modality _modality;
        /// <summary>
        /// Default Perspective for Exam Type
        /// </summary>
        public ExamTypePerspective DefaultPerspective
        {
            get { return _perspective; }
            set
            {
                if (value != null)
                {
                    if (value.PerspectiveId != this._DefaultPerspectiveId)
                    {
                        this.DefaultPerspectiveId = value.PerspectiveId;
                    }
                }
                _perspective = value;
                OnPropertyChanged("DefaultPerspective");
            }
        }
        private ExamType.ExamTypePerspective _perspective;

        /// <summary>
        /// Aquisition perspective for Exam Type
        /// </summary>
        public ExamTypePerspective DefaultAquisitionPerspective
        {
            get { return _AquisitionPerspective; }
            set
            {
                if (value != null)
                {
                    if (value.PerspectiveId != this._AcquisitionPerspectiveId)
                    {
                        this.AcquisitionPerspectiveId = value.PerspectiveId;
                    }
                }
                _AquisitionPerspective = value;
                OnPropertyChanged("DefaultAquisitionPerspective");
            }
        }
        private ExamTypePerspective _AquisitionPerspective;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public Data.MonitoringType MonitoringType
        {
            get { return _monitoringType; }
            set
            {
                if (value != null)
                {
                    if (value.MonitoringTypeId != this._MonitoringTypeId)
                    {
                        this.MonitoringTypeId = value.MonitoringTypeId;
                    }
                }
                _monitoringType = value;
                OnPropertyChanged("MonitoringType");
            }
        }
        private Data.MonitoringType _monitoringType;

        public WorkflowState[] WorkflowStates { get; set; }

        public string ExpectedDurationInSecondsString
        {
            get { return ExpectedDurationInSeconds.ToString(); }
            set
            {
                long seconds = 0;
                if (!Int64.TryParse(value, out seconds)) {
                    OnPropertyChanged("ExpectedDurationInSecondsString");
                    return;
                }

                ExpectedDurationInSeconds = seconds;
                OnPropertyChanged("ExpectedDurationInSecondsString");
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public string Error
        {
            get { return this["ExamTypeName"]; }
        }

        public string this[string columnName]
        {
            get { return _GetErrorMessage(columnName); }
        }

        /// <summary>Get error message</summary>
        /// <param name="columnName">Column name</param>
        /// <returns>String. Empty if there is no error</returns>
        private string _GetErrorMessage(string columnName)
        {
            string msg = string.Empty;
            string tempMsg = string.Empty;

            // Validate description
            if (columnName == "ExamTypeName") {
                if (string.IsNullOrWhiteSpace(ExamTypeName) || ExamTypeName.Length > _examTypeNameMaxLength) {
                    // Get translation
                    if (TranslatedErrorMessages)
                        tempMsg = ralvaTra.Localization.Strings.InvalidExamTypeNameString;
                    else
                        tempMsg = "Exam type name must be specified and cannot exceed {0} characters";

                    // Create error message
                    msg = string.Format(tempMsg, _examTypeNameMaxLength);
                }
            }

            // Return error messages
            return msg;
        }

        public bool TranslatedErrorMessages { get; set; }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ExamTypeHelpPage HelpPage { get; set; }

        /// <summary>
        /// Help page
        /// </summary>
        public string HelpPagePath {
            get {
                if (HelpPage == null)
                    return "";

                return System.IO.Path.GetFileName(HelpPage.Name);

            }
            set {
                if (value == null) {
                    HelpPage = null;
                    OnPropertyChanged("HelpPagePath");
                    return;
                }
                if (!System.IO.File.Exists(value)) {
                    HelpPage = null;
                    OnPropertyChanged("HelpPagePath");
                    return;
                }

                if (HelpPage == null)
                    HelpPage = new ExamTypeHelpPage();

                HelpPage.Name = value;
                HelpPage.ExamTypeId = ExamTypeId;
                HelpPage.Deleted = false;
                HelpPage.Data = System.IO.File.ReadAllBytes(value);
                OnPropertyChanged("HelpPagePath");
            }
        }

        public class ExamTypePerspective
        {
            private string _name;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }
            private Guid _perspectiveId;

            public Guid PerspectiveId
            {
                get { return _perspectiveId; }
                set { _perspectiveId = value; }
            }
            private Guid _perspectiveTypeId;

            public Guid PerspectiveTypeId
            {
                get { return _perspectiveTypeId; }
                set { _perspectiveTypeId = value; }
            }
        }

        public override bool Equals(object obj)
        {
            ExamType examType = obj as ExamType;
            if (examType == null)
                return false;

            if (this._ExamTypeId != examType.UniqueId)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return _ExamTypeId.GetHashCode();
        }

        public Guid UniqueId
        {
            get { return this.ExamTypeId; }
            set { throw new NotImplementedException(); }
        }

        public RecordingSplitTypeEnum RecordingSplitTypeEnum
        {
            get
            {
                if (!RecordingSplitType.HasValue)
                    return RecordingSplitTypeEnum.Off;
                return (RecordingSplitTypeEnum) RecordingSplitType.Value;
            }
            set
            {
                RecordingSplitType = (int)value;
            }
        }

        public int RecordingSplitDurationMinutes
        {
            get
            {
                if (!RecordingSplitValue.HasValue)
                    return 0;
                return RecordingSplitValue.Value;
            }
            set
            {
                RecordingSplitValue = value;
            }
        }

    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamTypeHelpPage")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class ExamTypeHelpPage : global::System.Data.Objects.DataClasses.EntityObject, ISyncable
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ExamTypeHelpPage object.
        /// </summary>
        /// <param name="examTypeId">Initial value of the ExamTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static ExamTypeHelpPage CreateExamTypeHelpPage(global::System.Guid examTypeId, global::System.String name)
        {
            ExamTypeHelpPage examTypeHelpPage = new ExamTypeHelpPage();
            examTypeHelpPage.ExamTypeId = examTypeId;
            examTypeHelpPage.Name = name;
            return examTypeHelpPage;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ExamTypeId
        {
            get
            {
                return _ExamTypeId;
            }
            set
            {
                if (_ExamTypeId != value)
                {
                    this.ReportPropertyChanging("ExamTypeId");
                    this._ExamTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamTypeId");
                    this.ReportPropertyChanged("ExamTypeId");
                }
            }
        }
        private global::System.Guid _ExamTypeId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] Data
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Data);
            }
            set
            {
                this.ReportPropertyChanging("Data");
                this._Data = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Data");
                this.ReportPropertyChanged("Data");
            }
        }
        private global::System.Byte[] _Data;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                this.ReportPropertyChanging("LastUpdated");
                this._LastUpdated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }
        private global::System.Nullable<global::System.DateTime> _LastUpdated;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> Deleted
        {
            get
            {
                return _Deleted;
            }
            set
            {
                this.ReportPropertyChanging("Deleted");
                this._Deleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Deleted");
                this.ReportPropertyChanged("Deleted");
            }
        }
        private Nullable<global::System.Boolean> _Deleted;

        #endregion


        public Guid UniqueId
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
    }
}
