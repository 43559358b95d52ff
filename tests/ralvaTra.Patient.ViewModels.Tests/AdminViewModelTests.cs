/*
 * Exercises the password policy and workflow state view models against a Fake<IPatientData>:
 * Answer supplies a result for each method name, and Calls is checked as the list of method names
 * that were invoked. AdminState stands in for PatientStateManager without running its
 * constructors, so only the lists a test sets hold values. In the password test, SetParameterValue
 * writes into a local string and GetParameterValue reads that string back, so saving from one view
 * model and building a second one round-trips through it.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Admin;
using Xunit;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// The administration view models as their views use them, against a faked data source.
    /// </summary>
    [Collection(ViewModelsFirst.Collection)]
    public class AdminViewModelTests
    {
        /// <summary>
        /// The shared state the view models read. PatientStateManager's constructors fill the static
        /// data with 025 types that hold WPF colours (Bed), which do not load under Mono, so it is
        /// made without running them; the test sets the lists it needs and refreshes load nothing.
        /// </summary>
        internal class AdminState : PatientStateManager
        {
            public static AdminState Create()
            {
                // GetUninitializedObject skips the instance constructors and leaves every instance
                // field at its default.
                return (AdminState)FormatterServices.GetUninitializedObject(typeof(AdminState));
            }

            /// <summary>
            /// Left empty so that any refresh the view models request keeps the lists the test set
            /// instead of loading new ones.
            /// </summary>
            public override void RefreshStaticData(RefreshHint hint)
            {
            }
        }

        [Fact]
        public void ThePasswordPolicySavedIsWhatANewViewModelReadsBack()
        {
            string stored = null;
            // Any parameter other than the policy reads as null, and stored starts as null, so the
            // first view model finds no saved policy.
            var data = new Fake<IPatientData>()
                .Answer("GetParameterValue", a => (Guid)a[0] == Parameters.PasswordPolicyString ? stored : null)
                .Answer("SetParameterValue", a => { if ((Guid)a[0] == Parameters.PasswordPolicyString) stored = (string)a[1]; return null; });
            var state = AdminState.Create();

            var policy = new PasswordPolicyViewModel(data.Instance, state);
            policy.MinimumNumberOfCharacters = 10;
            policy.MinimumNumberOfNumericalDigits = 2;
            policy.MinimumNumberOfCapitalLetters = 1;
            policy.MinimumNumberOfSpecialCharacters = 3;
            policy.MaximumPasswordAgeInDays = 90;
            policy.NumberOfWrongPasswordEntries = 5;
            // Save must write all six values into the one policy parameter, because that single
            // string is all the second view model can read back.
            policy.SaveCommand.Execute(null);

            var readBack = new PasswordPolicyViewModel(data.Instance, state);
            Assert.Equal(10, readBack.MinimumNumberOfCharacters);
            Assert.Equal(2, readBack.MinimumNumberOfNumericalDigits);
            Assert.Equal(1, readBack.MinimumNumberOfCapitalLetters);
            Assert.Equal(3, readBack.MinimumNumberOfSpecialCharacters);
            Assert.Equal(90, readBack.MaximumPasswordAgeInDays);
            Assert.Equal(5, readBack.NumberOfWrongPasswordEntries);
        }

        [Fact]
        public void AnEditedWorkflowStateReachesTheDataSourceAsSavedAndCancelSendsNothing()
        {
            var listed = WorkflowState.CreateWorkflowState(Guid.NewGuid(), "Reviewed", false);
            WorkflowState updated = null;
            // Only UpdateWorkflowState is answered, and its argument is kept so the test can check
            // what was sent.
            var data = new Fake<IPatientData>().Answer("UpdateWorkflowState", a => { updated = (WorkflowState)a[0]; return null; });
            var state = AdminState.Create();
            state.WorkflowStates = new[] { listed };
            var workflowStates = new WorkflowStatesViewModel(data.Instance, state);

            workflowStates.ListSelectedWorkflowState = listed;
            workflowStates.SelectedWorkflowState.WorkflowStateName = "Dropped";
            // Cancelling after an edit must make no call at all on the data source.
            workflowStates.CancelCommand.Execute(null);
            Assert.Empty(data.Calls);

            workflowStates.ListSelectedWorkflowState = listed;
            workflowStates.SelectedWorkflowState.WorkflowStateName = "Reported";
            Assert.True(workflowStates.SaveCommand.CanExecute(null));
            workflowStates.SaveCommand.Execute(null);

            Assert.Equal(new[] { "UpdateWorkflowState" }, data.Calls);
            Assert.Equal(listed.WorkflowStateId, updated.WorkflowStateId);
            Assert.Equal("Reported", updated.WorkflowStateName);
            // The listed item still has its old name, so the edits went to a separate
            // SelectedWorkflowState object and only the saved object carries the new name.
            Assert.Equal("Reviewed", listed.WorkflowStateName);
        }
    }
}
