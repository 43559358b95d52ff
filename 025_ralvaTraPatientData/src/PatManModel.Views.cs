/*
 * Defines ExamPatientView, a read-model entity that combines patient, visit, bed, workflow and
 * exam columns into one row and also serves as IExamView. Its mapped columns follow the same
 * setter pattern as the other entities: key columns ignore reassignment of an equal value, and
 * every real change is reported to change tracking. The three date setters also announce
 * CalculatedImportedDate, a derived value computed from them on each read. The rest of the class
 * holds client-side state such as permission flags, an access level, UI commands, a cached
 * duration wrapper and offline status; change notification for these members is raised only where
 * a setter calls OnPropertyChanged.
 */
namespace ralvaTra.Patient.Data {
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// There are no comments for ExamPatientView in the schema.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamPatientView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ExamPatientView : EntityObject, IExamView {
        /// <summary>
        /// The fields from here through _Thumbprint back mapped view columns; the fields after them
        /// hold state that exists only on the object.
        /// </summary>
        private System.Nullable<System.Guid> _AssignedToId;
        private System.Nullable<System.DateTime> _ScheduledDate;
        private string _BedName;
        private string _PId;
        private string _LastName;
        private string _FirstName;
        private System.Nullable<System.DateTime> _DateOfBirth;
        private System.Guid _PatientId;
        private System.Guid _VisitId;
        private string _SocialSecurityNumber;
        private System.Guid _ExamId;
        private System.Nullable<System.DateTime> _RecordedDate;
        private System.Nullable<long> _Duration;
        private bool _Archived;
        private string _EId;
        private string _Site;
        private string _MiddleNames;
        private System.Guid _BedId;
        private string _AssignedTo;
        private System.Guid _WorkflowStateId;
        private string _WorkflowStateName;
        private System.Nullable<bool> _HasVideo;
        private System.Guid _ServerId;
        private System.Guid _ExamTypeId;
        private System.Nullable<System.DateTime> _CreatedDate;
        private System.Nullable<System.DateTime> _ImportedDate;
        private string _Thumbprint;
        /// <summary>
        /// Built lazily from Duration on the first read of ExamDuration and then reused.
        /// </summary>
        private ExamDurationWrapper _examDuration;
        /// <summary>
        /// The command fields carry no DataMember, so they are not part of the data contract and
        /// arrive empty after deserialization.
        /// </summary>
        private Toolbox.Utils.Command _displayExamHistoryCommand;
        private Toolbox.Utils.Command _displayClinicalHistoryCommand;
        private Toolbox.Utils.Command _displayManageReportsCommand;

        /// <summary>
        /// The DataMember sits on the private nullable field, so the raw value travels in the
        /// contract; with EmitDefaultValue false, a null value is left out of the serialized
        /// output.
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        private System.Nullable<DateTime> _fileLastModifiedOnServer;
        /// <summary>
        /// This field is not a DataMember, so offline status is not part of the data contract.
        /// </summary>
        private OfflineAvailability _offlineAvailability;

