using System;
using System.Linq;
using System.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Edits one exam of a visit: its workflow state (ExamWorkflowStateViewModel) and the users
    /// permitted on its visit. Save or cancel is reported through OperationCompleted.
    /// </summary>
    public class EditExamViewModel : ExamViewModel
    {
        protected User[] _permittedUsers;
        protected User[] _modifyAccessUsers;
        protected Guid _permittedUsersVisitId;
        protected CancellationTokenSource _cancellation;
        private readonly bool _allowEmpty;

        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        public EditExamViewModel(IPatientData source, PatientStateManager state, bool allowEmpty = false)
            : base(source, state)
        {
            _allowEmpty = allowEmpty;
            ExamWorkflowStateViewModel = new ExamWorkflowStateViewModel(source, state);
            // The commands the workflow view model leaves to its owner; set before any exam, since
            // setting Exam builds the workflow steps from them. Launches pass { exam, visit }.
            var workflow = ExamWorkflowStateViewModel;
            workflow.ReviewExamCommand = workflow.ReviewExamQuickCommand = new Command(() => Exam != null && Exam.CanReview, () => _Run(() => _GetService<ILaunchService>().LaunchReview(_LaunchStates())));
            workflow.StartApplicationCommand = new Command(() => Exam != null, () => _Run(() => _GetService<ILaunchService>().LaunchApplication(_LaunchStates())));
            workflow.CreateReportCommand = new Command(() => Exam != null, () => { CreateReportListViewModel(); if (ReportsListViewModel.CreateReportCommand.CanExecute(null)) ReportsListViewModel.CreateReportCommand.Execute(null); });
            // Scheduling and importing are done in the main window's Schedule and Import views.
            workflow.ScheduleExamCommand = new Command(() => Exam != null && _GetService<IPagingService>() != null, () => _GetService<IPagingService>().IsScheduleViewSelected = true);
            workflow.NavigateToImportCommand = new Command(() => Exam != null && _GetService<IPagingService>() != null, () => _GetService<IPagingService>().IsImportViewSelected = true);
        }

        /// <summary>
        /// The exam and its visit (loaded when none is set), as the launch service takes them.
        /// </summary>
        private object[] _LaunchStates()
        {
            return new object[] { Exam, Visit ?? _PatientDataSource.GetVisit(Exam.VisitId) };
        }

        /// <summary>
        /// Runs the action under a wait cursor; failures go to State.Error.
        /// </summary>
        private void _Run(Action action)
        {
            try
            {
                using (new WaitCursor())
                    action();
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        public ExamWorkflowStateViewModel ExamWorkflowStateViewModel { get; private set; }

        public bool IsPopulateMovementsEnabled { get; set; } = true;

        public bool IsPopulateReportResultsEnabled { get; set; } = true;

        /// <summary>
        /// The reports of the exam; built when its reports are first shown (CreateReportListViewModel).
        /// </summary>
        public ReportsListViewModel ReportsListViewModel { get; private set; }

        public void CreateReportListViewModel()
        {
            if (ReportsListViewModel == null)
            {
                ReportsListViewModel = new ReportsListViewModel(_PatientDataSource, State);
                _SendPropertyChanged("ReportsListViewModel");
            }
            ReportsListViewModel.Exam = Exam;
        }

        public override Exam Exam
        {
            get { return _exam; }
            set
            {
                bool refreshUsers = value == null || value.VisitId != _permittedUsersVisitId;
                _exam = value;
                if (value != null)
                    IsReadOnly = value.ReadOnly;
                ExamWorkflowStateViewModel.Exam = value;
                _SendPropertyChanged("Exam");
                _SendPropertyChanged("IsExamIdReadOnly");
                _RefreshPermittedUsers(refreshUsers);
            }
        }

        /// <summary>
        /// Loads the exam's visit; without an exam (and allowEmpty not set) there is nothing to edit.
        /// </summary>
        public void Initialize()
        {
            if (Exam == null)
            {
                if (!_allowEmpty)
                    throw new InvalidOperationException("No exam to edit.");
                return;
            }
            if (Exam.VisitId != Guid.Empty)
                Visit = _PatientDataSource.GetVisit(Exam.VisitId, null);
        }

        /// <summary>
        /// Clears the cached user lists; with refreshUsers the next read reloads them for the
        /// exam's visit.
        /// </summary>
        protected void _RefreshPermittedUsers(bool refreshUsers)
        {
            if (!refreshUsers)
                return;
            _permittedUsers = null;
            _modifyAccessUsers = null;
            _permittedUsersVisitId = Guid.Empty;
            _SendPropertyChanged("PermittedUsers");
            _SendPropertyChanged("ModifyAccessUsers");
        }

        public User[] PermittedUsers
        {
            get { return _permittedUsers ?? (_permittedUsers = _LoadUsers(AccessLevel.Read)); }
        }

        public User[] ModifyAccessUsers
        {
            get { return _modifyAccessUsers ?? (_modifyAccessUsers = _LoadUsers(AccessLevel.ModifyAccess)); }
        }

        private User[] _LoadUsers(AccessLevel level)
        {
            if (_exam == null || _exam.VisitId == Guid.Empty)
                return null;
            try
            {
                Guid[] users = _PatientDataSource.GetPermittedUsersByAccessLevel(_exam.VisitId, (int)level);
                _permittedUsersVisitId = _exam.VisitId;
                return State.Users.Where(u => users.Contains(u.UserId)).ToArray();
            }
            catch (Exception e)
            {
                State.Error = e;
            }
            return null;
        }

        protected virtual void _AddExamPropertiesAccessedAuditTrailIfAppropriate()
        {
        }

        /// <summary>
        /// The exam's own id text (Exam.Id).
        /// </summary>
        public string IdOfExam => Exam?.Id;

        /// <summary>
        /// Saves the edited exam between _OnSaving and _OnSaved and reports Save.
        /// </summary>
        public virtual void ExecuteSave()
        {
            try
            {
                _OnSaving();
                _PatientDataSource.UpdateExam(Exam);
                _OnSaved();
                _OnOperationCompleted(OperationCompletedEventArgs.OperationType.Save);
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        protected virtual void _OnSaving()
        {
        }

        protected virtual void _OnSaved()
        {
        }

        /// <summary>
        /// Drops the edits by reloading the exam and reports Cancel.
        /// </summary>
        public void ExecuteCancel()
        {
            if (Exam != null)
                Exam = _PatientDataSource.GetExam(Exam.ExamId);
            _OnOperationCompleted(OperationCompletedEventArgs.OperationType.Cancel);
        }

        protected void _OnOperationCompleted(OperationCompletedEventArgs.OperationType type)
        {
            OperationCompleted?.Invoke(this, new OperationCompletedEventArgs(type));
        }
    }
}
