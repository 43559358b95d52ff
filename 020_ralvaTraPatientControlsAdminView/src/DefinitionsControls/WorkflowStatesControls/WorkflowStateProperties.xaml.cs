/*
 * Code-behind for a WPF user control nested under the workflow state views, defined wholly by
 * XAML.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls.WorkflowStatesControls
{
    /// <summary>
    /// Interaction logic for WorkflowStateProperties.xaml
    /// </summary>
    public partial class WorkflowStateProperties : UserControl
    {
        public WorkflowStateProperties()
        {
            // InitializeComponent loads the XAML; the control assigns no DataContext in this
            // constructor.
            InitializeComponent();
        }
    }
}
