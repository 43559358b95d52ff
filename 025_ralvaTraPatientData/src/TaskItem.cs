/*
 * Keeps the state of one background task, shared by service and client as a serializable,
 * change-notifying object. The state covers ids, related exam, status, progress, bitrate, message
 * and start and end times. The message text can be localized: a lazily created LocalizableMessage
 * holds a resource key and parameters, and TaskMessage prefers its localized text over the raw
 * _taskMessage. All constructors end in the first one; one copies from any ITaskItem, and the
 * server one also sets type, name, server type id and file path. UpdateTask applies a progress
 * report and stamps DateCompleted once the status is terminal.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Windows.Input;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// TaskItem for service and client.
    /// Contains TaskInfo and a unique guid for each transfer.
    /// </summary>
    [DataContract]
    public class TaskItem : NotifyPropertyChanged, ITaskItem, ILocalizable
    {
        #region Datamembers

        [DataMember]
        public bool AllowCancel { get; set; }

        #region Localization

        LocalizableMessage _localizableMessage;
        /// <summary>
        /// Created on first access because DataContractSerializer does not run constructors or
        /// field initializers, so after deserialization _localizableMessage starts out null.
        /// </summary>
        private LocalizableMessage _LocalizableMessage { get { return (this._localizableMessage ?? (this._localizableMessage = new LocalizableMessage())); } }

        public string LocalizedMessage
        {
            get
            {
                // With no localized text available, the raw message set through TaskMessage is
                // shown instead.
                if (_LocalizableMessage.LocalizedMessage == null)
                    return _taskMessage;
                else
                    return _LocalizableMessage.LocalizedMessage;
            }
        }

        /// <summary>
        /// No field of its own: the key is stored in, and serialized through, the
        /// LocalizableMessage, and left out of the message when null.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MessageResourceKey
        {
            get { return _LocalizableMessage.MessageResourceKey; }
            set { _LocalizableMessage.MessageResourceKey = value; }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string[] MessageParams
        {
            get { return _LocalizableMessage.MessageParams; }
            set { _LocalizableMessage.MessageParams = value; }
        }

        /// <summary>
        /// Copies the key and parameters of another localizable into this task's
        /// LocalizableMessage; UpdateTask relies on this after setting the raw text.
        /// </summary>
        public void CopyFrom(ILocalizable other)
        {
            _LocalizableMessage.CopyFrom(other);
        }

        #endregion

        [DataMember]
        public AccessLevel CurrentAccessLevel { get; set; }
        /// <summary>
        /// Holds the information when this client was notified when a new task appeared.
        /// </summary>
        [DataMember]
        public NotifyStatuses NotifyStatus{get;set;}

        /// <summary>
        /// The private backing fields are the data members, so deserialization writes them directly
        /// and no PropertyChanged fires on the receiving side.
        /// </summary>
        [DataMember]
        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; _SendPropertyChanged("FilePath"); }
        }
        
        [DataMember]
        private Guid _examId;
        public Guid ExamId
        {
            get { return _examId; }
            set { _examId = value; _SendPropertyChanged("ExamId"); }
        }

        [DataMember]
        private Guid _userId;
        public Guid UserId
        {
            get { return _userId; }
            set { _userId = value; _SendPropertyChanged("UserId"); }
        }

        /// <summary>
        /// Only the server constructor sets this; tasks built by the other constructors keep the
        /// default TaskType.
        /// </summary>
        [DataMember]
        public Toolbox.Utils.Interfaces.TaskType TaskType {get; private set;}

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public bool? IsDownload { get; set; }

        [DataMember]
        public string TaskName { get; private set; }

        [DataMember]
        public Guid ServerTaskTypeId { get; private set; }

        /// <summary>
        /// Alias for ExamId; setting it raises the ExamId notification, not a TargetId one.
        /// </summary>
        public Guid TargetId
        {
            get
            {
                return ExamId;
            }
            set
            {
                ExamId = value;
            }
        }

        [DataMember]
        private string _taskInfoString;
        /// <summary>
        /// This string contains the name of the Task. A upload task can contain infos like "uploading file XYZ" or "uploading archive_xyz.zip" depending on what was configured on the sender side
        /// </summary>
        public string TaskInfoString
        {
            get { return _taskInfoString; }
            set
            {
                // Skipping equal values avoids redundant notifications; a real change also raises
                // HasDetails.
                if (_taskInfoString == value)
                    return;

                _taskInfoString = value;
                this._SendPropertyChanged("TaskInfoString");
                this._SendPropertyChanged("HasDetails");
            }
        }

        [DataMember]
        public Guid TaskItemId { get; private set; }

        /// <summary>
        /// TaskItemId, can be used as a identifier for communicating with the sender
        /// </summary>
        /// <param name="examId">The exam, that is related to this task</param>
        public TaskItem(Guid taskId, Guid examId, TaskStatus status, Guid initiatedByUserId, double progress, double bitrate, string message, DateTime dateStarted, DateTime dateCompleted, AccessLevel currentAccessLevel, string details = null, bool allowCancel = true, string messageResourceKey=null, string[] messageParams=null)
        {
            // Properties are set through their setters, so notifications fire here too, before any
            // listener can be attached.
            TaskMessage = message;
            TaskInfoString = details;
            TaskItemId = taskId;
            ExamId = examId;
            TaskStatus = status;
            InitiatedByUserId = initiatedByUserId;
            Progress = progress;
            TaskBitrate = bitrate;
            DateStarted = dateStarted;
            DateCompleted = dateCompleted;
            CurrentAccessLevel = currentAccessLevel;
            AllowCancel = allowCancel;
            MessageResourceKey = messageResourceKey;
            MessageParams = messageParams;
        }

        /// <summary>
        /// Copies from any ITaskItem, but bitrate starts at 0 and access level at None. TaskType,
        /// TaskName, ServerTaskTypeId, FilePath, IsDownload and NotifyStatus are not copied. The
        /// cast to ILocalizable throws InvalidCastException when the source does not implement it.
        /// </summary>
        public TaskItem(ITaskItem taskItem)
            : this(taskItem.TaskItemId, taskItem.TargetId, taskItem.TaskStatus, taskItem.InitiatedByUserId, taskItem.Progress, 0, taskItem.TaskMessage, taskItem.DateStarted, taskItem.DateCompleted, AccessLevel.None, taskItem.TaskInfoString, taskItem.AllowCancel, ((ILocalizable)taskItem).MessageResourceKey, ((ILocalizable)taskItem).MessageParams)
        {
            // Access level is only known on a TaskItem, so it is carried over only when the source
            // is one.
            if (taskItem is TaskItem) { this.CurrentAccessLevel = (taskItem as TaskItem).CurrentAccessLevel; }
        }
        /// <summary>
        /// Server constructor
        /// </summary>
        public TaskItem(Guid taskId, Guid examId, TaskStatus status, Guid initiatedByUserId, double progress, double bitrate, string message, string details, Toolbox.Utils.Interfaces.TaskType type, Guid serverTaskTypeId, string taskName, string filePath, DateTime dateStarted, DateTime dateCompleted, AccessLevel currentAccessLevel, bool allowCancel = true, string messageResourceKey = null, string[] messageParams = null)
            : this(taskId, examId, status, initiatedByUserId, progress, bitrate, message, dateStarted, dateCompleted, currentAccessLevel, details, allowCancel, messageResourceKey, messageParams)
        {
            // Set after the chained constructor has filled the common members.
            this.TaskType = type;
            TaskName = taskName;
            ServerTaskTypeId = serverTaskTypeId;
            FilePath = filePath;
        }

        public override string ToString()
        {
            // Only the first message parameter is quoted, e.g. TaskName "Upload", MessageParams
            // ["a.zip"], status Completed gives: Upload "a.zip" : Completed. With no parameters
            // the quoted part is left out.
            string subjectString = MessageParams == null || MessageParams.Length == 0 ? "" : "\"" + MessageParams[0] + "\" ";
            return (TaskName ?? "no task name") + " " + subjectString + ": " + TaskStatus.ToString();
        }
        #endregion

        [DataMember]
        private double _progress;
        public double Progress
        {
            get { return _progress; }
            set
            {
                // A changed value raises both Progress and TaskProgress notifications.
                if (_progress == value)
                    return;

                _progress = value;
                this._SendPropertyChanged("Progress");
                this._SendPropertyChanged("TaskProgress");
            }
        }

        /// <summary>
        /// Read-only alias over the same field as TaskBitrate.
        /// </summary>
        public double Bitrate 
        { 
            get { return _taskBitrate; } 
        }

        [DataMember]
        private double _taskBitrate;
        public double TaskBitrate
        {
            get { return _taskBitrate; }
            set
            {
                if (_taskBitrate == value)
                    return;

                _taskBitrate = value;
                this._SendPropertyChanged("TaskBitrate");
            }
        }

        [DataMember]
        private string _taskMessage;
        public string TaskMessage
        {
            // LocalizedMessage already falls back to _taskMessage, so this returns localized text
            // when a resource resolves and the raw text otherwise.
            get { return this.LocalizedMessage ?? this._taskMessage; }
            set
            {
                // The comparison is against the raw field, not the getter's possibly localized
                // value; a change also raises TaskInitiationString and TaskCompletedString.
                if (_taskMessage == value)
                    return;

                _taskMessage = value;
                this._SendPropertyChanged("TaskMessage");
                this._SendPropertyChanged("TaskInitiationString");
                this._SendPropertyChanged("TaskCompletedString");
            }
        }


        [DataMember]
        private TaskStatus _taskStatus;
        public TaskStatus TaskStatus
        {
            get { return _taskStatus; }

            set
            {
                if (_taskStatus == value)
                    return;

                _taskStatus = value;
                this._SendPropertyChanged("TaskStatus");
            }
        }

        /// <summary>
        /// message must not be null, as it is dereferenced at once. Its localized text becomes the
        /// raw message, and CopyFrom then takes over its key and parameters.
        /// </summary>
        public void UpdateTask(double progress, double bitrate, ILocalizable message, TaskStatus status, string taskInfo)
        {
            Progress = progress;
            TaskBitrate = bitrate;
            TaskMessage = message.LocalizedMessage;
            CopyFrom(message);
            TaskStatus = status;
            TaskInfoString = taskInfo;
            // Holds when every bit set in status is one of the four terminal flags: Completed
            // alone passes, but Completed combined with any other flag does not.
            if ((status & (TaskStatus.Failed | TaskStatus.Completed | TaskStatus.Cancelled | TaskStatus.Error)) == status)
            {
                // Only an unset completion time (MinValue or MaxValue) is replaced, so repeated
                // terminal updates keep the first UTC stamp.
                if ((DateCompleted == DateTime.MinValue) || (DateCompleted == DateTime.MaxValue))
                    DateCompleted = DateTime.UtcNow;
            }
        }

        #region ITaskItem

        /// <summary>
        /// The command members exist for ITaskItem but are not available on this type; reading any
        /// of them throws NotSupportedException.
        /// </summary>
        public ICommand CancelCommand
        {
            get { throw new System.NotSupportedException(); }
        }

        public ICommand HideCommand
        {
            get { throw new System.NotSupportedException(); }
        }

        public ICommand ResumeCommand
        {
            get { throw new System.NotSupportedException(); }
        }

        [DataMember]
        private System.DateTime _dateStarted;

        /// <summary>
        /// No equality check here, so every assignment raises DateStarted, even with the same
        /// value.
        /// </summary>
        public DateTime DateStarted
        {
            get { return _dateStarted; }
            set
            {
                _dateStarted = value;
                this._SendPropertyChanged("DateStarted");
            }
        }

        [DataMember]
        private System.DateTime _dateCompleted;

        public DateTime DateCompleted
        {
            get { return _dateCompleted; }
            set
            {
                _dateCompleted = value;
                this._SendPropertyChanged("DateCompleted");
            }
        }

        /// <summary>
        /// Data member field like the others, so the sender's id arrives on deserialization without
        /// a notification.
        /// </summary>
        [DataMember]
        private Guid _initiatedByUserId;

        public Guid InitiatedByUserId
        {
            get { return _initiatedByUserId; }
            set
            {
                if (_initiatedByUserId == value)
                    return;
                _initiatedByUserId = value;
                _SendPropertyChanged("InitiatedByUserId");
            }
        }
        #endregion
    }
}
