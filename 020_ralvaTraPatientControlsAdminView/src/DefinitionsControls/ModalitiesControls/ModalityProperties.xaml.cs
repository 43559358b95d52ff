/*
 * Code-behind for a WPF user control nested under the modality views, defined wholly by its XAML.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls.ModalitiesControls
{
    /// <summary>
    /// Interaction logic for ModalityProperties.xaml
    /// </summary>
    public partial class ModalityProperties : UserControl
    {
        public ModalityProperties()
        {
            // InitializeComponent loads the XAML; bindings depend on the DataContext the control
            // receives.
            InitializeComponent();
        }
    }
}
