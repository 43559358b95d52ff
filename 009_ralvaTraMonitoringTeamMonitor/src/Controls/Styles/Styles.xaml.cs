/*
 * Empty user-control class with only a parameterless constructor.
 */
using System.Windows.Controls;

namespace ralvaTra.Monitoring.TeamMonitor.Controls.Styles
{
    public class Styles : UserControl
    {
        public Styles()
        {
        }
    }
}
