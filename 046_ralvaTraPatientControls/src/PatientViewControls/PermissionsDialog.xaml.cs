/*
 * Permissions dialog content whose Save button sets the hosting window's DialogResult to true,
 * which closes a window shown with ShowDialog.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls {
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using ralvaTra.Patient.ViewModels;
    using Toolbox.Utils;

    public partial class PermissionsDialog: UserControl {
        public PermissionsDialog () {
            InitializeComponent();
        }

        private void _SaveClick (Object sender, RoutedEventArgs e) {
            (Parent as Window).DialogResult = true;
        }
    }
}
