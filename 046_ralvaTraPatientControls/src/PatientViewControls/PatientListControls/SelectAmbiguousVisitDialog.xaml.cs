using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    /// <summary>
    /// Dialog that VisitViewModel opens by name; OK and Cancel close it with that result.
    /// </summary>
    public partial class SelectAmbiguousVisitDialog : UserControl
    {
        public SelectAmbiguousVisitDialog()
        {
            InitializeComponent();
        }

        private void _OkClick(object sender, RoutedEventArgs e)
        {
            (Parent as Window).DialogResult = true;
        }

        private void _CancelClick(object sender, RoutedEventArgs e)
        {
            (Parent as Window).DialogResult = false;
        }
    }
}
