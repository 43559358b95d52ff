/*
 * Sets up an exam folder dialog in its constructor: it fetches the exam's folder path and file
 * table, checks the user's change and delete rights, decides whether local files may be deleted,
 * wires the delete and confirm commands and registers for task updates.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.ViewModels
{
    public class ExamFolderDialogViewModel : ExamFolderDialogViewModelBase
    {
        public ExamFolderDialogViewModel(IPatientData source, PatientStateManager state, Exam exam) : base(source, state, exam)

        {
            var folderProperties = _PatientDataSource.GetExamFolderInfo(exam.ExamId);

            Folder = folderProperties.ExamFullPath;
            Grid = folderProperties.ExamFolderInfoTable;

            HasUserFullAccess = source.DoesUserHaveAccess(Exam.ExamId, AccessLevel.CanChangeContentOfExam|AccessLevel.CanDeleteExam);

            // Local deletion is offered only while acquiring, when the exam has a recorded path,
            // is not in the Recording workflow state and the folder table has at least one row.
            IsDeleteLocalFilesButtonVisible = State.IsAcquire && Exam.RecordedPath != null && Exam.WorkflowStateId != FixedWorkflowStates.Recording && Grid.Rows.Count > 0;
            DeleteLocalFilesCommand = new Command(_CanDeleteLocalFiles, _ExecuteDeleteLocalFiles);
            ConfirmDeleteFilesCommand = new Command(_IsConfirmVerified, _ExecuteDeleteLocalFilesTask);
            State.SubscribeToTaskUpdates(this);

        }

    }
}
