/*
 * Represents one task row as an Entity Framework EntityObject: the user who started it, its timing
 * and status codes, and optional exam and patient details, plus three read-only strings built from
 * these values for display. CreateTaskView fills the seven required values, which together form
 * the entity key. The nullable values are set afterwards through their own properties. Every
 * mapped setter wraps its assignment in ReportPropertyChanging and ReportPropertyChanged so change
 * tracking sees the old and new value, and the key setters skip both calls when the value is
 * unchanged.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// IsReference=true makes the data contract serializer keep object identity, so a TaskView
    /// reached twice in one object graph is written once and referenced after that.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="TaskView")]
    [DataContractAttribute(IsReference=true)]
    public class TaskView : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new TaskView object.
        /// </summary>
        /// <param name="taskId">Initial value of the TaskId property.</param>
        /// <param name="dateInitiated">Initial value of the DateInitiated property.</param>
        /// <param name="taskStatus">Initial value of the TaskStatus property.</param>
        /// <param name="statusParameter">Initial value of the StatusParameter property.</param>
        /// <param name="taskName">Initial value of the TaskName property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="initiatedByUserId">Initial value of the InitiatedByUserId property.</param>
        public static TaskView CreateTaskView(global::System.Guid taskId, global::System.DateTime dateInitiated, global::System.Int32 taskStatus, global::System.Int32 statusParameter, global::System.String taskName, global::System.String userName, global::System.Guid initiatedByUserId)
        {
            // Only the seven key values are taken here, so DateCompleted, ErrorMessage, IdExam,
            // IdPatient, LastName, FirstName and DateOfBirth stay null until set. Each assignment
            // goes through the property setter, so the same change notifications fire here as for
            // any later edit.
            TaskView taskView = new TaskView();
            taskView.TaskId = taskId;
            taskView.DateInitiated = dateInitiated;
            taskView.TaskStatus = taskStatus;
            taskView.StatusParameter = statusParameter;
            taskView.TaskName = taskName;
            taskView.UserName = userName;
            taskView.InitiatedByUserId = initiatedByUserId;
            return taskView;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// TaskId is one of seven properties marked EntityKeyProperty=true. The key is the
        /// combination of all seven, not TaskId alone, so two rows with the same TaskId but a
        /// different status or user are distinct entities.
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
                // Because of this equality check, assigning the value already held raises no
                // change notifications. Every key property has the same guard, while the nullable
                // non-key setters report a change on each assignment.
                if (_TaskId != value)
                {
                    // Changing is reported before the field is written and Changed after it,
                    // bracketing the assignment so the tracker sees the value both before and
                    // after.
                    ReportPropertyChanging("TaskId");
                    _TaskId = StructuralObject.SetValidValue(value, "TaskId");
                    ReportPropertyChanged("TaskId");
                }
            }
        }
        private global::System.Guid _TaskId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime DateInitiated
        {
            get
            {
                return _DateInitiated;
            }
            set
            {
                if (_DateInitiated != value)
                {
                    ReportPropertyChanging("DateInitiated");
                    _DateInitiated = StructuralObject.SetValidValue(value, "DateInitiated");
                    ReportPropertyChanged("DateInitiated");
                }
            }
        }
        private global::System.DateTime _DateInitiated;
        /// <summary>
        /// DateCompleted is nullable and not part of the key. Null means the task has no completion
        /// time, which CompletedString turns into an empty string.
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
                // There is no equality guard here, so setting DateCompleted to its current value
                // still reports a change.
                ReportPropertyChanging("DateCompleted");
                _DateCompleted = StructuralObject.SetValidValue(value, "DateCompleted");
                ReportPropertyChanged("DateCompleted");
            }
        }
        private Nullable<global::System.DateTime> _DateCompleted;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TaskStatus
        {
            get
            {
                return _TaskStatus;
            }
            set
            {
                if (_TaskStatus != value)
                {
                    ReportPropertyChanging("TaskStatus");
                    _TaskStatus = StructuralObject.SetValidValue(value, "TaskStatus");
                    ReportPropertyChanged("TaskStatus");
                }
            }
        }
        private global::System.Int32 _TaskStatus;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 StatusParameter
        {
            get
            {
                return _StatusParameter;
            }
            set
            {
                if (_StatusParameter != value)
                {
                    ReportPropertyChanging("StatusParameter");
                    _StatusParameter = StructuralObject.SetValidValue(value, "StatusParameter");
                    ReportPropertyChanged("StatusParameter");
                }
            }
        }
        private global::System.Int32 _StatusParameter;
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
                ReportPropertyChanging("ErrorMessage");
                // The true argument tells SetValidValue that null is allowed, matching
                // IsNullable=true. The other optional strings IdExam, IdPatient, LastName and
                // FirstName pass true as well.
                _ErrorMessage = StructuralObject.SetValidValue(value, true, "ErrorMessage");
                ReportPropertyChanged("ErrorMessage");
            }
        }
        private global::System.String _ErrorMessage;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IdExam
        {
            get
            {
                return _IdExam;
            }
            set
            {
                ReportPropertyChanging("IdExam");
                _IdExam = StructuralObject.SetValidValue(value, true, "IdExam");
                ReportPropertyChanged("IdExam");
            }
        }
        private global::System.String _IdExam;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String IdPatient
        {
            get
            {
                return _IdPatient;
            }
            set
            {
                ReportPropertyChanging("IdPatient");
                _IdPatient = StructuralObject.SetValidValue(value, true, "IdPatient");
                ReportPropertyChanged("IdPatient");
            }
        }
        private global::System.String _IdPatient;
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
                ReportPropertyChanging("LastName");
                _LastName = StructuralObject.SetValidValue(value, true, "LastName");
                ReportPropertyChanged("LastName");
            }
        }
        private global::System.String _LastName;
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
                ReportPropertyChanging("FirstName");
                _FirstName = StructuralObject.SetValidValue(value, true, "FirstName");
                ReportPropertyChanged("FirstName");
            }
        }
        private global::System.String _FirstName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> DateOfBirth
        {
            get
            {
                return _DateOfBirth;
            }
            set
            {
                ReportPropertyChanging("DateOfBirth");
                _DateOfBirth = StructuralObject.SetValidValue(value, "DateOfBirth");
                ReportPropertyChanged("DateOfBirth");
            }
        }
        private Nullable<global::System.DateTime> _DateOfBirth;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String TaskName
        {
            get
            {
                return _TaskName;
            }
            set
            {
                if (_TaskName != value)
                {
                    ReportPropertyChanging("TaskName");
                    // The false argument tells SetValidValue that TaskName may not be null,
                    // matching IsNullable=false, and UserName does the same.
                    _TaskName = StructuralObject.SetValidValue(value, false, "TaskName");
                    ReportPropertyChanged("TaskName");
                }
            }
        }
        private global::System.String _TaskName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName != value)
                {
                    ReportPropertyChanging("UserName");
                    _UserName = StructuralObject.SetValidValue(value, false, "UserName");
                    ReportPropertyChanged("UserName");
                }
            }
        }
        private global::System.String _UserName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid InitiatedByUserId
        {
            get
            {
                return _InitiatedByUserId;
            }
            set
            {
                if (_InitiatedByUserId != value)
                {
                    ReportPropertyChanging("InitiatedByUserId");
                    _InitiatedByUserId = StructuralObject.SetValidValue(value, "InitiatedByUserId");
                    ReportPropertyChanged("InitiatedByUserId");
                }
            }
        }
        private global::System.Guid _InitiatedByUserId;

        #endregion
    
        #region Others
    
        /// <summary>
        /// InitiationString, CompletedString and TaskInfoString carry no EDM or DataMember
        /// attribute, so they are not mapped columns and are left out of data contract
        /// serialization. Each is recomputed on every read.
        /// </summary>
        public string InitiationString
        {
            get
            {
                // Compares calendar dates in local time. A task started today shows only its short
                // time and an older one only its short date, both formatted by the current
                // culture. For example, a task started today at 09:15 by user U gives that time
                // string followed by " - U", while one started yesterday gives yesterday's short
                // date followed by " - U".
                return
                    (DateTime.Now.Date == DateInitiated.Date ? DateInitiated.ToShortTimeString() : DateInitiated.ToShortDateString()) +
                    " - " +
                    UserName;
            }
        }
        public string CompletedString
        {
            get
            {
                if(DateCompleted == null)
                    return string.Empty;
                // Applies the same today-or-earlier rule as InitiationString to
                // DateCompleted.Value, which can be read here only because the check above already
                // returned for null. The suffix is UserName, the same name shown for initiation.
                return
                    (DateTime.Now.Date == DateCompleted.Value.Date ? DateCompleted.Value.ToShortTimeString() : DateCompleted.Value.ToShortDateString()) +
                    " - " +
                    UserName;
            }
        }
        public string TaskInfoString
        {
            get
            {
                // Joins the parts with fixed separators. A null part is concatenated as an empty
                // string, so missing exam or patient data leaves the separators in place. For
                // example, TaskName "Import", IdExam "E7", LastName "L", FirstName "F" and
                // IdPatient "P1" give "Import - E7 - L, F P1", while all four optional parts null
                // give "Import -  - ,  ".
                return
                    TaskName +
                    " - " +
                    IdExam +
                    " - " +
                    LastName +
                    ", " +
                    FirstName + " " +
                    IdPatient;
            }
        }

        #endregion
    
    }
}
