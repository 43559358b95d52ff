using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings.Perspectives
{
    /// <summary>
    /// Dialog PerspectivesEditorViewModel opens by name; OK and Cancel close it with that result.
    /// </summary>
    public partial class AddPerspectiveDialog : UserControl
    {
        public AddPerspectiveDialog()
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
