/*
 * Hosts the transfer dialog's two buttons. Each one closes the parent window with DialogResult
 * false for cancel or true for transfer, so the code that showed the dialog gets the user's
 * choice.
 */
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.Controls.Bedside
{
	/// <summary>
	/// Interaction logic for SyncPatientDialog.xaml
	/// </summary>
	public partial class SyncPatientDialog:UserControl
	{
		public SyncPatientDialog()
		{
			InitializeComponent();
		}

		private void _CancelClick( object sender
		                         , RoutedEventArgs e )
		{
			// The parent window is looked up again for each statement, and DialogResult is set
			// before Close.
			UITools.GetParentWindow( this ).DialogResult=false;
			UITools.GetParentWindow( this ).Close();
		}

		private void _TransferClick( object sender
		                           , RoutedEventArgs e )
		{
			UITools.GetParentWindow( this ).DialogResult=true;
			UITools.GetParentWindow( this ).Close();
		}
	}
}
