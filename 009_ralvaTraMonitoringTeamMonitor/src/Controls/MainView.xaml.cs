/*
 * Builds the main view user control by loading its markup-defined component tree when the control
 * is constructed.
 */
using Toolbox.Utils;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Monitoring.TeamMonitor.Controls
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
