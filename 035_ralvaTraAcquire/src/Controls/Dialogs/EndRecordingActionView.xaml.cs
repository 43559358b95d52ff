using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls.Dialogs
{
	/// <summary>
	/// Asks whether to end the recording; 007's OperatorViewModel opens it by name with a CloseActionViewModel.
	/// </summary>
	public partial class EndRecordingActionView : UserControl
	{
		public EndRecordingActionView()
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
