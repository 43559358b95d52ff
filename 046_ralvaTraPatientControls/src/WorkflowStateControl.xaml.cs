/*
 * Shows an exam's workflow-state buttons and lets other code run its review command.
 */
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Patient.Controls
{
    /// <summary>
    /// The workflow-state buttons of the selected exam (an ExamWorkflowStateViewModel).
    /// </summary>
    public partial class WorkflowStateControl : UserControl
    {
        public WorkflowStateControl()
        {
            InitializeComponent();
        }

        public void ReviewSelectedExam()
        {
            // Does nothing when DataContext is not an ExamWorkflowStateViewModel or when the
            // command refuses to run.
            var vm = DataContext as ExamWorkflowStateViewModel;
            if (vm != null && vm.ReviewExamCommand.CanExecute(null))
                vm.ReviewExamCommand.Execute(null);
        }
    }
}
