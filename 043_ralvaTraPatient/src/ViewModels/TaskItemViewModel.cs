/*
 * Wraps one TaskItem for binding. The constructor relays every PropertyChanged of the task under
 * the same property name, and this class exposes read-only properties of those same names, so
 * bindings refresh when the task changes. CancelCommand, ResumeCommand and HideCommand are enabled
 * from the task's current status. They act through the PatientStateManager, and any exception is
 * put in State.Error rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using TaskType = Toolbox.Utils.Interfaces.TaskType;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The UI side of one task: the TaskItem's data plus the cancel, resume and hide commands,
    /// which act on the task through the state manager.
    /// </summary>
    public class TaskItemViewModel : ViewModelBase, ITaskItem
    {
        private readonly TaskItem _task;

        public TaskItemViewModel(TaskItem task, PatientStateManager state)
        {
            _task = task;
            State = state;
            // The forwarded names match this class's properties, which read straight from _task.
            _task.PropertyChanged += (s, e) => _SendPropertyChanged(e.PropertyName);
            // Cancel needs the task to allow it and not be finished.
            CancelCommand = new Command(() => AllowCancel && !_IsFinished, () => _Run(() => State._PatientData.CancelTask(TaskItemId)));
            // Resume is offered only for a paused or errored task.
            ResumeCommand = new Command(() => TaskStatus == TaskStatus.Paused || TaskStatus == TaskStatus.Error, () => _Run(() => State.RetryTask(TaskItemId)));
            // Hide is offered only once finished, and hides the task for the logged-in user alone.
            HideCommand = new Command(() => _IsFinished, () => _Run(() => State._PatientData.HideTaskForUser(TaskItemId, State.LoginViewModel.LoggedInUser.UserId)));
        }

        public PatientStateManager State { get; private set; }

        /// <summary>
        /// The status is tested as flags: any of the four end bits counts as finished. The second
        /// test keeps a status equal to Paused unfinished, whatever its bits.
        /// </summary>
        private bool _IsFinished => (TaskStatus & (TaskStatus.Completed | TaskStatus.Cancelled | TaskStatus.Failed | TaskStatus.Error)) != 0 && TaskStatus != TaskStatus.Paused;

        private void _Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Failures surface through the shared error state instead of leaving the command
                // handler.
                State.Error = e;
            }
        }

        public Guid TaskItemId => _task.TaskItemId;
        public string TaskMessage => _task.TaskMessage;
        public string TaskInfoString => _task.TaskInfoString;
        public TaskStatus TaskStatus => _task.TaskStatus;
        public Guid ServerTaskTypeId => _task.ServerTaskTypeId;
        public Guid TargetId => _task.TargetId;
        public TaskType TaskType => _task.TaskType;
        public Guid InitiatedByUserId => _task.InitiatedByUserId;
        public double Progress => _task.Progress;
        public double Bitrate => _task.Bitrate;
        public DateTime DateStarted => _task.DateStarted;
        public DateTime DateCompleted => _task.DateCompleted;
        public bool AllowCancel => _task.AllowCancel;
        public string LocalizedMessage => _task.LocalizedMessage;
        public string MessageResourceKey => _task.MessageResourceKey;
        public string[] MessageParams => _task.MessageParams;

        public void CopyFrom(ILocalizable other)
        {
            _task.CopyFrom(other);
        }

        public ICommand CancelCommand { get; private set; }
        public ICommand ResumeCommand { get; private set; }
        public ICommand HideCommand { get; private set; }

        /// <summary>
        /// Any PropertyChanged the task raises while updating reaches bindings through the handler
        /// set in the constructor.
        /// </summary>
        public void UpdateTask(double progress, double bitrate, ILocalizable text, TaskStatus status, string taskInfo)
        {
            _task.UpdateTask(progress, bitrate, text, status, taskInfo);
        }
    }
}
