/*
 * Runs one background loop that starts queued FENVEZA transfers. About once a second it takes the
 * FENVEZAFileMonitor lock, checks the number of active monitors against the allowed limit, takes
 * the next transfer from FENVEZATransferInfoManager and runs it through a monitor. A failed
 * transfer is marked as failed in the manager. Start begins the loop, and Stop asks it to end at
 * the top of its next pass.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using log4net;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
	public class TransferLoop
	{
		private static TransferLoop _instance = null;
		private readonly BackgroundWorker _transferWorker;
		/// <summary>
		/// Holds 2 until Start replaces it with its argument, which defaults to 1.
		/// </summary>
		private static int _maxConcurrentJobs = 2;

		private static readonly ILog _logger = LogManager.GetLogger(typeof(TransferLoop));

		public static TransferLoop Current
		{
			get
			{
				lock (_instanceLock)
				{
					if (_instance == null)
					{
						_instance = new TransferLoop();
					}
					return _instance;
				}
			}
		}

		private TransferLoop()
		{
			_transferWorker = new BackgroundWorker();
			_transferWorker.DoWork += _TransferWorkerDoWork;
			_transferWorker.WorkerSupportsCancellation = true;
		}

		public void Start(int maxConcurrentJobs = 1)
		{
			_logger?.Info("Starting - maxConcurrentJobs: " + maxConcurrentJobs);
			_maxConcurrentJobs = maxConcurrentJobs;
			// RunWorkerAsync throws InvalidOperationException if the worker is already running, so
			// Start must not be called twice while the loop runs.
			_transferWorker.RunWorkerAsync();
		}

		public void Stop()
		{
			_logger?.Info("Stopping");
			_transferWorker.CancelAsync();
		}

		private void _TransferWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			while (true)
			{
				try
				{
					if (_transferWorker.CancellationPending)
					{
						_logger.Info("_TransferWorkerDoWork - CancellationPending");
						e.Cancel = true;
						break;
					}

					_logger?.Debug("Trying to acquire LOCK");
					using (FENVEZAFileMonitor.AcquireLock())
					{
						_logger?.Debug("LOCK acquired");
						if (!_CanStartNewTransfer())
						{
							_logger.Debug("Can not start more than the allowed number of files at once");
							// Continue still runs the finally block below, so a full or empty
							// queue is checked again after one second.
							continue;
						}
						else
						{
							FENVEZATransferInfo transferInfo = FENVEZATransferInfoManager.Current.GetNext();
							if (transferInfo == null)
							{
								_logger?.Debug("No Transfer is pending, wait a little");
								continue;
							}
							else
							{
								try
								{
									// TransferFile runs while the monitor lock is held, and the
									// lock is released only after it returns.
									FENVEZAFileMonitor.GetInstance(transferInfo).TransferFile(transferInfo);
								}
								catch (Exception ex)
								{
									string sRes = ex.ToString();
									_logger.Error("### Error in transfer thread: " + Environment.NewLine + sRes);
									// The job is marked failed with a message key, the file name
									// as its argument and the full exception text.
									_TrySetFailed(transferInfo, sRes); // In case something went really wrong.
								}
							}
						}
					}
					_logger?.Debug("LOCK released");
				}
				catch (Exception ex)
				{
					_logger.Error("### Error in TransferLoop: " + Environment.NewLine + ex.ToString());
				}
				finally
				{
					// Every pass, including one that breaks on cancellation, ends with a
					// one-second pause.
					Thread.Sleep(1000);
				}
			}
		}

		private static bool _CanStartNewTransfer()
		{
			// With a limit of 2, a third transfer waits until the number of monitor instances
			// falls below 2.
			return FENVEZAFileMonitor.NumberOfInstances < _maxConcurrentJobs;
		}

		private static void _TrySetFailed(FENVEZATransferInfo transfer, string msg)
		{
			try
			{
				FENVEZATransferInfoManager.Current.SetFailed(transfer.AccessCode, "TransferFailed3MessageString", new string[] { Path.GetFileName(transfer.FENVEZAFilePath) }, msg);
			}
			catch (Exception ex)
			{
				// Welp, this is bad
				_logger?.Error("### Failed to set transfer job as failed: " + Environment.NewLine + transfer.AccessCode + Environment.NewLine + transfer.FENVEZAFilePath + ex.ToString());
			}
		}

		private static readonly object _instanceLock = new object();
	}
}
