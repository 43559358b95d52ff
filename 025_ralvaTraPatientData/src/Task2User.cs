/*
 * Declares three Entity Framework EntityObject classes: a link row keyed by a task id and a user
 * id, a read model of task progress whose key spans nine members, and a task type record with a
 * reference to an ExternalAlgorithm. Each stored property keeps its value in a private field and
 * sends every assignment through the same sequence: a partial Changing hook,
 * ReportPropertyChanging, StructuralObject.SetValidValue, ReportPropertyChanged, then a partial
 * Changed hook. That sequence is what lets the object context see edits. Setters of key members
 * skip it when the new value equals the current one, while setters of non-key members always run
 * it. The static Create methods build detached instances through those same setters, so hooks and
 * validation already fire during construction.
 */
namespace ralvaTra.Patient.Data
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Task2User")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class Task2User : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new Task2User object.
        /// </summary>
        /// <param name="taskId">Initial value of the TaskId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="visible">Initial value of the Visible property.</param>
        /// <param name="updatePending">Initial value of the UpdatePending property.</param>
        public static Task2User CreateTask2User(global::System.Guid taskId, global::System.Guid userId, bool visible, bool updatePending)
        {
            // Assigns only the four non-nullable members, so ClientId starts null. Because the
            // values go through the setters, a default key argument is caught by the equality
            // guard: CreateTask2User(Guid.Empty, id, false, false) leaves _TaskId at its default
            // without calling OnTaskIdChanging. Visible and UpdatePending have no guard, so their
            // hooks always fire, even for false.
            Task2User task2User = new Task2User();
            task2User.TaskId = taskId;
            task2User.UserId = userId;
            task2User.Visible = visible;
            task2User.UpdatePending = updatePending;
            return task2User;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid TaskId
        {
            // TaskId is one half of a two-member key; UserId is the other. A row is identified by
            // the pair, so one task id may appear in several rows as long as each has a different
            // user id.
            get
            {
                return _TaskId;
            }
            set
            {
                // The equality check keeps a same-value assignment from reaching
                // ReportPropertyChanging. Entity Framework refuses key-member changes on an entity
                // it already tracks as persisted, so only a genuinely different value gets that
                // far.
                if (_TaskId != value)
                {
                    // Order matters. The Changing hook sees the old field and the proposed value.
                    // ReportPropertyChanging lets the tracker record the original before the field
                    // is overwritten. The Changed hook runs last, so it observes the stored value.
                    OnTaskIdChanging(value);
                    ReportPropertyChanging("TaskId");
                    // A Guid cannot be null, so SetValidValue has nothing to reject here; it
                    // returns the value, which is then stored.
                    _TaskId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TaskId");
                    ReportPropertyChanged("TaskId");
                    OnTaskIdChanged();
                }
            }
        }
        private global::System.Guid _TaskId;
        /// <summary>
        /// These are partial method declarations. If no other part of this partial class gives them
        /// a body, the compiler removes their calls and the setter does only the change reporting.
        /// </summary>
        partial void OnTaskIdChanging(global::System.Guid value);
        partial void OnTaskIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                // Same guard as TaskId. Reassigning the current user id leaves the hooks and the
                // tracker untouched, while a new id on a tracked row meets the framework's
                // key-change restriction.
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
        /// <summary>
        /// Backing field read directly by the getter. Writing it directly would bypass change
        /// reporting, so the context would not learn of the new value.
        /// </summary>
        private global::System.Guid _UserId;
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                // Non-key setter with no equality check: writing false over false still raises
                // both hooks and both change notifications.
                OnVisibleChanging(value);
                ReportPropertyChanging("Visible");
                _Visible = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Visible");
                ReportPropertyChanged("Visible");
                OnVisibleChanged();
            }
        }
        /// <summary>
        /// Defaults to false until the factory or a setter assigns it.
        /// </summary>
        private bool _Visible;
        partial void OnVisibleChanging(bool value);
        partial void OnVisibleChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool UpdatePending
        {
            get
            {
                return _UpdatePending;
            }
            set
            {
                // Runs the same unconditional sequence as Visible. Handlers supplied for the
                // Changing or Changed hooks must therefore cope with repeated calls that carry an
                // unchanged value.
                OnUpdatePendingChanging(value);
                ReportPropertyChanging("UpdatePending");
                _UpdatePending = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UpdatePending");
                ReportPropertyChanged("UpdatePending");
                OnUpdatePendingChanged();
            }
        }
        /// <summary>
        /// Plain bool storage; the property's IsNullable=false matches a type that cannot hold
        /// null.
        /// </summary>
        private bool _UpdatePending;
        partial void OnUpdatePendingChanging(bool value);
        partial void OnUpdatePendingChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> ClientId
        {
            get
            {
                return _ClientId;
            }
            set
            {
                // Nullable Guid: SetValidValue passes null through unchanged. The factory never
                // assigns this member, so a new row holds null until a caller sets it.
                OnClientIdChanging(value);
                ReportPropertyChanging("ClientId");
                _ClientId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ClientId");
                ReportPropertyChanged("ClientId");
                OnClientIdChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _ClientId;
        partial void OnClientIdChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnClientIdChanged();

        #endregion
        
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="TaskProgressView")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class TaskProgressView : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new TaskProgressView object.
        /// </summary>
        /// <param name="taskId">Initial value of the TaskId property.</param>
        /// <param name="taskStatus">Initial value of the TaskStatus property.</param>
        /// <param name="statusParameter">Initial value of the StatusParameter property.</param>
        /// <param name="dateInitiated">Initial value of the DateInitiated property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="examId">Initial value of the ExamId property.</param>
        /// <param name="taskTypeId">Initial value of the TaskTypeId property.</param>
        /// <param name="visitId">Initial value of the VisitId property.</param>
        /// <param name="initiatedByUserId">Initial value of the InitiatedByUserId property.</param>
        public static TaskProgressView CreateTaskProgressView(global::System.Guid taskId, int taskStatus, int statusParameter, global::System.DateTime dateInitiated, string name, global::System.Guid examId, global::System.Guid taskTypeId, global::System.Guid visitId, global::System.Guid initiatedByUserId)
        {
            // Assigns exactly the nine members flagged as key parts, leaving ErrorMessage,
            // ExamPath, DateCompleted, ExamIdString and PatientFullName null. Each goes through a
            // guarded setter, so any argument equal to the field default (Guid.Empty, 0,
            // DateTime.MinValue or null) is not written and raises no hooks. A null name therefore
            // compares equal to the unset _Name and skips SetValidValue, so it is not rejected
            // here even though the Name setter passes false for nullability.
            TaskProgressView taskProgressView = new TaskProgressView();
            taskProgressView.TaskId = taskId;
            taskProgressView.TaskStatus = taskStatus;
            taskProgressView.StatusParameter = statusParameter;
            taskProgressView.DateInitiated = dateInitiated;
            taskProgressView.Name = name;
            taskProgressView.ExamId = examId;
            taskProgressView.TaskTypeId = taskTypeId;
            taskProgressView.VisitId = visitId;
            taskProgressView.InitiatedByUserId = initiatedByUserId;
            return taskProgressView;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid TaskId
        {
            get
            {
                return _TaskId;
            }
            set
            {
                // TaskId alone does not identify a row in this class. The key combines it with
                // TaskStatus, StatusParameter, DateInitiated, Name, ExamId, TaskTypeId, VisitId
                // and InitiatedByUserId. Two instances sharing a TaskId but differing in
                // StatusParameter, for example 40 and 60, are distinct entities.
                if (_TaskId != value)
                {
                    OnTaskIdChanging(value);
                    ReportPropertyChanging("TaskId");
                    _TaskId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TaskId");
                    ReportPropertyChanged("TaskId");
                    OnTaskIdChanged();
                }
            }
        }
        /// <summary>
        /// Backing field for the first of the nine key members; like the others it is only written
        /// through the guarded setter.
        /// </summary>
        private global::System.Guid _TaskId;
        partial void OnTaskIdChanging(global::System.Guid value);
        partial void OnTaskIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int TaskStatus
        {
            get
            {
                return _TaskStatus;
            }
            set
            {
                // TaskStatus is compared as a plain int. Because it belongs to the key, moving a
                // tracked instance to a different status value reaches ReportPropertyChanging,
                // which refuses key edits once the entity is persisted.
                if (_TaskStatus != value)
                {
                    OnTaskStatusChanging(value);
                    ReportPropertyChanging("TaskStatus");
                    _TaskStatus = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TaskStatus");
                    ReportPropertyChanged("TaskStatus");
                    OnTaskStatusChanged();
                }
            }
        }
        private int _TaskStatus;
        partial void OnTaskStatusChanging(int value);
        partial void OnTaskStatusChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int StatusParameter
        {
            get
            {
                return _StatusParameter;
            }
            set
            {
                // StatusParameter also feeds Progress, which divides it by 100.0 with no range
                // check. For example, 75 yields 0.75 and 150 yields 1.5.
                if (_StatusParameter != value)
                {
                    OnStatusParameterChanging(value);
                    ReportPropertyChanging("StatusParameter");
                    _StatusParameter = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "StatusParameter");
                    ReportPropertyChanged("StatusParameter");
                    OnStatusParameterChanged();
                }
            }
        }
        private int _StatusParameter;
        partial void OnStatusParameterChanging(int value);
        partial void OnStatusParameterChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                // ErrorMessage is not in the key, so there is no guard and every assignment is
                // reported, even one equal to the current text.
                OnErrorMessageChanging(value);
                ReportPropertyChanging("ErrorMessage");
                // The true argument marks the string as nullable, so SetValidValue lets null
                // through; Name below passes false instead.
                _ErrorMessage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ErrorMessage");
                ReportPropertyChanged("ErrorMessage");
                OnErrorMessageChanged();
            }
        }
        private string _ErrorMessage;
        partial void OnErrorMessageChanging(string value);
        partial void OnErrorMessageChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime DateInitiated
        {
            get
            {
                return _DateInitiated;
            }
            set
            {
                // DateTime equality compares ticks only and ignores Kind. A value with the same
                // ticks but a different Kind is treated as unchanged, so the setter returns early
                // and the stored Kind stays as it was.
                if (_DateInitiated != value)
                {
                    OnDateInitiatedChanging(value);
                    ReportPropertyChanging("DateInitiated");
                    _DateInitiated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateInitiated");
                    ReportPropertyChanged("DateInitiated");
                    OnDateInitiatedChanged();
                }
            }
        }
        private global::System.DateTime _DateInitiated;
        partial void OnDateInitiatedChanging(global::System.DateTime value);
        partial void OnDateInitiatedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // String inequality here is ordinal and case-sensitive, so changing "Export" to
                // "export" counts as a change. With false in SetValidValue, a null value throws a
                // ConstraintException, but only when the field is currently non-null; otherwise
                // the guard skips the call.
                if (_Name != value)
                {
                    OnNameChanging(value);
                    ReportPropertyChanging("Name");
                    _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                    ReportPropertyChanged("Name");
                    OnNameChanged();
                }
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ExamPath
        {
            get
            {
                return _ExamPath;
            }
            set
            {
                OnExamPathChanging(value);
                ReportPropertyChanging("ExamPath");
                // Nullable string passed with true, so null is stored without error; the setter
                // reports a change on every assignment.
                _ExamPath = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ExamPath");
                ReportPropertyChanged("ExamPath");
                OnExamPathChanged();
            }
        }
        private string _ExamPath;
        partial void OnExamPathChanging(string value);
        partial void OnExamPathChanged();
    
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
                // ExamId is a key member. ExamIdString below is a separate nullable string, and no
                // code here keeps the two in step.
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
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid TaskTypeId
        {
            get
            {
                return _TaskTypeId;
            }
            set
            {
                // Key member copied as a plain Guid; the equality guard applies as for the other
                // ids.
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
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> DateCompleted
        {
            get
            {
                return _DateCompleted;
            }
            set
            {
                // Not part of the key, so it can be changed on a tracked instance without the key
                // restriction. Null is valid, and the factory leaves it null.
                OnDateCompletedChanging(value);
                ReportPropertyChanging("DateCompleted");
                _DateCompleted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateCompleted");
                ReportPropertyChanged("DateCompleted");
                OnDateCompletedChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _DateCompleted;
        partial void OnDateCompletedChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnDateCompletedChanged();
    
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
                // Key member; Guid.Empty passed to the factory is skipped by this guard, leaving
                // the field at its default.
                if (_VisitId != value)
                {
                    OnVisitIdChanging(value);
                    ReportPropertyChanging("VisitId");
                    _VisitId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "VisitId");
                    ReportPropertyChanged("VisitId");
                    OnVisitIdChanged();
                }
            }
        }
        private global::System.Guid _VisitId;
        partial void OnVisitIdChanging(global::System.Guid value);
        partial void OnVisitIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ExamIdString
        {
            get
            {
                return _ExamIdString;
            }
            set
            {
                // ToString appends this value; when it is null, string concatenation treats it as
                // empty, so no exception arises.
                OnExamIdStringChanging(value);
                ReportPropertyChanging("ExamIdString");
                _ExamIdString = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ExamIdString");
                ReportPropertyChanged("ExamIdString");
                OnExamIdStringChanged();
            }
        }
        private string _ExamIdString;
        partial void OnExamIdStringChanging(string value);
        partial void OnExamIdStringChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PatientFullName
        {
            get
            {
                return _PatientFullName;
            }
            set
            {
                // Nullable string with no guard: every assignment, including null, runs the full
                // reporting sequence.
                OnPatientFullNameChanging(value);
                ReportPropertyChanging("PatientFullName");
                _PatientFullName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "PatientFullName");
                ReportPropertyChanged("PatientFullName");
                OnPatientFullNameChanged();
            }
        }
        private string _PatientFullName;
        partial void OnPatientFullNameChanging(string value);
        partial void OnPatientFullNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid InitiatedByUserId
        {
            get
            {
                return _InitiatedByUserId;
            }
            set
            {
                // Ninth key member, compared by value like the other ids.
                if (_InitiatedByUserId != value)
                {
                    OnInitiatedByUserIdChanging(value);
                    ReportPropertyChanging("InitiatedByUserId");
                    _InitiatedByUserId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "InitiatedByUserId");
                    ReportPropertyChanged("InitiatedByUserId");
                    OnInitiatedByUserIdChanged();
                }
            }
        }
        private global::System.Guid _InitiatedByUserId;
        partial void OnInitiatedByUserIdChanging(global::System.Guid value);
        partial void OnInitiatedByUserIdChanged();

        /// <summary>
        /// Computed, read-only, with no backing field and no data contract or model attributes, so
        /// it is neither stored nor serialized. It is recomputed from StatusParameter on each read.
        /// </summary>
        public double Progress
        {
            // Dividing by 100.0 forces floating-point arithmetic. With an integer divisor, a
            // StatusParameter of 40 would produce 0 instead of 0.4.
            get { return StatusParameter / 100.0; }
        }

        /// <summary>
        /// Not declared in the entity model and set without change reporting, so assigning it does
        /// not reach the tracker. The DataMember attribute still carries it through data contract
        /// serialization.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ralvaTra.Patient.Extensions.AccessLevel CurrentUserAccessLevel { get; set; }

        /// <summary>
        /// The result depends on the current culture through Progress.ToString(). Name "Export",
        /// ExamIdString "E1" and StatusParameter 25 give "Export E1 0.25" where the decimal
        /// separator is a period. A null Name with a null ExamIdString and 0 give "no task name
        /// 0", with two spaces.
        /// </summary>
        public override string ToString()
        {
            return (Name ?? "no task name") + " " + ExamIdString + " " + Progress.ToString();
        }

        #endregion
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="TaskType")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class TaskType : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new TaskType object.
        /// </summary>
        /// <param name="taskTypeId">Initial value of the TaskTypeId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="object">Initial value of the Object property.</param>
        /// <param name="assemblyName">Initial value of the AssemblyName property.</param>
        /// <param name="simultaneousRunningTasks">Initial value of the SimultaneousRunningTasks property.</param>
        public static TaskType CreateTaskType(global::System.Guid taskTypeId, string name, string @object, string assemblyName, int simultaneousRunningTasks)
        {
            // The name, @object and assemblyName arguments go through unguarded setters that pass
            // false to SetValidValue, so a null for any of them throws during creation.
            // PeriodicCrontab and LastExecutionTime are left null. @object is the escaped keyword
            // used as the parameter for the Object property.
            TaskType taskType = new TaskType();
            taskType.TaskTypeId = taskTypeId;
            taskType.Name = name;
            taskType.Object = @object;
            taskType.AssemblyName = assemblyName;
            taskType.SimultaneousRunningTasks = simultaneousRunningTasks;
            return taskType;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid TaskTypeId
        {
            get
            {
                return _TaskTypeId;
            }
            set
            {
                // TaskTypeId is the sole key member of this class; the guard keeps same-value
                // reassignment away from the framework's key-change check.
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
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument forbids null. Setting Name to null throws a
                // ConstraintException and leaves _Name unchanged, but OnNameChanging and
                // ReportPropertyChanging have already run by then.
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Object
        {
            get
            {
                return _Object;
            }
            set
            {
                OnObjectChanging(value);
                ReportPropertyChanging("Object");
                // Same non-null rule as Name, with the same order: the hook and change notice come
                // before the null check can throw.
                _Object = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Object");
                ReportPropertyChanged("Object");
                OnObjectChanged();
            }
        }
        private string _Object;
        partial void OnObjectChanging(string value);
        partial void OnObjectChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string AssemblyName
        {
            get
            {
                return _AssemblyName;
            }
            set
            {
                OnAssemblyNameChanging(value);
                ReportPropertyChanging("AssemblyName");
                // A non-nullable string checked the same way; an empty string passes, because
                // SetValidValue only tests for null.
                _AssemblyName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AssemblyName");
                ReportPropertyChanged("AssemblyName");
                OnAssemblyNameChanged();
            }
        }
        private string _AssemblyName;
        partial void OnAssemblyNameChanging(string value);
        partial void OnAssemblyNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PeriodicCrontab
        {
            get
            {
                return _PeriodicCrontab;
            }
            set
            {
                OnPeriodicCrontabChanging(value);
                ReportPropertyChanging("PeriodicCrontab");
                // Nullable string stored as given; this setter parses and checks no format.
                _PeriodicCrontab = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "PeriodicCrontab");
                ReportPropertyChanged("PeriodicCrontab");
                OnPeriodicCrontabChanged();
            }
        }
        private string _PeriodicCrontab;
        partial void OnPeriodicCrontabChanging(string value);
        partial void OnPeriodicCrontabChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastExecutionTime
        {
            get
            {
                return _LastExecutionTime;
            }
            set
            {
                OnLastExecutionTimeChanging(value);
                ReportPropertyChanging("LastExecutionTime");
                // Nullable DateTime with no guard; null is a valid value and is the factory's
                // starting state.
                _LastExecutionTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastExecutionTime");
                ReportPropertyChanged("LastExecutionTime");
                OnLastExecutionTimeChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _LastExecutionTime;
        partial void OnLastExecutionTimeChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnLastExecutionTimeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int SimultaneousRunningTasks
        {
            get
            {
                return _SimultaneousRunningTasks;
            }
            set
            {
                // An int with no range check here, so zero or negative counts are stored
                // unchanged; any limit must be applied by code that reads the value.
                OnSimultaneousRunningTasksChanging(value);
                ReportPropertyChanging("SimultaneousRunningTasks");
                _SimultaneousRunningTasks = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SimultaneousRunningTasks");
                ReportPropertyChanged("SimultaneousRunningTasks");
                OnSimultaneousRunningTasksChanged();
            }
        }
        private int _SimultaneousRunningTasks;
        partial void OnSimultaneousRunningTasksChanging(int value);
        partial void OnSimultaneousRunningTasksChanged();
        #endregion
    
        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ExternalAlgorithm_TaskType", "ExternalAlgorithm")]
        public ralvaTra.Patient.Data.ExternalAlgorithm ExternalAlgorithm
        {
            // The getter and setter address the relationship by the strings
            // FK_ExternalAlgorithm_TaskType and ExternalAlgorithm. These must match the model and
            // the ExternalAlgorithmReference property below, or the lookup fails at run time.
            get
            {
                // Returns whatever the EntityReference currently holds: null when nothing is
                // related or when the related entity has not been loaded into the context.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Patient.Data.ExternalAlgorithm>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "ExternalAlgorithm").Value;
            }
            // Assigning Value repoints the relationship through the RelationshipManager rather
            // than through a foreign-key field on this class. A null value removes the current
            // link.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Patient.Data.ExternalAlgorithm>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "ExternalAlgorithm").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<ralvaTra.Patient.Data.ExternalAlgorithm> ExternalAlgorithmReference
        {
            // Exposes the EntityReference itself, so callers can test IsLoaded or call Load before
            // reading ExternalAlgorithm. Browsable(false) hides it from designer property grids.
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ralvaTra.Patient.Data.ExternalAlgorithm>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "ExternalAlgorithm");
            }
            set
            {
                // A null assignment is ignored rather than clearing anything. A non-null reference
                // is adopted through InitializeRelatedReference, which attaches a reference object
                // built elsewhere, such as one restored by deserialization.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ralvaTra.Patient.Data.ExternalAlgorithm>("ralvaTra.Patient.Data.PatManModel.FK_ExternalAlgorithm_TaskType", "ExternalAlgorithm", value);
                }
            }
        }
        #endregion

    }

    #endregion

    
}
