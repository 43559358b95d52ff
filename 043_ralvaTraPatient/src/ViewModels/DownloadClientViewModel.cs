/*
 * Downloads a client installer matching the server's major version into a temporary file, reports
 * progress through a bindable property, and on success tells the user, renames the file to .msi,
 * launches it and exits the application. The constructor wires the WebClient events, and
 * StartDownload must be called to begin. Any error while building the link or starting the
 * download is swallowed.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using ralvaTra.Patient.Data;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using EventArgs = System.EventArgs;

namespace ralvaTra.Patient.ViewModels
{
	public class DownloadClientViewModel : NotifyPropertyChanged
	{
		private WebClient _client;
		private string _filename;
		private string _serverVersion;

		public event EventHandler DownloadCompleted;

		private static ILog _logger = LogManager.GetLogger(typeof(DownloadClientViewModel));

		public DownloadClientViewModel(string serverVersion)
		{
			_serverVersion = serverVersion;
			_client = new WebClient();
			_client.DownloadProgressChanged += _DownloadProgressChanged; ;
			_client.DownloadFileCompleted += _DownloadFileCompleted; ;
			_filename = Path.GetTempFileName();
		}

		public int DownloadProgress
		{
			get;
			private set;
		}

		public void StartDownload()
		{
			try
			{
				// new Version("3.1.0").Major yields 3, so only the major number picks the link; a
				// malformed version string throws and is ignored below.
				var uri = new Uri(ClientDownloadLocations.GetClientSetupLink(new Version(_serverVersion).Major));
				_client.DownloadFileAsync(uri, _filename);
			}
			catch (Exception)
			{
				// Ignore
			}
		}

		private void _DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// Raised before the error check, so listeners are told of failure as well as success.
			if (DownloadCompleted != null)
				DownloadCompleted(this, EventArgs.Empty);

			if (e.Cancelled || e.Error != null)
			{
				_logger.Error("Client download did not complete", e.Error);
				return;
			}

			// The completion handler blocks here until the UI-thread callback has shown the
			// message and set the event.
			var wait = new AutoResetEvent(false);
			Application.Current.Dispatcher.Invoke(
				() =>
				{
					var messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
					messageBoxService.ShowInfoMessage(StringLoader.LoadString("DownloadCompletedString"), StringLoader.LoadString("ClientSuccessfullyDownloadedString"));
					wait.Set();
				});
			wait.WaitOne();

			// Add MSI extension and execute
			File.Move(_filename, _filename + ".msi");
			// Only the process handle is disposed; the installer keeps running while this
			// application exits.
			using (Process.Start(_filename+".msi"))
			{
			}
			Environment.Exit(0);
		}

		private void _DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			_logger.Debug(string.Format("Downloading file: {0}", e.ProgressPercentage));
			this.DownloadProgress = e.ProgressPercentage;
			this._SendPropertyChanged("DownloadProgress");
		}

	}
}
