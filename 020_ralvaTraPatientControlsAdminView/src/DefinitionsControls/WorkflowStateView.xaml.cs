/*
 * Code-behind for a WPF user control that does nothing beyond loading the visual tree declared in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Localization;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls
{
    /// <summary>
    /// Interaction logic for WorkflowStateView.xaml
    /// </summary>
    public partial class WorkflowStateView : UserControl
    {
        public WorkflowStateView()
        {
            // InitializeComponent loads the XAML; no DataContext is set here, so bindings use the
            // one the control receives.
            InitializeComponent();
        }
    }
}
