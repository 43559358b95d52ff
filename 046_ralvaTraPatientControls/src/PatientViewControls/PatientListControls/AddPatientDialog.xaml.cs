/*
 * Supplies the body of a patient-adding dialog that closes its parent window with DialogResult
 * true on save and false on close.
 */
using ralvaTra.Localization;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class AddPatientDialog : UserControl
    {
        public AddPatientDialog()
        {
            InitializeComponent();
        }

        private void _SaveClick(object sender, RoutedEventArgs e)
        {
            // The control must be the window's direct content, or window is null here.
            Window window = this.Parent as Window;
            window.DialogResult = true;
            window.Close();
        }

        private void _CloseClick(object sender, RoutedEventArgs e)
        {
            Window window = this.Parent as Window;
            window.DialogResult = false;
            window.Close();
        }
    }
}
