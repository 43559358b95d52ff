using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings
{
    /// <summary>
    /// Dialog SingleChannelControlViewModel opens by name; OK and Cancel close it with that result.
    /// </summary>
    public partial class NewMontageDialog : UserControl
    {
        public NewMontageDialog()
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
