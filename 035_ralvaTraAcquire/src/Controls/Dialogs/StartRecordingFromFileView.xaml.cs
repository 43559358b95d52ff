using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls.Dialogs
{
	/// <summary>
	/// Asks whether to record from a file; 007's OperatorViewModel opens it by name with a StartRecordingFromFileViewModel.
	/// </summary>
	public partial class StartRecordingFromFileView : UserControl
	{
		public StartRecordingFromFileView()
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
