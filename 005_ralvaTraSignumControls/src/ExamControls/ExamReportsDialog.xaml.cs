using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.ExamControls
{
    /// <summary>
    /// Dialog ExamWorkflowStateViewModel opens by name; Close closes it.
    /// </summary>
    public partial class ExamReportsDialog : UserControl
    {
        public ExamReportsDialog()
        {
            InitializeComponent();
        }

        private void _CloseClick(object sender, RoutedEventArgs e)
        {
            (Parent as Window).Close();
        }
    }
}
