/*
 * Builds its task items as TaskItemViewModel2 objects that carry a retry-button visibility flag,
 * and keeps that flag in step across the completed items. On login the flag is switched on before
 * the base login handling runs, and any exception is logged instead of rethrown. New items read
 * the current flag when _GetTaskItemViewModel creates them. Later changes to RetryVisible are
 * pushed to each completed item, which is read under the shared tasks lock.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// TaskProgressViewModel2 is needed for Acquisition, so TaskItemViewModel2 is needed
    /// TaskProgressViewModel uses TaskItemViewModel
    /// </summary>
    public class TaskProgressViewModel2 : TaskProgressViewModel
    {
        public TaskProgressViewModel2(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
        }

        // Hide Retry Button on Console Acquire

        private bool _retryVisible = false;

        protected bool RetryVisible
        {
            get { return _retryVisible; }
            set
            {
                // Setting the same value is a no-op. A real change is stored first and then copied
                // to every completed item, so items created later read the same value from the
                // field.
                if (_retryVisible == value)
                    return;
                _retryVisible = value;
                foreach (TaskItemViewModel2 item in this.CompletedModels)
                {
                    item.IsRetryVisible = value;
                }
            }
        }

        protected override void _LoggedIn(object sender, EventArgs e)
        {
            try
            {
                // Set before the base handler runs, so any item created after this point reads
                // true from the field.
                RetryVisible = true;
                base._LoggedIn(sender, e);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        protected override TaskItemViewModel _GetTaskItemViewModel(ITaskItem task)
        {
            // The task is wrapped in a new TaskItem, and the field is passed in directly, so the
            // item starts with the current retry visibility.
            return new TaskItemViewModel2(new ralvaTra.Patient.Data.TaskItem(task), State, _retryVisible);
        }

        protected IEnumerable<TaskItemViewModel2> CompletedModels
        {
            get
            {
                // The items are copied with ToArray inside the lock, so callers enumerate a
                // snapshot outside the lock. A null dictionary yields an empty array. A stored
                // value that is not a TaskItemViewModel2 makes Cast throw InvalidCastException.
                lock (_tasksLock)
                {
                    if (_completed == null)
                        return new TaskItemViewModel2[0];

                    return _completed.Values.Cast<TaskItemViewModel2>().ToArray();
                }
            }
        }
    }
}
