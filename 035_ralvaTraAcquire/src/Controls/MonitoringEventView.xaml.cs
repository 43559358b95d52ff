using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls
{
    /// <summary>
    /// Inspection comment dialog the team monitor opens by name with a MonitoringInspectionCommentViewModel;
    /// Save answers true, so the caller writes the comment to the monitoring log.
    /// </summary>
    public partial class MonitoringEventView : UserControl
    {
        public MonitoringEventView()
        {
            InitializeComponent();
            Loaded += (sender, args) => PART_Annotation.Focus();
        }

        private void _OnSave(object sender, RoutedEventArgs e)
        {
            var window = Parent as Window;
            window.DialogResult = true;
            window.Close();
        }

        private void _OnCancel(object sender, RoutedEventArgs e)
        {
            var window = Parent as Window;
            window.DialogResult = false;
            window.Close();
        }
    }
}