        /// <summary>
        /// Create a new ExamPatientView object.
        /// </summary>
        /// <param name="bedName">Initial value of the BedName property.</param>
        /// <param name="patientId">Initial value of the PatientId property.</param>
        /// <param name="visitId">Initial value of the VisitId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="archived">Initial value of the Archived property.</param>
        /// <param name="bedId">Initial value of the BedId property.</param>
        /// <param name="workflowStateId">Initial value of the WorkflowStateId property.</param>
        /// <param name="workflowStateName">Initial value of the WorkflowStateName property.</param>
        /// <param name="serverId">Initial value of the ServerId property.</param>
        /// <param name="examTypeId">Initial value of the ExamTypeId property.</param>
        public static ExamPatientView CreateExamPatientView(global::System.String bedName, global::System.Guid patientId, global::System.Guid visitId, global::System.Guid examId, global::System.Boolean archived, global::System.Guid bedId, global::System.Guid workflowStateId, global::System.String workflowStateName, global::System.Guid serverId, global::System.Guid examTypeId) {
            // All ten non-nullable columns are assigned through their setters; a null bedName or
            // workflowStateName makes SetValidValue throw, because both of those columns refuse
            // null.
            ExamPatientView examPatientView = new ExamPatientView();
            examPatientView.BedName = bedName;
            examPatientView.PatientId = patientId;
            examPatientView.VisitId = visitId;
            examPatientView.ExamId = examId;
            examPatientView.Archived = archived;
            examPatientView.BedId = bedId;
            examPatientView.WorkflowStateId = workflowStateId;
            examPatientView.WorkflowStateName = workflowStateName;
            examPatientView.ServerId = serverId;
            examPatientView.ExamTypeId = examTypeId;
            return examPatientView;
        }
        #region Properties
        /// <summary>
        /// There are no comments for Property AssignedToId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.Guid> AssignedToId {
            get {
                return _AssignedToId;
            }
            set {
                // Nullable non-key column, so no equality guard: every assignment is reported.
                ReportPropertyChanging("AssignedToId");
                _AssignedToId = StructuralObject.SetValidValue(value, "AssignedToId");
                ReportPropertyChanged("AssignedToId");
            }
        }
        /// <summary>
        /// There are no comments for Property ScheduledDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.DateTime> ScheduledDate {
            get {
                return _ScheduledDate;
            }
            set {
                ReportPropertyChanging("ScheduledDate");
                _ScheduledDate = StructuralObject.SetValidValue(value, "ScheduledDate");
                ReportPropertyChanged("ScheduledDate");
            }
        }
        /// <summary>
        /// There are no comments for Property BedName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String BedName {
            get {
                return _BedName;
            }
            set {
                // String != compares by value, so assigning an equal string skips reporting; the
                // false argument tells SetValidValue to reject null for this key column.
                if (_BedName != value) {
                    ReportPropertyChanging("BedName");
                    _BedName = StructuralObject.SetValidValue(value, false, "BedName");
                    ReportPropertyChanged("BedName");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property PId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PId {
            get {
                return _PId;
            }
            set {
                ReportPropertyChanging("PId");
                // The true argument lets SetValidValue accept null, which matches IsNullable=true;
                // the other optional string columns below use the same call.
                _PId = StructuralObject.SetValidValue(value, true, "PId");
                ReportPropertyChanged("PId");
            }
        }
        /// <summary>
        /// There are no comments for Property LastName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String LastName {
            get {
                return _LastName;
            }
            set {
                ReportPropertyChanging("LastName");
                _LastName = StructuralObject.SetValidValue(value, true, "LastName");
                ReportPropertyChanged("LastName");
            }
        }
        /// <summary>
        /// There are no comments for Property FirstName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String FirstName {
            get {
                return _FirstName;
            }
            set {
                ReportPropertyChanging("FirstName");
                _FirstName = StructuralObject.SetValidValue(value, true, "FirstName");
                ReportPropertyChanged("FirstName");
            }
        }
        /// <summary>
        /// There are no comments for Property DateOfBirth in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.DateTime> DateOfBirth {
            get {
                return _DateOfBirth;
            }
            set {
                ReportPropertyChanging("DateOfBirth");
                _DateOfBirth = StructuralObject.SetValidValue(value, "DateOfBirth");
                ReportPropertyChanged("DateOfBirth");
            }
        }
        /// <summary>
        /// There are no comments for Property PatientId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PatientId {
            get {
                return _PatientId;
            }
            set {
                // PatientId is part of the view's composite key, which is why its setter guards
                // against reassignment of an equal value.
                if (_PatientId != value) {
                    ReportPropertyChanging("PatientId");
                    _PatientId = StructuralObject.SetValidValue(value, "PatientId");
                    ReportPropertyChanged("PatientId");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property VisitId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid VisitId {
            get {
                return _VisitId;
            }
            set {
                if (_VisitId != value) {
                    ReportPropertyChanging("VisitId");
                    _VisitId = StructuralObject.SetValidValue(value, "VisitId");
                    ReportPropertyChanged("VisitId");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property SocialSecurityNumber in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SocialSecurityNumber {
            get {
                return _SocialSecurityNumber;
            }
            set {
                ReportPropertyChanging("SocialSecurityNumber");
                // The value is stored exactly as given; no formatting or validation happens here.
                _SocialSecurityNumber = StructuralObject.SetValidValue(value, true, "SocialSecurityNumber");
                ReportPropertyChanged("SocialSecurityNumber");
            }
        }
        /// <summary>
        /// There are no comments for Property ExamId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId {
            get {
                return _ExamId;
            }
            set {
                if (_ExamId != value) {
                    ReportPropertyChanging("ExamId");
                    _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    ReportPropertyChanged("ExamId");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property RecordedDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.DateTime> RecordedDate {
            get {
                return _RecordedDate;
            }
            set {
                // Stored and reported before the notification for CalculatedImportedDate, so a
                // listener that re-reads the derived value sees the new RecordedDate.
                ReportPropertyChanging("RecordedDate");
                _RecordedDate = StructuralObject.SetValidValue(value, "RecordedDate");
                ReportPropertyChanged("RecordedDate");
                OnRecordedDateChanged();
            }
        }
    
        /// <summary>
        /// OnPropertyChanged only raises PropertyChanged and does not involve change tracking,
        /// which is why it can name CalculatedImportedDate, a value no column backs.
        /// </summary>
        private void OnRecordedDateChanged() {
            OnPropertyChanged("CalculatedImportedDate");  
        }

        /// <summary>
        /// There are no comments for Property Duration in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.Int64> Duration {
            get {
                return _Duration;
            }
            set {
                // A cached ExamDuration wrapper is not rebuilt when Duration changes; only
                // clearing ExamDuration to null makes the next read wrap the new value.
                ReportPropertyChanging("Duration");
                _Duration = StructuralObject.SetValidValue(value, "Duration");
                ReportPropertyChanged("Duration");
            }
        }
        /// <summary>
        /// There are no comments for Property Archived in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Archived {
            get {
                return _Archived;
            }
            set {
                // Archived is itself a key column in this view, so the same row identity can
                // appear once as archived and once as not archived.
                if (_Archived != value) {
                    ReportPropertyChanging("Archived");
                    _Archived = StructuralObject.SetValidValue(value, "Archived");
                    ReportPropertyChanged("Archived");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property EId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String EId {
            get {
                return _EId;
            }
            set {
                // EId is also what IExamView.Id returns.
                ReportPropertyChanging("EId");
                _EId = StructuralObject.SetValidValue(value, true, "EId");
                ReportPropertyChanged("EId");
            }
        }
        /// <summary>
        /// There are no comments for Property Site in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Site {
            get {
                return _Site;
            }
            set {
                ReportPropertyChanging("Site");
                _Site = StructuralObject.SetValidValue(value, true, "Site");
                ReportPropertyChanged("Site");
            }
        }
        /// <summary>
        /// There are no comments for Property MiddleNames in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String MiddleNames {
            get {
                return _MiddleNames;
            }
            set {
                ReportPropertyChanging("MiddleNames");
                _MiddleNames = StructuralObject.SetValidValue(value, true, "MiddleNames");
                ReportPropertyChanged("MiddleNames");
            }
        }
        /// <summary>
        /// There are no comments for Property BedId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid BedId {
            get {
                return _BedId;
            }
            set {
                // Key column guarded the same way as PatientId.
                if (_BedId != value) {
                    ReportPropertyChanging("BedId");
                    _BedId = StructuralObject.SetValidValue(value, "BedId");
                    ReportPropertyChanged("BedId");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property AssignedTo in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String AssignedTo {
            get {
                return _AssignedTo;
            }
            set {
                ReportPropertyChanging("AssignedTo");
                _AssignedTo = StructuralObject.SetValidValue(value, true, "AssignedTo");
                ReportPropertyChanged("AssignedTo");
            }
        }
        /// <summary>
        /// There are no comments for Property WorkflowStateId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkflowStateId {
            get {
                return _WorkflowStateId;
            }
            set {
                // WorkflowStateId and WorkflowStateName are both key columns, so a change of
                // workflow state means a different key.
                if (_WorkflowStateId != value) {
                    ReportPropertyChanging("WorkflowStateId");
                    _WorkflowStateId = StructuralObject.SetValidValue(value, "WorkflowStateId");
                    ReportPropertyChanged("WorkflowStateId");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property WorkflowStateName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String WorkflowStateName {
            get {
                return _WorkflowStateName;
            }
            set {
                // Non-null key string: SetValidValue with false throws on null.
                if (_WorkflowStateName != value) {
                    ReportPropertyChanging("WorkflowStateName");
                    _WorkflowStateName = StructuralObject.SetValidValue(value, false, "WorkflowStateName");
                    ReportPropertyChanged("WorkflowStateName");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property HasVideo in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.Boolean> HasVideo {
            get {
                return _HasVideo;
            }
            set {
                ReportPropertyChanging("HasVideo");
                _HasVideo = StructuralObject.SetValidValue(value, "HasVideo");
                ReportPropertyChanged("HasVideo");
            }
        }
        /// <summary>
        /// There are no comments for Property ServerId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ServerId {
            get {
                return _ServerId;
            }
            set {
                // ServerId is required but is not part of the key, so it has no equality guard.
                ReportPropertyChanging("ServerId");
                _ServerId = StructuralObject.SetValidValue(value, "ServerId");
                ReportPropertyChanged("ServerId");
            }
        }
        /// <summary>
        /// There are no comments for Property ExamTypeId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamTypeId {
            get {
                return _ExamTypeId;
            }
            set {
                // Last key column; guarded like the others.
                if (_ExamTypeId != value) {
                    ReportPropertyChanging("ExamTypeId");
                    _ExamTypeId = StructuralObject.SetValidValue(value, "ExamTypeId");
                    ReportPropertyChanged("ExamTypeId");
                }
            }
        }
        /// <summary>
        /// There are no comments for Property CreatedDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.DateTime> CreatedDate {
            get {
                return _CreatedDate;
            }
            set {
                ReportPropertyChanging("CreatedDate");
                // As with RecordedDate, CreatedDate is written first and CalculatedImportedDate is
                // announced afterwards.
                _CreatedDate = StructuralObject.SetValidValue(value, "CreatedDate");
                ReportPropertyChanged("CreatedDate");
                OnCreatedDateChanged();
            }
        }
    
        private void OnCreatedDateChanged() {
            OnPropertyChanged("CalculatedImportedDate");  
        }

        /// <summary>
        /// There are no comments for Property ImportedDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.DateTime> ImportedDate {
            get {
                return _ImportedDate;
            }
            set {
                // ImportedDate is the third input of CalculatedImportedDate and is announced the
                // same way.
                ReportPropertyChanging("ImportedDate");
                _ImportedDate = StructuralObject.SetValidValue(value, "ImportedDate");
                ReportPropertyChanged("ImportedDate");
                OnImportedDateChanged();
            }
        }
    
        private void OnImportedDateChanged() {
            // calc property cannot be used as a setter, so report change on Imported Date setter will be used
            OnPropertyChanged("CalculatedImportedDate");  
        }
    
        /// <summary>
        /// There are no comments for Property Thumbprint in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Thumbprint {
            get {
                return _Thumbprint;
            }
            set {
                // Optional string column accepted as given, null included.
                ReportPropertyChanging("Thumbprint");
                _Thumbprint = StructuralObject.SetValidValue(value, true, "Thumbprint");
                ReportPropertyChanged("Thumbprint");
            }
        }
    
        /// <summary>
        /// These flags are plain auto-properties: DataMember puts them into the data contract, but
        /// they carry no EdmScalarProperty mapping and setting them raises no change notification.
        /// </summary>
        [DataMemberAttribute]
        public bool CanReview { get; set; }
        [DataMemberAttribute]
        public bool IsBedsideAcquisition { get; set; }
        [DataMemberAttribute]
        public bool CanRemoteControl { get; set; }
        [DataMemberAttribute]
        public bool CanTransfer { get; set; }
        [DataMemberAttribute]
        public bool IsTransferringToServer { get; set; }
        [DataMemberAttribute]
        public bool CanImportFENVEZA { get; set; }
        /// <summary>
        /// IsRequired false lets deserialization succeed when a sender leaves this flag out, which
        /// leaves it false.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public bool CanImportFENVEZAEmpty { get; set; }
        [DataMemberAttribute(IsRequired = false)]
        public bool CanImportFENVEZAExist { get; set; }
        [DataMemberAttribute]
        public bool HasBeenPruned { get; set; }
        [DataMemberAttribute]
        public bool HasBeenSeizureDetected { get; set; }
        [DataMemberAttribute]
        public bool HasDualVideo { get; set; }

        /// <summary>
        /// Computed on each read, with the Guid in its default text form; null names concatenate as
        /// empty, so null LastName and FirstName give the Guid followed by "-, ".
        /// </summary>
        public string FullIdentity
        {
            get
            {
                return this.PatientId + "-" + this.LastName + ", " + this.FirstName;
            }
        }

        public ExamDurationWrapper ExamDuration
        {
            get
            {
                // The wrapper is created only once, from the Duration value at the time of the
                // first read; a null Duration is passed through as is.
                if (_examDuration == null)
                {
                    _examDuration = new ExamDurationWrapper(this.Duration);
                }

                return _examDuration;
            }

            // Assigning null here discards the cache so that the next read wraps the current
            // Duration.
            set { _examDuration = value; }
        }

        /// <summary>
        /// Part of the data contract but unmapped; changing it raises no notification, so
        /// AccessLevelName listeners are not told.
        /// </summary>
        [DataMemberAttribute]
        public ralvaTra.Patient.Extensions.AccessLevel AccessLevel { get; set; }

        public string AccessLevelName
        {
            get
            {
                // The name is looked up again on every read from the current AccessLevel.
                return ralvaTra.Patient.Extensions.AccessLevels.GetAccessLevelName(AccessLevel);
            }
        }

        public Toolbox.Utils.Command DisplayExamHistoryCommand
        {
            get
            {
                // Each command setter stores the new command and raises PropertyChanged under its
                // own property name, so bindings to the command refresh; the getters only return
                // the stored field.
                return _displayExamHistoryCommand;
            }
            set
            {
                _displayExamHistoryCommand = value;
                OnPropertyChanged("DisplayExamHistoryCommand");
            }
        }

        public Toolbox.Utils.Command DisplayClinicalHistoryCommand
        {
            get
            {
                return _displayClinicalHistoryCommand;
            }
            set
            {
                _displayClinicalHistoryCommand = value;
                OnPropertyChanged("DisplayClinicalHistoryCommand");
            }
        }

        public Toolbox.Utils.Command DisplayManageReportsCommand
        {
            get
            {
                return _displayManageReportsCommand;
            }
            set
            {
                _displayManageReportsCommand = value;
                OnPropertyChanged("DisplayManageReportsCommand");
            }
        }

        public string FullName
        {
            // Recomputed from the three name columns on each read; the name-part changes do not
            // announce FullName.
            get { return ralvaTra.Patient.Extensions.NameBuilder.GetFullNameString(FirstName, MiddleNames, LastName, true); }
        }

        /// <summary>
        /// Carried in the data contract with no mapping and no change notification.
        /// </summary>
        [DataMemberAttribute]
        public ExamArchiveStatuses ArchiveStatus { get; set; }

        #endregion

        #region Non Model properties
        public DateTime CalculatedImportedDate
        {
            get
            {
                // Nothing is stored here: the value is derived on each read from ImportedDate,
                // CreatedDate and RecordedDate, which is why those three setters announce this
                // name.
                return Exam.GetCalculatedImportedDate(ImportedDate, CreatedDate, RecordedDate);
            }
        }

        public DateTime FileLastModifiedOnServer
        {
            get
            {
                // A null stored value comes back as DateTime.MinValue, the default of DateTime.
                return _fileLastModifiedOnServer.GetValueOrDefault();
            }
            set
            {
                // The setter takes a non-nullable DateTime, so after any assignment the field is
                // never null again through this property.
                _fileLastModifiedOnServer = value;
            }
        }

        public OfflineAvailability OfflineAvailability
        {
            get 
            {
                return _offlineAvailability; 
            }
            set 
            { 
                // After storing the value, the setter announces three names: the property itself
                // plus IsAvailableOffline and IsAvailableOfflineOutdated, so bindings that depend
                // on offline status re-read.
                _offlineAvailability = value;
                OnPropertyChanged("OfflineAvailability");
                OnPropertyChanged("IsAvailableOffline");
                OnPropertyChanged("IsAvailableOfflineOutdated");
            }
        }

        #endregion

        #region IExamView Members

        string IExamView.Id
        {
            // Explicit implementation: Id is reachable only through an IExamView reference, and it
            // returns EId.
            get { return EId; }
        }

        #endregion
        #region IExamView Members

        /// <summary>
        /// Explicit auto-property with no DataMember, so OfflinePath lives only on this object and
        /// is reachable only through IExamView.
        /// </summary>
        string IExamView.OfflinePath { get; set; }
        #endregion
    }
}
