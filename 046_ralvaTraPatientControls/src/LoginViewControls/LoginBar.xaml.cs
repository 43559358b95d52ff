/*
 * Login bar that copies the password box's text into the LoginViewModel held as its DataContext
 * and raises OnCloseClick when the close button is clicked.
 */
namespace ralvaTra.Patient.Controls.LoginViewControls {
    using System;
    using ralvaTra.Patient.ViewModels;
    using System.Windows;
    using System.Windows.Controls;


    public partial class LoginBar: UserControl {
        public event System.Action OnCloseClick;

        public LoginBar () {
            InitializeComponent();
        }

        /// <summary>
        /// PasswordBox.Password cannot be data-bound, so each change is copied into the view model
        /// here.
        /// </summary>
        private void _PasswordBoxPasswordChanged (Object sender, RoutedEventArgs e) {
            (DataContext as LoginViewModel).Password = (sender as PasswordBox).Password;
        }

        private void _CloseClick(Object sender, RoutedEventArgs e) {
            if(OnCloseClick != null) {
                OnCloseClick();
            }
        }
    }
}
