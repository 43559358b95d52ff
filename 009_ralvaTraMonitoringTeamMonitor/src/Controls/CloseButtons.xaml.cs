/*
 * Builds the close-buttons user control by loading its markup-defined components when it is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Monitoring.TeamMonitor.Controls
{
    public partial class CloseButtons : UserControl
    {
        public CloseButtons()
        {
            InitializeComponent();
        }

    }
}
