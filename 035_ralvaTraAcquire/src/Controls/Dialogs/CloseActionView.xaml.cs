/*
 * Dialog content whose button handler closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;

using ralvaTra.Acquire.ViewModels;

namespace ralvaTra.Acquire.Controls.Dialogs
{
	/// <summary>
	/// Interaction logic for CloseActionView.xaml
	/// </summary>
	public partial class CloseActionView : UserControl
	{
		public CloseActionView()
		{
			InitializeComponent();
		}

		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			// Parent is the logical parent, so the click closes anything only when this control is
			// the Window's direct content; otherwise nothing happens.
			if (Parent is not Window window)
			{
				return;
			}

			window.Close();
		}
	}

}
