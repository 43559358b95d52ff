using System.Windows;
using System.Windows.Controls;
using ralvaTra.Acquire.ViewModels;

namespace ralvaTra.Acquire.Controls
{
	/// <summary>
	/// 	A view for entering a new pin, which includes a password strength indicator.
	/// </summary>
	/// <remarks>
	///		The dialog is supposed to be launched as a modal dialog - it sets the DialogResult and closes parent window
	///		when OK button is invoked
	/// </remarks>
	public partial class CreatePinDialog : UserControl
	{
		public CreatePinDialog()
		{
			InitializeComponent();
			Loaded += (sender, args) => PART_NewPinBox.Focus();
		}

		/// <summary>
		/// Runs when either box changes. The view model holds a pin only while both entries match;
		/// any mismatch resets it to null, so an earlier match is not kept.
		/// </summary>
		private void _PasswordChanged(object sender, RoutedEventArgs e)
		{
			var dc = DataContext as PinViewModel;
			var matching = dc.AreEqual(PART_NewPinBox.SecurePassword, PART_ConfirmPinBox.SecurePassword);
			if (matching)
			{
				dc.SetPin(PART_NewPinBox.SecurePassword);
			}
			else
			{
				dc.SetPin(null);
			}
			dc.Matching = matching;
		}

		private void _OnOK(object sender, RoutedEventArgs e)
		{
			var window = Parent as Window;
			window.DialogResult = true;
			window.Close();
		}
	}
}
