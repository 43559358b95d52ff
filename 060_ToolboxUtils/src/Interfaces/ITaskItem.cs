using System;
using System.Windows.Input;

namespace Toolbox.Utils.Interfaces
{
    public enum TaskStatus
    {
        NA = 0,
        /// <summary>
        /// Each single state is its own bit, so a state can be tested with a bitwise AND.
        /// </summary>
        Pending = (1 << 0),
        Processing = (1 << 1),
        Error = (1 << 2),
        /// <summary>
        /// Paused has no bit of its own. Its value 2+4 = 6 is Processing plus Error, so a bit test
        /// for either of them also matches Paused.
        /// </summary>
        Paused = (1 << 1) + (1 << 2),
        Canceling = (1 << 3),
        Cancelled = (1 << 4),
        Completed = (1 << 5),
        Failed = (1 << 6),
        Initializing = (1 << 7),
        Verifying = (1 << 8),
        WaitingForConnection = (1 << 9),
        Waiting = (1 << 10),
        Starting = (1 << 11),
        Transferring = (1 << 12),
        Pausing = (1 << 13),
        ReadyToCommit = (1 << 14),
        CompletedWithErrors = (1 << 15),
        /// <summary>
        /// Older names of Failed and Canceling.
        /// </summary>
        Fail = Failed,
        Cancelling = Canceling,
        Complete = Completed,
        Finished = Completed,
        Success = Completed,
        Sending = Processing,
        // The name 007's export monitor uses for a job that is still running.
        InProgress = Processing,
        // The names the patient tray client's task balloons use: a new, a scheduled and a started task.
        New = Pending,
        Schedulated = Waiting,
        Started = Starting,
        Initialized = (1 << 16),
        /// <summary>
        /// NotStarted, Running and Stopped are unions of single states. NotStarted = 128+1 = 129,
        /// Running = 256+8+2 = 266, and Stopped = 4+16+32+64 = 116 covers Error, Cancelled,
        /// Completed and Failed.
        /// </summary>
        NotStarted = (1<<7)+(1<<0),
        Running = (1 << 8) + (1 << 3) + (1 << 1),
        Stopped = (1 << 2) + (1 << 4) + (1 << 5) + (1 << 6),
        /// <summary>
        /// Union of the states of a task that has not ended yet (bit test: status &amp; Active).
        /// </summary>
        Active = Pending | Processing | Canceling | Initializing | Verifying | WaitingForConnection | Waiting | Starting | Transferring | Pausing | RunningOnClient,
        AbortedByServer = (1 << 17),
        AbortedByClient = (1 << 18),
        /// <summary>
        /// The client's own part of a task runs (e.g. the download of an exported exam).
        /// </summary>
        RunningOnClient = (1 << 19)
    }

    public enum TaskType
    {
        ServerTask,
        FileTransferTask,
        Export,
        DataMigration,
        FileTransfer = FileTransferTask
    }

    /// <summary>
    /// Read-only view of one task, plus UpdateTask, which sets progress, bitrate, text, status and
    /// info in one call.
    /// </summary>
    public interface ITaskItem : ILocalizable
    {
        #region public properties
        Guid TaskItemId { get; }
        string TaskMessage { get; }
        string TaskInfoString { get; }
        TaskStatus TaskStatus { get; }
        Guid ServerTaskTypeId { get; }
        Guid TargetId { get; }
        TaskType TaskType { get; }
        Guid InitiatedByUserId { get; }
        double Progress { get; }
        double Bitrate { get;}
        DateTime DateStarted { get; }
        DateTime DateCompleted { get; }
        bool AllowCancel { get; }

        //Commands
        ICommand CancelCommand { get; }
        ICommand ResumeCommand { get; }
        ICommand HideCommand { get; }
        #endregion

        #region public methods
        void UpdateTask(double progress, double bitrate, ILocalizable text, TaskStatus status, string taskInfo);
        #endregion
    }
}
