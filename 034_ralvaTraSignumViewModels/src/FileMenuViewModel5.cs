/*
 * Extends the file menu with video deletion, refresh after exam updates, and starting a Loreta
 * analysis. Deleting a video is allowed only for an exam with video whose workflow state lies
 * between Recording and Archived. The user must hold all four required access flags. Execution
 * checks that the exam can be accessed, lets the user choose streams in a dialog, and starts a
 * background delete task. When the patient state reports that the current exam was updated, exam
 * and video data are reloaded and players for streams no longer in the sync info are removed.
 */
namespace ralvaTra.Signum.ViewModels
{
  using ralvaTra.Patient.Data;
  using ralvaTra.Patient.Extensions;
  using ralvaTra.Patient.ViewModels;
  using ralvaTra.Signum.Data;
  using ralvaTra.Signum.ViewModels.Video;
  using System;
  using System.Linq;
  using Toolbox.Utils;
  using Toolbox.Utils.Interfaces;

  public class FileMenuViewModel5 : FileMenuViewModel
  {
    public FileMenuViewModel5(ReaderStateManager state, IPatientData data, PatientStateManager proxy)
      : base(state, data, proxy)
    {
      _PatientState.RefreshProperty +=
        _PatientStateOnRefreshProperty;
    }


    protected override bool _CanDeleteVideo()
    {
      try
      {
        // HasFlag with the combined value requires all four access flags, not just one of them.
        bool examIsOk = State.CurrentExam != null &&
          State.CurrentExam.HasVideo.HasValue &&
          State.CurrentExam.HasVideo.Value &&
          State.IsLoggedIn &&
          State.CurrentExam.CurrentUserAccessLevel.HasFlag(AccessLevel.Recording | AccessLevel.Interpretation | AccessLevel.ConfigurationChange | AccessLevel.StateChange);

        bool stateIsOk = false;
        if (examIsOk)
        {
          // Workflow states for the exam's type, sorted by workflow order, so indexes reflect
          // position in the workflow.
          var orderedStates =
            (from w in _PatientState.PopulatedWorkflowStates
             where w.ExamTypeId == State.CurrentExam.ExamTypeId
             orderby w.WorkflowOrder
             select w).ToList();

          // FindIndex yields -1 for a missing state; if Archived is absent no current index is
          // below -1, so deletion stays disabled.
          var recordingStateIndex = orderedStates.FindIndex((x) => x.WorkflowStateId == FixedWorkflowStates.Recording);
          var currentStateIndex = orderedStates.FindIndex((x) => x.WorkflowStateId == State.CurrentExam.WorkflowStateId);
          var archivedStateIndex = orderedStates.FindIndex((x) => x.WorkflowStateId == FixedWorkflowStates.Archived);

          stateIsOk = currentStateIndex > recordingStateIndex && currentStateIndex < archivedStateIndex;
        }

        return examIsOk && stateIsOk;
      }
      catch (Exception ex)
      {
        // Any failure while evaluating is logged and treated as "cannot delete".
        _Logger.Error(ex);
        return false;
      }
    }

    protected override void _ExecuteDeleteVideo()
    {
      // The stored stream-number info must exist before anything is shown; an empty or missing
      // record aborts with an exception.
      var infoBytes = _PatientData.GetFileInfo(State.CurrentExam.ExamId, InfoTypes.VideoStreamNumbersInfo);
      if (infoBytes == null || infoBytes.Length == 0)
      {
        throw new Exception("Video deletion operation can not be applied to the exam without video files.");
      }

      if (!_ValidateExamAccess())
      {
        return;
      }

      var streamNumbers = Toolbox.Utils.Tools.DataContractDeserialize<VideoStreamNumbersInfo>(infoBytes);
      if (streamNumbers != null && streamNumbers.VideoStreamNumbers.Count > 0)
      {
        var vm = new DeleteVideoWarningDialogViewModel();
        vm.WarningMessage = _LoadString("DeleteExamVideoWarningMessageString");

        foreach (var index in streamNumbers.VideoStreamNumbers)
        {
          // With a single stream it is preselected; with several, the user must pick.
          vm.VideoItems.Add(new DeleteVideoItem()
          {
            Index = index,
            IsSelected = streamNumbers.VideoStreamNumbers.Count == 1
          });
        }

        var result = _GetService<IDialogService>().
          ShowTransparentDialog("ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.DeleteVideoWarningDialog", "ralvaTra.Patient.Controls",
          vm, 1);

        if ((bool)result)
        {
          var param = new DeleteVideoTaskParameters();
          param.UserAccessLevel = State.CurrentExam.CurrentUserAccessLevel;
          foreach (var item in vm.VideoItems.Where(x => x.IsSelected))
          {
            param.StreamNos.Add(item.Index);
          }

          // Database info is updated only when every stream is deleted: 3 streams with 3 selected
          // gives true, 2 selected gives false.
          param.UpdateDatabaseInfo = streamNumbers.VideoStreamNumbers.Count == param.StreamNos.Count;
          // The deletion runs as an exam task with the serialized parameters rather than inline.
          _PatientData.StartNewExamTask2(State.CurrentExam.ExamId, FixedTaskTypes.DeleteVideoTask, param.Serialize());
        }
      }
    }

