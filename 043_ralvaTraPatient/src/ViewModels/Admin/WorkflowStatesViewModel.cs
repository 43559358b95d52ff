/*
 * Workflow states come from State.WorkflowStates; the list selection, the edit copy and four
 * commands decide together what is inserted, updated or deleted. Add starts an unlisted copy, so
 * Save inserts it, while a copy of a listed state is updated instead. After either write or a
 * confirmed delete, State is asked to refresh with RefreshHint.WorkflowStates, and
 * _StaticDataRefreshed turns such a refresh into a WorkflowStates notification. Server errors go
 * to State.Error rather than out of the commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// Edits one workflow state at a time: the list selection is copied into SelectedWorkflowState,
    /// which Save writes through the data source and Cancel drops. Editing is off on bedside
    /// stations, and the fixed workflow states cannot be changed or deleted.
    /// </summary>
    public class WorkflowStatesViewModel : PatientViewModelBase
    {
        /// <summary>
        /// The entry picked in the list; the edits happen on the copy in _selectedWorkflowState.
        /// </summary>
        private WorkflowState _listSelectedWorkflowState;
        private WorkflowState _selectedWorkflowState;

        public Command AddCommand { get; private set; }
        public Command DeleteCommand { get; private set; }
        public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public WorkflowStatesViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
            AddCommand = new Command(CanAdd, ExecuteAdd);
            DeleteCommand = new Command(CanDelete, ExecuteDelete);
            SaveCommand = new Command(CanSave, ExecuteSave);
            CancelCommand = new Command(CanCancel, ExecuteCancel);
        }

        public WorkflowState[] WorkflowStates
        {
            get { return State.WorkflowStates; }
        }

        public WorkflowState ListSelectedWorkflowState
        {
            get { return _listSelectedWorkflowState; }
            set
            {
                _listSelectedWorkflowState = value;
                _SendPropertyChanged("ListSelectedWorkflowState");
                // Edits go to a copy, so the list entry stays as it is until Save and Cancel just
                // drops the copy.
                SelectedWorkflowState = _listSelectedWorkflowState != null ? Tools.Copy(_listSelectedWorkflowState) : null;
            }
        }

        public WorkflowState SelectedWorkflowState
        {
            get { return _selectedWorkflowState; }
            set
            {
                _selectedWorkflowState = value;
                _SendPropertyChanged("SelectedWorkflowState");
            }
        }

        public bool CanAdd()
        {
            return !State.IsBedside;
        }

        public void ExecuteAdd()
        {
            // Must come first: this setter also nulls SelectedWorkflowState and would otherwise
            // erase the new state.
            ListSelectedWorkflowState = null;
            // The fresh Guid matches no listed id, so CanSave's uniqueness check compares the new
            // state's name against every listed state.
            SelectedWorkflowState = WorkflowState.CreateWorkflowState(Guid.NewGuid(), string.Empty, false);
        }

        /// <summary>
        /// Example: with a listed state "Done" of id A, a state of id B named " done " cannot be
        /// saved, while A renamed to "DONE" can, because its own id is excluded. The copy's Error
        /// must also be empty and its CanModify true.
        /// </summary>
        public bool CanSave()
        {
            // A name must be unique, compared after trimming and ignoring case, excluding the state
            // itself.
            return !State.IsBedside &&
                   SelectedWorkflowState != null &&
                   SelectedWorkflowState.CanModify &&
                   string.IsNullOrEmpty(SelectedWorkflowState.Error) &&
                   !State.WorkflowStates.Any(w => w.WorkflowStateName.Trim().ToLower() == SelectedWorkflowState.WorkflowStateName.Trim().ToLower() && w.WorkflowStateId != SelectedWorkflowState.WorkflowStateId);
        }

        public void ExecuteSave()
        {
            try
            {
                using (new WaitCursor())
                {
                    // A form not taken from the list is a new state.
                    if (ListSelectedWorkflowState == null)
                        _PatientDataSource.InsertWorkflowState(SelectedWorkflowState);
                    else
                        _PatientDataSource.UpdateWorkflowState(SelectedWorkflowState);
                    // Only reached when the insert or update did not throw.
                    State.RefreshStaticData(RefreshHint.WorkflowStates);
                }
                // Reset only after success, so a failed write leaves the user's edits in place.
                SelectedWorkflowState = null;
                ListSelectedWorkflowState = null;
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        public bool CanCancel()
        {
            return !State.IsBedside && SelectedWorkflowState != null;
        }

        public void ExecuteCancel()
        {
            SelectedWorkflowState = null;
            ListSelectedWorkflowState = null;
        }

        public bool CanDelete()
        {
            // A fixed state (CanModify false) has its delete disabled even while selected.
            return !State.IsBedside && ListSelectedWorkflowState != null && ListSelectedWorkflowState.CanModify;
        }

        public void ExecuteDelete()
        {
            try
            {
                var msgbox = _GetService<IMessageBoxService>();
                // The state's name is put into the localized question; any answer but Yes returns
                // without a change.
                if (msgbox.ShowYesNoQuestion(_LoadString("DeleteWorkflowStateString"),
                                             string.Format(_LoadString("DeleteWorkflowStateQuestion"), ListSelectedWorkflowState.WorkflowStateName))
                    != MessageBoxResult.Yes)
                {
                    return;
                }

                bool deleted;
                using (new WaitCursor())
                {
                    // False means the server kept the state because exams or exam types still use it.
                    deleted = _PatientDataSource.DeleteWorkflowState(ListSelectedWorkflowState.WorkflowStateId);
                }
                if (!deleted)
                {
                    // A refused delete leaves the selection and the list as they were.
                    msgbox.ShowErrorMessage(_LoadString("DeleteWorkflowStateString"), _LoadString("WorkflowStateInUseError"));
                    return;
                }
                using (new WaitCursor())
                {
                    State.RefreshStaticData(RefreshHint.WorkflowStates);
                }
                // Also clears the edit copy through the list setter.
                ListSelectedWorkflowState = null;
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // Tests only the WorkflowStates bit of the combined hint; other refreshes raise
            // nothing here.
            if ((hint & RefreshHint.WorkflowStates) == RefreshHint.WorkflowStates)
                _SendPropertyChanged("WorkflowStates");
        }
    }
}
