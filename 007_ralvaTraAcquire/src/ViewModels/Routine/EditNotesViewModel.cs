/*
 * Keeps a draft of one exam's notes apart from the stored notes. The draft can be saved through
 * the patient data source, reset to the stored text, or hold the window open while the two differ.
 * The exam is loaded by ID, either the requested one or, during power-loss recovery of a started
 * recording, the recorder's exam, and each load resets the draft to the stored notes. Saving
 * writes the draft into the exam on a worker thread, puts the old notes back if that throws, and
 * announces the exam change through the shared state. The window is shown, hidden and activated
 * through delegates the view supplies.
 */
using Task = System.Threading.Tasks.Task;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using System;
using System.Threading.Tasks;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels.Routine
{
    public class EditNotesViewModel : PatientViewModelBase
    {
        /// <summary>
        /// Set by the view; any of them may be null, in which case the Invoke helpers and closing
        /// do nothing.
        /// </summary>
        public Action HideWindowAction { get; set; }
        public Action ShowWindowAction { get; set; }
        public Func<bool> ActivateWindowAction { get; set; }

        public string ExamNotes { get; set; }
        private string _editingExamNotes;
        public string EditingExamNotes
        {
            get => _editingExamNotes;
            set
            {
                // Writes are ignored while no exam is loaded, so with no exam the draft can only
                // be cleared through the field.
                if (CanEdit)
                {
                    _editingExamNotes = value;
                    _SendPropertyChanged(nameof(EditingExamNotes));
                    _SendPropertyChanged("UnsavedChanges");
                }
            }
        }

        public void WindowLostFocus()
        {
            var dirty = UnsavedChanges;
        }

        public void InvokeHide()
        {
            HideWindowAction?.Invoke();
        }

        public void InvokeShow()
        {
            ShowWindowAction?.Invoke();
        }

        public void InvokeActivate()
        {
            ActivateWindowAction?.Invoke();
        }

        public bool CanEdit
        {
            get => Exam != null;
        }

        public bool UnsavedChanges
        {
            get
            {
                // Both sides null, or a null draft, gives false; otherwise the draft counts as
                // changed unless it equals the stored text exactly, e.g. stored null with draft ""
                // gives true, stored "a" with draft "a" gives false.
                if (Exam?.Notes != null || EditingExamNotes != null)
                {
                    if (EditingExamNotes == null) return false;
                    return !EditingExamNotes.Equals(Exam?.Notes);
                }
                return false;
            }
        }

        private Command _bfCloseCommand;
        public Command CloseCommand
        {
            get
            {
                if (_bfCloseCommand == null)
                    _bfCloseCommand = new Command(_CanClose, _ExecuteClose);
                return _bfCloseCommand;
            }
        }

        public Command SaveCommand
        {
            get => new Command(_CanSave, async () => await _ExecuteSave());
        }

        async Task _ExecuteSave()
        {
            // The exam and its notes are captured first so the catch block restores the old notes
            // on that same object, even if Exam was replaced meanwhile.
            var savingExam = Exam;
            var previousNotes = savingExam?.Notes;
            try
            {
                Exam.Notes = EditingExamNotes;

                // Runs on a worker thread and writes only the Notes property; a false result shows
                // the privileges message, and the code then still goes on to raise the exam
                // change.
                if (!(await Task.Run(() => _PatientDataSource.UpdateExamProperties(Exam, new[] { "Notes" }))))
                {
                    _ShowNotEnoughPrivileges();
                }

                State.LocalPropertyChanged(LocalServiceHint.Exam, Exam.ExamId);
                _SendPropertyChanged(nameof(UnsavedChanges));
            }
            catch (Exception ex)
            {
                _logger.Error("Could not save Exam notes.", ex);
                if (savingExam != null) savingExam.Notes = previousNotes;
                _SendPropertyChanged(nameof(UnsavedChanges));
            }
        }

        bool _CanSave() => UnsavedChanges;

        bool _CanClose() => true;

        void _ExecuteClose()
        {
            // Closing is refused silently while the draft differs from the stored notes; the user
            // must save or discard first.
            if (UnsavedChanges) return;
            HideWindowAction?.Invoke();
        }

        private Command _bfDiscardCommand;
        public Command DiscardCommand
        {
            get
            {
                if (_bfDiscardCommand == null)
                    _bfDiscardCommand = new Command(_CanDiscard, _ExecuteDiscard);
                return _bfDiscardCommand;
            }
        }

        bool _CanDiscard() => UnsavedChanges;

        void _ExecuteDiscard()
        {
            // Copies the stored notes back into the draft, which makes UnsavedChanges false.
            EditingExamNotes = Exam?.Notes;
            _SendPropertyChanged(nameof(UnsavedChanges));
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // Nothing.
        }

        public EditNotesViewModel(IPatientData dataSource, PatientStateManager patientState, RecorderProxy recorder) : base(dataSource, patientState, irregularStateCheck: true)
        {
            _recorderProxy = recorder;
            _SubscribeToRefreshProperty();
        }

        Exam _exam;
        RecorderProxy _recorderProxy;

        public Exam Exam
        {
            get => _exam;
            set
            {
                _exam = value;
                _SendPropertyChanged(nameof(CanEdit));
                _SendPropertyChanged(nameof(UnsavedChanges));
            }
        }

        public void SetExamFromExamID(Guid? examid)
        {
            if (examid != null)
            {
                // During power-loss recovery of a started recording, the recorder's exam is loaded
                // in place of the requested ID.
                var exam = _recorderProxy?.HasStartedRecording == true && _recorderProxy?.ShouldBePowerLossRecovery == true ?
                _PatientDataSource?.GetExam(_recorderProxy.Exam.ExamId) :
                _PatientDataSource?.GetExam(examid.Value);
                Exam = exam;
            }
            else
            {
                // Cleared through the field before Exam is set, so the UnsavedChanges notification
                // raised by the Exam setter sees both sides null rather than a stale draft.
                _editingExamNotes = null;
                Exam = null;
                _SendPropertyChanged(nameof(EditingExamNotes));
            }
            // Replaces any pending draft with the freshly loaded notes; with no exam this write is
            // ignored by the setter.
            EditingExamNotes = Exam?.Notes;
        }

        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            if (hint == LocalServiceHint.Exam)
            {
                // Only a change to the exam being edited reloads it, which also discards the
                // current draft.
                if (uniqueId == Exam?.ExamId)
                {
                    SetExamFromExamID(uniqueId);
                }
            }
        }
    }
}
