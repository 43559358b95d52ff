/*
 * Code-behind for the user lockout properties view, containing no logic beyond the constructor
 * that loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for UserLockoutProperties.xaml
    /// </summary>
    public partial class UserLockoutProperties : UserControl
    {
        public UserLockoutProperties()
        {
            InitializeComponent();
        }
    }
}
