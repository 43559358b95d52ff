/*
 * Code-behind for the connection properties view, which only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.MyInformationControls
{
    /// <summary>
    /// Interaction logic for ConnectionProperties.xaml
    /// </summary>
    public partial class ConnectionProperties
    {
        public ConnectionProperties()
        {
            this.InitializeComponent();
        }
    }
}
