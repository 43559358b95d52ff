/*
 * Code-behind for the settings view; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace ralvaTra.Monitoring.CentralMonitor.Controls.SettingsView
{
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
