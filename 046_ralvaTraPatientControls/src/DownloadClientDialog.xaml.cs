/*
 * Shows download progress. Once its DataContext becomes a DownloadClientViewModel, the control
 * subscribes to DownloadCompleted and closes its parent window when that event fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.ViewModels;


namespace ralvaTra.Patient.Controls
{
	/// <summary>
	/// Interaction logic for DownloadClientDialog.xaml
	/// </summary>
	public partial class DownloadClientDialog : UserControl
	{
		public DownloadClientDialog()
		{
			this.InitializeComponent();
			this.DataContextChanged += _DataContextChanged;
		}

		private void _DataContextChanged( object sender
										, DependencyPropertyChangedEventArgs e )
		{
			// Each new view model gets its own subscription, and any other DataContext is ignored.
			if( this.DataContext is DownloadClientViewModel )
			{
				(this.DataContext as DownloadClientViewModel).DownloadCompleted += _DownloadCompleted;
			}
		}

		private void _DownloadCompleted( object sender
									   , EventArgs e )
		{
			// The event can be raised from the download thread, so closing is sent to this
			// control's dispatcher at Send priority.
			this.Dispatcher.BeginInvoke( new Action( () =>
														 {
															 UITools.GetParentWindow( this ).Close();
														 } ), DispatcherPriority.Send );
 
		}
	}
}
