/*
 * Code-behind for a WPF user control whose content and bindings are all defined in the matching
 * XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Localization;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls
{
    /// <summary>
    /// Interaction logic for ApplicationView.xaml
    /// </summary>
    public partial class ApplicationView : UserControl
    {
        public ApplicationView()
        {
            // InitializeComponent loads the XAML tree; named elements exist only after this call
            // returns.
            InitializeComponent();
        }
    }
}
