/*
 * Code-behind for a dialog placed directly in a Window. Its OK handler confirms the dialog by
 * setting the window's DialogResult to true and then closing the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using ralvaTra.Branding;


namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    /// <summary>
    /// Interaction logic for MakeExamAvailableOfflineDialog.xaml
    /// </summary>
    public partial class MakeExamAvailableOfflineDialog : UserControl
    {
        public MakeExamAvailableOfflineDialog()
        {
            this.InitializeComponent();
        }

        private void _OkClicked(object sender, RoutedEventArgs e)
        {
            var window = this.Parent as Window;
            window.DialogResult = true;
            window.Close();
        }
    }
}
