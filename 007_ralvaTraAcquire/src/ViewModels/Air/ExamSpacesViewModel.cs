/*
 * Shows the beds of the logged-in user's site as exam spaces, keeps each one's status current, and
 * launches an external program against the selected bed. The constructor loads the user and every
 * bed whose ConfigSyncSiteId matches the user's SiteId into ExamSpaces. It then starts a
 * background thread that pings each bed's ComputerName in parallel every 15 seconds. A failed
 * reply marks a bed Offline; a successful one leads to an exam query that picks Standby, Recording
 * or Busy. _acquireIsRunning is set when the process starts and cleared by its Exited event, and
 * while set the connect command's can-execute check returns false. Dispose clears the loop flag
 * and joins or aborts the thread.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels.Air
{
	public class ExamSpacesViewModel : ViewModelBase
	{
		public IPatientData DataSource { get; private set; }

		public User CurrentUser
		{
			get { return _currentUser; }
			private set
			{
				_currentUser = value;
				_SendPropertyChanged("CurrentUser");
			}
		}

		public ObservableCollection<BedView> ExamSpaces
		{
			get { return _examSpaces; }
			set
			{
				if (_examSpaces == value)
					return;
				_examSpaces = value;
				_SendPropertyChanged("ExamSpaces");
			}
		}

		#region Connect To ExamSpace Command

		/// <summary>
		/// A new Command is built on every get, pairing the can-execute check with the launch; the
		/// command holds no state of its own.
		/// </summary>
		public Command ConnectToExamSpaceCommand
		{
			get { return new Command(_CanConnectToExamSpaceCommand, _ExecuteConnectToExamSpace); }
		}

		private void _ExecuteConnectToExamSpace()
		{
			try
			{
				// The argument is "/x" followed by the selected ComputerName, e.g. "/xPC01"; a
				// null selection leaves just "/x", though the can-execute check already requires a
				// selection.
				var uncPath = "/x" + SelectedExamSpace?.ComputerName;
				_StartAcquireProProcess(uncPath);
			}
			catch (Exception e)
			{
				// _StartAcquireProProcess rethrows launch failures, so they end here and the
				// command itself does not throw.
				_logger.Error("Could not Start Acquire Pro", e);
			}
		}

		private bool _CanConnectToExamSpaceCommand()
		{
			// Connecting needs three things: no launched process still running, a selected bed,
			// and a last known status that is not Offline.
			if (! _acquireIsRunning && SelectedExamSpace != null && SelectedExamSpace.Status != ExamSpaceStatus.Offline)
			{
				return true;
			}
			return false;
		}

		#endregion

		public BedView SelectedExamSpace
		{
			get { return _selectedExamSpace; }
			set
			{
				if (_selectedExamSpace == value)
					return;
				_selectedExamSpace = value;
				_SendPropertyChanged("SelectedExamSpace");
			}
		}

		#region Constructor
		
		public ExamSpacesViewModel(IPatientData dataSource)
		{
			try
			{
				DataSource = dataSource;
				_GetExamSpacesForLoggedInUser();
				// The inner try logs a failed thread start while keeping the loaded exam spaces;
				// if loading itself fails, the outer catch runs and the thread is never started.
				try
				{
					_bedStatusThread = new Thread(_BedStatusThreadLoop) {IsBackground = true};
					_bedStatusThread.Start();
				}
				catch (Exception e)
				{
					_shouldPingExamSpaces = false;
					_logger.Error("Error Starting thread", e);
				}
			}
			catch (Exception e)
			{
				_logger.Error("Error Retrieving Exam Spaces", e);
			}
		}
		#endregion
		#region Beds

		private void _GetExamSpacesForLoggedInUser()
		{
			CurrentUser = DataSource.GetLoggedInUser();
			// Keeps only beds on the logged-in user's site; a null user throws here and is logged
			// by the constructor.
			var allBedsForUser = new List<Bed>(DataSource.GetBeds().Where(e => e.ConfigSyncSiteId == CurrentUser.SiteId));
			// A fresh collection is assigned before filling, so the setter raises its notification
			// once and the Adds follow as collection changes.
			ExamSpaces = new ObservableCollection<BedView>();
			_CreateExamSpacesView(allBedsForUser);
		}

		private void _CreateExamSpacesView(List<Bed> beds)
		{
			foreach (var bed in beds)
			{
				// Copies only identity fields; Status stays at its BedView default until the ping
				// loop sets it.
				var view = new BedView()
				{
					BedId = bed.BedId,
					BedName = bed.BedName,
					ComputerName = bed.ComputerName,
					ConfigSyncSiteId = bed.ConfigSyncSiteId
				};
				ExamSpaces.Add(view);
			}
		}
		#endregion
		#region Ping

		private void _BedStatusThreadLoop()
		{
			// Dispose sets this false; the loop notices only after the current round and its
			// sleep.
			_shouldPingExamSpaces = true;

			while (_shouldPingExamSpaces)
			{
				var stopWatch = Stopwatch.StartNew();
				var tasks = new List<Task>();
				try
				{
					foreach (var space in ExamSpaces)
					{
						tasks.Add(_PingAsync(space.ComputerName));
					}

					// Each ping task blocks for up to its 4000 ms timeout, so a round lasts about
					// as long as the slowest ping rather than the sum; failures surface from Wait
					// and are logged.
					var taskWaiter = Task.WhenAll(tasks);
					try
					{
						taskWaiter.Wait();
					}
					catch (Exception e)
					{
						_logger.Error("TaskWaiterror",e);
					}

					stopWatch.Stop();

					_logger.InfoFormat("Time Pinging = {0}",stopWatch.Elapsed);
				}
				catch (Exception e)
				{
					_logger.Error("Threadloop Error", e);
				}
				// Pause of 15 s between rounds; Dispose joins for only 4 s, so a stop that arrives
				// with more than 4 s of sleep left ends with Abort.
				Thread.Sleep(15000);
			}
		}

		private async Task _PingAsync(string address)
		{
			// Runs the event-based ping on a pool thread and blocks it on its own AutoResetEvent,
			// passed as the SendAsync user state, until _PingCompletedCallback sets it.
			await Task.Run(() => {
				try
				{
					var waiter = new AutoResetEvent(false);
					var ping = new Pinger() { EndpointAddress = address };

					ping.PingCompleted += _PingCompletedCallback;
					// EndpointAddress carries the ComputerName to the callback, which uses it to
					// find the bed.
					ping.SendAsync(address, 4000, waiter);
					waiter.WaitOne();

					ping.PingCompleted -= _PingCompletedCallback;
					ping.Dispose();
				}
				catch (Exception e)
				{
					_logger.Error("Error Pinging", e);
				}
			});
		}

		private string _RemoveDomainFromHostName(string hostName)
		{
			try
			{
				// Strips from the last dot onward: "ws01.lab.local" has its last dot at index 8,
				// so Remove(8, 6) gives "ws01.lab". A name with no dot comes back unchanged.
				var tldPos = hostName.LastIndexOf('.');
				if (tldPos != -1)
				{
					return hostName.Remove(tldPos, hostName.Length - tldPos);
				}
			}
			catch (Exception e)
			{
				_Logger.Error("Error Editing Name", e);
			}
			return hostName;
		}

		private string _GetHostNameFromIPAddress(System.Net.IPAddress ipAddress)
		{
			string hostName = null;
			try
			{
				// Reverse DNS lookup; on any failure the error is logged and null is returned.
				var hostEntry = System.Net.Dns.GetHostEntry(ipAddress);
				hostName = hostEntry.HostName;
			}
			catch (Exception ex)
			{
				_logger.Error("Unable to get hostEntry", ex);
			}
			return hostName;
		}

		private void _PingCompletedCallback(object sender, PingCompletedEventArgs e)
		{
			try
			{
				// Only a completed, error-free ping updates status; a cancelled or errored ping
				// leaves the bed's status as it was.
				if (e.Cancelled)
				{
					_logger.Info("Ping Cancelled");
				}
				else if (e.Error != null)
				{
					_logger.Warn("Error in ping", e.Error);
				}
				else
				{
					_UpdateStatus(e.Reply, ((Pinger)sender).EndpointAddress);
				}
				((AutoResetEvent)e.UserState).Set();
			}
			catch (Exception ex)
			{
				// Still releases the waiter, otherwise _PingAsync's WaitOne would block its thread
				// forever.
				_logger.Error("Error in PingCallback function", ex);
				((AutoResetEvent)e.UserState).Set();
			}
		}

		private BedView _GetBedFromComputerName(string computerName)
		{
			try
			{
				// Tries an exact, case-sensitive match first. Failing that, it drops the last dot
				// label and compares case-insensitively with each ComputerName trimmed of spaces
				// and dots, e.g. "ws01.lab.local" → "ws01.lab" matches "WS01.LAB ".
				var bedView = ExamSpaces?.FirstOrDefault(e => e.ComputerName == computerName);
				if (bedView == null)
				{
					var editedName = _RemoveDomainFromHostName(computerName);
					if (editedName != null)
					{
						bedView = ExamSpaces?.FirstOrDefault(b => b.ComputerName.Trim(' ', '.').Equals(editedName, StringComparison.InvariantCultureIgnoreCase));
					}
				}
				return bedView;
			}
			catch (Exception e)
			{
				_logger.Error("Error Finding ExamSpace", e);
			}
			return null;
		}

		private void _UpdateStatus(PingReply reply, string computerName)
		{
			try
			{
				// Matches by exact ComputerName, the same string the ping was sent to.
				var bedView = ExamSpaces?.FirstOrDefault(e => e.ComputerName == computerName);
				if (bedView != null)
				{
					ExamSpaceStatus status;
					// Any non-Success reply, such as a timeout, counts as Offline.
					if (reply.Status != IPStatus.Success)
					{
						status = ExamSpaceStatus.Offline;
					}
					else
					{
						// Finds this bed's exams whose fixed workflow state lies between Initiated
						// and Recording, with From set to the first day of the last whole month as
						// DateFilter computes it.
						var filter = new ExamFilter()
						{
							BedId = bedView.BedId,
							FixedWorkflowStateIdFrom = FixedWorkflowStates.Initiated,
							FixedWorkflowStateIdTo = FixedWorkflowStates.Recording,
							From = DateFilter.GetFirstDayOfLastWholeMonth(DateTime.Now)
						};
						var currentExamsAtDevice = DataSource.FindExams(filter);

						// No matching exam gives Standby; any exam with the literal state name
						// gives Recording, which wins over Busy for the rest.
						if (currentExamsAtDevice.Length == 0)
						{
							status = ExamSpaceStatus.Standby;
						}
						else if (currentExamsAtDevice.Where(e => e.WorkflowStateName == "RecordingString").Any())
						{
							status = ExamSpaceStatus.Recording;
						}
						else
						{
							status = ExamSpaceStatus.Busy;
						}
					}

					// Writes and logs only on change, so unchanged beds cause no notification or
					// log line each round.
					if (bedView.Status != status)
					{
						lock (ExamSpaces)
						{
							bedView.Status = status;
							_logger.Info("Status for " + bedView.ComputerName + " set to " + status);
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error("Error updating Exam Bed", e);
			}
		}
		#endregion
		#region Acquire
		private void _StartAcquireProProcess(string hostname)
		{
			try
			{
				_logger.Info($"Starting Acquire Pro using hostname {hostname} as argument");

				var startInfo = new ProcessStartInfo("Fenmerio.Acquire.Pro.exe")
				{
					Arguments = "\"" + hostname?.Replace("\"", string.Empty).TrimEnd('\\') + "\"",
					WindowStyle = ProcessWindowStyle.Normal,
					UseShellExecute = false
				};

				// EnableRaisingEvents is needed for Exited to fire, and Exited is the only place
				// that clears _acquireIsRunning after a successful start.
				var acquireProProcess = new Process
				{
					StartInfo = startInfo,
					EnableRaisingEvents = true
				};
				acquireProProcess.Exited += _ProcessHasExited;
				acquireProProcess.Start();

				_acquireIsRunning = true;
			}
			catch (Exception e)
			{
				_acquireIsRunning = false;
				_logger.Error("Could not start Acquire Pro", e);
				// Rethrown so _ExecuteConnectToExamSpace also sees the failure.
				throw;
			}
		}

		/// <summary>
		/// Process raises Exited on a thread-pool thread when the launched program ends.
		/// </summary>
		private void _ProcessHasExited(object sender, EventArgs e)
		{
			_acquireIsRunning = false;
		}

		#endregion
		#region Dispose
		public override void Dispose()
		{
			_logger.Debug("Disposing");

			_shouldPingExamSpaces = false;
			try
			{
				// Waits up to 4000 ms for the loop to notice the cleared flag before aborting it.
				if (_bedStatusThread != null && !_bedStatusThread.Join(4000))
				{
					_bedStatusThread.Abort();
				}
				_bedStatusThread = null;
			}
			catch (Exception e)
			{
				_logger.Error("Error exiting _bedStatusThread", e);
			}

			base.Dispose();
		}
		#endregion
		#region Fields
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExamSpacesViewModel));
		private Thread _bedStatusThread;
		/// <summary>
		/// volatile so the loop thread sees the write made by Dispose.
		/// </summary>
		private volatile bool _shouldPingExamSpaces = false;

	    /// <summary>
	    /// True from a successful launch until the process's Exited event.
	    /// </summary>
	    private bool _acquireIsRunning = false;
	    private User _currentUser;
	    private ObservableCollection<BedView> _examSpaces;
	    private BedView _selectedExamSpace;

	    #endregion
	}
}
