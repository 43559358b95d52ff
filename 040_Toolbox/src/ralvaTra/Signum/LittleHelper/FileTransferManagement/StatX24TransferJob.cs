/*
 * Runs an external device-manager tool to fetch one exam from an amplifier, then checks the result
 * against the file chosen for the job. It reads the data folder and tool path from the Parameters
 * table and clears old data files. While the tool runs, a one-second timer advances an invented
 * progress value. The tool's exit code and the ConvertedFiles folder then decide the outcome.
 * Every failure logs, pins progress at a fixed percent and fails the job.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server.Data;
using log4net;
using Toolbox.Utils.FileTransferManagement;
using Toolbox.Utils.FileTransferManagement.Interfaces;
using ralvaTra.Localization;

namespace ralvaTra.Signum.LittleHelper.FileTransferManagement
{
	class StatX24TransferJob : TransferJob
	{
		private readonly ILog _logger = LogManager.GetLogger(typeof(StatX24TransferJob));

		public StatX24TransferJob(FileTransferJobType type, Guid accessCode, Guid targetId,
			TransferManager manager)
			: base(type, accessCode, targetId, manager, false)
		{
		}

		/// <summary>
		/// Tick state: _elapsedCounter counts every tick since construction and is never reset;
		/// _lastIncreased records the last wobble direction.
		/// </summary>
		bool _lastIncreased;
		int _elapsedCounter;
		protected override void _FetchFromAmpIfNeeded(ITransferFile file)
		{
			string datalocation = null;
			string exeLocation = null;

			try
			{
				using (var c = new PatientEntities(ConnectionStringHelper.ConnectionString))
				{
					datalocation =
						c.Parameters.First(x => x.ParameterId == Parameters.ABMsDataLocation)
							.Value;
					exeLocation =
						c.Parameters.First(x => x.ParameterId == Parameters.ABMsStatDevcieManager)
							.Value;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(Strings.UnableToObtainXSeriesDeviceManagerLocationString, ex);
				_FailWithErrorMessageAndFixedProgersStatus(5,
					Strings.UnableToObtainXSeriesDeviceManagerLocationString + "\n\n" + ex);
				return;
			}

			try
			{
				// Number of newest Raw files kept; if StatXKeepRawFiles is missing or not an
				// integer, this stays 0 and every Raw file is deleted.
				int rawFilesToKeepAfterDeletion = 0;
				int.TryParse(ConfigurationManager.AppSettings["StatXKeepRawFiles"],
					out rawFilesToKeepAfterDeletion);

				var statXData = new DirectoryInfo(datalocation);
				// Only top-level subfolders and their direct files are touched; Quarantine is
				// skipped so copies made after a conversion error survive later runs.
				foreach (var folder in statXData.GetDirectories())
				{
					if (folder.Name.Equals("Quarantine"))
					{
						continue;
					}

					if (folder.Name.Equals("Raw"))
					{
						// Newest first, then skip those to keep: with five files and a setting of
						// 2, the three oldest by creation time are deleted.
						var filesToRemoveFromRaw =
							folder.GetFiles().OrderByDescending(fi => fi.CreationTime)
								.Skip(rawFilesToKeepAfterDeletion);
						foreach (var file_ in filesToRemoveFromRaw)
						{
							file_.Delete();
						}
						continue;
					}

					foreach (var file_ in folder.GetFiles())
					{
						file_.Delete();
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(Strings.UnableToDeleteOldStatX24DataFilesString, ex);
				_FailWithErrorMessageAndFixedProgersStatus(5,
					Strings.UnableToDeleteOldStatX24DataFilesString + "\n\n" + ex);
				return;
			}

			// Fake progress on a 100000 scale; 5000 starts the bar at 5 percent.
			TotalFilesSize = 1000 * 100; // progress shows percent
			_transferredBytes = 5000; //using fake progress

			// Ticks on a thread-pool thread while WaitForExit blocks this one; the earlier failure
			// paths return before it exists, so they have no timer to dispose.
			Timer progressTimer = new Timer(1000);
			progressTimer.Elapsed += ProgressTimer_Elapsed;
			progressTimer.AutoReset = true;
			progressTimer.Enabled = true;

			const string command = "-de";
			int exitCode = 0;
			try
			{
				Process process = new Process
				{
					StartInfo =
					{
						UseShellExecute = false,
						RedirectStandardOutput = true,
						FileName = exeLocation,
						Arguments = command
					}
				};

				// Standard output is redirected and read asynchronously, so the tool cannot block
				// on a full pipe.
				process.Start();
				process.BeginOutputReadLine();
				process.WaitForExit();
				exitCode = process.ExitCode;
			}
			catch (Exception e)
			{
				_logger.Error("Exception when call ABM's XSeriesDeviceManager", e);
				_FailWithErrorMessageAndFixedProgersStatus(5,
					Strings.CallingXSeriesDeviceManagerExceptionString);

				progressTimer.Stop();
				progressTimer.Dispose();
				return;
			}
			progressTimer.Stop();
			progressTimer.Dispose();

			// Codes 2 to 5 each fail with their own message and percent; any other code, 0
			// included, goes on to inspect the converted output.
			if (exitCode == 2)
			{
				_logger.Error("Device Not Found On USB");
				_FailWithErrorMessageAndFixedProgersStatus(5,
					Strings.DeviceNotFoundOnUSBMessageString);
				return;
			}

			if (exitCode == 3)
			{
				_logger.Error("Error In EDF File Conversion");
				_CopyRawFileToQuarantine(datalocation);
				_FailWithErrorMessageAndFixedProgersStatus(30,
					Strings.ErrorInEDFFileConversionMessageString);
				return;
			}

			if (exitCode == 4)
			{
				_logger.Error("Error In Download From Amplifier");
				_FailWithErrorMessageAndFixedProgersStatus(10,
					Strings.ErrorInDownloadFromAmplifierMessageString);
				return;
			}
			
			if(exitCode == 5)
			{
				_logger.Error("Not Enough Disk space");
				_FailWithErrorMessageAndFixedProgersStatus(10,
					string.Format(Strings.ExportExamMinimumFreeDiskSpace, "16GB"));
				return;
			}

			// Exactly one .edf must exist, and its full path must equal file.Path by exact string
			// comparison; only then does the method return without failing.
			var filePaths = Directory.GetFiles(Path.Combine(datalocation, "ConvertedFiles"), "*.edf");
			if (filePaths == null || filePaths.Length < 1)
			{
				string errormsg = Strings.ErrorInDownloadFromAmplifierNoEDFMessageString + datalocation;
				_logger.Error(errormsg);
				_FailWithErrorMessageAndFixedProgersStatus(10,errormsg);
				return;
			}

			if (filePaths.Length > 1)
			{
				string errormsg = Strings.ErrorInDownloadFromAmplifierMoreThanOneEDFMessageString + datalocation;
				_logger.Error(errormsg);
				_FailWithErrorMessageAndFixedProgersStatus(10, errormsg);
				return;
			}

			if (!filePaths.First().Equals(file.Path))
			{
				var convertedFileName = Path.GetFileName(filePaths.First());
				var selectedFileName = Path.GetFileName(file.Path);
				string errormsg = string.Format(Strings.WrongExamSelectedString, convertedFileName, selectedFileName);
				_logger.Error(errormsg);
				_FailWithErrorMessageAndFixedProgersStatus(5, errormsg);
			}

		}

		/// <summary>
		/// Copies each .raw file from Downloads into Quarantine, overwriting same-named files;
		/// errors are only logged so the caller's failure still gets reported.
		/// </summary>
		private void _CopyRawFileToQuarantine(string datalocation)
		{
			try
			{
				string quarantineFolder = Path.Combine(datalocation, "Quarantine");

				string[] rawFilePaths = Directory.GetFiles(Path.Combine(datalocation, "Downloads"), "*.raw");
				foreach (string filename in rawFilePaths)
				{
					File.Copy(filename, Path.Combine(quarantineFolder, Path.GetFileName(filename)),
						true);
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// Steps shrink as the value rises: from 5000, steps of 100 need 750 ticks to reach 80000,
		/// then steps of 10, 2 and 1 lead to 97000.
		/// </summary>
		void ProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			_elapsedCounter++;
			const int scale = 1000;

			if (_transferredBytes < 80 * scale) //speed: 10 sec to 80% 
			{
				_transferredBytes += 100;
				return;
			}

			if (_transferredBytes < 90 * scale) //speed: 10 sec to 90% 
			{
				_transferredBytes += 10;
				return;
			}

			if (_transferredBytes < 95 * scale) //speed: 50 sec to 95% 
			{
				_transferredBytes += 2;
				return;
			}

			if (_transferredBytes < 97 * scale) //speed: 20 sec to 97%
			{
				_transferredBytes += 1;
				return;
			}

			// From 97000, every twentieth tick alternates +1000 and -1000, first up since
			// _lastIncreased starts false, so the value swings between 97000 and 98000.
			if (_elapsedCounter % 20 == 0)
			{
				if (_lastIncreased)
				{
					_transferredBytes -= 1 * scale;
					_lastIncreased = false;
				}
				else
				{
					_transferredBytes += 1 * scale;
					_lastIncreased = true;
				}
			}
		}

		/// <summary>
		/// Switches to a 100 scale so the number reads as the percent, e.g. 30 shows 30 percent,
		/// before _CompleteWithErrors and FailJob run.
		/// </summary>
		private void _FailWithErrorMessageAndFixedProgersStatus(int progress, string message)
		{
			TotalFilesSize = 100; // progress shows percent
			_transferredBytes = progress; //using fake progress

			_CompleteWithErrors(message);
			FailJob();
		}
	}
}
