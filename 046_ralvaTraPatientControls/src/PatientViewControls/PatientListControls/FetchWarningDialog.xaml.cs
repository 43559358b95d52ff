/*
 * Code-behind for a dialog placed directly in a Window. Its fetch button confirms the dialog by
 * setting DialogResult to true and closing the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    /// <summary>
    /// Interaction logic for FetchWarningDialog.xaml
    /// </summary>
    public partial class FetchWarningDialog : UserControl
    {
        public FetchWarningDialog()
        {
            this.InitializeComponent();
        }

        private void FetchButton_Click(object sender, RoutedEventArgs e)
        {
            var window = this.Parent as Window;
            window.DialogResult = true;
            window.Close();
        }
    }
}
