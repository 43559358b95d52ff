/*
 * Code-behind for the user list view; the constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for UserList.xaml
    /// </summary>
    public partial class UserList : UserControl
    {
        public UserList()
        {
            InitializeComponent();
        }
    }
}
