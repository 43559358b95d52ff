using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Task")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Task : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Task object.
        /// </summary>
        /// <param name="taskId">Initial value of TaskId.</param>
        /// <param name="taskTypeId">Initial value of TaskTypeId.</param>
        /// <param name="initiatedByUserId">Initial value of InitiatedByUserId.</param>
        /// <param name="dateInitiated">Initial value of DateInitiated.</param>
        /// <param name="taskStatus">Initial value of TaskStatus.</param>
        /// <param name="priority">Initial value of Priority.</param>
        /// <param name="statusParameter">Initial value of StatusParameter.</param>
        public static Task CreateTask(global::System.Guid taskId, global::System.Guid taskTypeId, global::System.Guid initiatedByUserId, global::System.DateTime dateInitiated, global::System.Int32 taskStatus, global::System.Int32 priority, global::System.Int32 statusParameter)
        {
            Task Task = new Task();
            Task.TaskId = taskId;
            Task.TaskTypeId = taskTypeId;
            Task.InitiatedByUserId = initiatedByUserId;
            Task.DateInitiated = dateInitiated;
            Task.TaskStatus = taskStatus;
            Task.Priority = priority;
            Task.StatusParameter = statusParameter;
            return Task;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TaskId
        {
            get
            {
                return _TaskId;
            }
            set
            {
                if (_TaskId != value)
                {
                    OnTaskIdChanging(value);
                    ReportPropertyChanging("TaskId");
                    _TaskId = StructuralObject.SetValidValue(value, "TaskId");
                    ReportPropertyChanged("TaskId");
                    OnTaskIdChanged();
                }
            }
        }
        private global::System.Guid _TaskId;
        #region Changed Partial methods
    
        partial void OnTaskIdChanging(global::System.Guid value);
        partial void OnTaskIdChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TaskTypeId
        {
            get
            {
                return _TaskTypeId;
            }
            set
            {
                OnTaskTypeIdChanging(value);
                ReportPropertyChanging("TaskTypeId");
                _TaskTypeId = StructuralObject.SetValidValue(value, "TaskTypeId");
                ReportPropertyChanged("TaskTypeId");
                OnTaskTypeIdChanged();
            }
        }
        private global::System.Guid _TaskTypeId;
        #region Changed Partial methods
    
        partial void OnTaskTypeIdChanging(global::System.Guid value);
        partial void OnTaskTypeIdChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ExamId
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
        private Nullable<global::System.Guid> _ExamId;
        #region Changed Partial methods
    
        partial void OnExamIdChanging(Nullable<global::System.Guid> value);
        partial void OnExamIdChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid InitiatedByUserId
        {
            get
            {
                return _InitiatedByUserId;
            }
            set
            {
                OnInitiatedByUserIdChanging(value);
                ReportPropertyChanging("InitiatedByUserId");
                _InitiatedByUserId = StructuralObject.SetValidValue(value, "InitiatedByUserId");
                ReportPropertyChanged("InitiatedByUserId");
                OnInitiatedByUserIdChanged();
            }
        }
        private global::System.Guid _InitiatedByUserId;
        #region Changed Partial methods
    
        partial void OnInitiatedByUserIdChanging(global::System.Guid value);
        partial void OnInitiatedByUserIdChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String TaskParameters
        {
            get
            {
                return _TaskParameters;
            }
            set
            {
                OnTaskParametersChanging(value);
                ReportPropertyChanging("TaskParameters");
                _TaskParameters = StructuralObject.SetValidValue(value, true, "TaskParameters");
                ReportPropertyChanged("TaskParameters");
                OnTaskParametersChanged();
            }
        }
        private global::System.String _TaskParameters;
        #region Changed Partial methods
    
        partial void OnTaskParametersChanging(global::System.String value);
        partial void OnTaskParametersChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime DateInitiated
        {
            get
            {
                return _DateInitiated;
            }
            set
            {
                OnDateInitiatedChanging(value);
                ReportPropertyChanging("DateInitiated");
                _DateInitiated = StructuralObject.SetValidValue(value, "DateInitiated");
                ReportPropertyChanged("DateInitiated");
                OnDateInitiatedChanged();
            }
        }
        private global::System.DateTime _DateInitiated;
        #region Changed Partial methods
    
        partial void OnDateInitiatedChanging(global::System.DateTime value);
        partial void OnDateInitiatedChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> DateCompleted
        {
            get
            {
                return _DateCompleted;
            }
            set
            {
                OnDateCompletedChanging(value);
                ReportPropertyChanging("DateCompleted");
                _DateCompleted = StructuralObject.SetValidValue(value, "DateCompleted");
                ReportPropertyChanged("DateCompleted");
                OnDateCompletedChanged();
            }
        }
        private Nullable<global::System.DateTime> _DateCompleted;
        #region Changed Partial methods
    
        partial void OnDateCompletedChanging(Nullable<global::System.DateTime> value);
        partial void OnDateCompletedChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TaskStatus
        {
            get
            {
                return _TaskStatus;
            }
            set
            {
                OnTaskStatusChanging(value);
                ReportPropertyChanging("TaskStatus");
                _TaskStatus = StructuralObject.SetValidValue(value, "TaskStatus");
                ReportPropertyChanged("TaskStatus");
                OnTaskStatusChanged();
            }
        }
        private global::System.Int32 _TaskStatus;
        #region Changed Partial methods
    
        partial void OnTaskStatusChanging(global::System.Int32 value);
        partial void OnTaskStatusChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Priority
        {
            get
            {
                return _Priority;
            }
            set
            {
                OnPriorityChanging(value);
                ReportPropertyChanging("Priority");
                _Priority = StructuralObject.SetValidValue(value, "Priority");
                ReportPropertyChanged("Priority");
                OnPriorityChanged();
            }
        }
        private global::System.Int32 _Priority;
        #region Changed Partial methods
    
        partial void OnPriorityChanging(global::System.Int32 value);
        partial void OnPriorityChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 StatusParameter
        {
            get
            {
                return _StatusParameter;
            }
            set
            {
                OnStatusParameterChanging(value);
                ReportPropertyChanging("StatusParameter");
                _StatusParameter = StructuralObject.SetValidValue(value, "StatusParameter");
                ReportPropertyChanged("StatusParameter");
                OnStatusParameterChanged();
            }
        }
        private global::System.Int32 _StatusParameter;
        #region Changed Partial methods
    
        partial void OnStatusParameterChanging(global::System.Int32 value);
        partial void OnStatusParameterChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                OnErrorMessageChanging(value);
                ReportPropertyChanging("ErrorMessage");
                _ErrorMessage = StructuralObject.SetValidValue(value, true, "ErrorMessage");
                ReportPropertyChanged("ErrorMessage");
                OnErrorMessageChanged();
            }
        }
        private global::System.String _ErrorMessage;
        #region Changed Partial methods
    
        partial void OnErrorMessageChanging(global::System.String value);
        partial void OnErrorMessageChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> AccessCode
        {
            get
            {
                return _AccessCode;
            }
            set
            {
                OnAccessCodeChanging(value);
                ReportPropertyChanging("AccessCode");
                _AccessCode = StructuralObject.SetValidValue(value, "AccessCode");
                ReportPropertyChanged("AccessCode");
                OnAccessCodeChanged();
            }
        }
        private Nullable<global::System.Guid> _AccessCode;
        #region Changed Partial methods
    
        partial void OnAccessCodeChanging(Nullable<global::System.Guid> value);
        partial void OnAccessCodeChanged();

        #endregion

    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ResumeInfo
        {
            get
            {
                return _ResumeInfo;
            }
            set
            {
                OnResumeInfoChanging(value);
                ReportPropertyChanging("ResumeInfo");
                _ResumeInfo = StructuralObject.SetValidValue(value, true, "ResumeInfo");
                ReportPropertyChanged("ResumeInfo");
                OnResumeInfoChanged();
            }
        }
        private global::System.String _ResumeInfo;
        #region Changed Partial methods
    
        partial void OnResumeInfoChanging(global::System.String value);
        partial void OnResumeInfoChanged();

        #endregion

    
        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Task_Exam", "Exam")]
        public Exam Exam
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_Task_Exam", "Exam").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_Task_Exam", "Exam").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Exam> ExamReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_Task_Exam", "Exam");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Exam>("ralvaTra.Patient.Data.PatManModel.FK_Task_Exam", "Exam", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Task_User", "User")]
        public User User
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_Task_User", "User").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_Task_User", "User").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<User> UserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_Task_User", "User");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("ralvaTra.Patient.Data.PatManModel.FK_Task_User", "User", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Task_TaskType", "TaskType")]
        public TaskType TaskType
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_Task_TaskType", "TaskType").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_Task_TaskType", "TaskType").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<TaskType> TaskTypeReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_Task_TaskType", "TaskType");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TaskType>("ralvaTra.Patient.Data.PatManModel.FK_Task_TaskType", "TaskType", value);
                }
            }
        }

        #endregion
    }

    #endregion
    
}
