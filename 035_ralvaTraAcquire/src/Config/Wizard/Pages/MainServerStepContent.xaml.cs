/*
 * Copies the text of the two password boxes into the main server step view model by hand, because
 * a PasswordBox's Password is not a dependency property and cannot be bound; both handlers take
 * the view model from the data context.
 */
namespace ralvaTra.Acquire.Config.Wizard.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Acquire.Config.Wizard.ViewModels;

    /// <summary>
    /// Interaction logic for MainServerStepContent.xaml
    /// </summary>
    public partial class MainServerStepContent : UserControl
    {
        public MainServerStepContent()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on every change to the first box and does nothing when the data context is not a
        /// MainServerStepViewModel.
        /// </summary>
        private void _PasswordChanged( Object sender, RoutedEventArgs e )
        {
            var passwordBox = (PasswordBox)sender;
            var mainServerStepViewModel = this.DataContext as MainServerStepViewModel;

            if (mainServerStepViewModel != null && passwordBox != null)
            {
                mainServerStepViewModel.Password = passwordBox.Password;
            }
        }

        /// <summary>
        /// Same flow as the handler above but feeds ConfirmPassword; it does no comparison with
        /// Password itself.
        /// </summary>
        private void _PasswordConfirm( Object sender, RoutedEventArgs e )
        {
            var passwordBox = (PasswordBox)sender;
            var mainServerStepViewModel = this.DataContext as MainServerStepViewModel;

            if (mainServerStepViewModel != null && passwordBox != null)
            {
                mainServerStepViewModel.ConfirmPassword = passwordBox.Password;
            }
        }
    }
}
