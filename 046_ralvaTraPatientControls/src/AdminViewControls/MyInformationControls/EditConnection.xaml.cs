/*
 * Code-behind for the connection editing view; the constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.MyInformationControls
{
    /// <summary>
    /// Interaction logic for EditConnection.xaml
    /// </summary>
    public partial class EditConnection
    {
        public EditConnection()
        {
            this.InitializeComponent();
        }
    }
}
