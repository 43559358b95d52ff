/*
 * Hosts one exam thumbnail in a monitoring grid and controls a child acquisition process that it
 * starts, watches and kills. Starting a process creates a fresh instance GUID, opens a named-pipe
 * WCF endpoint under that GUID and passes the GUID on the child's command line so the child can
 * call back. Callbacks drive the life cycle: IAmReady moves State from Starting to Started, Ping
 * keeps the process alive, and the Exited handler tears everything down and sets Stopped. Two
 * background watchers kill the child if it never reports ready or stops pinging. The shared _cts
 * token ends the watchers and the one-second countdown refresh when Dispose runs.
 */
using ralvaTra.Monitoring.Domain;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.RecorderServer.Logics;
using ralvaTra.Localization;
using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using ralvaTra.Monitoring.Domain.CM;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.Wcf;
using ralvaTra.Signum.ViewModels;
using Application = System.Windows.Application;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails
{
    /// <summary>
    /// WCF requires single instance mode here because _CreateReceiveChannel hands this object
    /// itself to the ServiceHost as the service instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public abstract class ThumbnailViewModel : TeamMonitorViewModelBase, ICentralMonitorConnector
    {
        protected readonly ILog _logger;
        /// <summary>
        /// Longest gap allowed between Ping calls once the child is Started; checked once a second
        /// by _KillAcquireIfStopPinging.
        /// </summary>
        private static TimeSpan _pingTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Identifies the current child process run; it names the pipe endpoint, is passed to the
        /// child and is sent with every life-cycle event.
        /// </summary>
        protected Guid _instanceGuid;
        private ServiceHost _serviceHost;
        protected CentralMonitorGetBus _rcChannel;
        protected Process _process;
        protected IntPtr _originalWindowHandle;
        /// <summary>
        /// Restarted by every Ping and by the start of the ping watcher, so its Elapsed value is
        /// the time since the last sign of life.
        /// </summary>
        private readonly Stopwatch _lastPing = new Stopwatch();
        private DateTime _lastCheck;
        private TimeSpan _checkTimeout;
        /// <summary>
        /// Linked to _cts, so cancelling either one ends the startup watcher; IAmReady and process
        /// exit cancel it directly.
        /// </summary>
        private CancellationTokenSource _killIfFreezeTokenSource;
        private CancellationTokenSource _killIfStopPingingTokenSource;
        /// <summary>
        /// Set just before Process.Kill so the value is in place by the time the Exited handler
        /// runs.
        /// </summary>
        protected bool _killProcessRequested;
        /// <summary>
        /// Parent token for the timer refresh, the unsuccessful-attempt writes and both watchers;
        /// only Dispose cancels it.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        protected ThumbnailViewModel(MainViewModel mainViewModel,
            DisplayViewModel displayViewModel)
            : base(mainViewModel)
        {
            _logger = LogManager.GetLogger(GetType());
            _logger.Debug("ThumbnailViewModel Constructor");

            State = AcquireState.Idle;

            // The countdown starts already expired: 120 minutes have passed out of a 120 minute
            // interval, so TimeLeft is zero until UpdateExamData sets real values.
            _lastCheck = DateTime.Now.AddMinutes(-120); //default for old rows with no last monitored time
            _checkTimeout = TimeSpan.FromMinutes(120); //default for old rows with no monitoring interval

            StatusIndicatorViewModel = new StatusIndicatorViewModel(mainViewModel);

            StartCommand = new Command(_OnCanStartExecute, _OnStartExecute);
            ShowLogsCommand = new Command(_OnCanShowLogs, _OnShowLogs);
            AddInspectionCommentCommand = new Command(OnCanAddInspectionComment, OnAddInspectionComment);
        }
        private void OnAddInspectionComment()
        {
            try
            {
                var model = new MonitoringInspectionCommentViewModel { ShowOfflineWarning = true };
                // The overload shows the dialog and saves the entry; errors it does not catch
                // itself are shown here.
                OnAddInspectionComment(model);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _GetService<IMessageBoxService>().ShowExceptionErrorMessage(Strings.MessageBoxErrorCaptionString, this, new ErrorHandlerEventArgs(ex));
            }
        }

        private void OnAddInspectionComment(MonitoringInspectionCommentViewModel model)
        {
            model.BorderThickness = 1;
            // The dialog result is a nullable bool, so the pattern match treats both cancel
            // (false) and no result (null) as "do not save".
            var result = _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.MonitoringEventView",
             "ralvaTra.Acquire.Controls", model);

            if (result is true)
            {
                var loggedInUserId = MainViewModel.LoginViewModel.LoggedInUser.UserId;
                var now = DateTime.UtcNow;

                // The record is marked as an offline inspection comment, stamped in UTC with the
                // logged-in user, and gets the camera and amplifier choices from the dialog.
                var monitoringLog = MonitoringLog.CreateMonitoringLog(Guid.NewGuid(), ExamId,
                     loggedInUserId, now, (int)MonitoringResult.OfflineInspectionComment);

                monitoringLog.CameraStatus = (int) model.CameraStatus;
                monitoringLog.AmplifierStatus = (int) model.AmplifierStatus;
                monitoringLog.Comment = model.Annotation;

                try
                {
                    MainViewModel.DataSource.AddToMonitoringLog(monitoringLog);
                    // Raises InspectionAdded only after the write succeeds.
                    InspectionEvent();
                }
                catch (Exception exception)
                {
                    _logger.Error($"{ExamId} - ", exception);
                    _GetService<IMessageBoxService>().ShowExceptionErrorMessage(Strings.MessageBoxErrorCaptionString,
                        this, new ErrorHandlerEventArgs(exception));
                    // On a failed save the same model is shown again, so the user keeps what was
                    // entered and can retry or cancel; each failure adds one more dialog.
                    OnAddInspectionComment(model);
                }
            }
        }

        private bool OnCanAddInspectionComment()
        {
            return true;
        }

        private void _OnShowLogs()
        {
            _logger.Debug($"{ExamId} > _OnShowLogs");
            try
            {
                // Keeps only the two inspection comment record types, turns nullable status codes
                // into their descriptions or "-" when empty, and sorts newest first for the popup.
                var monitoringLogs = MainViewModel.DataSource
                    .GetMonitoringLogs(ExamId)
                    .Where(x => x.RecordType == (byte) MonitoringResult.InspectionComment ||
                                x.RecordType == (byte) MonitoringResult.OfflineInspectionComment)
                    .Select(x => new
                    {
                        x.ExamId,
                        x.UserId,
                        x.Username,
                        x.Date,
                        x.Comment,
                        AmplifierStatus = x.AmplifierStatus.HasValue ? ((AmplifierStatusInspection) x.AmplifierStatus.Value).GetDescription() : "-",
                        CameraStatus = x.CameraStatus.HasValue ? ((CameraStatusInspection) x.CameraStatus.Value).GetDescription() : "-",
                        x.ConcurrentExams,
                        RecordType = ((MonitoringResult)x.RecordType).GetDescription()
                    })
                    .OrderByDescending(x => x.Date)
                    .ToArray();
                _logger.Info($"{ExamId} - Got {monitoringLogs.Length} log records");

                _GetService<IDialogService>().ShowTransparentDialog(
                    "ralvaTra.Monitoring.TeamMonitor.Controls.MonitoringLogsPopup", "Fenmerio.TeamMonitor",
                    new { logs = monitoringLogs, info = PatientInformation });
            }
            catch (Exception exception)
            {
                _logger.Error($"{ExamId} - ", exception);
                _GetService<IMessageBoxService>().ShowExceptionErrorMessage(Strings.MessageBoxErrorCaptionString, this,
                    new ErrorHandlerEventArgs(exception));
            }
        }

        private bool _OnCanShowLogs()
        {
            // Logs can only be read once InitExamData has assigned an exam.
            return ExamId != Guid.Empty;
        }

        protected virtual void _OnStartExecute()
        {
            try
            {
                // With more than one screen the child is started on a screen other than the one
                // showing the main window; with one screen the subclass uses its single-monitor
                // layout.
                Screen[] screens = Screen.AllScreens;
                if (screens.Length > 1)
                {
                    //find the screen that is not the current screen
                    Screen currentScreen = Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                    // Screen equality tells apart the main window's screen; the first other screen
                    // in AllScreens order is chosen.
                    var targetScreen = screens.FirstOrDefault(x => !Equals(x, currentScreen));
                    _StartTwoMonitors(targetScreen);
                }
                else
                {
                    _StartOneMonitor();
                }
            }
            catch (Exception exception)
            {
                _logger.Error($"{ExamId} - ", exception);
                _GetService<IMessageBoxService>().ShowExceptionErrorMessage(StringLoader.LoadString("MessageBoxErrorCaptionString"), this,
                    new ErrorHandlerEventArgs(exception));
            }
        }

        protected abstract void _StartOneMonitor();
        protected abstract void _StartTwoMonitors(Screen anotherScreen);
        protected abstract bool _OnCanStartExecute();

        public event EventHandler<Guid> StartingEvent;
        public event EventHandler<Guid> StartedEvent;

        public event EventHandler<Guid> StoppingEvent;
        public event EventHandler<Guid> StoppedEvent;

        public virtual bool ShowStartButton =>  true;

        public void TriggerStartingEvent()
        {
            StartingEvent?.Invoke(this, _instanceGuid);
        }

        /// <summary>
        /// Both Starting and Started count as running, so a child that has launched but not yet
        /// reported ready is already treated as active.
        /// </summary>
        public bool IsRunning =>  State == AcquireState.Starting || State == AcquireState.Started;



        private string _thumbnailStatusBarBedName;

        public string ThumbnailStatusBarBedName
        {
            get => _thumbnailStatusBarBedName;
            set
            {
                _thumbnailStatusBarBedName = value;
                _SendPropertyChanged("ThumbnailStatusBarBedName");
            }
        }

        private string _thumbnailSetupTechnicianName;

        public string ThumbnailSetupTechnicianName
        {
            get => _thumbnailSetupTechnicianName;
            set
            {
                _thumbnailSetupTechnicianName = value;
                _SendPropertyChanged("ThumbnailSetupTechnicianName");
            }
        }

        private string _thumbnailStatusBarExamName;

        public string ThumbnailStatusBarExamName
        {
            get => _thumbnailStatusBarExamName;
            set
            {
                _thumbnailStatusBarExamName = value;
                _SendPropertyChanged("ThumbnailStatusBarExamName");
            }
        }

        public string PatientInformation { get; set; }

        /// <summary>
        /// Formats the countdown as hours, minutes and seconds, for example 1 hour 5 minutes 9
        /// seconds gives "01:05:09".
        /// </summary>
        public string TimerString => TimeLeft.ToString(@"hh\:mm\:ss");

        /// <summary>
        /// True once the inspection interval since the last check has fully passed, since TimeLeft
        /// never goes below zero.
        /// </summary>
        public bool IsTimeout => TimeLeft <= TimeSpan.Zero;

        public StatusIndicatorViewModel StatusIndicatorViewModel { get; set; }

        public ThumbnailRecorderProxy RecorderProxy { get; set; }

        private Guid _examId;
        public Guid ExamId
        {
            get => _examId;
            set
            {
                // Logged on every assignment; InitExamData uses Guid.Empty here to refuse a second
                // initialization.
                _logger.Info($"ExamId= {value}");
                _examId = value;
            }
        }

        private DateTime? _recordedDateUTC;
        public DateTime? RecordedDateUTC
        {
            get => _recordedDateUTC;
            set
            {
                _recordedDateUTC = value;
                _SendPropertyChanged("RecordedDateUTC");
            }
        }

        /// <summary>
        /// Button Start
        /// </summary>
        public Command StartCommand { get; set; }

        public Command ShowLogsCommand { get; set; }

        public Command AddInspectionCommentCommand { get; set; }

        /// <summary>
        /// Interval minus time since the last check, floored at zero. For example, a 30 minute
        /// interval with the last check 10 minutes ago gives 20 minutes; a missing last check
        /// (DateTime.MinValue) gives zero.
        /// </summary>
        public TimeSpan TimeLeft
        {
            get
            {
                TimeSpan timeSpan = _checkTimeout - (DateTime.UtcNow - _lastCheck);
                if (timeSpan < TimeSpan.Zero) timeSpan = TimeSpan.Zero;
                return timeSpan;
            }
        }

        private AcquireState _state;
        public AcquireState State
        {
            get => _state;
            // Only this class and subclasses change the state; each change also notifies
            // IsRunning, which is derived from it.
            protected set
            {
                _logger.Info($"{ExamId} - State= {value}");
                _state = value;
                _SendPropertyChanged("State");
                _SendPropertyChanged("IsRunning");

                // Makes WPF ask every command for CanExecute again so buttons such as Start follow
                // the new state; it runs on the UI dispatcher because the state can change on
                // background threads.
                Application.Current?.Dispatcher?.Invoke(CommandManager.InvalidateRequerySuggested);
            }
        }

        private bool _highlightThumbnail;
        public bool HighlightThumbnail
        {
            get => _highlightThumbnail;
            set
            {
                _highlightThumbnail = value;
                _SendPropertyChanged("HighlightThumbnail");
            }
        }

        private bool _isUnpinned;

        public bool IsUnpinned
        {
            get => _isUnpinned;
            set
            {
                _logger.Info($"{ExamId} - IsUnpinned= {value}");
                _isUnpinned = value;
                _SendPropertyChanged("IsUnpinned");

                // Command availability may depend on pinning, so commands are asked for CanExecute
                // again as with State.
                Application.Current?.Dispatcher?.Invoke(CommandManager.InvalidateRequerySuggested);
            }
        }

        private string _examSpace;
        public string ExamSpace
        {
            get => _examSpace;
            private set
            {
                _logger.Info($"{ExamId} - ExamSpace= {value}");
                _examSpace = value;
                _SendPropertyChanged("ExamSpace");
            }
        }
        
        public void Stop()
        {
            _logger.Info($"{ExamId} - > Stop");
            // Stopping is only allowed from Started; a child that is still Starting is left to the
            // startup watcher.
            if (State != AcquireState.Started)
            {
                _logger.Info($"{ExamId} - State is not Started");
                return;
            }

            State = AcquireState.Stopping;
            StoppingEvent?.Invoke(this, _instanceGuid);
            // State only reaches Stopped later, when the child's Exited event runs
            // _AcquireProcessOnExited.
            _KillAcquireProcess(true);

            _logger.Info($"{ExamId} - Stop >");
        }

        public void Unpin()
        {
            _logger.Info($"{ExamId} - > Unpin");
            throw new NotImplementedException();
        }

        public event EventHandler InspectionAdded;

        public void InspectionEvent()
        {
            _logger.Debug($"{ExamId} - > InspectionEvent");

            // Posted asynchronously to the UI thread so handlers can update bound views without
            // blocking the caller.
            Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
            {
                InspectionAdded?.Invoke(this, EventArgs.Empty);
            }));
        }

        public void UnsuccessfulConnection()
        {
            _logger.Info($"{ExamId} - > UnsuccessfulConnection");
           
        }
        
        #region Acquire Server End
        
        public virtual void PushPackets(byte[] packets)
        {
            
        }
        #endregion

        public virtual void OnAcquireContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The child's window is only resized once it is Started, because _originalWindowHandle
            // is set in IAmReady.
            if (_process != null && State == AcquireState.Started)
            {
                // The window is placed 7 pixels up and left of the container origin and made 14
                // pixels larger in each direction, for example an 800 by 600 container gives an
                // 814 by 614 window at (-7, -7).
                WindowBehavior.MoveWindow(_originalWindowHandle, -7, -7, (int)Math.Round(e.NewSize.Width) + 14,
                    (int)Math.Round(e.NewSize.Height) + 14, true);
            }
        }
        #region IMH Server End
        /// <summary>
        /// Receive I am ready event from the Acquire process
        /// </summary>
        public void IAmReady(long handle)
        {
            _logger.Info($"{ExamId} - > IAmReady");
            // Called by the child over the pipe endpoint, so the work is moved to the UI thread.
            // It opens the return channel under the same instance GUID, records the window handle,
            // marks the run Started, stops the startup watcher and starts the ping watcher, in
            // that order.
            Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
            {
                _rcChannel = new CentralMonitorGetBus(_instanceGuid);
                _originalWindowHandle = new IntPtr(handle);
                State = AcquireState.Started;
                StartedEvent?.Invoke(this, _instanceGuid);
                _killIfFreezeTokenSource?.Cancel();
                _KillAcquireIfStopPinging();
            }));
        }

        /// <summary>
        /// Returns the id of the current process.
        /// </summary>
        /// <returns></returns>
        public int GetCMProcessId()
        {
            _logger.Info($"{ExamId} - > GetCMProcessId");
            // Returns this process's id, not the child's, so the caller can identify the hosting
            // process.
            return Process.GetCurrentProcess().Id;
        }
        #endregion

        public virtual void InitExamData(MonitoringExam monitoringExam, int inspectionInterval)
        {
            _logger.Info("> InitExamData");
            // An assigned ExamId means this thumbnail has already been initialized, and a second
            // call throws.
            if (ExamId != Guid.Empty)
            {
                _logger.Info($"{ExamId} - > Thumbnail can be initialized only once");
                throw new InvalidOperationException("Thumbnail can be initialized only once");
            }

            ExamId = monitoringExam.ExamId;
            _logger.Info(monitoringExam.Id + " / " + monitoringExam.BedName + " / " + monitoringExam.FirstName + " / " +
                         $"{monitoringExam.LastName} / {monitoringExam.DateOfBirth} / {monitoringExam.LastMonitoredTime} / {monitoringExam.RecordedDateUTC} / {inspectionInterval}");

            UpdateExamData(monitoringExam, inspectionInterval);

            //update timer every second
            PeriodicTask.Run(() =>
            {
                _SendPropertyChanged("TimeLeft");
                _SendPropertyChanged("TimerString");
                _SendPropertyChanged("IsTimeout");
            }, TimeSpan.FromSeconds(1), _cts.Token);
        }

        public void UpdateExamData(MonitoringExam monitoringExam, int inspectionInterval)
        {
            _logger.Info($"{ExamId} - > UpdateExamData");

            ThumbnailStatusBarBedName = monitoringExam.BedName;
            ThumbnailSetupTechnicianName = monitoringExam.SetupTechnicianName;
            var patientInfo = monitoringExam.Id + " " + monitoringExam.LastName + " " + monitoringExam.FirstName;
            PatientInformation = patientInfo;
            // A thumbnail with no monitoring log records yet is highlighted.
            HighlightThumbnail = monitoringExam.MonitoringLogRecordCount <= 0;
            ThumbnailStatusBarExamName = patientInfo + " " + monitoringExam.DateOfBirth?.ToShortDateString();
            RecordedDateUTC = monitoringExam.RecordedDateUTC;

            // The inspection interval is in minutes and drives TimeLeft together with _lastCheck.
            _checkTimeout = TimeSpan.FromMinutes(inspectionInterval);

            // A missing last monitored time becomes DateTime.MinValue, which makes TimeLeft zero
            // and IsTimeout true straight away.
            _lastCheck = monitoringExam.LastMonitoredTime ?? DateTime.MinValue;
        }

        #region Acquire Server End
        public void Ping()
        {
            _logger.Debug($"{ExamId} - > Ping");
            // Called by the child over WCF; the stopwatch is restarted on the UI thread, so the
            // ping watcher reads the time since the last Ping.
            Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
            {
                _lastPing.Restart();
            }));
        }
        #endregion

        protected void _AddUnsuccessfulAttempt(MonitoringResult result)
        {
            _logger.Info($"{ExamId} - > _AddUnsuccessfulAttempt");
            // Runs in the background so callers such as the watchers are not held up by the
            // database write.
            Task.Run(async () =>
            {
                try
                {
                    var monitoringLog = MonitoringLog.CreateMonitoringLog(Guid.NewGuid(), ExamId,
                        MainViewModel.LoginViewModel.LoggedInUser.UserId, DateTime.UtcNow, (int)result);

                    Action addToMonitoringLog = () => MainViewModel.DataSource.AddToMonitoringLog(monitoringLog);
                    
                    Action setServerConnectionToLost = () => MainViewModel.OperatorViewModel.ServerConnectionLost = true;
                    Action setServerConnectionToNotLost = () => MainViewModel.OperatorViewModel.ServerConnectionLost = false;

                    // The write goes through WCFRetrier with the shared token, so Dispose ends it.
                    // The two callbacks set OperatorViewModel.ServerConnectionLost to true and to
                    // false.
                    await WCFRetrier.TryDo(addToMonitoringLog,_cts.Token, setServerConnectionToLost, setServerConnectionToNotLost);
                }
                catch (Exception e)
                {
                    _logger.Error($"{ExamId} - ", e);
                }
            });
        }

        /// <summary>
        /// Create WCF channels and data transfer object
        /// </summary>
        private void _CreateReceiveChannel(Guid instanceIdGuid)
        {
            _logger.Debug($"{ExamId} - > _CreateReceiveChannel");
            _serviceHost = new ServiceHost(this, new Uri[] { new Uri("net.pipe://localhost/CM/") });
            // All message size and reader quota limits of the binding are set to the same large
            // value so big calls from the child are not rejected by the default quotas.
            _serviceHost.AddServiceEndpoint(typeof(ICentralMonitorConnector), new NetNamedPipeBinding
            {
                MaxReceivedMessageSize = 2147483646,
                MaxBufferPoolSize = 2147483646,
                MaxBufferSize = 2147483646,
                ReaderQuotas =
                {
                    MaxArrayLength = 2147483646,
                    MaxBytesPerRead = 2147483646,
                    MaxDepth = 2147483646,
                    MaxNameTableCharCount =  2147483646,
                    MaxStringContentLength =  2147483646
                }
            }, instanceIdGuid.ToString());
            _serviceHost.Open();
        }

        protected virtual void _StartAcquireProcess()
        {
            // Each start gets a new GUID, so the endpoint, the return channel and the watchers
            // belong to this run only.
            _instanceGuid = Guid.NewGuid();
            _logger.Info($"{ExamId} - > InstanceGuid= {_instanceGuid}");
            var cmd = "Fenmerio.Acquire.Pro.exe";
            var arguments = GetAcquireArguments(MainViewModel.LoginViewModel.SelectedConnection, ExamId, _instanceGuid);
            ProcessStartInfo psi = new ProcessStartInfo(cmd)
            {
                Arguments = arguments,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            };

            // EnableRaisingEvents must be true or the Exited event, which drives the whole
            // teardown, would never fire.
            var process = new Process {StartInfo = psi, EnableRaisingEvents = true};

            // The endpoint is opened before the child starts so the child's first calls back, such
            // as IAmReady and Ping, have somewhere to go.
            _CreateReceiveChannel(_instanceGuid);

            process.Start();

            _process = process;

            _process.Exited += _AcquireProcessOnExited;
            // Cleared for the new run so a kill request from an earlier run does not carry over.
            _killProcessRequested = false;

            // The startup watcher is armed last, once the process is running and stored.
            _KillAcquireIfFreeze();
        }

        public static string GetAcquireArguments(IConnection connection, Guid examId, Guid instanceGuid)
        {
            var bindingsFactory = new BindingsFactory(connection.ConnectionScheme, true, false);
            var imhBindingUri = bindingsFactory.CreateRemoteControlEndpointUri(connection.Port, true, connection.Host);
            // Arguments are the exam id after /r, the absolute remote-control endpoint URI after
            // /m and the instance GUID after /cm, each written straight after its switch with no
            // space.
            return $@"/r{examId} /m{imhBindingUri.AbsoluteUri} /cm{instanceGuid}";
        }

        /*** Kill Acquire if after X time State is still Starting. */
        private void _KillAcquireIfFreeze()
        {
            // Linked to _cts so Dispose also ends this watcher, while IAmReady and the exit
            // handler can cancel it alone.
            _killIfFreezeTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
            var token = _killIfFreezeTokenSource.Token;
            // The GUID is copied so a watcher from an earlier run cannot kill a process started
            // later, when _instanceGuid has changed.
            var instanceGuid = _instanceGuid;

            Task.Run(async () =>
            {
                try
                {
                    // Waits 180 seconds; cancellation during the wait ends the watcher without any
                    // action.
                    await Task.Delay(TimeSpan.FromSeconds(180), token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                // The child is killed only if the wait was not cancelled, the thumbnail is still
                // Starting and no newer run has begun.
                if (!token.IsCancellationRequested &&
                    State == AcquireState.Starting &&
                    instanceGuid == _instanceGuid)
                {
                    try
                    {
                        _logger.Info($"{ExamId} - > Kill Acquire due to not starting in 120 seconds");
                        // The failed start is logged as AcquireNotResponse in the background
                        // before the kill.
                        Task.Run(() => _AddUnsuccessfulAttempt(MonitoringResult.AcquireNotResponse));
                        _KillAcquireProcess(true);
                    }
                    catch (Exception exception)
                    {
                        _logger.Error($"{ExamId}", exception);
                    }
                }
            },token);
        }

        private void _KillAcquireIfStopPinging()
        {
            _killIfStopPingingTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
            // The stopwatch is restarted first so the gap before the first Ping is also measured
            // from the Started moment and not from an older value.
            _lastPing.Restart();
            PeriodicTask.Run(() =>
            {
                // Checked once a second; with the 10 second timeout a child silent for just over
                // 10 seconds is killed. The check keeps running until the process exits and
                // cancels the token.
                if (_lastPing.Elapsed > _pingTimeout)
                {
                    _logger.Info($"{ExamId} - > Kill Acquire due to not have Ping last {_pingTimeout.Seconds} seconds");
                    Task.Run(() => _AddUnsuccessfulAttempt(MonitoringResult.AcquireStopPinging));
                    _KillAcquireProcess(true);
                }
            }, TimeSpan.FromSeconds(1), _killIfStopPingingTokenSource.Token);
        }

        protected virtual void _AcquireProcessOnExited(object sender, EventArgs e)
        {
            _logger.Info($"{ExamId} - > _AcquireProcessOnExited");
            // Unsubscribed first so this handler runs only once per process.
            _process.Exited -= _AcquireProcessOnExited;
            // Both watchers are cancelled so neither acts on a process that is already gone.
            _killIfFreezeTokenSource?.Cancel();
            _killIfStopPingingTokenSource?.Cancel();
            _lastPing.Stop();
            IsUnpinned = false;

            // Host and channel are closed in separate try blocks so a failure in one still lets
            // the other close and the state be reset.
            try
            {
                _serviceHost?.Close();
            }
            catch (Exception exception)
            {
                _logger.Error($"{ExamId} - ", exception);
            }

            try
            {
                _rcChannel?.Close();
            }
            catch (Exception exception)
            {
                _logger.Error($"{ExamId} - ", exception);
            }

            _rcChannel = null;
            _serviceHost = null;
            _originalWindowHandle = IntPtr.Zero;
            // The process handler may run off the UI thread; the State setter moves its command
            // requery onto the dispatcher.
            State = AcquireState.Stopped;
            StoppedEvent?.Invoke(this, _instanceGuid);
        }

        protected void _KillAcquireProcess(bool killRequested)
        {
            // Locks on this object so a manual Stop, Dispose and the two watchers do not run the
            // audit and kill steps at the same time.
            lock (this)
            {
                try
                {
                    // A process that has already exited gets no audit entry and no kill, so the
                    // stop is recorded only once.
                    if (_process.HasExited)
                    {
                        return;
                        /*
						 * Should not go down to this level. This case means that the process has just exited.
						 * So return to prevent _AddAuditTrail is called twice. 
						 */
                    }

                    // Writes a remote-control-stopped audit entry for the logged-in user before
                    // the kill; a failure here is logged and the kill still goes ahead.
                    MainViewModel.DataSource.AddAuditTrail(MainViewModel.LoginViewModel.LoggedInUser,
                        FixedAuditActions.RemoteControlExam, ExamId, "Remote Control Stopped");
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }

                try
                {
                    _killProcessRequested = killRequested;
                    // Kill can throw if the process finished between the checks; that is logged as
                    // information because the Exited handler does the rest of the work.
                    _process.Kill();
                }
                catch(Exception exception)
                {
                    _logger.Info("The Acquire process has already finished. " + Environment.NewLine + exception.Message);
                }
            }
        }

        #region Required Code
        public override void Dispose()
        {
            _logger.Info($"{ExamId} - > Dispose");
            try
            {
                // Each resource is released in its own try block so one failure does not stop the
                // rest of the teardown.
                RecorderProxy?.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            try
            {
                StatusIndicatorViewModel?.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            try
            {
                // Kills any running child; if no process was ever started, the exceptions this
                // raises are caught and logged inside the method.
                _KillAcquireProcess(true);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }

            if (_process != null)
            {
                // The exit handler is unsubscribed so it does not run on a disposed thumbnail.
                _process.Exited -= _AcquireProcessOnExited;
            }

            // Cancelling the shared token stops the countdown refresh, both watchers through their
            // linked sources and any unsuccessful-attempt write still in WCFRetrier.
            _cts.Cancel();
        }

        public abstract ThumbnailSettings GetThumbnailSettings();

        public abstract void Pin();

        #endregion
    }
}
