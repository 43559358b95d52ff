/*
 * Drives the Acquire main window by wiring the patient state, login, recorder proxy, configuration
 * cache and child view models together, and by reacting to their events. The constructor calls
 * _Initialize, which creates the state manager and recorder proxy before the child view models
 * that take them. MainWindowLoaded then connects the patient client, decides whether the setup
 * view shows and starts the recorder refresh. Logging in and out toggles IsSetupViewVisible and
 * loads user settings, and a one-time perspective sync can run once both a server sync and a beds
 * refresh have been seen. A read-service proxy in _readproxy is created when a state is opened and
 * rebuilt after ending or splitting a recording. Exit runs a fixed teardown sequence and then ends
 * the process, with a separate path when this window remote-controls another acquire.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Monitoring.Domain.RC;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Extensions;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.LittleHelper.Wcf;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Signum.ViewModels.Settings;
using log4net;
using Unity;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using Toolbox.VideoControl;
using Command = Toolbox.Utils.Command;
using FixedAuditActions = ralvaTra.Patient.Data.FixedAuditActions;
using AmplifierConstants = ralvaTra.Signum.Data.AmplifierConstants;
using AmplifierModes = ralvaTra.Signum.Data.AmplifierModes;
using ralvaTra.Localization;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// Implements IErrorHandler through the Error property, which stores an exception and raises
    /// ExceptionCaught with it.
    /// </summary>
    public class MainViewModel : ViewModelBase, IDisposable, IErrorHandler
    {
        #region Private Fields

        /// <summary>
        /// Width restored when leaving full screen; it is read from the MainWindowWidth application
        /// setting in the constructor.
        /// </summary>
        private readonly double _normalWidth;

        /// <summary>
        /// Set while an asynchronous application-issue dialog is on screen, so further asynchronous
        /// issues are dropped rather than stacking dialogs.
        /// </summary>
        private bool _isDisplayingApplicationIssue;
        private RCViewMode _viewMode;
        private bool _isFullScreen;
        private double _mainWindowWidth;
        private ServerConnectionStatuses _serverConnection;
        private bool _isSetupViewVisible;
        /// <summary>
        /// Added to the recorder proxy as a post processor in _Initialize so exam information flows
        /// to the patient state.
        /// </summary>
        private ExamInfoListener _examInfoListener;
        /// <summary>
        /// Null until _OpenState connects to the reader service, and later _OpenState calls reuse
        /// it. EndRecording and StopForSplit clear it; EndRecording and StartAfterSplit build a new
        /// one.
        /// </summary>
        private ReadServiceProxy _readproxy;
        /// <summary>
        /// Created in the constructor only for a local window whose overview has a transformations
        /// view model; otherwise it stays null, which is why every use goes through the
        /// null-conditional operator.
        /// </summary>
        private readonly OverviewSetupRecordingManager _overviewSetupRecordingManager;

        /// <summary>
        /// Set once by _SyncPerspectives when dual connection, server sync and a beds refresh have
        /// all occurred; after that the perspective check returns immediately for the rest of the
        /// process.
        /// </summary>
        private bool _perspectivesSynced;
        /// <summary>
        /// Set by the login view model's SyncFinished event, or on login when an auto-start exam is
        /// pending on a dual connection.
        /// </summary>
        private bool _syncedToServer;
        /// <summary>
        /// Set only by a static-data refresh that includes beds and arrives after server sync;
        /// perspectives are not compared before it is set.
        /// </summary>
        private bool _bedsRefreshed;
        /// <summary>
        /// Derived from ViewMode, so the ViewMode setter raises this property's notification.
        /// </summary>
        public bool RCIsFullView => ViewMode == RCViewMode.Full;
        public bool RCShowOnlyStatusBar => ViewMode == RCViewMode.StatusIndicatorsOnly;

        public RCViewMode ViewMode
        {
            get { return _viewMode; }
            // Also raises notifications for RCIsFullView and RCShowOnlyStatusBar, because those
            // read-only flags are computed from ViewMode and have no setters of their own.
            set
            {
                _viewMode = value;
                _SendPropertyChanged("ViewMode");
                _SendPropertyChanged("RCIsFullView");
                _SendPropertyChanged("RCShowOnlyStatusBar");
            }
        }

        /// <summary>
        /// Toggled only by the enter and exit full-screen commands, which also change
        /// MainWindowWidth.
        /// </summary>
        public bool IsFullScreen
        {
            get => _isFullScreen;
            set
            {
                _isFullScreen = value;
                _SendPropertyChanged("IsFullScreen");
            }
        }

        public double MainWindowWidth
        {
            get => _mainWindowWidth;
            set
            {
                _mainWindowWidth = value;
                _SendPropertyChanged("MainWindowWidth");
            }
        }

        /// <summary>
        /// Computed by _SetServerConnection at each login.
        /// </summary>
        public ServerConnectionStatuses ServerConnection
        {
            get => _serverConnection;
            set
            {
                _serverConnection = value;
                _SendPropertyChanged("ServerConnection");
            }
        }

        public bool IsSetupViewVisible
        {
            get
            {
                return _isSetupViewVisible;
            }
            set
            {
                // The finally block always raises the notification, even after an early return or
                // a failure, so a bound toggle that tried to change the value is pushed back to
                // the stored state.
                try
                {
                    // Exit if value didn't actually change.
                    if (_isSetupViewVisible == value) 
                        return;

                    // Exit if we're remote controlled.
                    if (value == false && IsRemoteControl) 
                        return;
                    
                    // Checks if the hardware is in Intra-Operative Monitoring mode and needs to turn off the Head Box button
                    if(value == false && RecorderProxy.AmplifierSetup.RecordingMode == RecordingModes.LabMonitor)
                        RecorderProxy.CheckTurnOffHeadBox();

                    // Logic.
                    _OnSetupVisibleChanged(value);
                    // Stored only after the head-box check and _OnSetupVisibleChanged succeed; an
                    // exception keeps the old value and is reported through Error.
                    _isSetupViewVisible = value;
                }
                catch (Exception ex)
                {
                    // Routes the failure to ExceptionCaught listeners instead of throwing out of
                    // the setter.
                    Error = ex;
                }
                finally  // Force UI to update.
                {
                    _SendPropertyChanged("IsSetupViewVisible");
                }
            }
        }

        /// <summary>
        /// Acts only when the setup view is hidden. A background task waits, polling every 500 ms,
        /// until the operator view model finishes registering an exam and starting its transfer,
        /// then logs out if the login view model allows it. Failures are logged, not rethrown,
        /// because nothing awaits the task.
        /// </summary>
        private void _OnSetupVisibleChanged(bool value)
        {
            // send logout separate to local and remote clients. (only run when hiding )
            if (value == false)
            {
                var task = Task.Run(async () =>
                {
                    try
                    {
                        using (new WaitCursor())
                        {
                            // Logging out in the middle of exam registration would interrupt it,
                            // so the task waits for that flag to clear.
                            while (OperatorViewModel.RegisteringExamAndStartingTransfer)
                                await Task.Delay(500).ConfigureAwait(false);

                            if (LoginViewModel.CanLogout())
                                LoginViewModel.ExecuteLogout();
                        }
                    }
                    catch(Exception e)
                    {
                        _logger.Error(e);
                    }
                });
            }
        }

        /// <summary>
        /// Order matters: DataSource and PatientState are assigned before anything reads
        /// LoginViewModel, which is taken from PatientState, and before _Initialize, which builds
        /// the recorder proxy on them.
        /// </summary>
        public MainViewModel(IPatientData patientData, AcquirePatientStateManagerProxy patientState)
        {
            _logger.Debug($"MainViewModel Constructor");

            // An acquire remote endpoint in the patient state makes this window a remote control
            // of another acquire; the flag changes login, logout, exit and state opening.
            IsRemoteControl = !string.IsNullOrEmpty(patientState.AcquireRemoteEndpoint);
            _normalWidth = 1024;
            double.TryParse(ConfigurationManager.AppSettings["MainWindowWidth"], out _normalWidth);
            MainWindowWidth = _normalWidth;

            DataSource = patientData;
            PatientState = patientState; // must create PatientState before Creating RecorderProxy

            // The login events drive the setup view: logging in shows it, and cancelling or
            // logging out can hide it.
            LoginViewModel.LoggedIn += _OnLoggedIn;
            LoginViewModel.LoggedOut += _OnLoggedOut;
            LoginViewModel.CancelClicked += _OnLoginCancelled;
            // Server sync completion marks the server as synced and retries the perspective check,
            // which still waits for a beds refresh.
            LoginViewModel.SyncFinished += (sender, eventArgs) =>
            {
                _syncedToServer = true;
                _SyncPerspectives();
            };

            // PatientState subscriptions.
            PatientState.StaticDataRefreshed += _PatientStateOnStaticDataRefreshed;
            PatientState.PropertyChanged += _PatientStateOnPropertyChanged;

            string[] arr = Environment.GetCommandLineArgs();

            // Any command-line argument starting with /cm, in any letter case, puts the window
            // under team monitor control, which changes taskbar handling on load and the exit
            // path.
            IsUnderTeamMonitorControl = arr.Any(x => x.StartsWith("/cm", StringComparison.OrdinalIgnoreCase));

            // Starts with the full remote-control view; the remote-control bus can change it
            // later.
            ViewMode = RCViewMode.Full;

            _logger.Debug("_Initialize()");
            _Initialize();

            //Ugh. Don't like this (perhaps acquire ViewModel should contain Recorder Proxy)
            LoginViewModel.RecorderProxy = RecorderProxy;

            // View-mode changes arriving on the remote-control bus are applied directly to
            // ViewMode.
            var remoteControlReceiveBus = UnityResolver.UnityContainer.Resolve<IRemoteControlReceiveBus>();
            remoteControlReceiveBus.SetViewMode += CMReceiveBusOnSetViewMode;

            if (!IsRemoteControl)
            {
                if (PatientRoomViewModel?.OverviewViewModel?.TransformationsViewModel != null)
                {
                    _overviewSetupRecordingManager = new OverviewSetupRecordingManager(
                        PatientRoomViewModel.OverviewViewModel.TransformationsViewModel,
                        State,
                        OperatorViewModel,
                        LoginViewModel,
                        _logger,
                        DataSource);
                }
            }
        }

        /// <summary>
        /// Does nothing under remote control or when the manager was never created.
        /// </summary>
        public void StartOverviewSetupRecording()
        {
            if (!IsRemoteControl)
            {
                _overviewSetupRecordingManager?.StartHandle();
            }
        }

        public void StopOverviewSetupRecording()
        {
            // Runs under remote control too; the manager is null there, so the call has no effect.
            _overviewSetupRecordingManager?.StopHandle();
        }

        private void CMReceiveBusOnSetViewMode(object sender, RCViewMode viewMode)
        {
            ViewMode = viewMode;
        }
        /// <summary>
        /// Polls up to 20 times at 50 ms, so for about one second at most, waiting for the login
        /// view model to get a selected connection; it carries on whether or not one arrived.
        /// </summary>
        private void _InitPatientStateConnection()
        {
            PatientState.InitializeConnection();
            int failsafe = 0;
            while (LoginViewModel.SelectedConnection == null && failsafe++ < 20)
            {
                _logger.Debug("RA connection not initialized, retry");
                Thread.Sleep(50); //Should be enough for RA to send over binding information over UDP
            }

        }
        /// <summary>
        /// Builds a reader endpoint for a remote acquire by putting the remote host in place of
        /// localhost in the configured reader TCP URI. It pins the server's DNS identity from the
        /// patient state and connects with the given access code.
        /// </summary>
        private IReader _RemoteAcquireConnectToReaderService(Guid accessCode)
        {
            var uri = RecorderBindings.ReaderTcpEndpoint.Uri.ToString();
            uri = uri.Replace("localhost", PatientState.RemoteAcquireServiceHost);
            _logger.Info("Connecting to a remote reader service at " + uri);

            var srvIdentity = PatientState.RemoteAcquireIdentity;

            var endpoint = new EndpointAddress(new Uri(uri),new DnsEndpointIdentity(srvIdentity));

            return State.RemoteAcquireConnectToReaderService(endpoint, accessCode);
        }

        /// <summary>
        /// Builds the configuration cache, the state manager, the recorder proxy (local recorder
        /// service, or the remote acquire under remote control) and the view models on top of them;
        /// the view models are disposed in the reverse order in Dispose.
        /// </summary>
        private void _Initialize()
        {
            // The cache gets the patient state's user-group and server-version checks as
            // delegates. Config must be assigned before _CreateStateManager, which casts it back
            // to ConfigCacheProxy.
            var config = new ConfigCacheProxy(PatientState.GetUserGroups, PatientState.IsServerVersionLessThan);
            config.ConfigCacheStatusChanged += _OnConfigChacheStatusChanged;
            Config = config;
            _CreateStateManager(DataSource, PatientState, Guid.NewGuid());

            // Under remote control the patient state connection is initialized first, so that
            // binding information can arrive before the proxy targets the remote acquire endpoint
            // with the acquire access code.
            if (IsRemoteControl)
            {
                // The remote acquire sends its bindings once the patient client is connected.
                _InitPatientStateConnection();
                RecorderProxy = new RecorderProxy((ReaderStateManager)State, null, new EndpointAddress(PatientState.AcquireRemoteEndpoint), PatientState.AcquireAccessCode);
            }
            else
            {
                // The local recorder proxy is built on the state manager alone; State must
                // therefore be a ReaderStateManager.
                RecorderProxy = new RecorderProxy((ReaderStateManager)State);
            }
            // Recorder issues are shown through _RecorderProxyApplicationIssue on the UI thread.
            RecorderProxy.ApplicationIssue += _RecorderProxyApplicationIssue;
            _examInfoListener = new ExamInfoListener(PatientState);
            RecorderProxy.AddPostProcessor(_examInfoListener, true);

            // The child view models receive this object and the recorder proxy, so they can only
            // be built after RecorderProxy exists.
            EventsViewModel = new EventsViewModel(this, RecorderProxy);
            ExamInfoViewModel = new ExamInfoViewModel((ReaderStateManager)State, DataSource, PatientState);
            // Can be null if the state manager exposes no view models.
            SettingsViewModel = State.ViewModels?.SettingsViewModel;
            TaskProgressViewModel = new AcquireTaskProgressViewModel(this, RecorderProxy);
            OperatorViewModel = new OperatorViewModel(this, RecorderProxy);
            StatusIndicatorsViewModel = new StatusIndicatorsViewModel(this, RecorderProxy);
            // Forwards operator property changes to the status indicators; Dispose removes the
            // subscription before disposing the status view model.
            OperatorViewModel.PropertyChanged += StatusIndicatorsViewModel.OnPropertyChanged;
            PatientRoomViewModel = new PatientRoomViewModel(this, RecorderProxy);
        }

        /// <summary>
        /// Virtual so a derived view model can supply another state manager. Code in this class
        /// casts State to ReaderStateManager, so an override must produce one of that kind, and it
        /// shares the ConfigCacheProxy already in Config.
        /// </summary>
        protected virtual void _CreateStateManager(IPatientData dataSource, PatientStateManager patientState, Guid instanceId)
        {
            State = new HomeRecorderStateManager(dataSource, patientState, instanceId)
            {
                ConfigCache = (ConfigCacheProxy)Config,

            };
        }

        /// <summary>
        /// Under remote control, logging out closes the main window on the UI thread. Locally,
        /// logging out while a recording has started hides the setup view so the recording screen
        /// shows. The window is maximized in every case.
        /// </summary>
        private void _OnLoggedOut(object sender, EventArgs e)
        {
            _Logger.Info("_OnLoggedOut");

            if (IsRemoteControl)
            {
                _DispatcherInvoke(_ExecuteExit);
            }
            else if (RecorderProxy.HasStartedRecording)
            {
                IsSetupViewVisible = false;                    
            }
            _MaximizeWindow();
        }

        /// <summary>
        /// Shows the setup view, loads the user's settings and gives the user to the recorder
        /// proxy. Remote-control sessions stop after writing an audit entry; local sessions
        /// continue with licensing, the exam-change check and the virtual settings hooks. Any
        /// failure is reported through State.Error.
        /// </summary>
        private void _OnLoggedIn(object sender, EventArgs e)
        {
            try
            {
                IsSetupViewVisible = true;
                _logger.Debug("LoadUserSettings");

                if (LoginViewModel.LoggedInUser != null)
                {
                    // A login without a user object keeps the current user configuration.
                    UserConfiguration.CurrentConfiguration.LoadUserSetting(LoginViewModel.LoggedInUser.UserSetting);
                }

                _SetRecorderProxyUser();
                _SetServerConnection();

                if (IsRemoteControl)
                {
                    try
                    {
                        // A failed audit write is logged and does not block the remote-control
                        // session.
                        DataSource.AddAuditTrail(LoginViewModel.LoggedInUser, FixedAuditActions.RemoteControlExam,
                            State.CurrentExam.ExamId, "Remote Control Initialized");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }

                    // Set again after the audit attempt; the setter returns at once when the value
                    // is already true.
                    IsSetupViewVisible = true;                        
                    return;
                }

                // License information reaches the recorder proxy only when the license client is
                // an AcquireLicenseClient.
                State.LicenseClient.Initialize();
                var acquireClient = State.LicenseClient as AcquireLicenseClient;
                if (acquireClient != null && RecorderProxy != null)
                    RecorderProxy.SetInfo(acquireClient.GetPacket()); //Supply license information to the config server


                // A pending auto-start exam on a dual connection, with no proper recording yet and
                // no perspective sync done, counts as already synced to the server. A later beds
                // refresh can then run the perspective check without waiting for SyncFinished.
                if (PatientState.AutoStartExamId != new Guid() && PatientState.IsDualConnection && !RecorderProxy.IsProperlyRecording && !_perspectivesSynced)
                {
                    _syncedToServer = true;
                }

                _CheckExamChanged();
                // The settings and FENVEZA-tab hooks are empty here; a derived view model fills
                // them in.
                _LoadSettings();
                _SetFENVEZATabRecordingStartMode();
                _SetQuickPatientAllowed();
            }
            catch (Exception exception)
            {
                State.Error = exception;
            }
        }

        /// <summary>
        /// Empty in this class; a derived view model may override it. It is called near the end of
        /// a local login.
        /// </summary>
        protected virtual void _SetFENVEZATabRecordingStartMode()
        {
        }

        /// <summary>
        /// Only the parameter value "0" disables quick patients; any other value enables them.
        /// Failures are logged and leave the flag as it was.
        /// </summary>
        protected virtual void _SetQuickPatientAllowed()
        {
            try
            {
                if (OperatorViewModel?.SelectPatientViewModel != null)
                {
                    if (DataSource.GetParameterValue(Parameters.QuickPatientAllowed) == "0")
                    {
                        OperatorViewModel.SelectPatientViewModel.QuickPatientAllowed = false;
                    }
                    else
                    {
                        OperatorViewModel.SelectPatientViewModel.QuickPatientAllowed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        /// <summary>
        /// Called from several events (server sync finished, dual connection established, beds
        /// refreshed), so it may be entered many times; it goes on only when every prerequisite
        /// holds.
        /// </summary>
        private void _SyncPerspectives()
        {
            try
            {
                var hasExamStarted = RecorderProxy.IsProperlyRecording;
                var isDualConnection = PatientState.IsDualConnection;
                var isRemoteControl = IsRemoteControl;

                // Only check for updates once per application start.
                if (_perspectivesSynced)
                    return;

                // Flag as synced when all prerequisites have been met.
                if (isDualConnection && _syncedToServer && _bedsRefreshed)
                    _perspectivesSynced = true;

                // The synced flag above is set before this check. If all prerequisites are met
                // while an exam is already recording, the check is therefore skipped for the rest
                // of the process.
                if (hasExamStarted || !isDualConnection || isRemoteControl || !_syncedToServer || !_bedsRefreshed)
                    return;

                // Without a bed for this computer there is nothing to compare.
                var currentBed = PatientState.GetCurrentComputerBed();
                if (currentBed == null)
                    return;

                // Asks the data source which perspectives changed for this bed; null or empty
                // means the local copy is current.
                var updatedPerspectives = DataSource.GetChangedPerspectives(currentBed.BedId);

                // If no perspectives were updated, do nothing.
                if ( updatedPerspectives == null || !updatedPerspectives.Any() )
                    return;

                // Let person know and execute synchronization if yes was selected.
                if (!currentBed.ConfigSyncSiteId.HasValue)
                {
                    // Synchronization needs the bed's config sync site id, so the method logs a
                    // warning and stops without it.
                    _logger.Warn($"ConfigSyncSiteId value for BedId [{currentBed.BedId}] cannot be null after data synchronization.");
                    return;
                }

                this._ExecutePerspectivesSynchronization(currentBed, updatedPerspectives);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Runs on the UI thread. If the user agrees, it pulls the changed perspectives from the
        /// remote configuration into the local one, stamps the bed's LastConfigSync with the
        /// current UTC time and saves it. It then waits for a local config sync site, tells the
        /// user Acquire must close, and exits the process.
        /// </summary>
        private void _ExecutePerspectivesSynchronization(Bed currentBed, PerspectiveSyncInfo[] updatedPerspectives)
        {
            _DispatcherInvoke(() =>
            {
                IReader dataSrc = null;
                IConfigCacheProxy remoteConfig = null;
                SyncPerspectivesViewModel syncPerspectivesViewModel = null;

                try
                {
                    // Ask user if they want to sync up, otherwise leave the method immediately.
                    if (_GetService<IMessageBoxService>().ShowYesNoQuestion(StringLoader.LoadString("PerspectivesSynchronization"),
                                                                             $"{StringLoader.LoadString("DoYouWantSyncPerspectives")} \n\n" +
                                                                              $"{string.Join("\n", updatedPerspectives.Select(x => x.PerspectiveName))}", null) != Toolbox.Utils.Interfaces.MessageBoxResult.Yes)
                        return;

                    // The wait cursor covers only the remote fetch, the sync and the bed update,
                    // not the prompts.
                    using (new WaitCursor(false))
                    {
                        // Returns a remote config cache and, through dataSrc, the reader it
                        // opened; finally releases both.
                        remoteConfig = RemoteConfigHelper.GetRemoteConfigAll(PatientState, State, out dataSrc);
                        syncPerspectivesViewModel = new SyncPerspectivesViewModel(Config, remoteConfig, PatientState.ServerVersion, false, LoginViewModel?.LoggedInUser);

                        // Only the ids of the perspectives shown to the user are synchronized.
                        syncPerspectivesViewModel.ExecuteAutoSyncToLocal(updatedPerspectives.Select(x => x.PerspectiveId).ToArray());

                        // Update Bed, making the same perspectives show as synchronized.
                        currentBed.LastConfigSync = DateTime.UtcNow;

                        // Saving the bed with the new sync time makes these perspectives count as
                        // synchronized on the next check.
                        DataSource.UpdateBed(currentBed);
                    }

                    // Busy Wait 3 sec, we sadly don't know when remote synchronization has updated the bed/site entry, but we have to update the local value.
                    var startTime = DateTime.UtcNow;
                    // Checks every 300 ms for up to 3 seconds, about ten sleeps, then continues
                    // whether or not a site appeared.
                    while (DataSource.GetConfigSyncSite() == null && DateTime.UtcNow.Subtract(startTime).TotalSeconds < 3)
                        Thread.Sleep(300);

                    // The dialog is sized 160 by 350 and must be dismissed before the process
                    // exits.
                    var ok = new OkControlViewModel(StringLoader.LoadString("NeedCloseAcquireAfterSync"), 160, 350);
                    _GetService<ralvaTra.Patient.Data.IDialogService>()?.ShowTransparentDialog("ralvaTra.Patient.Controls.CommonControls.OkControl", "ralvaTra.Patient.Controls", ok);

                    // Close down acquire application (actually we need to restart, but I don't know how).
                    Environment.Exit(0);
                }
                catch( Exception ex )
                {
                    _logger.Error(ex);
                }
                finally
                {
                    // Each cleanup uses a null check because an early return or a failure can
                    // leave any of them unset.
                    remoteConfig?.Dispose();
                    syncPerspectivesViewModel?.Dispose();
                    WcfHelper.CloseCommunicationObject(dataSrc as ICommunicationObject);
                }
            });
        }

        protected virtual void _LoadSettings()
        {
        }

        /// <summary>
        /// Acts only on a dual connection with a recorder exam and no exam registration in
        /// progress. Matching RecordedPath and RecordedDate on the server's copy means nothing
        /// changed; otherwise the method finds the exam in the visit and pushes updated exam info
        /// to the recorder proxy.
        /// </summary>
        private void _CheckExamChanged()
        {
            try
            {
                if (!PatientState.IsDualConnection)
                    return;

                if (RecorderProxy.Exam == null)
                    return;

                if (OperatorViewModel.RegisteringExamAndStartingTransfer)
                    return;

                //sometimes fake updates are sent
                Exam exam = DataSource.GetExam(RecorderProxy.Exam.ExamId);
                if(exam.RecordedPath == RecorderProxy.Exam.RecordedPath && exam.RecordedDate == RecorderProxy.Exam.RecordedDate)
                {
                    return;
                }

                // Reached only when the server's path or recorded date differs from the recorder's
                // copy.
                _logger.Debug("The ongoing exam has changed");

                var visit = DataSource.GetVisit(RecorderProxy.Exam.VisitId);

                // Matches on RecordedPath, then on dates: both null is a match, one null is not,
                // equal values match. SingleOrDefault throws when more than one exam in the visit
                // matches; the catch below logs it.
                Exam ex = visit.Exams.SingleOrDefault((e) =>
                {
                    if (e.RecordedPath == RecorderProxy.Exam.RecordedPath)
                    {
                        if (e.RecordedDate == null && RecorderProxy.Exam.RecordedDate == null)
                        {
                            return true;
                        }
                        else if (e.RecordedDate == null || RecorderProxy.Exam.RecordedDate == null)
                        {
                            return false;
                        }
                        else if (e.RecordedDate == RecorderProxy.Exam.RecordedDate)
                        {
                            return true;
                        }
                    }
                    return false;
                });
                if (ex == null)
                {
                    // No exam in the visit matched, so the recorder keeps its current exam info.
                    _logger.Debug("Can not find exam to update");
                    return;
                }
           
                // OnlineTransfer is true for any nonzero online transfer behavior.
                var info = new global::ralvaTra.Patient.Extensions.ExamInfo(ex)
                {
                    OnlineTransfer = (int) RecorderProxy.OnlineTransferBehavior != 0
                };

                RecorderProxy.SetInfo(info);
                // Blocks until the recorder proxy reports an Exam property change, so callers see
                // the updated exam.
                RecorderProxy.WaitForPropertyChanged("Exam");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        private void _SetRecorderProxyUser()
        {
            if (RecorderProxy == null)
                return;
            // With no logged-in user this passes null to the recorder proxy.
            RecorderProxy.CurrentUser = LoginViewModel.LoggedInUser;
        }
        /// <summary>
        /// Cancelling the login hides the setup view, which is a no-op under remote control because
        /// the setter refuses to hide it there.
        /// </summary>
        private void _OnLoginCancelled(object sender, EventArgs e)
        {
            IsSetupViewVisible = false;
        }

        /// <summary>
        /// Reports ProperlyConnected when no dual connection is required or one exists; when one is
        /// required but missing, it reports LocalButShouldBeRemote.
        /// </summary>
        private void _SetServerConnection()
        {
            if (!PatientState.ShouldBeDualConnection || PatientState.IsDualConnection)
            {
                ServerConnection = ServerConnectionStatuses.ProperlyConnected;
            }
            else
            {
                if (PatientState.IsDualConnection == false)
                {
                    ServerConnection = ServerConnectionStatuses.LocalButShouldBeRemote;
                }
                else
                {
                    ServerConnection = ServerConnectionStatuses.NotConnected;
                }
            }
        }

        /// <summary>
        /// Shows recorder issues on the UI thread. Asynchronous issues are posted with BeginInvoke
        /// and skipped while another one is on screen; synchronous ones are run with Invoke, so the
        /// caller waits, and they are always shown. Nothing is shown when there is no WPF
        /// application or dispatcher.
        /// </summary>
        private void _RecorderProxyApplicationIssue(IssuePacketHeader issue, bool synchronous = false)
        {
            // Dispatch to foreground thread.
            Action a = () =>
             {
                 try
                 {
                     if (!synchronous)
                     {
                         if (_isDisplayingApplicationIssue)
                             return;

                         // Only asynchronous issues take the guard, so a synchronous issue never
                         // clears a flag it did not set.
                         _isDisplayingApplicationIssue = true;
                     }

                     var caption = issue.LocalizedMessage;

                     if (issue.Status == IssueStatus.Warning)
                     {
                         // This warning forces a choice: videos are released, the close-action
                         // dialog repeats until an action other than Unknown is picked, then
                         // recording is stopped or left running and the window closes.
                         if (issue.StringCode == "RecordingWhenShouldNotBe")
                         {
                             // Videos are released before the recorder is stopped.
                             VideoViewModel.DisposeVideos();

                             bool stopRecording = false;
                                CloseActionViewModel closeActionViewModel = new CloseActionViewModel();
                                closeActionViewModel.Message = issue.ExtraMessage;
                             // Must select an option
                                do
                                {
                                    _GetService<ralvaTra.Patient.Data.IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.Dialogs.CloseActionView", "ralvaTra.Acquire.Controls", closeActionViewModel);
                                }
                                while (closeActionViewModel.CloseAction == CloseAction.Unknown);

                                switch (closeActionViewModel.CloseAction)
                                {
                                case CloseAction.ContinueRecording: 
                                   break;
                                   
                                case CloseAction.StopRecording:
                                    stopRecording = true;
                                    break;

                                default:
                                    // An action such as Cancel throws here; the catch below logs
                                    // it, so nothing is stopped and the window stays open.
                                    throw new NotSupportedException();
                            }

                             using (new WaitCursor("Recorderproxy Stop All"))
                             {
                                 // With stopRecording false the recording keeps running while the
                                 // window exits.
                                 RecorderProxy.StopAll(stopRecording);
                                 _ExecuteExit();
                             }

                             return;
                         }

                         // Other warnings show the localized message under a warning caption.
                         _GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("WarningString"), caption);
                     }
                     else
                     {
                         var stringCode = _LoadString(issue.StringCode);
                         // Non-warning issues show the localized message under an error caption.
                         _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ErrorString"), caption);
                     }
                 }
                 catch (Exception ex)
                 {
                     _logger.Error(ex);
                 }
                 finally
                 {
                     if (!synchronous)
                     {
                         _isDisplayingApplicationIssue = false;
                     }
                 }
             };

            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                if (synchronous)
                    Application.Current.Dispatcher.Invoke(a);
                else
                    Application.Current.Dispatcher.BeginInvoke(a);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command from its can-execute and execute
        /// pair.
        /// </summary>
        public Command ExitCommand => new Command(_CanExecuteExit, _ExecuteExit);
        public Command EnterFullScreenCommand => new Command(_CanEnterFullScreen, _ExecuteEnterFullScreen);
        public Command ExitFullScreenCommand => new Command(_CanExitFullScreen, _ExecuteExitFullScreen);



        public Command MinimizeCommand => new Command(_CanMinimizeWindow, _ExecuteMinimizeWindow);

        private bool _CanMinimizeWindow()
        {
            return true;
        }

        private void _ExecuteMinimizeWindow()
        {
            // Minimizes the WPF main window; this command can always run.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }
        #endregion
        #region ViewModels
        /// <summary>
        /// Set by _CreateStateManager and read by nearly every lifecycle step.
        /// </summary>
        public SignumStateManager State { get; protected set; }

        #endregion
        /// <summary>
        /// Set once in the constructor from the patient state's remote endpoint.
        /// </summary>
        public bool IsRemoteControl { get; private set; }


        /// <summary>
        /// Raised by MainWindowLoaded after the operator view model is loaded and before the
        /// recorder refresh starts.
        /// </summary>
        public event Action Loaded;
       

        /// <summary>
        /// Raised during Exit after the state is closed, before settings are saved and this object
        /// is disposed.
        /// </summary>
        public event Action ShuttingDown;
        private readonly object _checkOnlineImportLock = new object();


        #region Exiting

        /// <summary>
        /// Exit is allowed while the setup view shows or when the recorder need not be recording.
        /// </summary>
        private bool _CanExecuteExit()
        {
            _logger.Debug($"Acquire.ViewModels.MainViewModel:_CanExecuteExit returning {IsSetupViewVisible || !RecorderProxy.ShouldBeRecording}, since IsSetupViewVisible: {IsSetupViewVisible} or ShouldBeRecording: {!RecorderProxy?.ShouldBeRecording}");
            return IsSetupViewVisible || (!RecorderProxy.ShouldBeRecording);
        }

        private void _ExecuteExit()
        {
            _Logger.Info("_ExecuteExit");
            // Closing the main window starts the window's own close handling; this method does no
            // teardown itself.
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// With no recorder proxy it returns true and does no teardown. When exit is not allowed it
        /// returns false before the try. Otherwise it tears everything down and, in finally, ends
        /// the process even if teardown threw, unless the user chose Cancel.
        /// </summary>
        public bool Exit()
        {
            if (RecorderProxy == null)
                return true;

            if (!_CanExecuteExit())
                return false;

            if (RecorderProxy.ShouldBeRecording && !IsSetupViewVisible)
                return false;

            bool isExitCancelled = false;

            try
            {
                _logger.Info("Calling Exit in MainViewModel");

                // noTouch is true when there is no power-loss-recovery recording; a remote
                // recorder proxy always starts it as false. It later decides whether the
                // quick-patient prompt shows, FENVEZA restarts, exams are finalized and the
                // transfer-progress app launches.
                var noTouch = !RecorderProxy.ShouldBePowerLossRecovery;

                if (RecorderProxy.IsRemoteProxy)
                    noTouch = false;

                //RecorderService is not allowed to touch the session files since we are watching them
                if (!IsRemoteControl)
                {
                    _logger.Info("Exiting - we are not in Remote Control mode");
                    // Impedance mode stops everything without asking.
                    if (RecorderProxy.DesiredRecordingMode == RecordingModes.Impedance)
                    {
                        _logger.Info("Exiting - DisposeVideos, Recorderproxy.StopAll");
                        VideoViewModel.DisposeVideos();
                        // false passed here, unlike the parameterless StopAll used for a normal
                        // stop.
                        RecorderProxy.StopAll(false);
                    }
                    else
                    {
                        // With a power-loss-recovery recording the user chooses: Cancel aborts the
                        // exit, Stop Recording stops everything and sets noTouch, and Continue
                        // Recording stops overview setup recording and turns off the head box but
                        // leaves the recording running.
                        if (RecorderProxy.ShouldBePowerLossRecovery)
                        {
                            _logger.Info("Exiting - Ask user if Stop Recording, Continue Recording or Cancel");
                            CloseActionViewModel closeActionViewModel = new CloseActionViewModel();
                            closeActionViewModel.Message = Strings.AreYouSureStopRecordingString ?? "";
                            // The extra warning appears only when the overview has trends and at
                            // least one overview.
                            if (PatientRoomViewModel?.OverviewViewModel?.TransformationsViewModel != null
                                && PatientRoomViewModel.OverviewViewModel.TransformationsViewModel.AnyTrends
                                && PatientRoomViewModel.OverviewViewModel.TransformationsViewModel.Overviews.Any())
                            {
                                closeActionViewModel.Message = closeActionViewModel.Message + " " + Strings.AdditionalCloseMessageString;
                            }
                            _GetService<ralvaTra.Patient.Data.IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.Dialogs.CloseActionView", "ralvaTra.Acquire.Controls", closeActionViewModel);
                            switch (closeActionViewModel.CloseAction)
                            {
                                case CloseAction.Cancel:
                                    _logger.Info("Exiting - User chose Cancel (Exit cancelled)");
                                    isExitCancelled = true;
                                    // Returning here still runs finally, but isExitCancelled keeps
                                    // it from shutting the application down.
                                    return false;

                                case CloseAction.StopRecording:
                                    _logger.Info("Exiting - User chose Stop Recording");
                                    _RecordingStopAll();
                                    noTouch = true;
                                    break;

                                case CloseAction.ContinueRecording:
                                    _logger.Info("Exiting - User chose Continue Recording");
                                    // The recording continues after exit, but the overview setup
                                    // handler is stopped now.
                                    StopOverviewSetupRecording();
                                    OperatorViewModel.CheckTurnOffHeadBox();
                                    break;
                            }
                        }
                        else
                        {
                            // A local window that never started recording stops everything on
                            // exit.
                            if(!RecorderProxy.HasStartedRecording)
                            {
                                _logger.Info("Exiting - _RecordingStopAll");
                                _RecordingStopAll();
                            }
                        }
                    }
                }
                else
                {
                    _logger.Info("Exiting - RecorderProxy.CheckTurnOffHeadBox");
                    // If we are in Intra-operative monitoring mode and the patient recorder controls of Acquired don't have the option to exit, the TEAM monitor receives a signal through the system tray
                    RecorderProxy.CheckTurnOffHeadBox();

                    // Under team monitor control the bus is pinned and the process exits at once,
                    // skipping the audit and the rest of teardown.
                    if (IsUnderTeamMonitorControl)
                    {
                        var remoteControlGetBus = UnityResolver.UnityContainer.Resolve<IRemoteControlGetBus>();
                        remoteControlGetBus?.Pin();
                        // Ends the process immediately; the return below is not reached in
                        // practice.
                        Environment.Exit(0);
                        return true;
                    }
                    try
                    {
                        DataSource.AddAuditTrail(LoginViewModel.LoggedInUser, FixedAuditActions.RemoteControlExam, State.CurrentExam.ExamId, $"Remote Control Stopped");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }

                    _logger.Info("Exiting - we are in Remote Control mode");

                    if (LoginViewModel.IsLoggedIn)
                    {
                        _logger.Info("Exiting - ReleaseAccess");
                        // Access is released only while a user is still logged in.
                        DataSource.ReleaseAccess(PatientState.AcquireAccessCode);
                    }

                    // A fixed 3-second pause before local teardown continues.
                    Thread.Sleep(3000);
                }


                var sw = Stopwatch.StartNew();
                _logger.Info("Exiting - VideoViewModel.DisposeVideos");
                // Videos are released again on every path; earlier branches may already have done
                // it.
                VideoViewModel.DisposeVideos();

                _logger.Info("Exiting - _CheckIfQuickPatientAndNotifyUserToRename");
                // The rename prompt shows only when noTouch is true.
                _CheckIfQuickPatientAndNotifyUserToRename(noTouch);
                if (!noTouch)
                {
                    // When recording files may be touched and the amplifier is not in Normal mode
                    // or not properly recording, FENVEZA is started again from the UI.
                    if (RecorderProxy.AmplifierStatus.Mode != AmplifierModes.Normal || !RecorderProxy.IsProperlyRecording)
                    {
                        //GUI: Set the mode to Impedance since RecorderService could not
                        //(After all, we were recording!)
                        _logger.Info("Exiting - OperatorViewModel.StartFENVEZA");
                        OperatorViewModel.StartFENVEZA();
                    }
                }

                try
                {
                    _logger.Info("Exiting - PatientState.SetClosing, _CloseState");
                    // Failures here are logged and reported through State.Error, and teardown
                    // continues.
                    PatientState.SetClosing(); 
                    _CloseState();
                }
                catch (Exception ex)
                {
                    _logger.Error("PatientState.SetClosing or _CloseState failed",ex);
                    State.Error = ex;
                }

                if (!IsRemoteControl && noTouch)
                {
                    _logger.Info("Exiting - PatientState.FinalizeRecordingExams");
                    // Exams are finalized only by a local window whose recording has ended.
                    PatientState.FinalizeRecordingExams();
                }

                if (ShuttingDown != null)
                {
                    _logger.Info("Exiting - Invoke Action ShuttingDown");
                    // Listeners run synchronously, before settings are saved.
                    ShuttingDown();
                }

                _logger.Info("Exiting - LocalUIConfiguration.Current.Save");
                // Saves the local UI configuration before the view models are disposed.
                LocalUIConfiguration.Current.Save();

                _logger.Info("Exiting - calling (this.)Dispose");
                // Disposes the child view models and the recorder proxy, and disconnects the
                // patient client.
                this.Dispose();

                try
                {
                    // Failure to show the taskbar is logged and does not fail the exit.
                    Taskbar.Visible = true; //Necessary in case RecorderService crashed (it might make it invisible)
                }
                catch (Exception exception)
                {
                    _logger.Error("Error showing taskbar", exception);
                }

                if (noTouch && TaskProgressViewModel.CurrentExamTransferTask != null)
                {
                    _logger.Info("Exiting - _StartTransferProgressApp");
                    _StartTransferProgressApp();
                }

                // Elapsed time covers teardown from video disposal onward.
                _logger.Debug($"MainViewModel teardown took {sw.ElapsedMilliseconds}");

                return true;
            }
            catch (Exception exception)
            {
                _logger.Error("Exception in Exit", exception);
                return false;
            }
            finally
            {
                // Runs on every path except a user Cancel, including exceptions. Remote control
                // ends the process with Environment.Exit; otherwise the WPF application is shut
                // down.
                if (!isExitCancelled)
                {
                    if (IsRemoteControl)
                    {
                        _logger.Info("Exiting - we are in Remote Control mode - Environment.Exit");
                        Environment.Exit(0);
                    }

                    _logger.Info("Exiting - Application.Current.Shutdown");
                    Application.Current.Shutdown();
                }
            }
        }


        /// <summary>
        /// Runs in the background. If a transfer task exists, it launches the transfer-progress
        /// executable from this assembly's folder with the job id as argument, waits for it to go
        /// idle and then 3 seconds more, and brings the main window back to the front on the UI
        /// thread.
        /// </summary>
        private void _StartTransferProgressApp()
        {
            Task.Run(() =>
            {
                try
                {
                    if (TaskProgressViewModel.CurrentExamTransferTask == null)
                    {
                        return;
                    }

                    var exe = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ,
                        "Fenmerio.Acquire.TransferProgress.exe");
                    _logger.DebugFormat("Launching transfer progress app from {0}",exe);
                    // The process object is disposed after the wait; the launched app keeps
                    // running on its own.
                    using (var process = Process.Start(exe, TaskProgressViewModel.CurrentExamTransferTask.JobId.ToString()))
                    {
                        process.WaitForInputIdle();
                        Thread.Sleep(3000);
                    }
                    
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            // Setting Topmost true then false raises the window above the launched
                            // app without leaving it pinned on top.
                            Application.Current.MainWindow.Topmost = true;
                            Application.Current.MainWindow.Topmost = false;
                            Application.Current.MainWindow.Activate();
                            Application.Current.MainWindow.Focus();
                        }));
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error(ex);
                }
            });
            
        }

        /// <summary>
        /// Patient ids starting with qp_ in any letter case are quick patients. The rename dialog
        /// shows only when endRecording is also true: an id of QP_12 with true shows it, with false
        /// does not.
        /// </summary>
        private void _CheckIfQuickPatientAndNotifyUserToRename(bool endRecording)
        {
            if (RecorderProxy != null
                && RecorderProxy.Patient != null
                && !string.IsNullOrEmpty(RecorderProxy.Patient.Id)
                && RecorderProxy.Patient.Id.ToLower().StartsWith("qp_")
                && endRecording)
                _GetService<ralvaTra.Patient.Data.IDialogService>().ShowTransparentDialog("ralvaTra.Acquire.Controls.Dialogs.EndQuickPatientView", "ralvaTra.Acquire.Controls", null);
        }

        /// <summary>
        /// A video disposal failure is logged so that StopAll still runs.
        /// </summary>
        private void _RecordingStopAll()
        {
            var sw = Stopwatch.StartNew();
            try
            {
                VideoViewModel.DisposeVideos();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }

            RecorderProxy.StopAll();

            sw.Stop();
            _logger.Debug($"_RecordingStopAll took {sw.ElapsedMilliseconds}");
        }

        /// <summary>
        /// Polls every 100 ms under a wait cursor until the recorder no longer should be recording,
        /// with no timeout.
        /// </summary>
        private void _StopRecording()
        {
            RecorderProxy.StopRecording();

            using (new WaitCursor("Stop Recording"))
            {
                while (RecorderProxy.ShouldBeRecording)
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Posts the change to the UI thread and returns. Errors while maximizing are ignored;
        /// errors while posting are logged.
        /// </summary>
        private void _MaximizeWindow()
        {
            try
            {
                // Dispatch to foreground thread.
                Action a = () =>
                {
                    try
                    {
                        if ((Application.Current != null) && (Application.Current.MainWindow != null))
                        {
                            Application.Current.MainWindow.WindowState = WindowState.Maximized;
                        }
                    }
                    catch
                    {
                    }
                };
                Application.Current.Dispatcher.BeginInvoke(a);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Virtual close step used by Exit; State.Close(false) is also what EndRecording and
        /// StopForSplit call directly.
        /// </summary>
        protected virtual void _CloseState()
        {
           State.Close(false);
        }

        #region IDisposable members

        /// <summary>
        /// Disposes roughly in reverse of _Initialize order, with the patient client disconnected
        /// last. The later steps each have their own try/catch, so one failure there does not stop
        /// the rest.
        /// </summary>
        public override void Dispose()
        {
            using (new WaitCursor("Disposing View Models"))
            {
                _overviewSetupRecordingManager?.Dispose();

                // The state manager is disposed before the view models built on it.
                State.Dispose();

                EventsViewModel?.Dispose();
                ExamInfoViewModel?.Dispose();
                LoginViewModel?.Dispose();
                SettingsViewModel?.Dispose();

                TaskProgressViewModel?.Dispose();

                try
                {
                    _logger.Debug("Disposing StatusIndicatorsViewModel");

                    // Unsubscribes before disposing so a late operator property change does not
                    // reach a disposed status view.
                    OperatorViewModel.PropertyChanged -= StatusIndicatorsViewModel.OnPropertyChanged;
                    StatusIndicatorsViewModel?.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing StatusIndicatorsViewModel: " + e);
                }

                try
                {
                    _logger.Debug("Disposing PatientRoomViewModel");

                    PatientRoomViewModel?.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing PatientRoomViewModel: " + e);
                }

                try
                {
                    _logger.Debug("Disposing VideoViewModel");

                    VideoViewModel.DisposeVideos();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing VideoViewModel: " + e);
                }

                try
                {
                    _logger.Debug("Disposing SetupViewModel");

                    OperatorViewModel?.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing SetupViewModel: " + e);
                }

                try
                {
                    _logger.Debug("Disposing RecorderProxy");
                    RecorderProxy?.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing RecorderProxy: " + e);
                }

                try
                {
                    _logger.Debug("Disconnecting from PatientClient");
                    // Disconnecting the patient client comes last, after the recorder proxy that
                    // was built on the patient state.
                    PatientState.Disconnect();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disconnecting from PatientClient: " + e);
                }
            }
        }

        #endregion
        #endregion

        #region IErrorHandler Members

        /// <summary>
        /// Setting an exception stores it and raises ExceptionCaught synchronously with it.
        /// </summary>
        public Exception Error
        {
            get { return _exception; }
            set
            {
                _exception = value;
                if (ExceptionCaught != null)
                {
                    ExceptionCaught(this, new ErrorHandlerEventArgs(value));
                }
            }
        }

        public event EventHandler<ErrorHandlerEventArgs> ExceptionCaught;

        private Exception _exception;

        #endregion

        /// <summary>
        /// Reports the unresponsive recorder service through Error, so ExceptionCaught listeners
        /// show it.
        /// </summary>
        public void RecorderServerTimeout()
        {
            Error = new Exception("The recorder service is not responding. Make sure it is running and try again.");
        }

        /// <summary>
        /// Exits the process if the recorder service never initialized, or if a local recorder is
        /// already recording an exam other than the requested auto-start exam. Otherwise it
        /// connects the patient client, shows setup unless a recording or power-loss recovery is in
        /// progress, loads the operator view, raises Loaded and starts the recorder refresh.
        /// </summary>
        public void MainWindowLoaded()
        {
            if (!RecorderProxy.Initialized)
            {
                // The recorder service could not be reached, so the user is told and the process
                // ends.
                _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ErrorString"), _LoadString("RecorderServiceUnreachableString"));
                Environment.Exit(0);
                return;
            }

            if (!RecorderProxy.IsRemoteProxy)
            {
                if (PatientState.AutoStartExamId != new Guid() && RecorderProxy.HasStartedRecording && RecorderProxy.Exam.ExamId != PatientState.AutoStartExamId)
                {
                    _GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("AlreadyRecordingDifferentExamCaptionString"), _LoadString("AlreadyRecordingDifferentExamMessageString"));
                    Environment.Exit(0);
                    return;
                }
            }

            _logger.Debug("MainWindowLoaded::InitializeConnection()");
            PatientState.InitializeConnection(); // Connect and authorize the *Client* to the Server


            //Should the Setup be shown? only if we are not currently doing a quick recording
            IsSetupViewVisible = !RecorderProxy.ShouldBeRecording && !RecorderProxy.ShouldBePowerLossRecovery;

            //Perform any particular initializing of the OperatorViewModel
            _logger.Debug("Initialize OperatorViewModel");
            // The operator view model is loaded before Loaded is raised, so listeners see it
            // ready.
            OperatorViewModel.Load();

            //Now accept PatientRoom or FENVEZAViewModel input
            _logger.Debug("Send the Loaded Event");
            if (Loaded != null)
            {
                Loaded();
            }
            _logger.Debug("Loaded event sent to all");

            RecorderProxy.StartRefresh(0);

            var remoteControlGetBus = UnityResolver.UnityContainer.Resolve<IRemoteControlGetBus>();
            try
            {
                // Under team monitor control the window shows in the taskbar and its native handle
                // goes to the remote-control bus; any failure here ends the process.
                if (IsUnderTeamMonitorControl)
                {
                    Application.Current.MainWindow.ShowInTaskbar = true;

                    var handle = new WindowInteropHelper(Application.Current.MainWindow).Handle.ToInt64();
                    remoteControlGetBus.IAmReady(handle);
                }
            }
            catch (Exception e)
            {
                Environment.Exit(0);
            }
            
        }  

        public bool IsUnderTeamMonitorControl
        {
            get => _isUnderTeamMonitorControl;
            set
            {
                _isUnderTeamMonitorControl = value;
                _SendPropertyChanged("IsUnderTeamMonitorControl");
            }
        }

        private bool _isUnderTeamMonitorControl = false;

        #region IsFullScreen Commands
        private bool _CanExitFullScreen()
        {
            return IsFullScreen;
        }

        private void _ExecuteExitFullScreen()
        {
            try
            {
                IsFullScreen = false;
                // Restores the width read at construction.
                MainWindowWidth = _normalWidth;
            }
            catch (Exception exception)
            {
                Error = exception;
            }
        }

        private bool _CanEnterFullScreen()
        {
            return IsFullScreen == false;
        }

        private void _ExecuteEnterFullScreen()
        {
            try
            {
                // NaN is WPF's value for an automatic width.
                MainWindowWidth = double.NaN;
                IsFullScreen = true;
            }
            catch (Exception exception)
            {
                Error = exception;
            }
        }
        #endregion

        public void OpenState(Exam exam)
        {
            _OpenState(exam);
        }

        /// <summary>
        /// Sets the current exam and chooses the access code: the exam id locally, or under remote
        /// control the patient state's code. When the patient state holds no code, one is requested
        /// for the auto-start exam. The reader connection and Config setup happen only while
        /// _readproxy is null; State.Open2 runs on every call.
        /// </summary>
        protected virtual void _OpenState(Exam exam)
        {
            State.CurrentExam = exam;

            Guid reqAccessGuid = exam.ExamId;

            if (IsRemoteControl)
            {
                // An access code already held by the patient state is reused instead of requesting
                // a new one.
                if (PatientState.AcquireAccessCode != Guid.Empty)
                {
                    _logger.Debug("_OpenState::Use existing access code");
                    reqAccessGuid = PatientState.AcquireAccessCode;
                }
                else
                {
                    _logger.Debug("_OpenState::GetAccessCode()");

                    var connectionInfo = PatientState.LoginViewModel.SelectedConnection;
                    var bindings = new BindingsFactory(connectionInfo.ConnectionScheme, true);
                    bindings.CreateReaderEndpointUri(connectionInfo.Port, connectionInfo.Host);

                    // Requests access for the auto-start exam as an Acquire application and keeps
                    // only the returned access code.
                    reqAccessGuid = PatientState.RequestAccessInfo(PatientState.AutoStartExamId,
                                                                   (Patient.Extensions.AccessLevel)4591,
                                                                   Patient.Extensions.AccessApplicationTypes.Acquire).AccessCode;

                    _logger.Debug("_OpenState::GetAccessCode() Finished");
                }
            }

            if (_readproxy == null)
            {
                _logger.Debug("_OpenState::ConnectToReaderService2");

                IReader reader;

                var uri = RecorderBindings.LocalReaderEndpoint.Uri.ToString();
                // Connects to the local reader endpoint on both the local and the remote-control
                // path.
                reader = State.ConnectToReaderService2(uri, reqAccessGuid);

                _readproxy = new ReadServiceProxy(reader, State);
                // Config reads through the new read proxy, so it is initialized each time the
                // proxy is created.
                Config.Initialize(_readproxy);
                _logger.Debug("_OpenState::ConnectToReaderService2 finished");
            }

            _logger.Debug("_OpenState::State.Open2()");
            // Runs on every open with the current read proxy and access code.
            State.Open2(_readproxy, reqAccessGuid, (ConfigCacheProxy)Config);
            _logger.Debug("_OpenState::State.Open2() finished");
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainViewModel));

        public DateTime LastTechinicianEventTime { get; set; }
        public IPatientData DataSource { get; private set; }
        public AcquirePatientStateManagerProxy PatientState { get; private set; }
        /// <summary>
        /// Throws InvalidCastException if the patient state's login view model is not an
        /// AcquireLoginViewModel.
        /// </summary>
        public AcquireLoginViewModel LoginViewModel => (AcquireLoginViewModel) this.PatientState.LoginViewModel;
        public IConfigCacheProxy Config { get; private set; }
        public PatientRoomViewModel PatientRoomViewModel { get; private set; }
        public EventsViewModel EventsViewModel { get; private set; }
        public OperatorViewModel OperatorViewModel { get; private set; }
        /// <summary>
        /// Ends all recordings, synchs with the server and creates the new state after it has stopped recording
        /// </summary>
        /// <param name="forceEndRecording"></param>
        internal void EndRecording(bool forceEndRecording = false)
        {
            Stopwatch sw = Stopwatch.StartNew();
            using (new WaitCursor("Ending Recording"))
            {
                _logger.Info($"EndRecording - forceEndRecording:{forceEndRecording}");
                // Have to ask user for new patient name, when quick patient was recorded.
                if (!forceEndRecording)
                {
                    // A forced end skips the quick-patient rename prompt.
                    this._CheckIfQuickPatientAndNotifyUserToRename(true);
                }

                try
                {
                    // Overview setup is saved to file before its handler stops; failures are only
                    // logged.
                    _overviewSetupRecordingManager?.SaveOverviewSetupToFile();
                    _overviewSetupRecordingManager?.StopHandle();
                    _logger.Debug($"Ending _overviewSetupRecordingManager {sw.ElapsedMilliseconds}");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }

                // A running photic sequence is stopped now; hyperventilation is stopped if it can
                // be and is reset either way.
                PhoticViewModel photicViewModel = OperatorViewModel?.FENVEZAViewModel?.RightToolbarViewModel?.PhoticViewModel;
                if (photicViewModel != null)
                {
                    photicViewModel.ExecuteStopNowCommand();
                }

                HyperventilationViewModel hyperVentilationViewModel = OperatorViewModel?.FENVEZAViewModel?.RightToolbarViewModel?.HyperVentilationViewModel;
                if (hyperVentilationViewModel != null)
                {
                    if (hyperVentilationViewModel.CanStopHyperventilation())
                    {
                        hyperVentilationViewModel.ExecuteStopHyperventilation();
                    }

                    hyperVentilationViewModel.ExecuteReset();
                }

                // Immediately check if there is files that should be transferred from this recording.
                _StartTransferProgressApp();
                _logger.Debug($"Ending _StartTransferProgressApp(); {sw.ElapsedMilliseconds}");

                try
                {
                    VideoViewModel.DisposeVideos();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                _logger.Debug($"Ending VideoViewModel.DisposeVideos(); {sw.ElapsedMilliseconds}");

                // The recorder ends the recording before the state closes and the operator view
                // model resets.
                RecorderProxy.EndRecording();
                _logger.Debug($"Ending RecorderProxy.EndRecording(); {sw.ElapsedMilliseconds}");
                State.Close(false);
                _logger.Debug($"Ending State.Close(false); {sw.ElapsedMilliseconds}");
                OperatorViewModel.EndRecording();
                lock (OperatorViewModel.SelectPatientViewModel.ExamsToRecord)
                    OperatorViewModel.SelectPatientViewModel.ExamsToRecord.Clear();

                OperatorViewModel.SelectPatientViewModel.SelectedExamToRecord = null;
                OperatorViewModel.SelectPatientViewModel.SelectedPatient = null; // setting it to null to "clear" the patient list.
                // The patient selection is cleared before and after the list refresh.
                OperatorViewModel.SelectPatientViewModel.RefreshPatientListCommand.Execute(null);

                OperatorViewModel.SelectPatientViewModel.SelectedPatient = null; // clearing selected patient before patient list refresh can cause anomalies.
                _logger.Debug($"Ending OperatorViewModel.EndRecording {sw.ElapsedMilliseconds}");

                // Exams are finalized after the UI has been reset.
                PatientState.FinalizeRecordingExams();
                _logger.Debug($"Ending FinalizeRecordingExams {sw.ElapsedMilliseconds}");

                // Cleared so that the reconnect at the end of this method creates a fresh read
                // proxy.
                _readproxy = null;

                // NOTE: If quick patient edit windows is open this might not work properly in all cases.
                // NOTE: It is important to update all views so that edit buttons visibilities reflect this new exam status.
                CommandManager.InvalidateRequerySuggested();

                //GUI: Set the mode to Impedance since RecorderService could not
                //(After all, we were recording!)
                AmplifierModes mode = AmplifierConstants.IsStratusAmplifier(RecorderProxy.AmplifierSetup?.AmplifierId) || AmplifierConstants.IsTELLERAAmplifier(RecorderProxy.AmplifierSetup?.AmplifierId) ? AmplifierModes.SWTimeStamp : AmplifierModes.Normal;

                // Stratus and TELLERA amplifier ids get `SWTimeStamp`; all others get `Normal`. A
                // missing setup passes a null id to those checks.
                RecorderProxy.ChangeAmplifierMode(mode, false);
                // Returns the operator view to the patient tab, ready for the next exam.
                OperatorViewModel.SelectedTab = SelectedAcquireTab.Patient;
                _logger.Debug($"Ending SelectedTab {sw.ElapsedMilliseconds}");

                // The post-recording reader gets a new random access code. A remote acquire host
                // is reached through _RemoteAcquireConnectToReaderService; otherwise the local
                // reader endpoint is used.
                Guid newReadAccessGuid = Guid.NewGuid();
                IReader reader = null;
                if (!string.IsNullOrEmpty(PatientState.RemoteAcquireServiceHost))
                {
                    reader = _RemoteAcquireConnectToReaderService(newReadAccessGuid);
                }
                else
                {
                    var uri = RecorderBindings.LocalReaderEndpoint.Uri.ToString();
                    reader = State.ConnectToReaderService2(uri, newReadAccessGuid);
                }
                _logger.Debug($"Ending ConnectToReaderService2 {sw.ElapsedMilliseconds}");

                // Config is initialized again with the new read proxy.
                _readproxy = new ReadServiceProxy(reader, State);
                Config.Initialize(_readproxy);
            }

            sw.Stop();
            _logger.Debug($"Ending recording took {sw.ElapsedMilliseconds}");
        }

        public RecorderProxy RecorderProxy { get; private set; }
        public AcquireTaskProgressViewModel TaskProgressViewModel { get; private set; }
        public StatusIndicatorsViewModel StatusIndicatorsViewModel { get; private set; }
        public ExamInfoViewModel ExamInfoViewModel { get; private set; }

        /// <summary>
        /// Set in _Initialize from State.ViewModels and may be null.
        /// </summary>
        public SettingsViewModel SettingsViewModel
        {
            get => _settingsViewModel;
            set => _settingsViewModel = value;
        }

        #region Private
        private SettingsViewModel _settingsViewModel;

        /// <summary>
        /// Acts only on applied changes. If any modified, added or deleted item is label info, the
        /// full current label collection from the state's config cache goes to the recorder proxy;
        /// one added label among ten other changes still triggers a single send.
        /// </summary>
        private void _OnConfigChacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                if (e.Applied)
                {
                    if (e.Modified.Union(e.Added).Union(e.Deleted).Where(w => w.InfoType == InfoTypes.LabelInfo).Any())
                    {
                        RecorderProxy.SetInfo(new LabelCollection(State.ConfigCache.Labels));
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("_OnConfigChacheStatusChanged event handler error.", ex);
            }
        }

        /// <summary>
        /// Becoming dual-connected retries the perspective sync; a Beds change under remote control
        /// refreshes the recorder id.
        /// </summary>
        private void _PatientStateOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (PatientState != null && PatientState.IsDualConnection && e.PropertyName == "IsDualConnection")
            {
                _SyncPerspectives();
            }

            if (PatientState != null && IsRemoteControl && e.PropertyName == "Beds")
            {
                OperatorViewModel?.UpdateRecorderID();
            }
        }

        /// <summary>
        /// RefreshHint is a flag set, so any refresh that includes Beds passes, even one combined
        /// with other hints. Refreshes before server sync are ignored, so _bedsRefreshed never
        /// becomes true ahead of _syncedToServer.
        /// </summary>
        private void _PatientStateOnStaticDataRefreshed(object sender, PatientStateManager.StateManagerRefreshEventArgs e)
        {
            if ((e.RefreshHint & RefreshHint.Beds) == RefreshHint.Beds && _syncedToServer)
            {
                _bedsRefreshed = true;
                _SyncPerspectives();
                OperatorViewModel?.UpdateRecorderID();
            }
        }

        /// <summary>
        /// Stop recording, register files for transfer and change mode for split.
        /// </summary>
        public void StopForSplit()
        {
            using (new WaitCursor("Splitting Exam"))
            {
                try
                {
                    // The banner stays until StartAfterSplit clears it.
                    RecorderProxy.SplitRecordingBanner = "Splitting Recording...";
                    LoginViewModel.Splitting = true;

                    try
                    {
                        // A failure here is logged and the split continues.
                        this.StopOverviewSetupRecording(); // Is done after recording for online transfers.
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }

                    _StartTransferProgressApp();

                    // The recorder stops for the split before the state is closed.
                    RecorderProxy.StopForSplit();
                    State.Close(false);

                    // We need to disable calibration mode to be able to start up again after split.
                    if (State?.ViewModels?.SettingsViewModel?.ConfigurationViewModel?.CalibrationViewModel != null)
                    {
                        _logger.Info("Setting CheckCalibration = false");
                        State.ViewModels.SettingsViewModel.ConfigurationViewModel.CalibrationViewModel.CheckCalibration = false;
                    }

                    try
                    {
                        // Disposed and cleared so that StartAfterSplit creates a new read proxy
                        // with a new access code.
                        _readproxy.Dispose();
                        _readproxy = null;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Counterpart of StopForSplit: it connects a reader with a new random access code and
        /// initializes Config with it, then reapplies the current perspective and clears the split
        /// banner. Reader failures are logged; the perspective and banner steps run either way.
        /// </summary>
        public void StartAfterSplit()
        {
            // Start a new recording.
            try
            {
                Guid newReadAccessGuid = Guid.NewGuid();
                IReader reader = null;
                if (!string.IsNullOrEmpty(PatientState.RemoteAcquireServiceHost))
                {
                    reader = _RemoteAcquireConnectToReaderService(newReadAccessGuid);
                }
                else
                {
                    var uri = RecorderBindings.LocalReaderEndpoint.Uri.ToString();
                    reader = State.ConnectToReaderService2(uri, newReadAccessGuid);
                }

                _readproxy = new ReadServiceProxy(reader, State);
                Config.Initialize(_readproxy);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            // Reapplying the perspective restores the display for the new recording.
            RecorderProxy.ApplyCurrentPerspective();
            RecorderProxy.SplitRecordingBanner = null;
        }
        #endregion
    }
}
