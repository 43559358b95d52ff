/*
 * Settings view with no logic beyond loading its XAML.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls {
    using System.Windows;
    using System.Windows.Controls;

    public partial class MySettingsView: UserControl {
        public MySettingsView () {
            InitializeComponent();
        }
    }
}
