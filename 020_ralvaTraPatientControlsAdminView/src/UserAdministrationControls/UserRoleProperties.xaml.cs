/*
 * Code-behind for the user role properties view; its constructor only loads the layout defined in
 * the paired XAML.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for UserRoleProperties.xaml
    /// </summary>
    public partial class UserRoleProperties : UserControl
    {
        public UserRoleProperties()
        {
            InitializeComponent();
        }
    }
}
