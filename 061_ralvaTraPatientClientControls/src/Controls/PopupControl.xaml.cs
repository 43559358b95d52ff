/*
 * Code-behind for the PopupControl user control. Its constructor only loads the XAML layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Client.Controls.Controls
{
    /// <summary>
    /// Interaction logic for PopupControl.xaml
    /// </summary>
    public partial class PopupControl : UserControl
    {
        public PopupControl()
        {
            this.InitializeComponent();
        }
    }
}
