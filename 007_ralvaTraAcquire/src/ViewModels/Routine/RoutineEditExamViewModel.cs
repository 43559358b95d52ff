/*
 * Extends exam editing for routine use next to a recorder. A save while another exam is being
 * recorded asks first and may cancel the edit instead, and after a save the running recording's
 * exam info is updated. IsSaving is set in _OnSaving and cleared at the end of _OnSaved, so
 * exam-change refreshes raised during the save don't reload the exam. Exams load with the same
 * power-loss recovery choice as the notes editor, and each loaded exam is passed to the shared
 * state before it is set.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using System;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Acquire.ViewModels.Routine
{
    public class RoutineEditExamViewModel : ExtendedEditExamViewModel
    {
        public RecorderProxy RecorderProxy { get; set; }

        /// <summary>
        /// A recorder is required because every save path reads it.
        /// </summary>
        public RoutineEditExamViewModel(IPatientData source, PatientStateManager state, RecorderProxy recorder) : base(source, state)
        {
            if (recorder == null)
            {
                throw new ArgumentNullException(nameof(recorder));
            }
            RecorderProxy = recorder;
        }

        public bool IsSaving { get; set; }

        public override void ExecuteSave()
        {

            // Asks only when a recording is running for a different exam; Yes cancels the edit,
            // any other answer continues with the normal save.
            if (RecorderProxy.HasStartedRecording && RecorderProxy.Exam.Id != IdOfExam)
            {
                if (_GetService<IMessageBoxService>().ShowYesNoQuestion(Strings.EditOngoingRecordingString, Strings.EditOngoingRecordingInformationString) == Toolbox.Utils.Interfaces.MessageBoxResult.Yes)
                {
                    ExecuteCancel();
                    return;
                }
            }

            base.ExecuteSave();
        }

        protected override void _OnSaving()
        {
            IsSaving = true;
            _OnSavingSteps();
            base._OnSaving();
        }

        protected override void _OnSaved()
        {
            _NotifyProperties();
            _UpdateRecorderProxyExamInfo();

            base._OnSaved();
            // Cleared only after the base step completes, so refreshes arriving in between are
            // skipped.
            IsSaving = false;
        }

        protected virtual void _NotifyProperties()
        {
        }

        protected virtual void _OnSavingSteps()
        {
            _CheckAndFixWorkflowState();
        }

        protected void _UpdateRecorderProxyExamInfo()
        {
            //Update the exam through the RecorderProxy
            //if ongoing recoridng
            if (RecorderProxy.HasStartedRecording)
            {
                // Only a running recording receives the info; AssignedTo is the assignee's name,
                // or null when unassigned.
                RecorderProxy.SetInfo(new ExamInfo(Exam)
                {
                    AssignedTo = Exam.AssignedTo?.Name
                });
            }
        }

        protected void _CheckAndFixWorkflowState()
        {
            // Reloads the exam from the data source by its ID and hands that copy to the shared
            // state before the base saving step runs.
            var exam = _PatientDataSource.GetExam(Exam.ExamId);
            State.PopulateExam(exam);
        }

        public override bool IsReadOnly
        {
            // Always editable here; assignments still reach the base setter.
            get => false;
            set => base.IsReadOnly = value;
        }

        public virtual void SetExamFromExamID(Guid? examid)
        {
            if (examid != null)
            {
                var exam = RecorderProxy?.HasStartedRecording == true && RecorderProxy?.ShouldBePowerLossRecovery == true ?
                _PatientDataSource?.GetExam(RecorderProxy.Exam.ExamId) :
                _PatientDataSource?.GetExam(examid.Value);
                State.PopulateExam(exam);
                Exam = exam;
            }
            else
                Exam = null;
        }

        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            base._RefreshProperty(hint, uniqueId);
            // The base refresh always runs, but the exam is not reloaded while a save is in
            // progress.
            if (IsSaving) return;
            if (hint == LocalServiceHint.Exam)
            {
                if (uniqueId == Exam?.ExamId)
                {
                    SetExamFromExamID(Exam?.ExamId);
                }
            }
        }
    }
}
