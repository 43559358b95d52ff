namespace ralvaTra.Patient.Controls.LoginViewControls {
    using System;
    using ralvaTra.Patient.ViewModels;
    using ralvaTra.Patient.Data;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    public partial class Login: UserControl {
        /// <summary>
        /// Hooks the data context, visibility and load events so the remembered user name, focus
        /// choice and password clearing work without code in the view model.
        /// </summary>
        public Login () {
            InitializeComponent();
            this.DataContextChanged += _LoginDataContextChanged;
            this.IsVisibleChanged += _IsVisibleChanged;
            Loaded += _LoginLoaded;
        }

        /// <summary>
        /// Fill in the name of the last logged in user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _LoginLoaded (Object sender, RoutedEventArgs e) {
            // Load login from last file name
            try {
                // Any failure, such as a missing file on first run, is swallowed and the user name
                // box stays empty.
                string LastLogin = File.ReadAllText(Path.Combine(CommonPaths.LocalAppData, LoginViewModel.LastLoggedInUserFileName));
                PART_UserName.Text=(LastLogin);
            } catch {
                return;
            }

        }

        #region Logo Interface

        /// <summary>
        /// Logo DependencyProperty
        /// </summary>
        public static readonly DependencyProperty LogoStyleProperty =
            DependencyProperty.Register("LogoStyle", typeof(Style), typeof(Login));

        /// <summary>
        /// Logo style
        /// </summary>
        public Style LogoStyle {
            get { return (Style)GetValue(LogoStyleProperty); }
            set { SetValue(LogoStyleProperty, value); }
        }

        #endregion

        #region View Logic

        /// <summary>
        /// Focus goes to the user name box when it is empty, otherwise straight to the password box
        /// for the remembered user.
        /// </summary>
        private void _IsVisibleChanged (Object sender, DependencyPropertyChangedEventArgs e) {
            // Visibility can change before the named parts exist, so nothing is focused then.
            if(PART_UserName == null) {
                return;
            }

            if(IsVisible) {
                if(string.IsNullOrEmpty(PART_UserName.Text)) {
                    // Deferred to ApplicationIdle so focus is set after layout and rendering
                    // settle; focusing immediately may be lost while the control is still being
                    // shown.
                    Dispatcher.BeginInvoke(new System.Action(() => {
                        PART_UserName.Focus();
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                } else {
                    Dispatcher.BeginInvoke(new System.Action(() => {
                        PART_PasswordBox.Focus();
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }
        }
        #endregion

        /// <summary>
        /// ViewModel DataContextChanged, here we will handle connecting to LoginViewModel so
        /// we can clear the PasswordBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _LoginDataContextChanged (Object sender, DependencyPropertyChangedEventArgs e) {
            // Handlers are added each time the context becomes a LoginViewModel and are never
            // removed from an earlier one.
            if(ViewModel != null){
                ViewModel.LoginClicked += _ViewModelClickedEvent;
                ViewModel.CancelClicked += _ViewModelClickedEvent;
            }
        }
        /// <summary>
        /// Clear the PasswordBox when we get the event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ViewModelClickedEvent (Object sender, System.EventArgs e) {
            // Both login and cancel clear the typed password so it does not linger in the box.
            PART_PasswordBox.Password = "";
        }

        /// <summary>
        /// Get the view models
        /// </summary>
        private LoginViewModel ViewModel { get { return DataContext as LoginViewModel; } }

        /// <summary>
        /// Copy password to view model
        /// </summary>
        private void _PasswordBoxPasswordChanged(object sender, RoutedEventArgs e) {
            // PasswordBox.Password cannot be bound, so each change is pushed into the view model
            // by hand; this assumes a LoginViewModel is the data context.
            ViewModel.Password = (sender as PasswordBox).Password;
        }

        /// <summary>
        /// Checks for Caps Lock on KeyDown
        /// </summary>
        private void PART_PasswordBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Re-evaluated on every key so toggling Caps Lock while typing updates the warning at
            // once.
            PART_CapsLockWarning.Visibility = e.KeyboardDevice.IsKeyToggled(System.Windows.Input.Key.Capital)
                                                ? Visibility.Visible
                                                : Visibility.Hidden;
        }

        /// <summary>
        /// Checks for Caps Lock when gaining focus
        /// </summary>
        private void PART_PasswordBox_GotFocus(object sender, RoutedEventArgs e) {
            // GotFocus can fire before the warning part exists.
            if (PART_CapsLockWarning == null) return;
            // Compared with equality, so a state combining Toggled with Down does not count as
            // toggled.
            if (System.Windows.Input.Keyboard.GetKeyStates(System.Windows.Input.Key.Capital) == System.Windows.Input.KeyStates.Toggled) {
                PART_CapsLockWarning.Visibility = Visibility.Visible;
            }
            else {
                PART_CapsLockWarning.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Since the warning is just text, lose focus clears it
        /// </summary>
        private void PART_PasswordBox_LostFocus(object sender, RoutedEventArgs e) {
            PART_CapsLockWarning.Visibility = Visibility.Hidden;
        }
    }
}
