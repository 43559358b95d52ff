using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
    /// <summary>
    /// Dialog ExamWorkflowStateViewModel opens by name; Close closes it.
    /// </summary>
    public partial class MultilineTextDialog : UserControl
    {
        public MultilineTextDialog()
        {
            InitializeComponent();
        }

        private void _CloseClick(object sender, RoutedEventArgs e)
        {
            (Parent as Window).Close();
        }
    }
}
