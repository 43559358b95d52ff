/*
 * Hosts the password-change form and closes its dialog window once the view model reports an
 * outcome. The view model is resolved from the Unity container, and three PasswordBox handlers
 * copy the typed text into it. Two-way bindings carry its success and cancel flags into this
 * control's dependency properties, whose change handler then sets the parent Window's
 * DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Admin;
using log4net;
using Unity;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.AdminViewControls.MyInformationControls
{
    /// <summary>
    /// Interaction logic for ChangePassword.xaml
    /// </summary>
    public partial class ChangePassword
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ChangePassword));

        public ChangePassword()
        {
            this.InitializeComponent();

            // Binding setup runs only outside the designer, after the view model becomes
            // DataContext, so the binding paths resolve against ChangePasswordViewModel.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // ReSharper disable once UseNameofExpression
                this.DataContext = UnityResolver.UnityContainer.Resolve<ChangePasswordViewModel>();

                // Binding failures are logged rather than thrown, so the control still loads, just
                // without the dialog-closing behavior.
                try
                {
                    this.SetBinding(PasswordChangeSuccessProperty, new Binding("PasswordSuccessfullyChanged") { Mode = BindingMode.TwoWay });
                    this.SetBinding(UserCancelledPasswordChangeProperty, new Binding("UserCancelledChanged") { Mode = BindingMode.TwoWay });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Null whenever DataContext is not a ChangePasswordViewModel, which each handler checks
        /// before writing.
        /// </summary>
        private ChangePasswordViewModel ViewModel => this.DataContext as ChangePasswordViewModel;

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so every change
        /// is copied into the view model by hand; the two handlers below do the same for their
        /// fields.
        /// </summary>
        private void OldPasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwb = (PasswordBox)sender;
            if (ViewModel != null && pwb != null)
            {
                ViewModel.OldPassword = pwb.Password;
            }
        }

        private void NewPasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwb = (PasswordBox)sender;
            if (ViewModel != null && pwb != null)
            {
                ViewModel.NewPassword = pwb.Password;
            }
        }

        private void ConfirmNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwb = (PasswordBox)sender;
            if (ViewModel != null && pwb != null)
            {
                ViewModel.ConfirmNewPassword = pwb.Password;
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Bound two-way to the view model's PasswordSuccessfullyChanged; no metadata is given, so
        /// the default is false.
        /// </summary>
        public static readonly DependencyProperty PasswordChangeSuccessProperty =
            DependencyProperty.Register("PasswordChangeSuccess", typeof(bool), typeof(ChangePassword));

        public bool PasswordChangeSuccess
        {
            get => (bool)this.GetValue(PasswordChangeSuccessProperty);
            set => this.SetValue(PasswordChangeSuccessProperty, value);
        }

        public static readonly DependencyProperty UserCancelledPasswordChangeProperty =
            DependencyProperty.Register("UserCancelledPasswordChange", typeof(bool), typeof(ChangePassword));

        public bool UserCancelledPasswordChange{
            get => (bool)this.GetValue(UserCancelledPasswordChangeProperty);
            set => this.SetValue(UserCancelledPasswordChangeProperty, value);
        }
        #endregion
        #region Overrides

        /// <summary>
        /// A change of PasswordChangeSuccess sets DialogResult to true, and a change of
        /// UserCancelledPasswordChange sets it to false; in WPF, setting DialogResult closes a
        /// window opened with ShowDialog. Exceptions, such as when the parent is not a dialog
        /// Window, are logged.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == PasswordChangeSuccessProperty)
            {
                try
                {
                    (this.Parent as Window).DialogResult = true;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }

            else if (e.Property == UserCancelledPasswordChangeProperty)
            {
                try
                {
                    (this.Parent as Window).DialogResult = false;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }
        #endregion


    }
}
