/*
 * Code-behind for a WPF user control whose content and bindings come entirely from its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Localization;

namespace ralvaTra.Patient.Controls.AdminViewControls.DefinitionsControls
{
    /// <summary>
    /// Interaction logic for ModalityView.xaml
    /// </summary>
    public partial class ModalityView : UserControl
    {
        public ModalityView()
        {
            // InitializeComponent builds the visual tree; named elements are unusable before this
            // call.
            InitializeComponent();
        }
    }
}
