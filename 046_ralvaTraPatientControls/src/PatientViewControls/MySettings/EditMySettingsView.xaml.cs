/*
 * Settings editor whose DataContext, outside the designer, is a MySettingsViewModel resolved from
 * Unity. Save calls ExecuteSave on it. Reset password opens a modal TransparentDialog that hosts a
 * ChangePassword control and listens to that control's view model, so the dialog closes once a
 * "ChangePassword" property change is raised.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls.MySettings {
    using ralvaTra.Patient.Controls.AdminViewControls.MyInformationControls;
    using ralvaTra.Patient.CommonUI.CustomControls;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Patient.ViewModels;
    using ralvaTra.Patient.ViewModels.Admin;
    using Toolbox.Utils;
    using Unity;

    public partial class EditMySettingsView: UserControl {
        public EditMySettingsView () {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                DataContext = UnityResolver.UnityContainer.Resolve<MySettingsViewModel>();
            }
        }

        /// <summary>
        /// The null-conditional call makes Save do nothing when DataContext is not a
        /// MySettingsViewModel, as in the designer.
        /// </summary>
        void _SaveClick (Object sender, RoutedEventArgs e) {
            (DataContext as MySettingsViewModel)?.ExecuteSave();
        }

        void _ResetPasswordClick (Object sender, RoutedEventArgs e) {
            _resetPasswordDialog = new TransparentDialog();
            var settings = new ChangePassword();
            ((settings.DataContext as ChangePasswordViewModel) as NotifyPropertyChanged).PropertyChanged += _PropertyChanged;
            _resetPasswordDialog.Content = settings;
            settings.Opacity = 1;
            _resetPasswordDialog.Owner = Application.Current.MainWindow;
            _resetPasswordDialog.VerticalContentAlignment = VerticalAlignment.Center;

            // don't handle the dialog result, the dialog closes itself
            // via _PropertyChanged once the password has been changed
            _resetPasswordDialog.ShowDialog();
        }

        /// <summary>
        /// Other property changes from the password view model are ignored. Close ends the
        /// ShowDialog call in _ResetPasswordClick.
        /// </summary>
        private void _PropertyChanged (Object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ChangePassword" && _resetPasswordDialog != null)
                // close the window once the password has been changed
                _resetPasswordDialog.Close();
        }

        /// <summary>
        /// Dialog from the latest reset-password click, kept so _PropertyChanged can close it.
        /// </summary>
        private TransparentDialog _resetPasswordDialog;
    }
}
