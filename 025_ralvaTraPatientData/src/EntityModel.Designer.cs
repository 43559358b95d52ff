namespace ralvaTra.Patient.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExamWorkflowMovement")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class ExamWorkflowMovement : EntityObject, ISyncable
    {
        /// <summary>
        /// Create a new ExamWorkflowMovement object.
        /// </summary>
        /// <param name="examWorkflowMovementId">Initial value of the ExamWorkflowMovementId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="newWorkflowStateId">Initial value of the NewWorkflowStateId property.</param>
        /// <param name="changeDate">Initial value of the ChangeDate property.</param>
        /// <param name="workflowDirectionId">Initial value of the WorkflowDirectionId property.</param>
        public static ExamWorkflowMovement CreateExamWorkflowMovement(global::System.Guid examWorkflowMovementId, global::System.Guid userId, global::System.Guid examId, global::System.Guid newWorkflowStateId, global::System.DateTime changeDate, int workflowDirectionId)
        {
            ExamWorkflowMovement examWorkflowMovement = new ExamWorkflowMovement();
            examWorkflowMovement.ExamWorkflowMovementId = examWorkflowMovementId;
            examWorkflowMovement.UserId = userId;
            examWorkflowMovement.ExamId = examId;
            examWorkflowMovement.NewWorkflowStateId = newWorkflowStateId;
            examWorkflowMovement.ChangeDate = changeDate;
            examWorkflowMovement.WorkflowDirectionId = workflowDirectionId;
            return examWorkflowMovement;
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamWorkflowMovementId
        {
            get
            {
                return _ExamWorkflowMovementId;
            }
            set
            {
                if (_ExamWorkflowMovementId != value)
                {
                    OnExamWorkflowMovementIdChanging(value);
                    ReportPropertyChanging("ExamWorkflowMovementId");
                    _ExamWorkflowMovementId = StructuralObject.SetValidValue(value, "ExamWorkflowMovementId");
                    ReportPropertyChanged("ExamWorkflowMovementId");
                    OnExamWorkflowMovementIdChanged();
                }
            }
        }
        private global::System.Guid _ExamWorkflowMovementId;
        partial void OnExamWorkflowMovementIdChanging(global::System.Guid value);
        partial void OnExamWorkflowMovementIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                OnUserIdChanging(value);
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
                OnUserIdChanged();
            }
        }
        private global::System.Guid _UserId;
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                OnExamIdChanging(value);
                ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
                OnExamIdChanged();
            }
        }
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid NewWorkflowStateId
        {
            get
            {
                return _NewWorkflowStateId;
            }
            set
            {
                OnNewWorkflowStateIdChanging(value);
                ReportPropertyChanging("NewWorkflowStateId");
                _NewWorkflowStateId = StructuralObject.SetValidValue(value, "NewWorkflowStateId");
                ReportPropertyChanged("NewWorkflowStateId");
                OnNewWorkflowStateIdChanged();
            }
        }
        private global::System.Guid _NewWorkflowStateId;
        partial void OnNewWorkflowStateIdChanging(global::System.Guid value);
        partial void OnNewWorkflowStateIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> OldWorkflowStateId
        {
            get
            {
                return _OldWorkflowStateId;
            }
            set
            {
                OnOldWorkflowStateIdChanging(value);
                ReportPropertyChanging("OldWorkflowStateId");
                _OldWorkflowStateId = StructuralObject.SetValidValue(value, "OldWorkflowStateId");
                ReportPropertyChanged("OldWorkflowStateId");
                OnOldWorkflowStateIdChanged();
            }
        }
        private Nullable<global::System.Guid> _OldWorkflowStateId;
        partial void OnOldWorkflowStateIdChanging(Nullable<global::System.Guid> value);
        partial void OnOldWorkflowStateIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime ChangeDate
        {
            get
            {
                return _ChangeDate;
            }
            set
            {
                OnChangeDateChanging(value);
                ReportPropertyChanging("ChangeDate");
                _ChangeDate = StructuralObject.SetValidValue(value, "ChangeDate");
                ReportPropertyChanged("ChangeDate");
                OnChangeDateChanged();
            }
        }
        private global::System.DateTime _ChangeDate;
        partial void OnChangeDateChanging(global::System.DateTime value);
        partial void OnChangeDateChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int WorkflowDirectionId
        {
            get
            {
                return _WorkflowDirectionId;
            }
            set
            {
                OnWorkflowDirectionIdChanging(value);
                ReportPropertyChanging("WorkflowDirectionId");
                _WorkflowDirectionId = StructuralObject.SetValidValue(value, "WorkflowDirectionId");
                ReportPropertyChanged("WorkflowDirectionId");
                OnWorkflowDirectionIdChanged();
            }
        }
        private int _WorkflowDirectionId;
        partial void OnWorkflowDirectionIdChanging(int value);
        partial void OnWorkflowDirectionIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public Nullable<global::System.DateTime> LastUpdated { get; set; }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public WorkflowState NewWorkflowState { get; set; }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public WorkflowState OldWorkflowState { get; set; }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public global::System.Guid UniqueId
        {
            get
            {
                return ExamWorkflowMovementId;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public global::System.DateTime ChangeDateLocal
        {
            get {
                return TimeZoneInfo.ConvertTimeFromUtc(ChangeDate, TimeZoneInfo.Local);
            }
        }

    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.SerializableAttribute()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Exclusion")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class Exclusion : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Exclusion object.
        /// </summary>
        /// <param name="exclusionId">Initial value of the ExclusionId property.</param>
        public static Exclusion CreateExclusion(global::System.Guid exclusionId)
        {
            Exclusion exclusion = new Exclusion();
            exclusion.ExclusionId = exclusionId;
            return exclusion;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExclusionId
        {
            get
            {
                return _ExclusionId;
            }
            set
            {
                if (_ExclusionId != value)
                {
                    OnExclusionIdChanging(value);
                    ReportPropertyChanging("ExclusionId");
                    _ExclusionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExclusionId");
                    ReportPropertyChanged("ExclusionId");
                    OnExclusionIdChanged();
                }
            }
        }
        private global::System.Guid _ExclusionId;
        partial void OnExclusionIdChanging(global::System.Guid value);
        partial void OnExclusionIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ExclusionShort
        {
            get
            {
                return _ExclusionShort;
            }
            set
            {
                OnExclusionShortChanging(value);
                ReportPropertyChanging("ExclusionShort");
                _ExclusionShort = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ExclusionShort");
                ReportPropertyChanged("ExclusionShort");
                OnExclusionShortChanged();
            }
        }
        private global::System.String _ExclusionShort;
        partial void OnExclusionShortChanging(global::System.String value);
        partial void OnExclusionShortChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ExclusionDescription
        {
            get
            {
                return _ExclusionDescription;
            }
            set
            {
                OnExclusionDescriptionChanging(value);
                ReportPropertyChanging("ExclusionDescription");
                _ExclusionDescription = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ExclusionDescription");
                ReportPropertyChanged("ExclusionDescription");
                OnExclusionDescriptionChanged();
            }
        }
        private global::System.String _ExclusionDescription;
        partial void OnExclusionDescriptionChanging(global::System.String value);
        partial void OnExclusionDescriptionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "ExamPeriod2Exclusion", "ExamPeriod")]
        [DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<ExamPeriod> ExamPeriods
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ExamPeriod>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2Exclusion", "ExamPeriod");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ExamPeriod>("ralvaTra.Patient.Data.PatManModel.ExamPeriod2Exclusion", "ExamPeriod", value);
                }
            }
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.SerializableAttribute()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ExternalAlgorithm")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class ExternalAlgorithm : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new ExternalAlgorithm object.
        /// </summary>
        /// <param name="taskTypeId">Initial value of the TaskTypeId property.</param>
        /// <param name="algorithmName">Initial value of the AlgorithmName property.</param>
        /// <param name="algorithmHost">Initial value of the AlgorithmHost property.</param>
        public static ExternalAlgorithm CreateExternalAlgorithm(global::System.Guid taskTypeId, global::System.String algorithmName, global::System.String algorithmHost)
        {
            ExternalAlgorithm externalAlgorithm = new ExternalAlgorithm();
            externalAlgorithm.TaskTypeId = taskTypeId;
            externalAlgorithm.AlgorithmName = algorithmName;
            externalAlgorithm.AlgorithmHost = algorithmHost;
            return externalAlgorithm;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TaskTypeId
        {
            get
            {
                return _TaskTypeId;
            }
            set
            {
                if (_TaskTypeId != value)
                {
                    OnTaskTypeIdChanging(value);
                    ReportPropertyChanging("TaskTypeId");
                    _TaskTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TaskTypeId");
                    ReportPropertyChanged("TaskTypeId");
                    OnTaskTypeIdChanged();
                }
            }
        }
        private global::System.Guid _TaskTypeId;
        partial void OnTaskTypeIdChanging(global::System.Guid value);
        partial void OnTaskTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AlgorithmName
        {
            get
            {
                return _AlgorithmName;
            }
            set
            {
                OnAlgorithmNameChanging(value);
                ReportPropertyChanging("AlgorithmName");
                _AlgorithmName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AlgorithmName");
                ReportPropertyChanged("AlgorithmName");
                OnAlgorithmNameChanged();
            }
        }
        private global::System.String _AlgorithmName;
        partial void OnAlgorithmNameChanging(global::System.String value);
        partial void OnAlgorithmNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AlgorithmHost
        {
            get
            {
                return _AlgorithmHost;
            }
            set
            {
                OnAlgorithmHostChanging(value);
                ReportPropertyChanging("AlgorithmHost");
                _AlgorithmHost = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AlgorithmHost");
                ReportPropertyChanged("AlgorithmHost");
                OnAlgorithmHostChanged();
            }
        }
        private global::System.String _AlgorithmHost;
        partial void OnAlgorithmHostChanging(global::System.String value);
        partial void OnAlgorithmHostChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ExternalAlgorithm_TaskType", "TaskType")]
        [DataMemberAttribute()]
        public TaskType TaskType
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "TaskType").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "TaskType").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<TaskType> TaskTypeReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "TaskType");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "TaskType", value);
                }
            }
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="FileFormat")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class FileFormat : EntityObject, ISyncable
    {
        /// <summary>
        /// Create a new FileFormat object.
        /// </summary>
        /// <param name="fileFormatId">Initial value of the FileFormatId property.</param>
        /// <param name="fileExtension">Initial value of the FileExtension property.</param>
        /// <param name="canRead">Initial value of the CanRead property.</param>
        /// <param name="canWrite">Initial value of the CanWrite property.</param>
        public static FileFormat CreateFileFormat(global::System.Guid fileFormatId, global::System.String fileExtension, global::System.Boolean canRead, global::System.Boolean canWrite)
        {
            FileFormat fileFormat = new FileFormat();
            fileFormat.FileFormatId = fileFormatId;
            fileFormat.FileExtension = fileExtension;
            fileFormat.CanRead = canRead;
            fileFormat.CanWrite = canWrite;
            return fileFormat;
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid FileFormatId
        {
            get
            {
                return _FileFormatId;
            }
            set
            {
                if (_FileFormatId != value)
                {
                    OnFileFormatIdChanging(value);
                    ReportPropertyChanging("FileFormatId");
                    _FileFormatId = StructuralObject.SetValidValue(value, "FileFormatId");
                    ReportPropertyChanged("FileFormatId");
                    OnFileFormatIdChanged();
                }
            }
        }
        private global::System.Guid _FileFormatId;
        partial void OnFileFormatIdChanging(global::System.Guid value);
        partial void OnFileFormatIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String FileExtension
        {
            get
            {
                return _FileExtension;
            }
            set
            {
                OnFileExtensionChanging(value);
                ReportPropertyChanging("FileExtension");
                _FileExtension = StructuralObject.SetValidValue(value, false, "FileExtension");
                ReportPropertyChanged("FileExtension");
                OnFileExtensionChanged();
            }
        }
        private global::System.String _FileExtension;
        partial void OnFileExtensionChanging(global::System.String value);
        partial void OnFileExtensionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IDataAccessClassName
        {
            get
            {
                return _IDataAccessClassName;
            }
            set
            {
                OnIDataAccessClassNameChanging(value);
                ReportPropertyChanging("IDataAccessClassName");
                _IDataAccessClassName = StructuralObject.SetValidValue(value, true, "IDataAccessClassName");
                ReportPropertyChanged("IDataAccessClassName");
                OnIDataAccessClassNameChanged();
            }
        }
        private global::System.String _IDataAccessClassName;
        partial void OnIDataAccessClassNameChanging(global::System.String value);
        partial void OnIDataAccessClassNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IDataAccessAssemblyName
        {
            get
            {
                return _IDataAccessAssemblyName;
            }
            set
            {
                OnIDataAccessAssemblyNameChanging(value);
                ReportPropertyChanging("IDataAccessAssemblyName");
                _IDataAccessAssemblyName = StructuralObject.SetValidValue(value, true, "IDataAccessAssemblyName");
                ReportPropertyChanged("IDataAccessAssemblyName");
                OnIDataAccessAssemblyNameChanged();
            }
        }
        private global::System.String _IDataAccessAssemblyName;
        partial void OnIDataAccessAssemblyNameChanging(global::System.String value);
        partial void OnIDataAccessAssemblyNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IFileFormatClassName
        {
            get
            {
                return _IFileFormatClassName;
            }
            set
            {
                OnIFileFormatClassNameChanging(value);
                ReportPropertyChanging("IFileFormatClassName");
                _IFileFormatClassName = StructuralObject.SetValidValue(value, true, "IFileFormatClassName");
                ReportPropertyChanged("IFileFormatClassName");
                OnIFileFormatClassNameChanged();
            }
        }
        private global::System.String _IFileFormatClassName;
        partial void OnIFileFormatClassNameChanging(global::System.String value);
        partial void OnIFileFormatClassNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IFileFormatAssemblyName
        {
            get
            {
                return _IFileFormatAssemblyName;
            }
            set
            {
                OnIFileFormatAssemblyNameChanging(value);
                ReportPropertyChanging("IFileFormatAssemblyName");
                _IFileFormatAssemblyName = StructuralObject.SetValidValue(value, true, "IFileFormatAssemblyName");
                ReportPropertyChanged("IFileFormatAssemblyName");
                OnIFileFormatAssemblyNameChanged();
            }
        }
        private global::System.String _IFileFormatAssemblyName;
        partial void OnIFileFormatAssemblyNameChanging(global::System.String value);
        partial void OnIFileFormatAssemblyNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean CanRead
        {
            get
            {
                return _CanRead;
            }
            set
            {
                OnCanReadChanging(value);
                ReportPropertyChanging("CanRead");
                _CanRead = StructuralObject.SetValidValue(value, "CanRead");
                ReportPropertyChanged("CanRead");
                OnCanReadChanged();
            }
        }
        private global::System.Boolean _CanRead;
        partial void OnCanReadChanging(global::System.Boolean value);
        partial void OnCanReadChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean CanWrite
        {
            get
            {
                return _CanWrite;
            }
            set
            {
                OnCanWriteChanging(value);
                ReportPropertyChanging("CanWrite");
                _CanWrite = StructuralObject.SetValidValue(value, "CanWrite");
                ReportPropertyChanged("CanWrite");
                OnCanWriteChanged();
            }
        }
        private global::System.Boolean _CanWrite;
        partial void OnCanWriteChanging(global::System.Boolean value);
        partial void OnCanWriteChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, true, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        private void OnNameChanged()
        {
            OnPropertyChanged("NameWithExtension");
        }


        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.DateTime? LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                OnLastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                OnLastUpdatedChanged();
            }
        }
        private global::System.DateTime? _LastUpdated;
        partial void OnLastUpdatedChanging(global::System.DateTime? value);
        partial void OnLastUpdatedChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public string NameWithExtension
        {
            get
            {
                return String.Format("{0} ({1})", Name, FileExtension);
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public global::System.Guid UniqueId
        {
            get
            {
                return FileFormatId;
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="FolderAccess")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.SerializableAttribute()]
    public partial class FolderAccess : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new FolderAccess object.
        /// </summary>
        /// <param name="folderAccessId">Initial value of the FolderAccessId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="path">Initial value of the Path property.</param>
        /// <param name="fileSystemRights">Initial value of the FileSystemRights property.</param>
        /// <param name="dateGranted">Initial value of the DateGranted property.</param>
        public static FolderAccess CreateFolderAccess(global::System.Guid folderAccessId, global::System.Guid userId, global::System.Guid examId, global::System.String path, global::System.Int32 fileSystemRights, global::System.DateTime dateGranted)
        {
            FolderAccess folderAccess = new FolderAccess();
            folderAccess.FolderAccessId = folderAccessId;
            folderAccess.UserId = userId;
            folderAccess.ExamId = examId;
            folderAccess.Path = path;
            folderAccess.FileSystemRights = fileSystemRights;
            folderAccess.DateGranted = dateGranted;
            return folderAccess;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid FolderAccessId
        {
            get
            {
                return _FolderAccessId;
            }
            set
            {
                if (_FolderAccessId != value)
                {
                    OnFolderAccessIdChanging(value);
                    ReportPropertyChanging("FolderAccessId");
                    _FolderAccessId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FolderAccessId");
                    ReportPropertyChanged("FolderAccessId");
                    OnFolderAccessIdChanged();
                }
            }
        }
        private global::System.Guid _FolderAccessId;
        partial void OnFolderAccessIdChanging(global::System.Guid value);
        partial void OnFolderAccessIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                if (_UserId != value)
                {
                    OnUserIdChanging(value);
                    ReportPropertyChanging("UserId");
                    _UserId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserId");
                    ReportPropertyChanged("UserId");
                    OnUserIdChanged();
                }
            }
        }
        private global::System.Guid _UserId;
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    OnExamIdChanging(value);
                    ReportPropertyChanging("ExamId");
                    _ExamId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamId");
                    ReportPropertyChanged("ExamId");
                    OnExamIdChanged();
                }
            }
        }
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Path
        {
            get
            {
                return _Path;
            }
            set
            {
                if (_Path != value)
                {
                    OnPathChanging(value);
                    ReportPropertyChanging("Path");
                    _Path = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Path");
                    ReportPropertyChanged("Path");
                    OnPathChanged();
                }
            }
        }
        private global::System.String _Path;
        partial void OnPathChanging(global::System.String value);
        partial void OnPathChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 FileSystemRights
        {
            get
            {
                return _FileSystemRights;
            }
            set
            {
                if (_FileSystemRights != value)
                {
                    OnFileSystemRightsChanging(value);
                    ReportPropertyChanging("FileSystemRights");
                    _FileSystemRights = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FileSystemRights");
                    ReportPropertyChanged("FileSystemRights");
                    OnFileSystemRightsChanged();
                }
            }
        }
        private global::System.Int32 _FileSystemRights;
        partial void OnFileSystemRightsChanging(global::System.Int32 value);
        partial void OnFileSystemRightsChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime DateGranted
        {
            get
            {
                return _DateGranted;
            }
            set
            {
                if (_DateGranted != value)
                {
                    OnDateGrantedChanging(value);
                    ReportPropertyChanging("DateGranted");
                    _DateGranted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateGranted");
                    ReportPropertyChanged("DateGranted");
                    OnDateGrantedChanged();
                }
            }
        }
        private global::System.DateTime _DateGranted;
        partial void OnDateGrantedChanging(global::System.DateTime value);
        partial void OnDateGrantedChanged();
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.SerializableAttribute()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Impression")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class Impression : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new Impression object.
        /// </summary>
        /// <param name="impressionId">Initial value of the ImpressionId property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="level">Initial value of the Level property.</param>
        public static Impression CreateImpression(global::System.Guid impressionId, global::System.Guid examId, global::System.Int32 level)
        {
            Impression impression = new Impression();
            impression.ImpressionId = impressionId;
            impression.ExamId = examId;
            impression.Level = level;
            return impression;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ImpressionId
        {
            get
            {
                return _ImpressionId;
            }
            set
            {
                if (_ImpressionId != value)
                {
                    OnImpressionIdChanging(value);
                    ReportPropertyChanging("ImpressionId");
                    _ImpressionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ImpressionId");
                    ReportPropertyChanged("ImpressionId");
                    OnImpressionIdChanged();
                }
            }
        }
        private global::System.Guid _ImpressionId;
        partial void OnImpressionIdChanging(global::System.Guid value);
        partial void OnImpressionIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                OnExamIdChanging(value);
                ReportPropertyChanging("ExamId");
                _ExamId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
                OnExamIdChanged();
            }
        }
        private global::System.Guid _ExamId;
        partial void OnExamIdChanging(global::System.Guid value);
        partial void OnExamIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Level
        {
            get
            {
                return _Level;
            }
            set
            {
                OnLevelChanging(value);
                ReportPropertyChanging("Level");
                _Level = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Level");
                ReportPropertyChanged("Level");
                OnLevelChanged();
            }
        }
        private global::System.Int32 _Level;
        partial void OnLevelChanging(global::System.Int32 value);
        partial void OnLevelChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
    }
}
