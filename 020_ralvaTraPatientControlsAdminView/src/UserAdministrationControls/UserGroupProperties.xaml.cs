/*
 * Code-behind for the user group properties view; the constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for UserGroupProperties.xaml
    /// </summary>
    public partial class UserGroupProperties : UserControl
    {
        public UserGroupProperties()
        {
            // InitializeComponent builds the element tree from the XAML, so it must run before any
            // named element is touched.
            InitializeComponent();
        }


        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var test = IsEnabled;
        }
    }
}