    public override void Dispose()
    {
      _PatientState.RefreshProperty -= _PatientStateOnRefreshProperty;
      base.Dispose();
    }

    /// <summary>
    /// Reacts only to ExamUpdated hints for the exam currently open; exam data is refreshed before
    /// video data and the players, so pruning sees the new sync info.
    /// </summary>
    private void _PatientStateOnRefreshProperty(object sender,
      PatientStateManager.
      RefreshPropertyEventArgs e)
    {
      if (e.LocalServiceHint == LocalServiceHint.ExamUpdated
        && State.CurrentExam != null
        && e.UniqueId == State.CurrentExam.ExamId)
      {
        State.RefreshExamData(ReaderRefreshHint.Exam);
        State.RefreshExamData(ReaderRefreshHint.Video);
        _UpdateVideoPlayers(e.UniqueId);
        State.ViewModels.VideoFileViewModel.Refresh();
      }
    }

    private void _UpdateVideoPlayers(Guid examId)
    {
      // Players are kept only for stream numbers in the exam's sync info; if there is no sync info
      // or it has no stream numbers, every player is removed.
      var syncInfo = Toolbox.Utils.Tools.DataContractDeserialize<VideoSyncInfo>(
        _PatientData.GetFileInfo(examId, ralvaTra.Signum.Data.InfoTypes.VideoSyncInfo));
      var resultStreamNos = new System.Collections.Generic.List<ushort>();
      var syncInfoVideoStreamNos = syncInfo?.StreamNos?.Distinct().ToList();
      if (syncInfoVideoStreamNos != null)
      {
        resultStreamNos.AddRange(syncInfoVideoStreamNos);
      }

      // Players are collected first and removed afterwards so the VideoPlayers collection is not
      // modified while it is being enumerated.
      var playerToremove = new System.Collections.Generic.List<VideoPlayViewModel>();
      foreach (var player in State.ViewModels.VideoPlayViewModel.VideoPlayers)
      {
        if (!resultStreamNos.Contains(player.StreamNo))
        {
          playerToremove.Add(player);
        }
      }

      foreach (var player in playerToremove)
      {
        // Each player is disposed before it leaves the collection.
        player.Dispose();
        State.ViewModels.VideoPlayViewModel.VideoPlayers.Remove(player);
      }
    }

    /// <summary>
    /// Confirms that video deletion is allowed, then requests foreground access with the four flags
    /// and releases it at once. This only probes whether the exam is in use; the deletion itself
    /// happens in the later task.
    /// </summary>
    private bool _ValidateExamAccess()
    {
      if (_PatientData.CanDeleteExamVideo(State.CurrentExam.ExamId, true))
      {
        var accessInfo = _PatientState.RequestAccessInfo(State.CurrentExam.ExamId,
          AccessLevel.Interpretation |
          AccessLevel.Recording |
          AccessLevel.ConfigurationChange |
          AccessLevel.StateChange,
          AccessApplicationTypes.Foreground);
        if (accessInfo.AccessCode == Guid.Empty)
        {
          _ShowNoAccessMessage();
          return false;
        }

        _PatientData.ReleaseAccess(accessInfo.AccessCode);
      }
      else
      {
        _ShowNoAccessMessage();
        return false;
      }

      return true;
    }

    protected override bool _CanStartLoreta()
    {
      // Needs at least one Connectivity event and an exam outside the Recording state; with no
      // current exam the state comparison is false, so only the event check applies.
      if (!State.Events.Any(e => e.EventTypeId == EventTypes.Connectivity) ||
        State.CurrentExam?.WorkflowStateId == FixedWorkflowStates.Recording)
      {
        return false;
      }

      return true;
    }

    protected override void _ExecuteStartLoreta()
    {
      var examId = ((ReaderStateManager)State).CurrentExam.ExamId;
      try
      {
        if (_ShowOkCancelWarningMsgBox("ConnectivityAnalysisWarningString"))
        {
          // Started only after the user confirms the warning; failures are logged and not shown.
          _PatientData.StartLoretaAnalysis(examId);
        }
      }
      catch (Exception ex)
      {
        _Logger.Error(ex);
      }
    }

    private void _ShowNoAccessMessage()
    {
      _GetService<IMessageBoxService>().ShowInfoMessage(_LoadString("NoAccessString"),
        _LoadString("DeleteExamVideoExamIsInUseString"), null);
    }

    /// <summary>
    /// Shows the confirmation dialog and then reads PressedOK from its view model to return the
    /// user's choice.
    /// </summary>
    private bool _ShowOkCancelWarningMsgBox(string resourceString)
    {
      var n = new OkCancelControlViewModel(_LoadString(resourceString), 160, 350, true);
      _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.CommonControls." +
        "OkCancelControl", "ralvaTra.Patient.Controls", n, 1);
      return n.PressedOK;
    }
  }
}
