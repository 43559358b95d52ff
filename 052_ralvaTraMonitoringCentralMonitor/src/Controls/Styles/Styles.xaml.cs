/*
 * Empty user control class with no members beyond a default constructor.
 */
using System.Windows.Controls;

namespace ralvaTra.Monitoring.CentralMonitor.Controls.Styles
{
    public class Styles : UserControl
    {
        public Styles()
        {
            
        }
    }
}
