/*
 * Shows the desktop welcome page. When the user goes on, a background worker moves *.modality
 * files from the local app data folder to the shared client folder, and only then does the base
 * navigation run. Each progress report's text becomes the wizard's current task status. When the
 * worker finishes, an error goes to the global error handler and the wizard stays on this page;
 * otherwise the base step advances. IsBusy is set on click and cleared when the work ends,
 * successful or not.
 */
using System;
using System.ComponentModel;
using System.IO;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server.Config.ViewModels;
using ralvaTra.Server.Config.Wizard.ViewModels;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
	public class DesktopStartPageViewModel : StartPageViewModel
	{
		private bool _useDefaultSettings;

		#region props
		public override Uri ViewPath
		{
			get { return new Uri("pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/DesktopStartPage.xaml"); }
		}

		public bool UseDefaultSettings
		{
			get { return _useDefaultSettings; }
			set
			{
				_useDefaultSettings = value;
				_SendPropertyChanged("UseDefaultSettings");
				State.UseDefaultSettings = value;
			}
		}
		#endregion

		#region ctor
		public DesktopStartPageViewModel(ServerConfigWizardStateManager state)
			: base(state)
		{
			_worker.DoWork += _WorkerDoWork;
			_worker.ProgressChanged += _WorkerProgressChanged;
			_worker.RunWorkerCompleted += _WorkerCompleted;
			_worker.WorkerReportsProgress = true;
		}
		#endregion

		protected override void _SetWelcomeMessage()
		{
			WelcomeToWizardMessage = _LoadString("WelcomeToAcquireWizardString");
		}

		protected override void _OnExecuteNavigateNext()
		{
			IsBusy = true;
			_worker.RunWorkerAsync();
		}

		private void _WorkerDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				string newDir = CommonPaths.CommonAppDataClient;
				string[] files = Directory.GetFiles(CommonPaths.LocalAppData, "*.modality");
				int fileCount = files.Length;
				if (fileCount > 0)
				{
					_Logger.Info("Moving " + fileCount + " modality files.");
					int progress = 0;
					_worker.ReportProgress(progress, "Moving Modality files starting");
					Directory.CreateDirectory(newDir);
					// Integer division spreads 80 points over the files. For example, 3 files give
					// 26 each and reach 78 before the jump to 90. With more than 80 files the step
					// is 0.
					int incr = 80 / fileCount;
					foreach (var file in files)
					{
						var filename = Path.GetFileName(file);
						var newFile = Path.Combine(newDir, filename);
						try
						{
							// An existing target is deleted first because File.Copy without
							// overwrite fails on an existing file. A failure on one file is
							// logged, and the loop moves on to the next file.
							if (File.Exists(newFile))
								File.Delete(newFile);
							File.Copy(file, newFile);
							File.Delete(file);

						}
						catch (Exception ex)
						{
							_Logger.Error("Moving file [" + file + "] to [" + newFile + "] failed.", ex);
						}
						progress += incr;
						_worker.ReportProgress(progress, "Moving Modality files");
					}
					_worker.ReportProgress(90, "Moving Modality files finished");
				}
			}
			catch (Exception ex)
			{
				_Logger.Error("Moving Modality files Failed.", ex);
				throw;
			}
			finally
			{
				// This also runs when the exception is rethrown, so progress reaches 100 and the
				// busy flag clears before the completed handler sees e.Error.
				_worker.ReportProgress(100, string.Empty);
				IsBusy = false;
			}
		}

		private void _WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
				ErrorHandler.Current.Error = e.Error;
			else
				base._OnExecuteNavigateNext();
		}

		private void _WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			State.CurrentTaskStatus = e.UserState as string;
		}
	}
}
