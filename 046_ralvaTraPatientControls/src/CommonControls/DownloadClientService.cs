/*
 * Asks the user, through the dialog service in the shared service container, whether to download
 * the client. If the answer is yes, the download runs. ShowDownloadQuestion creates one view model
 * on a new thread and starts the download there, while the progress dialog for that same model is
 * queued onto the UI dispatcher. The other two methods only ask, and they return the yes or no
 * answer.
 */
using System;

using ralvaTra.Patient.Data;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;
using ralvaTra.Localization;


namespace ralvaTra.Patient.Controls.CommonControls
{
	public class DownloadClientService:IDownloadClientService
	{

		public void ShowDownloadQuestion( string message
		                                , string serverVersion )
		{
			IDialogService dialog=ServiceContainer.Current.GetService<IDialogService>();

			if( dialog.ShowTransparentDialog( "ralvaTra.Patient.Controls.DownloadClientQuestion"
											  , "ralvaTra.Patient.Controls"
											  , message
											  , 0.9 ).Value )
			{
				// The download work runs on this new thread, not on the UI thread that called the
				// method.
				new Thread( new ThreadStart( () =>
											 {
												 DownloadClientViewModel model=new DownloadClientViewModel(serverVersion);

												 // BeginInvoke only queues the dialog and returns at
												 // once.
												 Application.Current.Dispatcher.BeginInvoke( new Action( () =>
																									  {
																										  dialog.ShowTransparentDialog( "ralvaTra.Patient.Controls.DownloadClientDialog"
																																		, "ralvaTra.Patient.Controls"
																																		, model
																																		, 0.9 );
																									  } ),DispatcherPriority.Send );

												 // This can start before the dialog is on screen; the
												 // dialog closes its own window when the model raises
												 // DownloadCompleted.
												 model.StartDownload();
											 } ) ).Start();
			}
		}

		public bool ShowUpgradeQuestion()
		{
			IDialogService dialog=ServiceContainer.Current.GetService<IDialogService>();

			return dialog.ShowTransparentDialog( "ralvaTra.Patient.Controls.DownloadClientQuestion"
											   , "ralvaTra.Patient.Controls"
											   , Strings.DoYouWantToDownloadAndInstallString
											   , 0.9 ).Value;
		}

		public bool ShowUpdateAvailableQuestion()
		{
			IDialogService dialog=ServiceContainer.Current.GetService<IDialogService>();

			// Works like ShowUpgradeQuestion but shows the update question control.
			return dialog.ShowTransparentDialog( "ralvaTra.Patient.Controls.DownloadUpdateQuestion"
											   , "ralvaTra.Patient.Controls"
											   , Strings.DoYouWantToDownloadAndInstallString
											   , 0.9 ).Value;
		}
	}
}
