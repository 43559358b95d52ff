/*
 * A user control whose content comes from markup; the constructor only loads it.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Interaction logic for OnlineImpedanceControl.xaml
    /// </summary>
    public partial class OnlineImpedanceControl : UserControl
    {
        public OnlineImpedanceControl()
        {
            InitializeComponent();
        }
    }
}
