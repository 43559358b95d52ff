using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls.Dialogs
{
	/// <summary>
	/// Reminds the operator to identify a quick patient; 007's MainViewModel opens it by name when such a recording ends.
	/// </summary>
	public partial class EndQuickPatientView : UserControl
	{
		public EndQuickPatientView()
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
