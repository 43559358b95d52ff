/*
 * A Yes/No control placed directly as a window's content. Each button sets that window's
 * DialogResult to true or false and then closes it.
 */
using System.Windows;
using System.Windows.Controls;


namespace ralvaTra.Patient.Controls
{
	/// <summary>
	/// Interaction logic for DownloadClientQuestion.xaml
	/// </summary>
	public partial class DownloadClientQuestion : UserControl
	{
		public DownloadClientQuestion()
		{
			InitializeComponent();
		}

		private void _YesClick( object sender
		                      , RoutedEventArgs e )
		{
			(this.Parent as Window).DialogResult = true;
			(this.Parent as Window).Close();
		}

		private void _NoClick( object sender
		                     , RoutedEventArgs e )
		{
			(this.Parent as Window).DialogResult = false;
			(this.Parent as Window).Close();
		}
	}
}
