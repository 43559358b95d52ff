/*
 * Builds the monitoring logs popup user control by loading its markup-defined components when the
 * control is constructed.
 */
using ralvaTra.Signum.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Monitoring.TeamMonitor.Controls
{
    /// <summary>
    /// Interaction logic for MonitoringLogsPopup.xaml
    /// </summary>
    public partial class MonitoringLogsPopup : UserControl
    {
        public MonitoringLogsPopup()
        {
            InitializeComponent();
        }
    }
}
