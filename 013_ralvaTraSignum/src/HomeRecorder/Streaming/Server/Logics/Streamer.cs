/*
 * Exposes a WCF service that queues exam data transfers and lets clients query, pause, resume or
 * cancel them. New transfers go to FENVEZATransferInfoManager.Current, while running jobs are
 * reached through FENVEZAFileMonitor by access code. Status and control calls prefer an active
 * monitor and fall back to the queued transfer info. Most calls are serialized on one static lock,
 * and errors are logged by _ErrorHandler before they return to the client. A reset cancels every
 * transfer and then ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using log4net;
using Toolbox.Utils.Interfaces;
using ExamDataImportInfo = ralvaTra.Patient.Data.ExamDataImportInfo;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
	/// <summary>
	/// With per-session instances and multiple concurrency, calls from different sessions can run
	/// in parallel, so the shared queue and monitors are guarded by the static _lock.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class Streamer :
		Patient.Data.IExamDataStreamer
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(Streamer));

		private static readonly object _lock = new object();

		public void TransferData(ExamDataImportInfo info, string recorderServerAddress, string recorderServerIdentity)
		{
			lock (_lock)
			{
				// The queued job is marked with the EDF method, while the byte-wise call below
				// queues the same info with the File method.
				_ErrorHandler(() => FENVEZATransferInfoManager.Current.Enqueue(info, recorderServerAddress, recorderServerIdentity, Patient.Data.TransferMethod.EDF));
			}
		}

		public void TransferDataByteWise(ExamDataImportInfo info, string fileStreamServerAddress, string fileStreamServerIdentity)
		{
			lock (_lock)
			{
				_ErrorHandler(() => _OnTransferDataByteWise(info, fileStreamServerAddress, fileStreamServerIdentity));
			}
		}

		protected virtual void _OnTransferDataByteWise(ExamDataImportInfo info, string fileStreamServerAddress, string fileStreamServerIdentity)
		{
			FENVEZATransferInfoManager.Current.Enqueue(info, fileStreamServerAddress, fileStreamServerIdentity, Patient.Data.TransferMethod.File);
		}

		public ExamDataStreamerJobStatus GetJobStatus(Guid accessCode)
		{
			lock (_lock)
			{
				return _ErrorHandler(() => _OnGetJobStatus(accessCode));
			}
		}

		protected virtual ExamDataStreamerJobStatus _OnGetJobStatus(Guid accessCode)
		{
			ExamDataStreamerJobStatus result = null;

			// A job with an active monitor reports its live status; otherwise the status stored
			// with the queued transfer info is used, and null is returned if neither exists.
			if (FENVEZAFileMonitor.IsWorking(accessCode))
			{
				result = FENVEZAFileMonitor.GetInstance(accessCode).JobStatus;
			}
			else
			{
				var transferInfo = FENVEZATransferInfoManager.Current.GetTransferInfo(accessCode);
				if (transferInfo != null)
				{
					result = transferInfo.JobStatus;
				}
			}

			if (result != null)
			{
				if (result.Status == Toolbox.Utils.Interfaces.TaskStatus.Finished ||
					result.Status == Toolbox.Utils.Interfaces.TaskStatus.Cancelled ||
				    result.Status == Toolbox.Utils.Interfaces.TaskStatus.Failed)
				{
					// A job in a final state is handed to Remove once its status has been read,
					// and that status is still returned to this caller.
					FENVEZATransferInfoManager.Current.Remove(accessCode, 5);
				}
			}

			return result;
		}

		public ExamDataStreamerJobStatus[] GetJobStatuses()
		{
			lock (_lock)
			{
				return _ErrorHandler(() =>
					FENVEZATransferInfoManager.Current.GetTransferInfos().Select(t => t.JobStatus).ToArray()
				);
			}
		}

		public void TogglePause(Guid accessCode)
		{
			lock (_lock)
			{
				_ErrorHandler(() =>
				{
					if (FENVEZAFileMonitor.IsWorking(accessCode))
					{
						FENVEZAFileMonitor.GetInstance(accessCode).TogglePause();
					}
					else
					{
						// A job without an active monitor cannot be paused; the exception is
						// logged and rethrown unchanged by the void handler.
						throw new NotImplementedException();
					}
				});
			}
		}

		public void Cancel(Guid accessCode)
		{
			lock (_lock)
			{
				_ErrorHandler(() => _OnCancel(accessCode));
			}
		}

		protected virtual void _OnCancel(Guid accessCode)
		{
			if (FENVEZAFileMonitor.IsWorking(accessCode))
			{
				FENVEZAFileMonitor.GetInstance(accessCode).Cancel();
			}
			// Remove runs whether or not a monitor was active, so queued jobs are dropped as well.
			FENVEZATransferInfoManager.Current.Remove(accessCode, -1);
		}

		/// <summary>
		/// Ping up
		/// </summary>
		public void Ping()
		{
		}

		public void ResumeTransfer(Guid accessCode)
		{
			lock (_lock)
			{
				_ErrorHandler(() =>
				{
					// A job that is not running is handed back to the manager by Retry; a running
					// one is resumed by its monitor.
					if (!FENVEZAFileMonitor.IsWorking(accessCode))
					{
						//Here we should ask FENVEZATransferInfoManager for a new transferjob
						FENVEZATransferInfoManager.Current.Retry(accessCode);
					}
					else
					{
						FENVEZAFileMonitor.GetInstance(accessCode).ResumeTransfer(accessCode);
					}
				});
			}
		}

		public bool IsTransferringExam(Guid examId)
		{
			// Unlike the other calls, this one and IsTransferringExams do not take _lock.
			return _ErrorHandler(() => _OnIsTransferringExam(examId));
		}

		protected virtual bool _OnIsTransferringExam(Guid examId)
		{
			return FENVEZATransferInfoManager.Current.IsTransferringExam(examId);
		}

		public bool[] IsTransferringExams(Guid[] examIds)
		{
			return _ErrorHandler(() =>
				{
					List<bool> list = new List<bool>();
					foreach (Guid examId in examIds)
					{
						list.Add(_OnIsTransferringExam(examId));
					}
					return list.ToArray();
				});
		}

		private TValue _ErrorHandler<TValue>(Func<TValue> action)
		{
			try
			{
				return action();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				// Value-returning calls send the client a FaultException carrying only the
				// message; the full exception stays in the log.
				throw new FaultException(ex.Message);
			}
		}

		private void _ErrorHandler(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				// Void calls rethrow the original exception as it is, not a FaultException.
				throw;
			}
		}

		public void ResetServiceAndClean()
		{
			_OnResetServiceAndClean();
		}

		protected virtual void _OnResetServiceAndClean()
		{
			// Create token for monitor.
			File.Create(Path.Combine(Path.GetTempPath(), "FenmerioReset.tmp"));

			// The cancel pass runs on its own thread under _lock, and the caller waits for it at
			// most 30 seconds.
			var resetThread = new Thread(() =>
			{
				try
				{
					lock (_lock)
					{
						foreach (FENVEZATransferInfo info in FENVEZATransferInfoManager.Current.GetTransferInfos())
						{
							_OnCancel(info.AccessCode);
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Error("_OnResetServiceAndClean: Failed to cancel all transfers", ex);
				}
			})
			{
				IsBackground = true, 
				Name = "_OnResetServiceAndClean worker"
			};
			resetThread.Start();
			resetThread.Join(new TimeSpan(0, 0, 30));
			// The process exits with code 1 after two seconds, whether or not the cancel pass has
			// finished.
			new Thread(() => {
				Thread.Sleep(2000);
				Environment.Exit(1);
			}) { IsBackground = true, Name = "Exit Thread" }.Start();
		}

		protected void _Reset()
		{
			// Clears the monitor state and the manager queue under the same lock that the service
			// calls use.
			lock (_lock)
			{
				FENVEZAFileMonitor.Reset();
				FENVEZATransferInfoManager.Current.Reset();
			}
		}
	}
}
