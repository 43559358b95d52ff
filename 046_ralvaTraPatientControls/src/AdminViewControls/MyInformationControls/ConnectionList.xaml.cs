/*
 * Code-behind for the connection list view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.MyInformationControls
{
    /// <summary>
    /// Interaction logic for ConnectionList.xaml
    /// </summary>
    public partial class ConnectionList
    {
        public ConnectionList()
        {
            this.InitializeComponent();
        }
    }
}
