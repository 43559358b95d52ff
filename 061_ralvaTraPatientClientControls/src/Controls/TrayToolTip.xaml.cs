/*
 * Code-behind for the TrayToolTip user control. Its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Client.Controls.Controls
{
    /// <summary>
    /// Interaction logic for TrayToolTip.xaml
    /// </summary>
    public partial class TrayToolTip : UserControl
    {
        public TrayToolTip()
        {
            this.InitializeComponent();
        }
    }
}
