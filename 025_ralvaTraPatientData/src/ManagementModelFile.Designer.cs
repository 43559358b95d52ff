using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data {
    /// <summary>
    /// There are no comments for Model.WorkflowState in the schema.
    /// </summary>
    /// <KeyProperties>
    /// WorkflowStateId
    /// </KeyProperties>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="WorkflowState")]
    [Serializable()]
    public partial class WorkflowState : global::System.Data.Objects.DataClasses.EntityObject, IValidationInfo, IDataErrorInfo, ISyncable
    {
        #region Factory Method
        /// <summary>
        /// Create a new WorkflowState object.
        /// </summary>
        /// <param name="workflowStateId">Initial value of the WorkflowStateId property.</param>
        /// <param name="workflowStateName">Initial value of the WorkflowStateName property.</param>
        /// <param name="deleted">Initial value of the Deleted property.</param>
        public static WorkflowState CreateWorkflowState(global::System.Guid workflowStateId, global::System.String workflowStateName, global::System.Boolean deleted)
        {
            WorkflowState workflowState = new WorkflowState();
            workflowState.WorkflowStateId = workflowStateId;
            workflowState.WorkflowStateName = workflowStateName;
            workflowState.Deleted = deleted;
            return workflowState;
        }
        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    OnWorkflowStateIdChanging(value);
                    ReportPropertyChanging("WorkflowStateId");
                    _WorkflowStateId = StructuralObject.SetValidValue(value, "WorkflowStateId");
                    ReportPropertyChanged("WorkflowStateId");
                    OnWorkflowStateIdChanged();
                }
            }
        }
        private global::System.Guid _WorkflowStateId;
        partial void OnWorkflowStateIdChanging(global::System.Guid value);
        partial void OnWorkflowStateIdChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String WorkflowStateName
        {
            get
            {
                return _WorkflowStateName;
            }
            set
            {
                OnWorkflowStateNameChanging(value);
                ReportPropertyChanging("WorkflowStateName");
                _WorkflowStateName = StructuralObject.SetValidValue(value, false, "WorkflowStateName");
                ReportPropertyChanged("WorkflowStateName");
                OnWorkflowStateNameChanged();
            }
        }
        private global::System.String _WorkflowStateName;
        partial void OnWorkflowStateNameChanging(global::System.String value);
        partial void OnWorkflowStateNameChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Deleted
        {
            get
            {
                return _Deleted;
            }
            set
            {
                OnDeletedChanging(value);
                ReportPropertyChanging("Deleted");
                _Deleted = StructuralObject.SetValidValue(value, "Deleted");
                ReportPropertyChanged("Deleted");
                OnDeletedChanged();
            }
        }
        private global::System.Boolean _Deleted;
        partial void OnDeletedChanging(global::System.Boolean value);
        partial void OnDeletedChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastUpdated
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
        private global::System.Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        #endregion

        public override string ToString()
        {
            return WorkflowStateName;
        }

        [DataMember]
        public Guid ExamTypeId
        {
            get;
            set;
        }

        [DataMember]
        public Guid? PatientApplicationId { get; set; }

        [DataMember]
        public Guid? ReportTypeId { get; set; }

        [DataMember]
        public int WorkflowOrder { get; set; }

        #region Navigation Properties
        private global::ralvaTra.Patient.Data.ReportType _reportType;
        public ReportType ReportType
        {
            get
            {
                return _reportType;
            }
            set
            {
                if (!ReferenceEquals(_reportType, value))
                {
                    _reportType = value;

                    if ((_reportType == null) || (_reportType.ReportTypeId == Guid.Empty))
                    {
                        if (ReportTypeId != null)
                        {
                            ReportTypeId = null;
                            OnPropertyChanged("ReportTypeId");
                        }

                        OnPropertyChanged("ReportTypeName");
                        OnPropertyChanged("ReportType");
                    }

                    else
                    {
                        if (ReportTypeId != _reportType.ReportTypeId)
                        {
                            ReportTypeId = _reportType.ReportTypeId;
                        }

                        OnPropertyChanged("ReportType");
                        OnPropertyChanged("ReportTypeName");
                        OnPropertyChanged("ReportTypeId");
                    }
                }
            }
        }

        private PatientApplication _patientApp;
        public PatientApplication PatientApplication
        {
            get
            {
                return _patientApp;
            }
            set
            {
                if (!ReferenceEquals(_patientApp, value))
                {
                    _patientApp = value;

                    if ((_patientApp == null) || (_patientApp.ApplicationId == Guid.Empty))
                    {
                        if (PatientApplicationId != null)
                        {
                            PatientApplicationId = null;
                            OnPropertyChanged("PatientApplicationId");
                        }
                        OnPropertyChanged("PatientApplicationName");
                        OnPropertyChanged("PatientApplication");
                    }

                    else
                    {
                        if (PatientApplicationId != _patientApp.ApplicationId)
                        {
                            PatientApplicationId = _patientApp.ApplicationId;
                        }

                        OnPropertyChanged("PatientApplication");
                        OnPropertyChanged("PatientApplicationName");
                        OnPropertyChanged("PatientApplicationId");
                    }
                }
            }
        }

        public string ReportTypeName
        {
            get
            {
                if ((ReportTypeId == null) || (ReportTypeId == Guid.Empty))
                {
                    return "";
                }

                if (ReportType == null)
                {
                    return "";
                }

                return ReportType.Name;
            }
        }

        public string PatientApplicationName
        {
            get
            {
                if ((PatientApplicationId == null) || (PatientApplicationId == Guid.Empty))
                {
                    return "";
                }

                if (PatientApplication == null)
                {
                    return "";
                }

                return PatientApplication.Name;
            }
        }
        #endregion

        public bool CanModify
        {
            get
            {
                return !FixedWorkflowStates.IsFixed(WorkflowStateId);
            }
        }

        public string Error
        {
            get
            {
                return this["WorkflowStateName"];
            }
        }

        public string this[string columnName]
        {
            get
            {
                return _GetErrorMessage(columnName);
            }
        }

        private const uint _workflowStateNameMaxLength = 50;

        private string _GetErrorMessage(string columnName)
        {
            string errorMessage = String.Empty, format = String.Empty;

            if (columnName == "WorkflowStateName")    // name
            {
                if (WorkflowStateName == null || WorkflowStateName.Length == 0 || WorkflowStateName.Length > _workflowStateNameMaxLength)
                {
                    if (TranslatedErrorMessages == true)
                    {
                        format = StringLoader.LoadString("InvalidWorkflowStateNameString");    // 'The workflow state name must be specified and cannot exceed {0} characters'
                    }
                    else
                    {
                        format = "The workflow state name must be specified and cannot exceed 50 characters";
                    }
                    errorMessage = String.Format(format, _workflowStateNameMaxLength);
                }
            }

            return errorMessage;
        }

        public bool TranslatedErrorMessages
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            WorkflowState other = obj as WorkflowState;
            if (other == null || this.WorkflowStateId != other.UniqueId)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return _WorkflowStateId.GetHashCode();
        }

        public Guid UniqueId
        {
            get
            {
                return this.WorkflowStateId;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }



    #region Complex Types
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="FindAuditTrailsEx_Result")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class FindAuditTrailsEx_Result : ComplexObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new FindAuditTrailsEx_Result object.
        /// </summary>
        /// <param name="date">Initial value of the Date property.</param>
        /// <param name="auditTrailTypeName">Initial value of the AuditTrailTypeName property.</param>
        /// <param name="auditActionName">Initial value of the AuditActionName property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        public static FindAuditTrailsEx_Result CreateFindAuditTrailsEx_Result(global::System.DateTime date, global::System.String auditTrailTypeName, global::System.String auditActionName, global::System.String description)
        {
            FindAuditTrailsEx_Result findAuditTrailsEx_Result = new FindAuditTrailsEx_Result();
            findAuditTrailsEx_Result.Date = date;
            findAuditTrailsEx_Result.AuditTrailTypeName = auditTrailTypeName;
            findAuditTrailsEx_Result.AuditActionName = auditActionName;
            findAuditTrailsEx_Result.Description = description;
            return findAuditTrailsEx_Result;
        }
        #endregion
        #region Simple Properties
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SiteName
        {
            get
            {
                return _SiteName;
            }
            set
            {
                OnSiteNameChanging(value);
                ReportPropertyChanging("SiteName");
                _SiteName = StructuralObject.SetValidValue(value, true, "SiteName");
                ReportPropertyChanged("SiteName");
                OnSiteNameChanged();
            }
        }
        private global::System.String _SiteName;
        partial void OnSiteNameChanging(global::System.String value);
        partial void OnSiteNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                OnUserNameChanging(value);
                ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, true, "UserName");
                ReportPropertyChanged("UserName");
                OnUserNameChanged();
            }
        }
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                OnDateChanging(value);
                ReportPropertyChanging("Date");
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
                OnDateChanged();
            }
        }
        private global::System.DateTime _Date;
        partial void OnDateChanging(global::System.DateTime value);
        partial void OnDateChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AuditTrailTypeName
        {
            get
            {
                return _AuditTrailTypeName;
            }
            set
            {
                OnAuditTrailTypeNameChanging(value);
                ReportPropertyChanging("AuditTrailTypeName");
                _AuditTrailTypeName = StructuralObject.SetValidValue(value, false, "AuditTrailTypeName");
                ReportPropertyChanged("AuditTrailTypeName");
                OnAuditTrailTypeNameChanged();
            }
        }
        private global::System.String _AuditTrailTypeName;
        partial void OnAuditTrailTypeNameChanging(global::System.String value);
        partial void OnAuditTrailTypeNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AuditActionName
        {
            get
            {
                return _AuditActionName;
            }
            set
            {
                OnAuditActionNameChanging(value);
                ReportPropertyChanging("AuditActionName");
                _AuditActionName = StructuralObject.SetValidValue(value, false, "AuditActionName");
                ReportPropertyChanged("AuditActionName");
                OnAuditActionNameChanged();
            }
        }
        private global::System.String _AuditActionName;
        partial void OnAuditActionNameChanging(global::System.String value);
        partial void OnAuditActionNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PId
        {
            get
            {
                return _PId;
            }
            set
            {
                OnPIdChanging(value);
                ReportPropertyChanging("PId");
                _PId = StructuralObject.SetValidValue(value, true, "PId");
                ReportPropertyChanged("PId");
                OnPIdChanged();
            }
        }
        private global::System.String _PId;
        partial void OnPIdChanging(global::System.String value);
        partial void OnPIdChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String EId
        {
            get
            {
                return _EId;
            }
            set
            {
                OnEIdChanging(value);
                ReportPropertyChanging("EId");
                _EId = StructuralObject.SetValidValue(value, true, "EId");
                ReportPropertyChanged("EId");
                OnEIdChanged();
            }
        }
        private global::System.String _EId;
        partial void OnEIdChanging(global::System.String value);
        partial void OnEIdChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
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
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();
        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="FindExamsForArchiveOverdue_Result")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class FindExamsForArchiveOverdue_Result : ComplexObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new FindExamsForArchiveOverdue_Result object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="workflowStateId">Initial value of the WorkflowStateId property.</param>
        /// <param name="workflowStateName">Initial value of the WorkflowStateName property.</param>
        public static FindExamsForArchiveOverdue_Result CreateFindExamsForArchiveOverdue_Result(global::System.Guid examId, global::System.Guid workflowStateId, global::System.String workflowStateName)
        {
            FindExamsForArchiveOverdue_Result findExamsForArchiveOverdue_Result = new FindExamsForArchiveOverdue_Result();
            findExamsForArchiveOverdue_Result.ExamId = examId;
            findExamsForArchiveOverdue_Result.WorkflowStateId = workflowStateId;
            findExamsForArchiveOverdue_Result.WorkflowStateName = workflowStateName;
            return findExamsForArchiveOverdue_Result;
        }
        #endregion
        #region Simple Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PId
        {
            get
            {
                return _PId;
            }
            set
            {
                OnPIdChanging(value);
                ReportPropertyChanging("PId");
                _PId = StructuralObject.SetValidValue(value, true, "PId");
                ReportPropertyChanged("PId");
                OnPIdChanged();
            }
        }
        private global::System.String _PId;
        partial void OnPIdChanging(global::System.String value);
        partial void OnPIdChanged();
        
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
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> RecordedDate
        {
            get
            {
                return _RecordedDate;
            }
            set
            {
                OnRecordedDateChanging(value);
                ReportPropertyChanging("RecordedDate");
                _RecordedDate = StructuralObject.SetValidValue(value, "RecordedDate");
                ReportPropertyChanged("RecordedDate");
                OnRecordedDateChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _RecordedDate;
        partial void OnRecordedDateChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnRecordedDateChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String EId
        {
            get
            {
                return _EId;
            }
            set
            {
                OnEIdChanging(value);
                ReportPropertyChanging("EId");
                _EId = StructuralObject.SetValidValue(value, true, "EId");
                ReportPropertyChanged("EId");
                OnEIdChanged();
            }
        }
        private global::System.String _EId;
        partial void OnEIdChanging(global::System.String value);
        partial void OnEIdChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String AssignedTo
        {
            get
            {
                return _AssignedTo;
            }
            set
            {
                OnAssignedToChanging(value);
                ReportPropertyChanging("AssignedTo");
                _AssignedTo = StructuralObject.SetValidValue(value, true, "AssignedTo");
                ReportPropertyChanged("AssignedTo");
                OnAssignedToChanged();
            }
        }
        private global::System.String _AssignedTo;
        partial void OnAssignedToChanging(global::System.String value);
        partial void OnAssignedToChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkflowStateId
        {
            get
            {
                return _WorkflowStateId;
            }
            set
            {
                OnWorkflowStateIdChanging(value);
                ReportPropertyChanging("WorkflowStateId");
                _WorkflowStateId = StructuralObject.SetValidValue(value, "WorkflowStateId");
                ReportPropertyChanged("WorkflowStateId");
                OnWorkflowStateIdChanged();
            }
        }
        private global::System.Guid _WorkflowStateId;
        partial void OnWorkflowStateIdChanging(global::System.Guid value);
        partial void OnWorkflowStateIdChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String WorkflowStateName
        {
            get
            {
                return _WorkflowStateName;
            }
            set
            {
                OnWorkflowStateNameChanging(value);
                ReportPropertyChanging("WorkflowStateName");
                _WorkflowStateName = StructuralObject.SetValidValue(value, false, "WorkflowStateName");
                ReportPropertyChanged("WorkflowStateName");
                OnWorkflowStateNameChanged();
            }
        }
        private global::System.String _WorkflowStateName;
        partial void OnWorkflowStateNameChanging(global::System.String value);
        partial void OnWorkflowStateNameChanged();
        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="FindExamsForBulkOperation_Result")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class FindExamsForBulkOperation_Result : ComplexObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new FindExamsForBulkOperation_Result object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="workflowStateId">Initial value of the WorkflowStateId property.</param>
        /// <param name="workflowStateName">Initial value of the WorkflowStateName property.</param>
        public static FindExamsForBulkOperation_Result CreateFindExamsForBulkOperation_Result(global::System.Guid examId, global::System.Guid workflowStateId, global::System.String workflowStateName)
        {
            FindExamsForBulkOperation_Result findExamsForBulkOperation_Result = new FindExamsForBulkOperation_Result();
            findExamsForBulkOperation_Result.ExamId = examId;
            findExamsForBulkOperation_Result.WorkflowStateId = workflowStateId;
            findExamsForBulkOperation_Result.WorkflowStateName = workflowStateName;
            return findExamsForBulkOperation_Result;
        }
        #endregion
        #region Simple Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PId
        {
            get
            {
                return _PId;
            }
            set
            {
                OnPIdChanging(value);
                ReportPropertyChanging("PId");
                _PId = StructuralObject.SetValidValue(value, true, "PId");
                ReportPropertyChanged("PId");
                OnPIdChanged();
            }
        }
        private global::System.String _PId;
        partial void OnPIdChanging(global::System.String value);
        partial void OnPIdChanged();
        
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
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> RecordedDate
        {
            get
            {
                return _RecordedDate;
            }
            set
            {
                OnRecordedDateChanging(value);
                ReportPropertyChanging("RecordedDate");
                _RecordedDate = StructuralObject.SetValidValue(value, "RecordedDate");
                ReportPropertyChanged("RecordedDate");
                OnRecordedDateChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _RecordedDate;
        partial void OnRecordedDateChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnRecordedDateChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> CreatedDate
        {
            get
            {
                return _CreatedDate;
            }
            set
            {
                OnCreatedDateChanging(value);
                ReportPropertyChanging("CreatedDate");
                _CreatedDate = StructuralObject.SetValidValue(value, "CreatedDate");
                ReportPropertyChanged("CreatedDate");
                OnCreatedDateChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _CreatedDate;
        partial void OnCreatedDateChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnCreatedDateChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String EId
        {
            get
            {
                return _EId;
            }
            set
            {
                OnEIdChanging(value);
                ReportPropertyChanging("EId");
                _EId = StructuralObject.SetValidValue(value, true, "EId");
                ReportPropertyChanged("EId");
                OnEIdChanged();
            }
        }
        private global::System.String _EId;
        partial void OnEIdChanging(global::System.String value);
        partial void OnEIdChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String AssignedTo
        {
            get
            {
                return _AssignedTo;
            }
            set
            {
                OnAssignedToChanging(value);
                ReportPropertyChanging("AssignedTo");
                _AssignedTo = StructuralObject.SetValidValue(value, true, "AssignedTo");
                ReportPropertyChanged("AssignedTo");
                OnAssignedToChanged();
            }
        }
        private global::System.String _AssignedTo;
        partial void OnAssignedToChanging(global::System.String value);
        partial void OnAssignedToChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkflowStateId
        {
            get
            {
                return _WorkflowStateId;
            }
            set
            {
                OnWorkflowStateIdChanging(value);
                ReportPropertyChanging("WorkflowStateId");
                _WorkflowStateId = StructuralObject.SetValidValue(value, "WorkflowStateId");
                ReportPropertyChanged("WorkflowStateId");
                OnWorkflowStateIdChanged();
            }
        }
        private global::System.Guid _WorkflowStateId;
        partial void OnWorkflowStateIdChanging(global::System.Guid value);
        partial void OnWorkflowStateIdChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String WorkflowStateName
        {
            get
            {
                return _WorkflowStateName;
            }
            set
            {
                OnWorkflowStateNameChanging(value);
                ReportPropertyChanging("WorkflowStateName");
                _WorkflowStateName = StructuralObject.SetValidValue(value, false, "WorkflowStateName");
                ReportPropertyChanged("WorkflowStateName");
                OnWorkflowStateNameChanged();
            }
        }
        private global::System.String _WorkflowStateName;
        partial void OnWorkflowStateNameChanging(global::System.String value);
        partial void OnWorkflowStateNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SiteName
        {
            get
            {
                return _SiteName;
            }
            set
            {
                OnSiteNameChanging(value);
                ReportPropertyChanging("SiteName");
                _SiteName = StructuralObject.SetValidValue(value, true, "SiteName");
                ReportPropertyChanged("SiteName");
                OnSiteNameChanged();
            }
        }
        private global::System.String _SiteName;
        partial void OnSiteNameChanging(global::System.String value);
        partial void OnSiteNameChanged();
        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="GetMonitoringExamsForUser_Result")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class GetMonitoringExamsForUser_Result : ComplexObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new GetMonitoringExamsForUser_Result object.
        /// </summary>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="bedName">Initial value of the BedName property.</param>
        /// <param name="maxInspectionInterval">Initial value of the MaxInspectionInterval property.</param>
        /// <param name="monitoringDataType">Initial value of the MonitoringDataType property.</param>
        public static GetMonitoringExamsForUser_Result CreateGetMonitoringExamsForUser_Result(global::System.Guid examId, global::System.String bedName, global::System.Int32 maxInspectionInterval, global::System.Int32 monitoringDataType)
        {
            GetMonitoringExamsForUser_Result getMonitoringExamsForUser_Result = new GetMonitoringExamsForUser_Result();
            getMonitoringExamsForUser_Result.ExamId = examId;
            getMonitoringExamsForUser_Result.BedName = bedName;
            getMonitoringExamsForUser_Result.MaxInspectionInterval = maxInspectionInterval;
            getMonitoringExamsForUser_Result.MonitoringDataType = monitoringDataType;
            return getMonitoringExamsForUser_Result;
        }
        #endregion
        #region Simple Properties
        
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
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Id
        {
            get
            {
                return _Id;
            }
            set
            {
                OnIdChanging(value);
                ReportPropertyChanging("Id");
                _Id = StructuralObject.SetValidValue(value, true, "Id");
                ReportPropertyChanged("Id");
                OnIdChanged();
            }
        }
        private global::System.String _Id;
        partial void OnIdChanging(global::System.String value);
        partial void OnIdChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String FirstName
        {
            get
            {
                return _FirstName;
            }
            set
            {
                OnFirstNameChanging(value);
                ReportPropertyChanging("FirstName");
                _FirstName = StructuralObject.SetValidValue(value, true, "FirstName");
                ReportPropertyChanged("FirstName");
                OnFirstNameChanged();
            }
        }
        private global::System.String _FirstName;
        partial void OnFirstNameChanging(global::System.String value);
        partial void OnFirstNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String LastName
        {
            get
            {
                return _LastName;
            }
            set
            {
                OnLastNameChanging(value);
                ReportPropertyChanging("LastName");
                _LastName = StructuralObject.SetValidValue(value, true, "LastName");
                ReportPropertyChanged("LastName");
                OnLastNameChanged();
            }
        }
        private global::System.String _LastName;
        partial void OnLastNameChanging(global::System.String value);
        partial void OnLastNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> DateOfBirth
        {
            get
            {
                return _DateOfBirth;
            }
            set
            {
                OnDateOfBirthChanging(value);
                ReportPropertyChanging("DateOfBirth");
                _DateOfBirth = StructuralObject.SetValidValue(value, "DateOfBirth");
                ReportPropertyChanged("DateOfBirth");
                OnDateOfBirthChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _DateOfBirth;
        partial void OnDateOfBirthChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnDateOfBirthChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String BedName
        {
            get
            {
                return _BedName;
            }
            set
            {
                OnBedNameChanging(value);
                ReportPropertyChanging("BedName");
                _BedName = StructuralObject.SetValidValue(value, false, "BedName");
                ReportPropertyChanged("BedName");
                OnBedNameChanged();
            }
        }
        private global::System.String _BedName;
        partial void OnBedNameChanging(global::System.String value);
        partial void OnBedNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastMonitoredTime
        {
            get
            {
                return _LastMonitoredTime;
            }
            set
            {
                OnLastMonitoredTimeChanging(value);
                ReportPropertyChanging("LastMonitoredTime");
                _LastMonitoredTime = StructuralObject.SetValidValue(value, "LastMonitoredTime");
                ReportPropertyChanged("LastMonitoredTime");
                OnLastMonitoredTimeChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _LastMonitoredTime;
        partial void OnLastMonitoredTimeChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnLastMonitoredTimeChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MaxInspectionInterval
        {
            get
            {
                return _MaxInspectionInterval;
            }
            set
            {
                OnMaxInspectionIntervalChanging(value);
                ReportPropertyChanging("MaxInspectionInterval");
                _MaxInspectionInterval = StructuralObject.SetValidValue(value, "MaxInspectionInterval");
                ReportPropertyChanged("MaxInspectionInterval");
                OnMaxInspectionIntervalChanged();
            }
        }
        private global::System.Int32 _MaxInspectionInterval;
        partial void OnMaxInspectionIntervalChanging(global::System.Int32 value);
        partial void OnMaxInspectionIntervalChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MonitoringDataType
        {
            get
            {
                return _MonitoringDataType;
            }
            set
            {
                OnMonitoringDataTypeChanging(value);
                ReportPropertyChanging("MonitoringDataType");
                _MonitoringDataType = StructuralObject.SetValidValue(value, "MonitoringDataType");
                ReportPropertyChanged("MonitoringDataType");
                OnMonitoringDataTypeChanged();
            }
        }
        private global::System.Int32 _MonitoringDataType;
        partial void OnMonitoringDataTypeChanging(global::System.Int32 value);
        partial void OnMonitoringDataTypeChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MonitoringLogRecordsCount
        {
            get
            {
                return _MonitoringLogRecordsCount;
            }
            set
            {
                OnMonitoringLogRecordsCountChanging(value);
                ReportPropertyChanging("MonitoringLogRecordsCount");
                _MonitoringLogRecordsCount = StructuralObject.SetValidValue(value, "MonitoringLogRecordsCount");
                ReportPropertyChanged("MonitoringLogRecordsCount");
                OnMonitoringLogRecordsCountChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MonitoringLogRecordsCount;
        partial void OnMonitoringLogRecordsCountChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMonitoringLogRecordsCountChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> RecordedDateUTC
        {
            get
            {
                return _RecordedDateUTC;
            }
            set
            {
                OnRecordedDateUTCChanging(value);
                ReportPropertyChanging("RecordedDateUTC");
                _RecordedDateUTC = StructuralObject.SetValidValue(value, "RecordedDateUTC");
                ReportPropertyChanged("RecordedDateUTC");
                OnRecordedDateUTCChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _RecordedDateUTC;
        partial void OnRecordedDateUTCChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnRecordedDateUTCChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SetupTechnicianName
        {
            get
            {
                return _SetupTechnicianName;
            }
            set
            {
                OnSetupTechnicianNameChanging(value);
                ReportPropertyChanging("SetupTechnicianName");
                _SetupTechnicianName = StructuralObject.SetValidValue(value, true, "SetupTechnicianName");
                ReportPropertyChanged("SetupTechnicianName");
                OnSetupTechnicianNameChanged();
            }
        }
        private global::System.String _SetupTechnicianName;
        partial void OnSetupTechnicianNameChanging(global::System.String value);
        partial void OnSetupTechnicianNameChanged();
        #endregion

    }

    #endregion

}
