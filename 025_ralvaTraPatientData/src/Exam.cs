using System.Runtime.Serialization;
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// This class is intended to encapsulate exam related infomation that helps prevent knowing
    /// information about the EF data model, exam types, examination types, etc..
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "Exam")]
    [DataContract(IsReference = true)]
    public class Exam : EntityObject, IExamInfo, IInfoBase, Toolbox.Utils.ScheduleControl.IScheduleItem, INotifyPropertyChanged, IValidationInfo, IDataErrorInfo, ITwoWaySyncable, ISyncable, IExamView
    {
        #region Logging

        /// <summary>
        /// One logger shared by all Exam instances; so far only OnServerIdChanging writes to it.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(Exam));

        #endregion

        #region Static Fields

        /// <summary>
        /// Synchronize with a server and unlock the exam.
        /// </summary>
        public static readonly Guid SyncAndUnlock = new Guid("E0108A15-C4A7-4C60-A73B-56CF8B13FA56");

        #endregion

        #region Additional Methods

        /// <summary>
        /// Builds a detached exam with only the non-nullable columns filled. Each value goes
        /// through its property setter, so the same validation and change reporting apply as for
        /// later edits. Every nullable column (dates, durations, texts, optional user ids) stays
        /// null until set.
        /// </summary>
        public static Exam CreateExam(Guid examId, Guid bedId, Guid examTypeId, Guid visitId, bool deleted, Guid createdById, bool archived, Guid workflowStateId, Guid serverId)
        {
            return new Exam
            {
                ExamId = examId,
                BedId = bedId,
                ExamTypeId = examTypeId,
                VisitId = visitId,
                Deleted = deleted,
                CreatedById = createdById,
                Archived = archived,
                WorkflowStateId = workflowStateId,
                ServerId = serverId
            };
        }

        /// <summary>
        /// Called from the ServerId setter before the change is reported, so ServerId still holds
        /// the old value here and the comparison with value detects a real change.
        /// </summary>
        private void OnServerIdChanging(Guid value)
        {
            // Logs only when all three hold: a verification status is stored, it reads as
            // VerificationInfoGenerated, and the new server id differs from the current one.
            // Reassigning the same id, or any change while the status is null or another value,
            // logs nothing.
            if (VerificationStatus.HasValue && VerificationStatusEnum == ExamDataVerificationStatus.VerificationInfoGenerated && ServerId != value)
                _logger.Info("Changing server Id after the exam data verification data has been generated on the server, examId = " + ExamId.ToString());
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// Entity key of the exam; ScheduleItemId, UniqueId and ISyncable.UniqueId all read this
        /// value.
        /// </summary>
        private Guid _ExamId;
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid ExamId
        {
            get { return _ExamId; }
            set
            {
                // Unlike the other column setters, this one skips the change report when the value
                // is unchanged, so re-assigning the same key does not tell the context that the
                // key property is changing.
                if (_ExamId != value)
                {
                    this.ReportPropertyChanging("ExamId");
                    // StructuralObject.SetValidValue returns the value unchanged for a Guid; the
                    // property name is used in its error reporting.
                    _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                    this.ReportPropertyChanged("ExamId");
                }
            }
        }

        /// <summary>
        /// Optional foreign key of the assigned user; the AssignedTo setter keeps it in step with
        /// the cached User object.
        /// </summary>
        private Guid? _AssignedToId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? AssignedToId
        {
            get { return _AssignedToId; }
            set
            {
                // No equality check here, so even assigning the current value raises the changing
                // and changed reports and notifies bound views.
                this.ReportPropertyChanging("AssignedToId");
                _AssignedToId = StructuralObject.SetValidValue(value, "AssignedToId");
                this.ReportPropertyChanged("AssignedToId");
            }
        }

        private Guid _BedId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid BedId
        {
            get { return _BedId; }
            set
            {
                this.ReportPropertyChanging("BedId");
                _BedId = StructuralObject.SetValidValue(value, "BedId");
                this.ReportPropertyChanged("BedId");
            }
        }

        private Guid _ExamTypeId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid ExamTypeId
        {
            get { return _ExamTypeId; }
            set
            {
                this.ReportPropertyChanging("ExamTypeId");
                _ExamTypeId = StructuralObject.SetValidValue(value, "ExamTypeId");
                this.ReportPropertyChanged("ExamTypeId");
            }
        }

        private Guid _VisitId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid VisitId
        {
            get { return _VisitId; }
            set
            {
                this.ReportPropertyChanging("VisitId");
                _VisitId = StructuralObject.SetValidValue(value, "VisitId");
                this.ReportPropertyChanged("VisitId");
            }
        }

        private bool _Deleted;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool Deleted
        {
            get { return _Deleted; }
            set
            {
                this.ReportPropertyChanging("Deleted");
                _Deleted = StructuralObject.SetValidValue(value, "Deleted");
                this.ReportPropertyChanged("Deleted");
            }
        }

        /// <summary>
        /// Scheduled start of the exam. ScheduledDateDate, ScheduledDateTimeOfDay and
        /// ScheduleItemDateTime all read and write this one column, and Timestamp falls back to it
        /// when no recorded date exists.
        /// </summary>
        private DateTime? _ScheduledDate;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? ScheduledDate
        {
            get { return _ScheduledDate; }
            set
            {
                this.ReportPropertyChanging("ScheduledDate");
                _ScheduledDate = StructuralObject.SetValidValue(value, "ScheduledDate");
                this.ReportPropertyChanged("ScheduledDate");
            }
        }

        /// <summary>
        /// Path of the exam data; IsRetrievedLocalCopy compares its file-name part with
        /// ArchiveName.
        /// </summary>
        private string _Path;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Path
        {
            get { return _Path; }
            set
            {
                this.ReportPropertyChanging("Path");
                // The string overload of SetValidValue takes a nullable flag; passing true lets
                // null through, while false would make it throw for a null value.
                _Path = StructuralObject.SetValidValue(value, true, "Path");
                this.ReportPropertyChanged("Path");
            }
        }

        private Guid _CreatedById;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid CreatedById
        {
            get { return _CreatedById; }
            set
            {
                this.ReportPropertyChanging("CreatedById");
                _CreatedById = StructuralObject.SetValidValue(value, "CreatedById");
                this.ReportPropertyChanged("CreatedById");
            }
        }

        private Guid? _RecordedById;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? RecordedById
        {
            get { return _RecordedById; }
            set
            {
                this.ReportPropertyChanging("RecordedById");
                _RecordedById = StructuralObject.SetValidValue(value, "RecordedById");
                this.ReportPropertyChanged("RecordedById");
            }
        }

        private DateTime? _RecordedDate;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? RecordedDate
        {
            get { return _RecordedDate; }
            set
            {
                this.ReportPropertyChanging("RecordedDate");
                _RecordedDate = StructuralObject.SetValidValue(value, "RecordedDate");
                this.ReportPropertyChanged("RecordedDate");
            }
        }

        /// <summary>
        /// Recorded length of the exam. ExamDuration hands it to Tools.FromSeconds, so that getter
        /// treats it as a count of seconds.
        /// </summary>
        private long? _Duration;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public long? Duration
        {
            get { return _Duration; }
            set
            {
                this.ReportPropertyChanging("Duration");
                _Duration = StructuralObject.SetValidValue(value, "Duration");
                this.ReportPropertyChanged("Duration");
            }
        }

        private bool _Archived;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool Archived
        {
            get { return _Archived; }
            set
            {
                this.ReportPropertyChanging("Archived");
                _Archived = StructuralObject.SetValidValue(value, "Archived");
                this.ReportPropertyChanged("Archived");
            }
        }

        /// <summary>
        /// Free-text exam id, distinct from the Guid key ExamId; validation caps it at _idMaxLength
        /// characters.
        /// </summary>
        private string _Id;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Id
        {
            get { return _Id; }
            set
            {
                this.ReportPropertyChanging("Id");
                _Id = StructuralObject.SetValidValue(value, true, "Id");
                this.ReportPropertyChanged("Id");
            }
        }

        private string _DataSource;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string DataSource
        {
            get { return _DataSource; }
            set
            {
                this.ReportPropertyChanging("DataSource");
                _DataSource = StructuralObject.SetValidValue(value, true, "DataSource");
                this.ReportPropertyChanged("DataSource");
            }
        }

        private Guid? _PhysicianId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? PhysicianId
        {
            get { return _PhysicianId; }
            set
            {
                this.ReportPropertyChanging("PhysicianId");
                _PhysicianId = StructuralObject.SetValidValue(value, "PhysicianId");
                this.ReportPropertyChanged("PhysicianId");
            }
        }

        private string _Surgeon;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Surgeon
        {
            get { return _Surgeon; }
            set
            {
                this.ReportPropertyChanging("Surgeon");
                _Surgeon = StructuralObject.SetValidValue(value, true, "Surgeon");
                this.ReportPropertyChanged("Surgeon");
            }
        }

        private string _Anesthesiologist;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Anesthesiologist
        {
            get { return _Anesthesiologist; }
            set
            {
                this.ReportPropertyChanging("Anesthesiologist");
                _Anesthesiologist = StructuralObject.SetValidValue(value, true, "Anesthesiologist");
                this.ReportPropertyChanged("Anesthesiologist");
            }
        }

        private string _Neurophysiologist;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Neurophysiologist
        {
            get { return _Neurophysiologist; }
            set
            {
                this.ReportPropertyChanging("Neurophysiologist");
                _Neurophysiologist = StructuralObject.SetValidValue(value, true, "Neurophysiologist");
                this.ReportPropertyChanged("Neurophysiologist");
            }
        }

        private string _Notes;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Notes
        {
            get { return _Notes; }
            set
            {
                this.ReportPropertyChanging("Notes");
                _Notes = StructuralObject.SetValidValue(value, true, "Notes");
                this.ReportPropertyChanged("Notes");
            }
        }

        private string _Diagnosis;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Diagnosis
        {
            get { return _Diagnosis; }
            set
            {
                this.ReportPropertyChanging("Diagnosis");
                _Diagnosis = StructuralObject.SetValidValue(value, true, "Diagnosis");
                this.ReportPropertyChanged("Diagnosis");
            }
        }

        private string _RequestedBy;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string RequestedBy
        {
            get { return _RequestedBy; }
            set
            {
                this.ReportPropertyChanging("RequestedBy");
                _RequestedBy = StructuralObject.SetValidValue(value, true, "RequestedBy");
                this.ReportPropertyChanged("RequestedBy");
            }
        }

        private Guid? _SecretaryId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? SecretaryId
        {
            get { return _SecretaryId; }
            set
            {
                this.ReportPropertyChanging("SecretaryId");
                _SecretaryId = StructuralObject.SetValidValue(value, "SecretaryId");
                this.ReportPropertyChanged("SecretaryId");
            }
        }

        /// <summary>
        /// Kept as text rather than a number; the IExamInfo view parses it with double.TryParse and
        /// reports 0 when that fails, and validation caps its length at 50.
        /// </summary>
        private string _HoursSinceLastMeal;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string HoursSinceLastMeal
        {
            get { return _HoursSinceLastMeal; }
            set
            {
                this.ReportPropertyChanging("HoursSinceLastMeal");
                _HoursSinceLastMeal = StructuralObject.SetValidValue(value, true, "HoursSinceLastMeal");
                this.ReportPropertyChanged("HoursSinceLastMeal");
            }
        }

        private string _PatientState;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string PatientState
        {
            get { return _PatientState; }
            set
            {
                this.ReportPropertyChanging("PatientState");
                _PatientState = StructuralObject.SetValidValue(value, true, "PatientState");
                this.ReportPropertyChanged("PatientState");
            }
        }

        private string _Medication;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Medication
        {
            get { return _Medication; }
            set
            {
                this.ReportPropertyChanging("Medication");
                _Medication = StructuralObject.SetValidValue(value, true, "Medication");
                this.ReportPropertyChanged("Medication");
            }
        }

        private string _LocalPath;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string LocalPath
        {
            get { return _LocalPath; }
            set
            {
                this.ReportPropertyChanging("LocalPath");
                _LocalPath = StructuralObject.SetValidValue(value, true, "LocalPath");
                this.ReportPropertyChanged("LocalPath");
            }
        }

        /// <summary>
        /// Foreign key of the workflow state; CanArchive compares it with
        /// FixedWorkflowStates.Archived.
        /// </summary>
        private Guid _WorkflowStateId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid WorkflowStateId
        {
            get { return _WorkflowStateId; }
            set
            {
                this.ReportPropertyChanging("WorkflowStateId");
                _WorkflowStateId = StructuralObject.SetValidValue(value, "WorkflowStateId");
                this.ReportPropertyChanged("WorkflowStateId");
            }
        }

        /// <summary>
        /// Per-exam expected duration; when null, ScheduleItemExpectedDuration falls back to the
        /// exam type's value.
        /// </summary>
        private long? _ExpectedDurationInSeconds;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public long? ExpectedDurationInSeconds
        {
            get { return _ExpectedDurationInSeconds; }
            set
            {
                this.ReportPropertyChanging("ExpectedDurationInSeconds");
                _ExpectedDurationInSeconds = StructuralObject.SetValidValue(value, "ExpectedDurationInSeconds");
                this.ReportPropertyChanged("ExpectedDurationInSeconds");
            }
        }

        private long? _OriginalDuration;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public long? OriginalDuration
        {
            get { return _OriginalDuration; }
            set
            {
                this.ReportPropertyChanging("OriginalDuration");
                _OriginalDuration = StructuralObject.SetValidValue(value, "OriginalDuration");
                this.ReportPropertyChanged("OriginalDuration");
            }
        }

        /// <summary>
        /// Nullable foreign key of the workarea. WorkareaId exposes it as a plain Guid and maps
        /// Guid.Empty to null.
        /// </summary>
        private Guid? _ArchiveLocationId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? ArchiveLocationId
        {
            get { return _ArchiveLocationId; }
            set
            {
                this.ReportPropertyChanging("ArchiveLocationId");
                _ArchiveLocationId = StructuralObject.SetValidValue(value, "ArchiveLocationId");
                this.ReportPropertyChanged("ArchiveLocationId");
            }
        }

        private bool? _HasVideo;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? HasVideo
        {
            get { return _HasVideo; }
            set
            {
                this.ReportPropertyChanging("HasVideo");
                _HasVideo = StructuralObject.SetValidValue(value, "HasVideo");
                this.ReportPropertyChanged("HasVideo");
            }
        }

        private DateTime? _CreatedDate;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? CreatedDate
        {
            get { return _CreatedDate; }
            set
            {
                this.ReportPropertyChanging("CreatedDate");
                _CreatedDate = StructuralObject.SetValidValue(value, "CreatedDate");
                this.ReportPropertyChanged("CreatedDate");
            }
        }

        private string _ArchiveName;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string ArchiveName
        {
            get { return _ArchiveName; }
            set
            {
                this.ReportPropertyChanging("ArchiveName");
                _ArchiveName = StructuralObject.SetValidValue(value, true, "ArchiveName");
                this.ReportPropertyChanged("ArchiveName");
            }
        }

        private int? _ArchiveSizeMB;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? ArchiveSizeMB
        {
            get { return _ArchiveSizeMB; }
            set
            {
                this.ReportPropertyChanging("ArchiveSizeMB");
                _ArchiveSizeMB = StructuralObject.SetValidValue(value, "ArchiveSizeMB");
                this.ReportPropertyChanged("ArchiveSizeMB");
            }
        }

        private int? _SizeMB;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? SizeMB
        {
            get { return _SizeMB; }
            set
            {
                this.ReportPropertyChanging("SizeMB");
                _SizeMB = StructuralObject.SetValidValue(value, "SizeMB");
                this.ReportPropertyChanged("SizeMB");
            }
        }

        /// <summary>
        /// Server the exam belongs to; its setter runs OnServerIdChanging before reporting the
        /// change.
        /// </summary>
        private Guid _ServerId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid ServerId
        {
            get { return _ServerId; }
            set
            {
                // Must stay ahead of the assignment below, because the check compares the incoming
                // value with the value still stored.
                OnServerIdChanging(value);
                this.ReportPropertyChanging("ServerId");
                _ServerId = StructuralObject.SetValidValue(value, "ServerId");
                this.ReportPropertyChanged("ServerId");
            }
        }

        private DateTime? _LastUpdated;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? LastUpdated
        {
            get { return _LastUpdated; }
            set
            {
                this.ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
            }
        }

        private string _RecordedPath;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string RecordedPath
        {
            get { return _RecordedPath; }
            set
            {
                this.ReportPropertyChanging("RecordedPath");
                _RecordedPath = StructuralObject.SetValidValue(value, true, "RecordedPath");
                this.ReportPropertyChanged("RecordedPath");
            }
        }

        /// <summary>
        /// Raw integer of the verification status; VerificationStatusEnum reads null as Pending and
        /// casts any other value to ExamDataVerificationStatus.
        /// </summary>
        private int? _VerificationStatus;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? VerificationStatus
        {
            get { return _VerificationStatus; }
            set
            {
                this.ReportPropertyChanging("VerificationStatus");
                _VerificationStatus = StructuralObject.SetValidValue(value, "VerificationStatus");
                this.ReportPropertyChanged("VerificationStatus");
            }
        }

        private bool? _NoFENVEZAData;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? NoFENVEZAData
        {
            get { return _NoFENVEZAData; }
            set
            {
                this.ReportPropertyChanging("NoFENVEZAData");
                _NoFENVEZAData = StructuralObject.SetValidValue(value, "NoFENVEZAData");
                this.ReportPropertyChanged("NoFENVEZAData");
            }
        }

        private DateTime? _ImportedDate;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? ImportedDate
        {
            get { return _ImportedDate; }
            set
            {
                this.ReportPropertyChanging("ImportedDate");
                _ImportedDate = StructuralObject.SetValidValue(value, "ImportedDate");
                this.ReportPropertyChanged("ImportedDate");
            }
        }

        private string _Thumbprint;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Thumbprint
        {
            get { return _Thumbprint; }
            set
            {
                this.ReportPropertyChanging("Thumbprint");
                _Thumbprint = StructuralObject.SetValidValue(value, true, "Thumbprint");
                this.ReportPropertyChanged("Thumbprint");
            }
        }

        private string _ClinicalReason;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string ClinicalReason
        {
            get { return _ClinicalReason; }
            set
            {
                this.ReportPropertyChanging("ClinicalReason");
                _ClinicalReason = StructuralObject.SetValidValue(value, true, "ClinicalReason");
                this.ReportPropertyChanged("ClinicalReason");
            }
        }

        /// <summary>
        /// Raw integer of the recording mode; CanImportFENVEZAExist and CanImportFENVEZAEmpty read
        /// it as RecordingModes bit flags.
        /// </summary>
        private int? _RecordingMode;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? RecordingMode
        {
            get { return _RecordingMode; }
            set
            {
                this.ReportPropertyChanging("RecordingMode");
                _RecordingMode = StructuralObject.SetValidValue(value, "RecordingMode");
                this.ReportPropertyChanged("RecordingMode");
            }
        }

        private Guid? _MonitoringUserGroupId;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? MonitoringUserGroupId
        {
            get { return _MonitoringUserGroupId; }
            set
            {
                this.ReportPropertyChanging("MonitoringUserGroupId");
                _MonitoringUserGroupId = StructuralObject.SetValidValue(value, "MonitoringUserGroupId");
                this.ReportPropertyChanged("MonitoringUserGroupId");
            }
        }

        /// <summary>
        /// CopyFrom copies this only together with RecordedDate, and only when the source's
        /// recorded date is later than DateTime.MinValue.
        /// </summary>
        private DateTime? _RecordedDateUTC;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? RecordedDateUTC
        {
            get { return _RecordedDateUTC; }
            set
            {
                this.ReportPropertyChanging("RecordedDateUTC");
                _RecordedDateUTC = StructuralObject.SetValidValue(value, "RecordedDateUTC");
                this.ReportPropertyChanged("RecordedDateUTC");
            }
        }

        private DateTime? _RecordingStopTime;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? RecordingStopTime
        {
            get { return _RecordingStopTime; }
            set
            {
                this.ReportPropertyChanging("RecordingStopTime");
                _RecordingStopTime = StructuralObject.SetValidValue(value, "RecordingStopTime");
                this.ReportPropertyChanged("RecordingStopTime");
            }
        }

        /// <summary>
        /// Raw integer of the verification flags; VerificationStatusFlags reads null as None.
        /// </summary>
        private int? _VerificationFlags;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? VerificationFlags
        {
            get { return _VerificationFlags; }
            set
            {
                this.ReportPropertyChanging("VerificationFlags");
                _VerificationFlags = StructuralObject.SetValidValue(value, "VerificationFlags");
                this.ReportPropertyChanged("VerificationFlags");
            }
        }

        #endregion Primitive Properties

        #region Navigation Properties

        /// <summary>
        /// Workarea entity at the other end of FK_Exam_Workarea. It is hidden from XML and SOAP
        /// serialization but included in the data contract.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("ralvaTra.Patient.Data.PatManModel", "FK_Exam_Workarea", "Workarea")]
        public Workarea ArchiveLocation
        {
            // Reads through the relationship manager, so the result is whatever related entity is
            // currently loaded or attached. If the reference has not been loaded, Value is null.
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Workarea>("ralvaTra.Patient.Data.PatManModel.FK_Exam_Workarea", "Workarea").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Workarea>("ralvaTra.Patient.Data.PatManModel.FK_Exam_Workarea", "Workarea").Value = value; }
        }

        /// <summary>
        /// Gives access to the reference object itself, for loading it explicitly or for restoring
        /// it after data-contract deserialization.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<Workarea> ArchiveLocationReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Workarea>("ralvaTra.Patient.Data.PatManModel.FK_Exam_Workarea", "Workarea"); }
            set
            {
                // A null assignment is ignored and the current reference is kept.
                // InitializeRelatedReference is used so that a deserialized reference can be
                // attached to this entity.
                if (value != null)
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Workarea>("ralvaTra.Patient.Data.PatManModel.FK_Exam_Workarea", "Workarea", value);
            }
        }

        #endregion Navigation Properties

        #region Constructors

        /// <summary>
        /// Leaves every column at its default; CreateExam or CopyFrom fill it afterwards.
        /// </summary>
        public Exam()
        {
        }

        /// <summary>
        /// Builds an exam from any IExamInfo, including another Exam, by running CopyFrom once
        /// through the normal setters.
        /// </summary>
        public Exam(IExamInfo info)
        {
            CopyFrom(info);
        }

        #endregion Constructors

        #region Bool Properties

        /// <summary>
        /// Rights of the current user on this exam; ReadOnly, Anonymous and CanArchive derive from
        /// its flags. It is not a mapped column.
        /// </summary>
        [DataMember]
        public AccessLevel CurrentUserAccessLevel { get; set; }

        /// <summary>
        /// The flags for the exam status
        /// </summary>
        [DataMember(IsRequired = false)]
        private byte _examStatus;

        /// <summary>
        /// Typed view of the byte field. The setter casts to byte, so any ExamStatus value outside
        /// 0–255 loses its upper bits. No change notification is raised, including for the flag
        /// properties built on it below.
        /// </summary>
        public ExamStatus ExamStatus
        {
            get { return (ExamStatus)_examStatus; }
            set
            {
                _examStatus = (byte)value;
            }
        }

        /// <summary>
        /// License flags are stored as a ulong under the data contract, and the ExamLicenseStatus
        /// property below casts to and from it.
        /// </summary>
        [DataMember(IsRequired = false)]
        private ulong _examLicenseStatus;

        /// <summary>
        /// The flags for the exam's license status
        /// </summary>
        public ExamLicenseStatus ExamLicenseStatus
        {
            get { return (ExamLicenseStatus)_examLicenseStatus; }
            set
            {
                _examLicenseStatus = (ulong)value;
            }
        }

        private bool _isBedsideAcquisition;

        /// <summary>
        /// Unmapped flag; it notifies listeners but is not reported to the context as a column
        /// change.
        /// </summary>
        public bool IsBedsideAcquisition
        {
            get { return _isBedsideAcquisition; }
            set
            {
                OnPropertyChanging("IsBedsideAcquisition");
                _isBedsideAcquisition = value;
                OnPropertyChanged("IsBedsideAcquisition");
            }
        }

        /// <summary>
        /// Stored inverted: a set CanNotReview bit means false, so a zero status byte reads as
        /// reviewable.
        /// </summary>
        public bool CanReview
        {
            // Be wary that even buggy or old clients can set this bit.  Do not trust this in
            // importing clinical records.  In that case, check Archived and WorkflowState.
            get { return (ExamStatus & ExamStatus.CanNotReview) == 0; }
            set
            {
                // False sets the CanNotReview bit and true clears it; the other status bits are
                // left as they were.
                if (value == false)
                    ExamStatus |= ExamStatus.CanNotReview;
                else
                    ExamStatus &= ~ExamStatus.CanNotReview;
            }
        }

        /// <summary>
        /// Reads the IsTransferring bit of ExamStatus.
        /// </summary>
        public bool IsTransferringToServer
        {
            get { return ((ExamStatus & ExamStatus.IsTransferring) == ExamStatus.IsTransferring); }
            set
            {
                if (value == true)
                {
                    ExamStatus |= ExamStatus.IsTransferring;
                    // Starting a transfer also clears CanTransfer, so the two bits are never both
                    // set by this setter. Ending the transfer leaves CanTransfer cleared.
                    ExamStatus &= ~ExamStatus.CanTransfer;
                }
                else
                {
                    ExamStatus &= ~ExamStatus.IsTransferring;
                }
            }
        }

        /// <summary>
        /// Reads the HasLicenseToRemote bit of the license flags.
        /// </summary>
        public bool HasLicenseToRemote
        {
            get { return ExamLicenseStatus.HasFlag(ExamLicenseStatus.HasLicenseToRemote); }
            set
            {
                if (value == true)
                    ExamLicenseStatus = ExamLicenseStatusExtension.SetFlag(ExamLicenseStatus, ExamLicenseStatus.HasLicenseToRemote);
                else
                {
                    ExamLicenseStatus = ExamLicenseStatusExtension.RemoveFlag(ExamLicenseStatus, ExamLicenseStatus.HasLicenseToRemote);
                    // Losing the remote license also clears CanRemoteControl in ExamStatus.
                    // Granting it does not turn remote control back on.
                    CanRemoteControl = false;
                }
            }
        }

        /// <summary>
        /// Sets or clears only the HasLicenseToTrends bit; no other flag is touched.
        /// </summary>
        public bool HasLicenseToTrends
        {
            get { return ExamLicenseStatus.HasFlag(ExamLicenseStatus.HasLicenseToTrends); }
            set
            {
                if (value == true)
                    ExamLicenseStatus = ExamLicenseStatusExtension.SetFlag(ExamLicenseStatus, ExamLicenseStatus.HasLicenseToTrends);
                else
                    ExamLicenseStatus = ExamLicenseStatusExtension.RemoveFlag(ExamLicenseStatus, ExamLicenseStatus.HasLicenseToTrends);
            }
        }

        /// <summary>
        /// Reads the CanTransfer bit. IsTransferringToServer, HasBeenPruned and
        /// HasBeenSeizureDetected clear it when they are set to true.
        /// </summary>
        public bool CanTransfer
        {
            get { return ((ExamStatus & ExamStatus.CanTransfer) == ExamStatus.CanTransfer); }
            set
            {
                if (value == true)
                    ExamStatus |= ExamStatus.CanTransfer;
                else
                    ExamStatus &= ~ExamStatus.CanTransfer;
            }
        }

        /// <summary>
        /// Stored permission bit. It is independent of CanImportFENVEZAExist and
        /// CanImportFENVEZAEmpty, which are computed from RecordingMode.
        /// </summary>
        public bool CanImportFENVEZA
        {
            get { return ExamStatus.HasFlag(ExamStatus.CanImportFENVEZA); }
            set
            {
                if (value == true)
                    ExamStatus |= ExamStatus.CanImportFENVEZA;
                else
                    ExamStatus &= ~ExamStatus.CanImportFENVEZA;
            }
        }

        /// <summary>
        /// Computed only from RecordingMode; a null mode yields false.
        /// </summary>
        public bool CanImportFENVEZAExist
        {
            get
            {
                // A missing mode can satisfy neither import case, so this returns before casting.
                if (!RecordingMode.HasValue)
                    return false;

                RecordingModes recMode = (RecordingModes)RecordingMode.Value;

                bool isAmp = recMode.HasFlag(RecordingModes.Amplifier);
                bool isPC = recMode.HasFlag(RecordingModes.PC);

                // Amplifier and PC both set, as in Dual, means FENVEZA data can be imported into
                // existing data.
                return isAmp && isPC;
            }
        }

        /// <summary>
        /// True when the Amplifier bit is set and the PC bit is not. Amplifier (2) and Ambulatory
        /// (6) give true, while Dual (3), PC (1) and None (0) give false. For any stored mode, at
        /// most one of this and CanImportFENVEZAExist is true.
        /// </summary>
        public bool CanImportFENVEZAEmpty
        {
            get
            {
                if (!RecordingMode.HasValue)
                    return false;

                RecordingModes recMode = (RecordingModes)RecordingMode.Value;

                bool isAmp = recMode.HasFlag(RecordingModes.Amplifier);
                bool isPC = recMode.HasFlag(RecordingModes.PC);

                return isAmp && !isPC;
            }
        }

        /// <summary>
        /// Marking the exam as pruned also clears CanTransfer. Clearing the pruned bit does not
        /// restore it.
        /// </summary>
        public bool HasBeenPruned
        {
            get { return ExamStatus.HasFlag(ExamStatus.HasBeenPruned); }
            set
            {
                if (value == true)
                {
                    ExamStatus |= ExamStatus.HasBeenPruned;
                    CanTransfer = false;
                }
                else
                    ExamStatus &= ~ExamStatus.HasBeenPruned;
            }
        }

        /// <summary>
        /// Same pattern as HasBeenPruned: setting the bit clears CanTransfer, and clearing it
        /// restores nothing.
        /// </summary>
        public bool HasBeenSeizureDetected
        {
            get { return ExamStatus.HasFlag(ExamStatus.HasBeenSeizureDetected); }
            set
            {
                if (value == true)
                {
                    ExamStatus |= ExamStatus.HasBeenSeizureDetected;
                    CanTransfer = false;
                }
                else
                    ExamStatus &= ~ExamStatus.HasBeenSeizureDetected;
            }
        }

        /// <summary>
        /// True for an archived exam whose Path does not point at the archive file itself.
        /// </summary>
        public bool IsRetrievedLocalCopy
        {
            // Needs all three conditions. For example, Archived true, ArchiveName "b.arc" and a
            // Path ending in "a.dat" give true. A Path ending in "b.arc" gives false. A null Path
            // makes GetFileName return null, which differs from any non-empty ArchiveName, so the
            // result is true.
            get { return Archived && !string.IsNullOrEmpty(ArchiveName) && System.IO.Path.GetFileName(Path) != ArchiveName; }
        }

        /// <summary>
        /// Read-only unless the current user's access level includes CanModifyExam.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return !CurrentUserAccessLevel.HasFlag(AccessLevel.CanModifyExam);
            }
        }

        /// <summary>
        /// Anonymous unless the access level includes CanViewUnlockedExam.
        /// </summary>
        public bool Anonymous
        {
            get
            {
                return !CurrentUserAccessLevel.HasFlag(AccessLevel.CanViewUnlockedExam);
            }
        }

        /// <summary>
        /// All four must hold: the Archived column is false, the workflow state is not
        /// FixedWorkflowStates.Archived, CanReview is true, and the user's level includes
        /// ExameCanBeViewed.
        /// </summary>
        public bool CanArchive
        {
            get
            {
                return !Archived && WorkflowStateId != FixedWorkflowStates.Archived && CanReview && CurrentUserAccessLevel.HasFlag(AccessLevel.ExameCanBeViewed);
            }
        }

        #endregion

        #region Computed Properties

        /// <summary>
        /// A null Duration shows as TimeSpan.Zero. The "c" format is the invariant constant form,
        /// so zero prints as "00:00:00".
        /// </summary>
        public string ExamDuration
        {
            get { return (Duration == null ? TimeSpan.Zero : Tools.FromSeconds((double)Duration.Value)).ToString("c"); }
        }

        /// <summary>
        /// Same formatting as ExamDuration, applied to OriginalDuration.
        /// </summary>
        public string ExamOriginalDuration
        {
            get { return (OriginalDuration == null ? TimeSpan.Zero : Tools.FromSeconds((double)OriginalDuration.Value)).ToString("c"); }
        }

        // An ExamType reference
        private ExamType _examType;
        /// <summary>
        /// Cached ExamType object, not a mapped column. ScheduleItemExpectedDuration reads its
        /// ExpectedDurationInSeconds when the exam has none of its own.
        /// </summary>
        public ExamType ExamType
        {
            get { return _examType; }
            set
            {
                // The id is kept in step with the assigned object through the ExamTypeId setter,
                // so EF change tracking is told about the change.
                if (value != null && value.ExamTypeId != this._ExamTypeId)
                    ExamTypeId = value.ExamTypeId;
                // Checked after the id sync, so an id mismatch is corrected even when the same
                // object is assigned again. Only a real change of object raises the notifications.
                if (Object.Equals(this._examType, value))
                    return;
                this._examType = value;
                OnPropertyChanged("ExamType");
                OnPropertyChanged("ExamTypeId");
            }
        }

        /// <summary>
        /// Cached object only. Unlike the other cached setters, it does not write WorkflowStateId.
        /// </summary>
        private WorkflowState _workflowState;
        public WorkflowState WorkflowState
        {
            get { return _workflowState; }
            set
            {
                _workflowState = value;
                this.OnPropertyChanged("WorkflowState");
            }
        }

        private User _assignedTo;
        /// <summary>
        /// Cached User for AssignedToId. Assigning null clears the object but leaves AssignedToId
        /// unchanged.
        /// </summary>
        public User AssignedTo
        {
            get
            {
                return _assignedTo;
            }
            set
            {
                // The reference comparison returns early for the same object, which skips both the
                // id check and the notifications.
                if (_assignedTo == value)
                    return;
                // The id goes through the AssignedToId setter so that the context records the
                // foreign-key change; it is skipped when the id already matches.
                if (value != null && value.UserId != this._AssignedToId)
                    AssignedToId = value.UserId;
                _assignedTo = value;
                this.OnPropertyChanged("AssignedTo");
                this.OnPropertyChanged("AssignedToId");
            }
        }

        private User _secretary;
        /// <summary>
        /// Same pattern as AssignedTo but without the early return, so re-assigning the same User
        /// still raises both notifications. Null leaves SecretaryId as it was.
        /// </summary>
        public User Secretary
        {
            get
            {
                return _secretary;
            }
            set
            {
                if (value != null && value.UserId != this._SecretaryId)
                    SecretaryId = value.UserId;
                _secretary = value;
                this.OnPropertyChanged("Secretary");
                this.OnPropertyChanged("SecretaryId");
            }
        }

        private User _recordedBy;
        /// <summary>
        /// Keeps RecordedById in step with a non-null User; assigning null clears only the cached
        /// object.
        /// </summary>
        public User RecordedBy
        {
            get { return _recordedBy; }
            set
            {
                if (value != null && value.UserId != this._RecordedById)
                    RecordedById = value.UserId;
                _recordedBy = value;
                this.OnPropertyChanged("RecordedBy");
                this.OnPropertyChanged("RecordedById");
            }
        }

        private User _physician;
        /// <summary>
        /// Keeps PhysicianId in step with a non-null User; assigning null clears only the cached
        /// object.
        /// </summary>
        public User Physician
        {
            get
            {
                return _physician;
            }
            set
            {
                if (value != null && value.UserId != this._PhysicianId)
                    PhysicianId = value.UserId;
                _physician = value;
                this.OnPropertyChanged("Physician");
                this.OnPropertyChanged("PhysicianId");
            }
        }

        private Bed _bed;
        /// <summary>
        /// Besides syncing BedId, this setter copies the bed's id and color into the schedule-item
        /// category, so a scheduler groups and colors exams by bed.
        /// </summary>
        public Bed Bed
        {
            get
            {
                return _bed;
            }
            set
            {
                if (value != null && value.BedId != _BedId)
                    BedId = value.BedId;
                _bed = value;
                this.OnPropertyChanged("Bed");
                this.OnPropertyChanged("BedId");

                // With no bed, the category id becomes null and the color Transparent. BedId keeps
                // its last value because the column is not nullable.
                if (this.Bed != null)
                {
                    this.ScheduleItemCategoryId = this.Bed.BedId;
                    this.ScheduleItemCategoryColor = this.Bed.ScheduleItemCategoryColor;
                }
                else
                {
                    this.ScheduleItemCategoryId = null;
                    this.ScheduleItemCategoryColor = System.Windows.Media.Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Recorded means a RecordedDate exists; RecordedById and the file paths play no part here.
        /// </summary>
        public bool IsRecorded
        {
            get { return RecordedDate.HasValue; }
        }

        /// <summary>
        /// Prefers the recorded date and falls back to the scheduled date. For example, an exam
        /// with both set returns the recorded one, and an exam with neither returns null.
        /// </summary>
        public DateTime? Timestamp
        {
            get
            {
                if (_RecordedDate.HasValue)
                    return _RecordedDate.Value;
                else if (_ScheduledDate.HasValue)
                    return _ScheduledDate.Value;
                return null;
            }
        }

        private User _createdBy;
        /// <summary>
        /// Same id-sync pattern as Physician, applied to the non-nullable CreatedById.
        /// </summary>
        public User CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                if (value != null && value.UserId != this.CreatedById)
                    CreatedById = value.UserId;
                _createdBy = value;
                OnPropertyChanged("CreatedBy");
                OnPropertyChanged("CreatedById");
            }
        }

        /// <summary>
        /// Nullable&lt;Guid&gt;.ToString returns an empty string when there is no value, which
        /// CopyFrom's Guid.TryParse rejects, so an unassigned exam copies as unassigned. The setter
        /// discards its input.
        /// </summary>
        string IExamInfo.AssignedTo
        {
            get { return this._AssignedToId.ToString(); }
            set { }
        }

        string IExamInfo.CreatedBy
        {
            get { return this.CreatedById.ToString(); }
            set { }
        }

        /// <summary>
        /// Null reads as 0.
        /// </summary>
        double IExamInfo.Duration
        {
            get { return this._Duration.GetValueOrDefault(0); }
            // A 0 is taken as "no value" and ignored. Any other value is truncated to a whole
            // number, so 12.9 stores 12. The write goes straight to the backing field, so no
            // change is reported to the context or to PropertyChanged listeners.
            set { if (value != 0.0) this._Duration = (long)value; }
        }

        double IExamInfo.OriginalDuration
        {
            get { return this._OriginalDuration.GetValueOrDefault(0); }
            set { if (value != 0) this._OriginalDuration = (long)value; }
        }

        /// <summary>
        /// Parses the stored text with double.TryParse, which uses the current culture. Null, empty
        /// or non-numeric text reads as 0.0.
        /// </summary>
        double IExamInfo.HoursSinceLastMeal
        {
            get
            {
                double result = 0.0;
                // TryParse leaves result at 0 on failure as well; the explicit return makes that
                // case visible.
                if (!double.TryParse(this._HoursSinceLastMeal, out result))
                    return 0.0;
                return result;
            }
            set { }
        }

        string IExamInfo.Physician
        {
            get { return this._PhysicianId.ToString(); }
            set { }
        }

        string IExamInfo.RecordedBy
        {
            get { return this._RecordedById.ToString(); }
            set { }
        }

        /// <summary>
        /// DateTime.MinValue stands for "not recorded" in both directions. The getter returns it
        /// for null, and the setter ignores it and writes the field without a change report.
        /// </summary>
        DateTime IExamInfo.RecordedDate
        {
            get { return this._RecordedDate.GetValueOrDefault(DateTime.MinValue); }
            set { if (value != DateTime.MinValue) this._RecordedDate = value; }
        }

        DateTime IExamInfo.ScheduledDate
        {
            get { return this._ScheduledDate.GetValueOrDefault(DateTime.MinValue); }
            set { if (value != DateTime.MinValue) this._ScheduledDate = value; }
        }

        string IExamInfo.Secretary
        {
            get { return this._SecretaryId.ToString(); }
            set { }
        }

        /// <summary>
        /// Copies every shared value from another exam through its setters, so change reporting and
        /// validation apply to each step. The optional fields are guarded, so a source missing a
        /// value leaves this exam's value in place. Those fields are user ids that fail to parse,
        /// dates at DateTime.MinValue, and an empty workarea id. Status flags are not copied; of
        /// the license flags, only HasSleepLicense is copied.
        /// </summary>
        public void CopyFrom(IExamInfo exam)
        {
            this.Archived = exam.Archived;
            this.ExamId = exam.ExamId;
            this.VisitId = exam.VisitId;
            this.Id = exam.Id;
            Guid id;
            // One id variable is reused for all five user ids; each TryParse overwrites it, and
            // each assignment is guarded by its own result.
            if (Guid.TryParse(exam.AssignedTo, out id))
                this.AssignedToId = id;
            this.BedId = exam.BedId;
            this.ExamTypeId = exam.ExamTypeId;
            this.WorkflowStateId = exam.WorkflowStateId;
            // MinValue is the IExamInfo marker for "no scheduled date", so such a source leaves
            // ScheduledDate untouched rather than clearing it.
            if (exam.ScheduledDate > DateTime.MinValue)
                this.ScheduledDate = exam.ScheduledDate;
            this.Path = exam.Path;
            if (Guid.TryParse(exam.CreatedBy, out id))
                this.CreatedById = id;
            if (Guid.TryParse(exam.RecordedBy, out id))
                this.RecordedById = id;
            // The UTC value is taken only together with the local recorded date, so the two stay a
            // pair.
            if (exam.RecordedDate > DateTime.MinValue)
            {
                this.RecordedDate = exam.RecordedDate;
                this.RecordedDateUTC = exam.RecordedDateUTC;
            }
            this.RecordingStopTime = exam.RecordingStopTime;
            // Both durations are always overwritten. A source with a null duration reads as 0
            // through IExamInfo and stores 0 here, not null, and a fractional source value is
            // truncated.
            this.Duration = (long)exam.Duration;
            this.OriginalDuration = (long)exam.OriginalDuration;
            if (Guid.TryParse(exam.Physician, out id))
                this.PhysicianId = id;
            this.Surgeon = exam.Surgeon;
            this.Anesthesiologist = exam.Anesthesiologist;
            this.Neurophysiologist = exam.Neurophysiologist;
            this.Notes = exam.Notes;
            this.Diagnosis = exam.Diagnosis;
            this.RequestedBy = exam.RequestedBy;
            if (Guid.TryParse(exam.Secretary, out id))
                this.SecretaryId = id;
            this.ClinicalReason = exam.ClinicalReason;
            // With an Exam source, the raw text is copied so non-numeric input survives. Any other
            // source gives a number that is written back as text, for example 0 becomes "0".
            Exam other = exam as Exam;
            if (other != null)
                this.HoursSinceLastMeal = other._HoursSinceLastMeal;
            else
                this.HoursSinceLastMeal = exam.HoursSinceLastMeal.ToString();
            this.PatientState = exam.PatientState;
            this.Medication = exam.Medication;
            this.HasVideo = exam.HasVideo;
            this.CreatedDate = exam.CreatedDate;
            this.ArchiveName = exam.ArchiveName;
            // An empty source workarea keeps the current one; otherwise WorkareaId writes
            // ArchiveLocationId.
            if (exam.WorkareaId != Guid.Empty)
                this.WorkareaId = exam.WorkareaId;
            // Goes through the ServerId setter, so a change made after verification info was
            // generated is logged.
            this.ServerId = exam.ServerId;
            this.LastUpdated = exam.LastUpdated;
            this.RecordedPath = exam.RecordedPath;
            this.NoFENVEZAData = exam.NoFENVEZAData;
            this.OnlineTransfer = exam.OnlineTransfer;
            this.ImportedDate = exam.ImportedDate;
            this.RecordingMode = exam.RecordingMode;
            this.IsDataGenertedFromFile = exam.IsDataGenertedFromFile;
            this.VerificationStatus = exam.VerificationStatus;
            // The mapped MonitoringUserGroupId takes the source's unmapped MonitoringGroupId when
            // set. Otherwise it takes the source Exam's own mapped column, and a non-Exam source
            // with no group yields null.
            this.MonitoringUserGroupId = exam.MonitoringGroupId ?? (other != null ? other.MonitoringUserGroupId : null);
            // Goes through the license-flag setter, so only the sleep bit of ExamLicenseStatus
            // changes.
            this.HasSleepLicense = exam.HasSleepLicense;
            this.VerificationFlags = exam.VerificationFlags;
        }

        #endregion

        #region Schedule Support

        /// <summary>
        /// An optional reference to a MonitoringUserGroup linked to the exam.
        /// if this groupId is set, all users in the group will be able to view and modify the exam
        /// </summary>
        private Guid? _monitoringGroupId;
        /// <summary>
        /// Unmapped value copied into MonitoringUserGroupId by CopyFrom; it notifies listeners
        /// only.
        /// </summary>
        public Guid? MonitoringGroupId
        {
            get { return _monitoringGroupId; }
            set
            {
                _monitoringGroupId = value;
                OnPropertyChanged("MonitoringGroupId");
            }
        }

        /// <summary>
        /// Gets or sets the day of the scheduled date property.
        /// </summary>
        /// <value>The day of the scheduled date.</value>
        public DateTime? ScheduledDateDate
        {
            // Returns the full scheduled value, time included; the date-only meaning lies in the
            // setter.
            get { return ScheduledDate != null ? (DateTime?)ScheduledDate.Value : null; }
            set
            {
                // Clearing the day clears the whole schedule, time of day included.
                if (value == null)
                {
                    this.ScheduledDate = null;
                    this.OnPropertyChanged("ScheduledDateDate");
                    return;
                }

                // With no current schedule, the time defaults to midnight.
                TimeSpan currentTime = new TimeSpan();

                if (this.ScheduledDate != null)
                    currentTime = ((DateTime)this.ScheduledDate).TimeOfDay;

                // Takes the day from value and keeps the current hours, minutes and seconds. For
                // example, a stored time of 14:30:00 stays 14:30:00 on the newly picked day.
                // Milliseconds are dropped.
                this.ScheduledDate = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, currentTime.Hours, currentTime.Minutes, currentTime.Seconds);
                this.OnPropertyChanged("ScheduledDateDate");
            }
        }

        /// <summary>
        /// Gets or sets the time of the scheduled date property.
        /// </summary>
        /// <value>The time of the scheduled date.</value>
        public DateTime? ScheduledDateTimeOfDay
        {
            // Same full value as ScheduledDateDate; the setter replaces only the time part.
            get { return ScheduledDate != null ? (DateTime?)ScheduledDate.Value : null; }
            set
            {
                // we need a valid schedulestart to set the self property
                if (value == null)
                {
                    if (this.ScheduledDate == null)
                        this.ScheduledDate = null;
                    this.OnPropertyChanged("ScheduledDateTimeOfDay");
                    return;
                }

                // A time alone cannot form a schedule, so without an existing date the value is
                // dropped and only a notification is raised.
                if (this.ScheduledDate == null)
                {
                    this.OnPropertyChanged("ScheduledDateTimeOfDay");
                    return;
                }

                // Keeps the stored day and takes hour, minute and second from value; value's own
                // date part and milliseconds are ignored.
                DateTime currentDate = ((DateTime)this.ScheduledDate).Date;

                this.ScheduledDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, value.Value.Hour, value.Value.Minute, value.Value.Second);
                this.OnPropertyChanged("ScheduledDateTimeOfDay");
            }
        }

        /// <summary>
        /// Gets or sets the scheduled time property.
        /// </summary>
        /// <value>The scheduled time.</value>
        public DateTime? ScheduleItemDateTime
        {
            // Pass-through to ScheduledDate for the schedule control.
            get { return ScheduledDate; }
            set
            {
                ScheduledDate = value;
                this.OnPropertyChanged("ScheduledItemDateTime");
            }
        }

        /// <summary>
        /// Plain auto-properties with no notification; the schedule display text is whatever the
        /// caller sets.
        /// </summary>
        public string ScheduleItemCaption { get; set; }

        public string ScheduleItemDescription { get; set; }

        private Guid? _scheduleItemCategoryId;
        /// <summary>
        /// Set from the Bed setter to the bed's id, so schedule items can be grouped by bed.
        /// </summary>
        public Guid? ScheduleItemCategoryId
        {
            get { return _scheduleItemCategoryId; }
            set
            {
                _scheduleItemCategoryId = value;
                OnPropertyChanged("ScheduleItemCategoryId");
            }
        }

        public string PatientFullName { get; set; }

        private System.Windows.Media.Color _categoryColor;
        /// <summary>
        /// Set from the Bed setter to the bed's color, and to Transparent when the bed is cleared.
        /// </summary>
        public System.Windows.Media.Color ScheduleItemCategoryColor
        {
            get { return _categoryColor; }
            set
            {
                _categoryColor = value;
                this.OnPropertyChanged("CategoryColor");
            }
        }

        /// <summary>
        /// The schedule item identity is the exam key, so two Exam objects with the same ExamId
        /// count as the same item.
        /// </summary>
        public Guid ScheduleItemId { get { return this.ExamId; } }

        private bool _isProcessed;
        /// <summary>
        /// Notifies listeners only on a real change.
        /// </summary>
        public bool IsProcessed
        {
            get { return _isProcessed; }
            set
            {
                if (value == _isProcessed)
                    return;
                _isProcessed = value;
                this.OnPropertyChanged("IsProcessed");
            }
        }

        /// <summary>
        /// The exam's own ExpectedDurationInSeconds takes priority. Otherwise the exam type's value
        /// is used, with null read as 0 seconds. The fallback reads ExamType, so a cached ExamType
        /// must be present whenever the exam has no expected duration of its own.
        /// </summary>
        public TimeSpan ScheduleItemExpectedDuration
        {
            get
            {
                if (this.ExpectedDurationInSeconds != null)
                    return TimeSpan.FromSeconds(ExpectedDurationInSeconds.Value);
                return TimeSpan.FromSeconds(this.ExamType.ExpectedDurationInSeconds ?? 0);
            }
        }

        public string ExpectedDurationText
        {
            // Formats as hours:minutes, with minutes rounded from the fractional hours. For
            // example, 5400 seconds gives TotalHours 1.5, which prints as "01:30", and 0 prints as
            // "00:00".
            get { return String.Format("{0:00}:{1:00}", (int)this.ScheduleItemExpectedDuration.TotalHours, (int)((this.ScheduleItemExpectedDuration.TotalHours - (int)this.ScheduleItemExpectedDuration.TotalHours) * 60 + 0.5)); }
            // Accepts "h:m" or "h". For example, "2:15" stores 8100 seconds and "3" stores 10800.
            // Text after a second colon is ignored.
            set
            {
                int hours = 0;
                int minutes = 0;
                try
                {
                    // Split keeps empty parts, so "1:" parses an empty minutes string and ends in
                    // the catch below. A string without a colon is read as whole hours.
                    if (value.Contains(":"))
                    {
                        String[] timeelements = value.Split(new char[] { ':' });
                        hours = Int32.Parse(timeelements[0]);
                        minutes = Int32.Parse(timeelements[1]);
                    }
                    else
                    {
                        hours = Int32.Parse(value);
                    }
                }
                catch
                {
                    //invalid value has been typed, so set expected duration to 0.
                    this.ExpectedDurationInSeconds = null;
                    this.OnPropertyChanged("ExpectedDurationText");
                    return;
                }
                // TimeSpan normalizes its parts, so "1:90" becomes 2h30m, or 9000 seconds;
                // negative numbers are accepted as well.
                TimeSpan newExpectedDuration = new TimeSpan(hours, minutes, 0);
                // An unchanged duration is not written, which keeps an inherited exam-type default
                // from being copied into the exam's own column.
                if (newExpectedDuration == ScheduleItemExpectedDuration)
                    return;
                this.ExpectedDurationInSeconds = (long)newExpectedDuration.TotalSeconds;
                this.OnPropertyChanged("ExpectedDurationText");
            }
        }
  
        #endregion Schedule Support

        #region IExtensionInfo Members

        private bool _isChecked;
        /// <summary>
        /// Selection state for lists; it notifies only on a real change.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Fixed type tag returned for every exam, taken from ExtensionInfoTypes.ExamInfo.
        /// </summary>
        public Guid InfoType { get { return ralvaTra.Patient.Extensions.ExtensionInfoTypes.ExamInfo; } }

        #endregion IExtensionInfo Members

        #region IScheduleItem Members

        /// <summary>
        /// Builds a new Command on every read from two delegates, one returning false and one doing
        /// nothing; assignments are discarded.
        /// </summary>
        public System.Windows.Input.ICommand CancelScheduleCommand
        {
            get
            {
                return new Command(() =>
                {
                    return false;
                }, () =>
                {
                    return;
                });
            }
            set { }
        }

        #endregion

        /// <summary>
        /// String form of ExamId.
        /// </summary>
        public string UniqueId
        {
            get { return ExamId.ToString(); }
        }

        #region Validation etc

        /// <summary>
        /// Joins the per-column messages of the eight validated text columns, each on its own line,
        /// in a fixed order. When every column is within its limit, the result is an empty string.
        /// </summary>
        public string Error
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Each check calls the indexer twice, once to test and once to append; both calls
                // compute the same message.
                if (this["Id"].Length > 0)
                {
                    sb.AppendLine(this["Id"]);
                }

                if (this["RequestedBy"].Length > 0)
                {
                    sb.AppendLine(this["RequestedBy"]);
                }

                if (this["Anesthesiologist"].Length > 0)
                {
                    sb.AppendLine(this["Anesthesiologist"]);
                }

                if (this["Surgeon"].Length > 0)
                {
                    sb.AppendLine(this["Surgeon"]);
                }

                if (this["ClinicalReason"].Length > 0)
                {
                    sb.AppendLine(this["ClinicalReason"]);
                }

                if (this["PatientState"].Length > 0)
                {
                    sb.AppendLine(this["PatientState"]);
                }

                if (this["HoursSinceLastMeal"].Length > 0)
                {
                    sb.AppendLine(this["HoursSinceLastMeal"]);
                }

                if (this["Notes"].Length > 0)
                {
                    sb.AppendLine(this["Notes"]);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// IDataErrorInfo entry point. Unknown column names, and columns within their limits,
        /// return an empty string rather than null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return this._GetErrorMessage(columnName);
            }
        }

        /// <summary>
        /// Checks only the named column, so at most one message is produced. A null text never
        /// fails, since only lengths above the limit count. For example, an Id of 51 characters
        /// gives "The exam id cannot exceed 50 characters" when untranslated text is selected.
        /// </summary>
        private string _GetErrorMessage(string columnName)
        {
            string result = String.Empty;
            string translatedString = String.Empty;

            // Id uses the 50-character cap below; the other branches follow the same test with
            // their own constant.
            if (columnName == "Id" && Id != null && Id.Length > _idMaxLength)
            {
                // TranslatedErrorMessages chooses between the localized resource string and the
                // built-in English text. Both are used as a format with the limit as argument {0}.
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamIdString;
                else
                    translatedString = "The exam id cannot exceed {0} characters";
                result = String.Format(translatedString, _idMaxLength);
            }
            else if (columnName == "RequestedBy" && RequestedBy != null && RequestedBy.Length > _requestedByMaxLength)
            {
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamReferredByString;
                else
                    translatedString = "The referring physician name cannot exceed {0} characters";
                result = String.Format(translatedString, _requestedByMaxLength);
            }
            else if (columnName == "Anesthesiologist" && Anesthesiologist != null && Anesthesiologist.Length > _anesthesiologistMaxLength)
            {
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamAnesthesiologistString;
                else
                    translatedString = "The anesthesiologist name cannot exceed {0} characters";
                result = String.Format(translatedString, _anesthesiologistMaxLength);
            }
            else if (columnName == "Surgeon" && Surgeon != null && Surgeon.Length > _surgeonMaxLength)
            {
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamSurgeonString;
                else
                    translatedString = "The surgeon name cannot exceed {0} characters";
                result = String.Format(translatedString, _surgeonMaxLength);
            }
            else if (columnName == "ClinicalReason" && ClinicalReason != null && ClinicalReason.Length > _clinicalReasonMaxLength)
            {
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamClinicalReasonString;
                else
                    translatedString = "The clinical reason text cannot exceed {0} characters";
                result = String.Format(translatedString, _clinicalReasonMaxLength);
            }
            else if (columnName == "PatientState" && PatientState != null && PatientState.Length > _patientStateMaxLength)
            {
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamPatientStateString;
                else
                    translatedString = "The patient state text cannot exceed {0:d0} characters";
                result = String.Format(translatedString, _patientStateMaxLength);
            }
            else if (columnName == "HoursSinceLastMeal" && HoursSinceLastMeal != null && HoursSinceLastMeal.Length > _hoursSinceLastMealMaxLength)
            {
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamHoursSinceLastMealString;
                else
                    translatedString = "The hours since last meal text cannot exceed {0} characters";
                result = String.Format(translatedString, _hoursSinceLastMealMaxLength);
            }
            else if (columnName == "Notes" && Notes != null && Notes.Length > _notesMaxLength)
            {
                if (TranslatedErrorMessages)
                    translatedString = Localization.Strings.InvalidExamNotesString;
                else
                    translatedString = "The notes text cannot exceed {0:d0} characters";
                result = String.Format(translatedString, _notesMaxLength);
            }
            // String.Empty here tells the binding that the column is valid.
            return result;
        }

        /// <summary>
        /// Length caps used by _GetErrorMessage, counted in characters: 50 for the id, 64 for each
        /// person-name field, 128 for the clinical reason, 10000 for the patient state, 50 for
        /// hours since last meal and 100000 for notes.
        /// </summary>
        private const uint _idMaxLength = 50;

        private const uint _requestedByMaxLength = 64;

        private const uint _anesthesiologistMaxLength = 64;

        private const uint _surgeonMaxLength = 64;

        private const uint _clinicalReasonMaxLength = 128;

        private const uint _patientStateMaxLength = 10000;

        private const uint _hoursSinceLastMealMaxLength = 50;

        private const uint _notesMaxLength = 100000;        

        /// <summary>
        /// False by default, so validation messages use the built-in English text unless a caller
        /// opts in.
        /// </summary>
        public bool TranslatedErrorMessages { get; set; }

        #endregion Validation etc

        #region Modified - switching to workarea-aware code

        /// <summary>
        /// Non-null view of ArchiveLocationId: a null column reads as Guid.Empty.
        /// </summary>
        public Guid WorkareaId
        {
            get { return ArchiveLocationId.GetValueOrDefault(); }
            set
            {
                // Guid.Empty is written as null, so the foreign key never points at an empty id.
                if (value == Guid.Empty)
                    this.ArchiveLocationId = null;
                else
                    this.ArchiveLocationId = value;
            }
        }

        /// <summary>
        /// The active path of the workarea
        /// </summary>
        public string WorkareaPath
        {
            get
            {
                // Falls back to an empty string when the workarea reference is not loaded;
                // VideoDirectory below follows the same rule.
                if (this.Workarea != null)
                    return this.Workarea.ActivePath;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// The video directory of the workarea
        /// </summary>
        public string VideoDirectory
        {
            get
            {
                if (this.Workarea != null)
                    return this.Workarea.VideoDirectory;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// The parent workarea in the local or studynet network
        /// </summary>
        public Workarea Workarea
        {
            // Alias of the ArchiveLocation navigation property; it is null until the related
            // Workarea is loaded or attached.
            get
            {
                return this.ArchiveLocation;
            }
        }

        #endregion Modified - switching to workarea-aware code

        /// <summary>
        /// A null column reads as Pending. The setter always stores a value, so once the status has
        /// been set through this property it is never null again.
        /// </summary>
        public ExamDataVerificationStatus VerificationStatusEnum
        {
            get { return (!VerificationStatus.HasValue) ? ExamDataVerificationStatus.Pending : (ExamDataVerificationStatus)VerificationStatus.Value; }
            set { VerificationStatus = (int)value; }
        }

        /// <summary>
        /// A null column reads as None; setting through here always stores an integer.
        /// </summary>
        public ExamDataVerificationStatusFlags VerificationStatusFlags
        {
            get { return (!VerificationFlags.HasValue) ? ExamDataVerificationStatusFlags.None : (ExamDataVerificationStatusFlags)VerificationFlags.Value; }
            set { VerificationFlags = (int)value; }
        }

        /// <summary>
        /// Carried in the data contract and copied by CopyFrom, but not a mapped column.
        /// </summary>
        [DataMember]
        public bool? OnlineTransfer { get; set; }

        /// <summary>
        /// Data-contract member only; nothing in this class reads or changes it.
        /// </summary>
        [DataMember]
        public ExamArchiveStatuses ArchiveStatus { get; set; }

        /// <summary>
        /// Resolves the three nullable columns through GetCalculatedImportedDate.
        /// </summary>
        public DateTime CalculatedImportedDate
        {
            get { return GetCalculatedImportedDate(ImportedDate, CreatedDate, RecordedDate); }
        }

        /// <summary>
        /// An explicit imported date wins. Otherwise the result is Tools.Max of the created and
        /// recorded dates, each null taken as DateTime.MinValue, so with all three null it works
        /// out to DateTime.MinValue.
        /// </summary>
        public static DateTime GetCalculatedImportedDate(DateTime? importedDate, DateTime? createdDate, DateTime? recordedDate)
        {
            return importedDate.GetValueOrDefault(Tools.Max(createdDate.GetValueOrDefault(), recordedDate.GetValueOrDefault()));
        }

        /// <summary>
        /// EmitDefaultValue=false leaves a null value out of the serialized form, and
        /// IsRequired=false lets older payloads without it deserialize.
        /// </summary>
        [DataMember(EmitDefaultValue=false, IsRequired=false)]
        private DateTime? _fileLastModifiedOnServer;
        public DateTime FileLastModifiedOnServer
        {
            // A missing value reads as DateTime.MinValue; the setter always stores a value.
            get { return _fileLastModifiedOnServer.GetValueOrDefault(); }
            set { _fileLastModifiedOnServer = value; }
        }

        /// <summary>
        /// Plain auto-property with no notification.
        /// </summary>
        public string OfflinePath { get; set; }

        private OfflineAvailability _offlineAvailability;

        /// <summary>
        /// Also raises notifications for IsAvailableOffline and IsAvailableOfflineOutdated, so
        /// bindings that depend on availability refresh with it.
        /// </summary>
        public OfflineAvailability OfflineAvailability
        {
            get { return _offlineAvailability; }
            set { _offlineAvailability = value; OnPropertyChanged("OfflineAvailability"); OnPropertyChanged("IsAvailableOffline"); OnPropertyChanged("IsAvailableOfflineOutdated"); }
        }

        /// <summary>
        /// Reads the CanRemoteControl bit of ExamStatus. HasLicenseToRemote clears it when the
        /// remote license is removed.
        /// </summary>
        public bool CanRemoteControl
        {
            get { return (ExamStatus & ExamStatus.CanRemoteControl) == ExamStatus.CanRemoteControl; }
            set
            {
                if (value == true)
                    ExamStatus |= ExamStatus.CanRemoteControl;
                else
                    ExamStatus &= ~ExamStatus.CanRemoteControl;
            }
        }

        private bool _includeInMerge;

        /// <summary>
        /// Merge selection that refuses true for an exam being transferred, one marked not
        /// reviewable, or an archived one. Setting false is always accepted.
        /// </summary>
        public bool IncludeInMerge
        {
            get
            {
                return _includeInMerge;
            }
            set
            {
                if (value == true)
                {
                    // These are the same three conditions that leave _includeInMerge unchanged
                    // when true is requested.
                    if (this.IsTransferringToServer == true ||
                        this.CanReview == false ||
                        this.Archived == true)
                    {
                        // Still raises the notification on refusal, so a bound checkbox re-reads
                        // the value and falls back to unchecked.
                        OnPropertyChanged("IncludeInMerge");
                        return;
                    }
                }
                _includeInMerge = value;
                OnPropertyChanged("IncludeInMerge");
            }
        }

        /// <summary>
        /// Names of changed properties sent along with the data contract; null is omitted when
        /// serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string[] UpdatedProperties { get; set; }

        #region ITwoWaySyncable

        /// <summary>
        /// The sync identity is the exam key; the setter throws, so the id can only change through
        /// ExamId.
        /// </summary>
        Guid ISyncable.UniqueId
        {
            get
            {
                return ExamId;
            }
            set
            {
                // NotSupportedException for any assignment, whatever the value.
                throw new NotSupportedException();
            }
        }

        #endregion ITwoWaySyncable

        private bool _isDataGeneratedfromFile;

        /// <summary>
        /// Unmapped flag copied by CopyFrom; it notifies on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public bool IsDataGenertedFromFile
        {
            get { return _isDataGeneratedfromFile; }
            set 
            {
                _isDataGeneratedfromFile = value;
                OnPropertyChanged("IsDataGenertedFromFile");
            }
        }

        private ulong _counterAtStart;

        /// <summary>
        /// Unmapped value that notifies on every assignment; nothing in this class reads it.
        /// </summary>
        public ulong CounterAtStart
        {
            get { return _counterAtStart; }
            set 
            {
                _counterAtStart = value;
                OnPropertyChanged("CounterAtStart");
            }
        }

        /// <summary>
        /// Sets or clears only the HasLicenseToSleep bit; CopyFrom carries it across exams.
        /// </summary>
        public bool HasSleepLicense
        {
            get { return ExamLicenseStatus.HasFlag(ExamLicenseStatus.HasLicenseToSleep); }
            set
            {
                if (value == true)
                    ExamLicenseStatus = ExamLicenseStatusExtension.SetFlag(ExamLicenseStatus, ExamLicenseStatus.HasLicenseToSleep);
                else
                    ExamLicenseStatus = ExamLicenseStatusExtension.RemoveFlag(ExamLicenseStatus, ExamLicenseStatus.HasLicenseToSleep);
            }
        }

        /// <summary>
        /// Bit flags stored in the RecordingMode column and read by the two FENVEZA import
        /// properties.
        /// </summary>
        [Flags]
        public enum RecordingModes
        {
            None = 0,
            PC = 1,
            Amplifier = 2,
            /// <summary>
            /// Dual is PC plus Amplifier, value 3, which CanImportFENVEZAExist accepts.
            /// </summary>
            Dual = PC | Amplifier,
            IntermediaryValueAmb = 4,
            /// <summary>
            /// Ambulatory is 4 plus Amplifier, value 6. It has the Amplifier bit and lacks the PC
            /// bit, so CanImportFENVEZAEmpty reads it as true.
            /// </summary>
            Ambulatory = IntermediaryValueAmb | Amplifier,
        }
    }
}
