/*
 * Code-behind for the reset password view. It copies what is typed in the two password boxes into
 * a ChangePasswordViewModel and closes its window when the model reports a reset or a
 * cancellation. Once a DataContext is set, the control listens to the model's property change
 * notifications.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Admin;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for ResetPassword.xaml
    /// </summary>
    public partial class ResetPassword : UserControl
    {
        public ResetPassword()
        {
            InitializeComponent();
            this.DataContextChanged += ResetPassword_DataContextChanged;
        }

        void ResetPassword_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared DataContext is ignored, and each non-null change adds another
            // PropertyChanged subscription.
            if (DataContext == null)
                return;

            ((NotifyPropertyChanged)ViewModel).PropertyChanged += _ViewModelPropertyChanged;
        }

        void _ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These two property names act as close signals, and the cast below requires the
            // control to be the direct content of a Window.
            if (e.PropertyName == "ResetPassword" || e.PropertyName == "UserCancelledChanged") 
            {   //close window
                ((Window)this.Parent).Close();
            }
        }

        /// <summary>
        /// Returns null when the DataContext is anything other than a ChangePasswordViewModel,
        /// which makes both password handlers do nothing.
        /// </summary>
        private ChangePasswordViewModel ViewModel
        {
            get { return this.DataContext as ChangePasswordViewModel; }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be data-bound, so each edit
        /// is copied into NewPassword here.
        /// </summary>
        private void _NewPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender ;
            if (ViewModel != null && passwordBox != null)
            {
                ViewModel.NewPassword = passwordBox.Password;
            }
        }

        private void _ConfirmNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            if (ViewModel != null && passwordBox != null)
            {
                ViewModel.ConfirmNewPassword = passwordBox.Password;
            }
        }

    }
}
