/*
 * Code-behind for a dialog view: Close ends the parent window with a false result, and Connect
 * passes the typed password to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.ViewModels.Settings;
using Toolbox.Utils.UITools;

namespace ralvaTra.Acquire.Controls
{
	/// <summary>
	/// 	A view for remote control of Stratus_Amplifier.
	/// </summary>
	public partial class StratusAmplifierConfigView : UserControl
	{
		public StratusAmplifierConfigView()
		{
			InitializeComponent();
		}

		private void PART_Close_Click(object sender, RoutedEventArgs e)
		{
			UITools.GetParentWindow(this).DialogResult = false;
			UITools.GetParentWindow(this).Close();
		}

		private void Connect_Button_Click(object sender, RoutedEventArgs e)
		{
			var d = DataContext as StratusAmplifierConfigViewModel;
			if (d != null)
				d.Password = PasswordBox.Password;

			// Cleared whether or not a view model is attached, so the typed password does not stay
			// in the box.
			PasswordBox.Clear();
		}
	}
}
