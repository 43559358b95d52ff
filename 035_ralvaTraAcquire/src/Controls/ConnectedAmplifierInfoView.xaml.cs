using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls
{
	/// <summary>
	/// Shows the connected amplifier's details; 007's SetupViewModel opens it by name with a ConnectedAmplifierInfoViewModel.
	/// </summary>
	public partial class ConnectedAmplifierInfoView : UserControl
	{
		public ConnectedAmplifierInfoView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Every button closes the dialog window; a button's command has recorded the choice.
		/// </summary>
		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			(Parent as Window)?.Close();
		}
	}
}
