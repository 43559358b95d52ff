/*
 * Provides the login dialog content. Login and cancel close the hosting window with DialogResult
 * true or false. Each password change is copied into LdapLoginViewModel, since
 * PasswordBox.Password cannot be data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels.Admin;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls;

/// <summary>
/// Interaction logic for LdapLogin.xaml
/// </summary>
public partial class LdapLogin : UserControl
{
    public LdapLogin()
    {
        InitializeComponent();
    }

    private void _OnLogin(object sender, RoutedEventArgs e)
    {
        // This does nothing unless the control is a window's direct content.
        if (this.Parent is Window w)
        {
            w.DialogResult = true;
            w.Close();
        }
    }

    private void _OnCancel(object sender, RoutedEventArgs e)
    {
        if (this.Parent is Window w)
        {
            w.DialogResult = false;
            w.Close();
        }
    }

    private void _PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is LdapLoginViewModel vm)
            vm.Password = (sender as PasswordBox)?.Password;
    }
}
