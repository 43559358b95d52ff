/*
 * Runs one remote acquisition session inside a thumbnail. It finds the exam that is currently
 * recording on an assigned bed, launches an external acquire process for it, and embeds that
 * process's main window into a WPF container by Win32 reparenting. The two sides talk over named
 * pipes: this object serves ICentralMonitorConnector at a per-session endpoint, and once the
 * process calls IAmReady, it opens a CentralMonitorGetBus back-channel keyed by the same session
 * guid. State moves from Assigned through Starting and Started to Stopped, or to ExamNotFound when
 * no recording exam exists, and a ten-second timer retries StartAsync from ExamNotFound or
 * Stopped. Pin and Unpin move the window between the thumbnail container and a separate unpinned
 * container and tell the process which view mode to use.
 */
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor;
using ralvaTra.Monitoring.Domain.CM;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Timers;
using System.Windows;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor
{
    /// <summary>
    /// WCF accepts a service object instance passed to ServiceHost only in single-instance mode, so
    /// this attribute lets _CreateReceiveChannel host this very view model.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ThumbnailViewModel : CentralMonitorViewModelBase, ICentralMonitorConnector
    {
        /// <summary>
        /// These Win32 style index and flags are used by the style helpers to switch the embedded
        /// window between child and popup styles.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const uint WS_CHILD = 0x40000000;
        private const uint WS_POPUP = 0x80000000;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWMINIMIZED = 2;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ThumbnailViewModel));


        /// <summary>
        /// Session id, which stays Guid.Empty until _RunAcquire first runs; the global pin handlers
        /// use this to ignore calls made before any session exists. It also names the pipe endpoint
        /// and the back-channel.
        /// </summary>
        private Guid _instanceGuid;
        private ServiceHost _serviceHost;
        /// <summary>
        /// Outgoing channel to the acquire process. It is null until IAmReady and null again after
        /// the process exits, which is why Pin and the settings handler check it.
        /// </summary>
        private CentralMonitorGetBus _rcChannel;
        private Process _process;
        /// <summary>
        /// Main window handle reported by the process through IAmReady; Pin and Unpin reparent it,
        /// and it is reset to zero on exit.
        /// </summary>
        private IntPtr _originalWindowHandle;
        /// <summary>
        /// Fires every ten seconds to restart sessions; it is created in the constructor and torn
        /// down on logout or Dispose.
        /// </summary>
        private System.Timers.Timer _CheckExamTimer;

        private PatientInfoViewModel _patientInfoViewModel;
        private bool _oneMonitorMode;
        private AcquireState _state = AcquireState.NotAssigned;
        private bool _isPinned;
        private string _message;
        private string _examSpace;
        /// <summary>
        /// Parent used while the window is unpinned; if SetUnpinAcquireContainer is never called,
        /// SetParent receives IntPtr.Zero, which Win32 treats as the desktop.
        /// </summary>
        private IntPtr _unpinContainerHandle = IntPtr.Zero;

        public ThumbnailViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            // Both subscriptions are removed in Dispose; otherwise the operator and login view
            // models would keep referencing this instance.
            mainViewModel.OperatorViewModel.ThumbnailSettingsChanged += _OperatorViewModelOnThumbnailSettingsChanged;
            mainViewModel.LoginViewModel.LoggedOut += _StopRefreshTimer;
            OneMonitorMode = mainViewModel.OperatorViewModel.OneMonitorMode;
            State = AcquireState.NotAssigned;
            _patientInfoViewModel = new PatientInfoViewModel();
            // The retry timer starts at once, but its callback acts only in ExamNotFound or
            // Stopped, so a fresh NotAssigned thumbnail is left alone.
            _StartRefreshTimer();
        }

        #region UnPinned events handler
        /// <summary>
        /// Unpin raises UnpinningEvent before moving the window and UnpinnedEvent after, each
        /// carrying this session's guid.
        /// </summary>
        public event EventHandler<Guid> UnpinningEvent;
        public event EventHandler<Guid> UnpinnedEvent;
        #endregion

        #region Pinned events handler
        public event EventHandler<Guid> PinningEvent;
        public event EventHandler<Guid> PinnedEvent;
        #endregion

        /// <summary>
        /// Relies on the enum order: every state from Assigned on, including ExamNotFound and
        /// Stopped, counts as assigned.
        /// </summary>
        public bool IsExamAssigned => State >= AcquireState.Assigned;

        public PatientInfoViewModel PatientInfo
        {
            get { return _patientInfoViewModel; }
            set
            {
                _patientInfoViewModel = value;
                _SendPropertyChanged("PatientInfo");
            }
        }

        public bool OneMonitorMode
        {
            get { return _oneMonitorMode; }
            set
            {
                _oneMonitorMode = value;
                _SendPropertyChanged("OneMonitorMode");
            }
        }

        public AcquireState State
        {
            get { return _state; }
            private set
            {
                _state = value;
                _SendPropertyChanged("State");
                // IsExamAssigned is computed from State, so its change notification is raised here
                // alongside State's.
                _SendPropertyChanged("IsExamAssigned");
            }
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                _isPinned = value;
                _SendPropertyChanged("IsPinned");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                _SendPropertyChanged("Message");
            }
        }

        public string MonitorUID { get; set; }

        public int? PositionX { get; set; }

        public int? PositionY { get; set; }

        public string ExamSpace
        {
            get { return _examSpace; }
            private set
            {
                _examSpace = value;
                _SendPropertyChanged("ExamSpace");
            }
        }

        /// <summary>
        /// Native handle of the thumbnail container that Pin reparents into; AcquireContainer is
        /// read only for its size in Pin's resize loop.
        /// </summary>
        public IntPtr AcquireContainerHandle { get; set; }

        public FrameworkElement AcquireContainer { get; set; }

        /// <summary>
        /// Declaration order matters because StartAsync, StopAsync, AssignExamSpace and
        /// IsExamAssigned compare states with &lt; and &gt;=. For example, Stopped sits above
        /// Started, so StartAsync's wait loop also ends when the process exits before reporting
        /// ready.
        /// </summary>
        public enum AcquireState
        {
            NotAssigned,
            Assigned,
            ExamNotFound,
            Starting,
            Started,
            Stopping,
            Stopped
        }

        #region Imported methods
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        private static extern uint GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern uint SetWindowLongPtr(IntPtr hwnd, int index, uint value);


        #endregion

        #region Events handler methods

        public void OnGlobalUnpinned(Guid instanceId)
        {
            if (_instanceGuid != Guid.Empty && instanceId == _instanceGuid)
            {
            }
        }

        /// <summary>
        /// Reacts to another session starting to unpin. It does nothing before this instance has a
        /// session, for its own unpin, or when already pinned; otherwise it pins this window back
        /// into its thumbnail.
        /// </summary>
        public void OnGlobalUnpinning(Guid instanceId)
        {
            if (_instanceGuid == Guid.Empty || instanceId == _instanceGuid) return;
            if (IsPinned) return;
            Pin();
        }

        public void OnGlobalPinned(Guid instanceId)
        {
            if (_instanceGuid != Guid.Empty && instanceId == _instanceGuid)
            {
            }
        }

        public void OnGlobalPinning(Guid instanceId)
        {
            if (_instanceGuid != Guid.Empty && instanceId == _instanceGuid)
            {
            }
        }

        #endregion

        public void SetUnpinAcquireContainer(IntPtr ptr)
        {
            _unpinContainerHandle = ptr;
        }


        /// <summary>
        /// Rejected only while a session is Starting, Started or Stopping. From NotAssigned,
        /// Assigned, ExamNotFound or Stopped, the bed name is replaced and State is reset to
        /// Assigned.
        /// </summary>
        public void AssignExamSpace(string examSpace)
        {
            if (State >= AcquireState.Starting && State <= AcquireState.Stopping)
                throw new FenmerioException("Stop previous session before assigning new exam space");
            ExamSpace = examSpace;
            State = AcquireState.Assigned;
        }

        public async Task StartAsync()
        {
            // NotAssigned, Assigned, ExamNotFound and Stopped may start; a session in Starting,
            // Started or Stopping must be stopped first.
            if (State >= AcquireState.Starting && State < AcquireState.Stopped)
                throw new FenmerioException("Stop previous session before starting");
            State = AcquireState.Starting;
            // The dot animation starts before the lookup so that the message is visible while the
            // database calls run.
            _LoadingProgressMessage();
            try
            {
                // The assigned exam space is used as a bed name; null means there is no bed with
                // that name or no exam in Recording state on it.
                var patient = _GetExamByBedName(ExamSpace);
                if (patient == null)
                {
                    Message = $"Acquire exam is not available{Environment.NewLine}Bed name: {ExamSpace}";
                    State = AcquireState.ExamNotFound;
                    return;
                }
                _UpdatePatientInformation(patient);
                _RunAcquire(patient.ExamId);
            }
            catch
            {
                // Any failure in lookup or launch leaves the thumbnail Stopped, which makes it
                // eligible for the timer's next retry, and the exception still reaches the caller.
                State = AcquireState.Stopped;
                throw;
            }


            // The loop ends once IAmReady sets Started on the dispatcher or ProcessOnExited sets
            // Stopped; until one of these happens, it keeps polling every 200 ms.
            while (State < AcquireState.Started)
            {
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Raised because _RunAcquire sets EnableRaisingEvents. Each close is wrapped on its own,
        /// so a failure closing the host still lets the channel close and the fields reset.
        /// </summary>
        private void ProcessOnExited(object sender, EventArgs e)
        {
            try
            {
                _serviceHost?.Close();
            }
            catch
            {
            }

            try
            {
                _rcChannel?.Close();
            }
            catch
            {
            }
            _rcChannel = null;
            _serviceHost = null;
            _originalWindowHandle = IntPtr.Zero;

            // Setting Stopped here is what releases the wait loops in StartAsync and StopAsync.
            State = AcquireState.Stopped;
        }

        public async Task StopAsync()
        {
            // There is nothing to kill when no process was launched or the session never reached
            // Starting, so State is set to Stopped directly.
            if (_process == null || State < AcquireState.Starting)
            {
                State = AcquireState.Stopped;
                return;
            }
            try
            {
                // Errors from Kill are ignored, for example when the process has already exited;
                // in that case ProcessOnExited has already set Stopped, so the loop below ends
                // immediately.
                _process.Kill();
            }
            catch
            {
            }

            while (State != AcquireState.Stopped)
            {
                await Task.Delay(500);
            }
        }
        public void Unpin()
        {
            UnpinningEvent?.Invoke(this, _instanceGuid);
            IsPinned = false;
            // IsPinned is cleared before reparenting, so Pin's resize loop stops and
            // OnThumbnailContainerSizeChanged no longer moves the window.
            SetParent(_originalWindowHandle, _unpinContainerHandle);

            // In one-monitor mode, the window keeps its child style under the unpinned container.
            if (!OneMonitorMode)
            {
                _SetWindowStylesPopup();
            }
            ShowWindowAsync(_originalWindowHandle, SW_SHOWMAXIMIZED);

            Message = "Unpinned";
            UnpinnedEvent?.Invoke(this, _instanceGuid);
            // The view-mode change is sent 100 ms later on a background task; a fault there is
            // rethrown inside the continuation, not to Unpin's caller.
            Task.Run(async () =>
            {
                await Task.Delay(100);
                _rcChannel.SetViewMode(RCViewMode.OneMonitor);

            }).ContinueWith(task =>
            {
                if (task.IsFaulted)
                    throw task.Exception;
            });
        }
        /// <summary>
        /// Called from IAmReady and OnGlobalUnpinning. The first background task switches the
        /// process to main-monitor view, makes its window a child and reparents it into
        /// AcquireContainerHandle; it does nothing while no back-channel exists.
        /// </summary>
        public void Pin()
        {
            IsPinned = true;
            Task.Run(() =>
            {
                if (_rcChannel == null) return;
                _rcChannel.SetViewMode(RCViewMode.MainMonitor);
                _SetWindowStylesChild();
                SetParent(_originalWindowHandle, AcquireContainerHandle);
                ShowWindowAsync(_originalWindowHandle, SW_SHOWMAXIMIZED);
            });

            Message = "";
            // Independent of the task above, this loop sizes the window to the container up to ten
            // times and stops early if Unpin clears IsPinned. For example, a 640x480 container
            // gives a 654x494 window at (-7,-7), seven pixels past every edge.
            Task.Run(() =>
            {
                for (var i = 0; i < 10; i++)
                {
                    if (!IsPinned)
                        break;
                    // Refresh discards the Process object's cached data, including the
                    // MainWindowHandle that the style helpers read.
                    _process.Refresh();
                    // WPF element sizes must be read on the UI thread, hence the dispatcher call
                    // from this background task.
                    var size = Application.Current.Dispatcher.Invoke(() => new Size(AcquireContainer.ActualWidth, AcquireContainer.ActualHeight));
                    MoveWindow(_originalWindowHandle, -7, -7, (int)Math.Round(size.Width) + 14,
                        (int)Math.Round(size.Height) + 14, true);
                }

            }).ContinueWith(task =>
            {
                if (task.IsFaulted)
                    _logger.Error(task.Exception);
            });
        }

        public void InspectionEvent()
        {
        }

        public void UnsuccessfulConnection()
        {

        }

        public void PushPackets(byte[] packets)
        {
        }

        public void OnThumbnailContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            
            // While pinned, the window follows thumbnail container resizes with the same -7 offset
            // and +14 padding that Pin uses.
            if (_process != null && IsPinned)
            {
                
                MoveWindow(_originalWindowHandle, -7, -7, (int)Math.Round(e.NewSize.Width) + 14,
                    (int)Math.Round(e.NewSize.Height) + 14, true);
            }
        }

        public void OnUnpinnedContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            
            // Counterpart for the unpinned container: it acts only when a process exists and the
            // window is not pinned.
            if (_process == null || IsPinned) return;
            MoveWindow(_originalWindowHandle, -7, -7, (int)Math.Round(e.NewSize.Width) + 14,
                (int)Math.Round(e.NewSize.Height) + 14, true);
        }

        public ThumbnailSettings GetThumbnailSettings()
        {
            return MainViewModel.OperatorViewModel.ThumbnailSettings;
        }

        public void IAmReady(long handle)
        {
            // Called over the pipe with the process's window handle as a number. The work is
            // queued on the dispatcher, so the state change and Pin run on the UI thread.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The back-channel is keyed by the session guid, the same value that was passed to
                // the process with /cm.
                _rcChannel = new CentralMonitorGetBus(_instanceGuid);
                _originalWindowHandle = new IntPtr(handle);
                State = AcquireState.Started;
                Pin();
            }));
        }

        public int GetCMProcessId()
        {
            // Returns the id of this process itself.
            return Process.GetCurrentProcess().Id;
        }

        public void Ping()
        {

        }

        private void _OperatorViewModelOnThumbnailSettingsChanged(object sender, ThumbnailSettings e)
        {
            // Forwarded only while a back-channel exists; changes made before IAmReady are not
            // pushed by this handler.
            _rcChannel?.SetThumbnailSettings(e);
        }

        #region Creation/Initalization of instances

        private void _CreateReceiveChannel(Guid instanceIdGuid)
        {
            _serviceHost = new ServiceHost(this, new Uri("net.pipe://localhost/CM/"));
            _serviceHost.AddServiceEndpoint(typeof(ICentralMonitorConnector), new NetNamedPipeBinding { MaxReceivedMessageSize = 2147483646, MaxBufferPoolSize = 2147483646, MaxBufferSize = 2147483646, ReaderQuotas = { MaxArrayLength = 2147483646, MaxBytesPerRead = 2147483646, MaxDepth = 2147483646, MaxNameTableCharCount = 2147483646, MaxStringContentLength = 2147483646 }  }, instanceIdGuid.ToString());
            _serviceHost.Open();
        }

        #endregion

        #region Exam, Patient and RecorderSatte info methods

        private ExamPatientView _GetExamByBedName(string bedName)
        {
            // Bed names match case-insensitively. Among that bed's exams whose workflow state is
            // exactly Recording, the latest RecordedDate wins; the result is null when no bed or
            // no such exam exists.
            var bed = MainViewModel.DataSource.GetBeds().FirstOrDefault(x => string.Equals(x.BedName, bedName, StringComparison.OrdinalIgnoreCase));
            if (bed == null)
                return null;
            var filter = new ExamFilter { BedId = bed.BedId, FixedWorkflowStateIdFrom = FixedWorkflowStates.Recording, FixedWorkflowStateIdTo = FixedWorkflowStates.Recording };
            var exams = MainViewModel.DataSource.FindExams(filter);
            return exams.OrderByDescending(x => x.RecordedDate).FirstOrDefault();
        }

        private void _UpdatePatientInformation(ExamPatientView examPatientView)
        {
            // A failed patient lookup is logged and blanks both status-bar fields instead of
            // aborting the start.
            try
            {
                var patient = MainViewModel.DataSource.GetPatient(examPatientView.PatientId);
                _UpdatePatientInfo(examPatientView.BedName, _GetPatientShortInfo(patient));
            }
            catch(Exception exception)
            {
                _UpdatePatientInfo("", "");
                _logger.Error(exception);
            }
        }
        #endregion

        #region Message update methods


        /// <summary>
        /// Animates trailing dots every 750 ms while State stays Starting, checking the length
        /// before appending. With a 7-character base text, the message grows to 8, 9 and 10
        /// characters and then resets. A base text longer than 9 characters resets on every tick
        /// and never shows dots.
        /// </summary>
        private void _LoadingProgressMessage()
        {
            Message = Localization.Strings.TeamMonitorStartingStatusMessageString;
            Task.Run(async () =>
            {
                while (State == AcquireState.Starting)
                {
                    await Task.Delay(750);
                    // Checked again after the delay, so a message set meanwhile, such as the
                    // exam-not-found text, is not overwritten.
                    if (State != AcquireState.Starting)
                        break;
                    if (Message.Length > 9)
                        Message = Localization.Strings.TeamMonitorStartingStatusMessageString;
                    else
                        Message = Message + ".";
                }

            });
        }

        #endregion

        #region Styling methods
        private void _SetWindowStylesChild()
        {
            // Clears WS_POPUP and sets WS_CHILD on the process's main window, leaving the other
            // style bits unchanged.
            var style = GetWindowLongPtr(_process.MainWindowHandle, GWL_STYLE);
            style = ((style & ~WS_POPUP) | WS_CHILD);
            SetWindowLongPtr(_process.MainWindowHandle, GWL_STYLE, style);
        }

        private void _SetWindowStylesPopup()
        {
            // Inverse of _SetWindowStylesChild: it sets WS_POPUP and clears WS_CHILD.
            var style = GetWindowLongPtr(_process.MainWindowHandle, GWL_STYLE);
            style = ((style | WS_POPUP) & ~WS_CHILD);
            SetWindowLongPtr(_process.MainWindowHandle, GWL_STYLE, style);
        }
        #endregion

        private void _RunAcquire(Guid examId)
        {
            const string processName = "Fenmerio.Acquire.Pro.exe";

            // Builds the remote-control URI from the selected login connection, then creates a
            // fresh session guid. Exam id, URI and guid are passed to the process as the /r, /m
            // and /cm arguments, and it starts with a hidden window.
            var remoteControlUri =
                new BindingsFactory(MainViewModel.LoginViewModel.SelectedConnection.ConnectionScheme).
                    CreateRemoteControlEndpointUri(
                    MainViewModel.LoginViewModel.SelectedConnection.Port, true,
                    MainViewModel.LoginViewModel.SelectedConnection.Host);
            _instanceGuid = Guid.NewGuid();
            var args = $"/r{examId} /m{remoteControlUri.AbsoluteUri} /cm{_instanceGuid}";

            var processInfo = new ProcessStartInfo(processName) { Arguments = args, WindowStyle = ProcessWindowStyle.Hidden, UseShellExecute = false };
            var initialProcess = new Process { StartInfo = processInfo, EnableRaisingEvents = true };

            // The pipe host opens before the process starts, so the endpoint is already listening
            // at launch; _process is assigned only after Start succeeds.
            _CreateReceiveChannel(_instanceGuid);
            initialProcess.Start();
            _process = initialProcess;
            _process.Exited += ProcessOnExited;
        }

        private void _UpdatePatientInfo(string bedName, string patientInfo)
        {
            PatientInfo.ThumbnailStatusBarBedName = bedName;
            PatientInfo.ThumbnailStatusBarExamName = patientInfo;
        }

        private string _GetPatientShortInfo(Patient.Data.Patient patient)
        {
            // Joins the non-empty id, first name, last name and the culture's short date of birth
            // with single spaces, skipping missing parts. Id "A1" with only last name "B" gives
            // "A1 B", and no fields give an empty string.
            var parts = new List<String>();
            if (!string.IsNullOrEmpty(patient.Id)) parts.Add(patient.Id);
            if (!string.IsNullOrEmpty(patient.FirstName)) parts.Add(patient.FirstName);
            if (!string.IsNullOrEmpty(patient.LastName)) parts.Add(patient.LastName);
            if (patient.DateOfBirth != null)
                parts.Add(patient.DateOfBirth.Value.ToShortDateString());
            return string.Join(" ", parts);
        }


        private void _StopRefreshTimer(object sender, EventArgs e)
        {
            _DeleteRefreshTimer();
        }

        private void _DeleteRefreshTimer()
        {
            if (_CheckExamTimer != null)
            {
                _logger.Info("Stopping Refresh timer");
                _CheckExamTimer.Stop();
                _CheckExamTimer.Dispose();
                _CheckExamTimer = null;
            }
        }

        private void _StartRefreshTimer()
        {
            // The null guard keeps repeated calls from creating a second timer.
            if (_CheckExamTimer == null)
            {
                _logger.Info("Starting Refresh timer");
                _CheckExamTimer = new System.Timers.Timer(10000);
                _CheckExamTimer.Elapsed += _CheckForNewExam;
                _CheckExamTimer.Start();
            }
        }

        private void _CheckForNewExam(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Retries only from ExamNotFound or Stopped. Stopped includes sessions ended by
                // StopAsync or by process exit, so while the timer runs, those are started again
                // on the next tick.
                if (State == AcquireState.ExamNotFound || State == AcquireState.Stopped)
                {
                    _logger.Info("Checking if recording has started");
                    StartAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public override void Dispose()
        {
            // Removes the two handlers added in the constructor and stops the retry timer.
            MainViewModel.OperatorViewModel.ThumbnailSettingsChanged -= _OperatorViewModelOnThumbnailSettingsChanged;
            MainViewModel.LoginViewModel.LoggedOut -= _StopRefreshTimer;
            _DeleteRefreshTimer();
        }
    }
}
