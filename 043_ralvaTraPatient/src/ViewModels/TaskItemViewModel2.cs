/*
 * Extends a task item view model with a retry command that is enabled only while the task status
 * is Error and asks the shared state to retry the task by its id; a flag passed at construction
 * sets whether the retry option is shown.
 */
using System;
using System.Windows.Input;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;


namespace ralvaTra.Patient.ViewModels
{
  public class TaskItemViewModel2 : TaskItemViewModel
  {
   
    bool _isRetryVisible;

    public bool IsRetryVisible
    {
      get { return _isRetryVisible; }
      set
      {
        _isRetryVisible = value;
        _SendPropertyChanged("IsRetryVisible");
      }
    }

    public ICommand RetryCommand { get; private set; }

    public TaskItemViewModel2(TaskItem task, PatientStateManager state, bool retryVisible)
      : base(task, state)
    {
      RetryCommand = new Command(_CanRetry, _ExecuteRetry);
      IsRetryVisible = retryVisible;
    }

    private bool _CanRetry()
    {
      return TaskStatus == TaskStatus.Error;
    }

    private void _ExecuteRetry()
    {
      try
      {
        // A failed retry is reported through State.Error rather than thrown out of the command.
        State.RetryTask(TaskItemId);
      }
      catch (Exception exception)
      {
        State.Error = exception;
      }
    }
  }
}
