/*
 * WPF user control code-behind with no logic of its own beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls.ApplicationsControls
{
    /// <summary>
    /// Interaction logic for ApplicationProperties.xaml
    /// </summary>
    public partial class ApplicationProperties : UserControl
    {
        public ApplicationProperties()
        {
            // Without this call the control renders with no content.
            InitializeComponent();
        }
    }
}
