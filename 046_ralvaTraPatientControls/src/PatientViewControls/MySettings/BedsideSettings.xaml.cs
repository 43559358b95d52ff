/*
 * WPF user control whose code-behind copies the PasswordBox text into the MySettingsViewModel on
 * each change, since PasswordBox.Password cannot be data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Patient.Controls.PatientViewControls.MySettings
{
	/// <summary>
	/// Interaction logic for BedsideSettings.xaml
	/// </summary>
	public partial class BedsideSettings : UserControl
	{
		public BedsideSettings()
		{
			InitializeComponent();
		}

		private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// A null or other DataContext is ignored, so the cast below never yields null.
			if (DataContext is MySettingsViewModel == false) return;


			var vm = (DataContext as MySettingsViewModel);

			vm.BedsidePassword = ((PasswordBox)sender).Password;
		}
	}

}
