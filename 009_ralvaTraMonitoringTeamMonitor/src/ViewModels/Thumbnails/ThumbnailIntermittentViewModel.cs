/*
 * Embeds an intermittent acquire window once its process has started, and connects a recorder
 * proxy in the background. The started handler moves the process window either into an external
 * container handle taken from the display view model, or onto a second screen. It then sends
 * thumbnail settings over _rcChannel and marks the thumbnail unpinned on the UI thread. The
 * handler chooses its target from OnAnotherScreen. _StartAcquireProcess clears that flag, and
 * _StartTwoMonitors sets it only after the start call returns. InitExamData launches the proxy
 * loop on a pool thread. Dispose cancels the token that this loop and the reconnect handler share,
 * then releases the proxy and kills the acquire process.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails
{
    /// <summary>
    /// With InstanceContextMode.Single, WCF serves every call with one object of this class when it
    /// is hosted as a service.
    /// </summary>
    [ServiceBehavior (InstanceContextMode = InstanceContextMode.Single)]
    public class ThumbnailIntermittentViewModel: ThumbnailViewModel
    {
        /// <summary>
        /// Provides the external container handle used for one-monitor embedding and the
        /// AnyInStartingState check in _OnCanStartExecute.
        /// </summary>
        private readonly DisplayIntermittentViewModel _displayViewModel;
        /// <summary>
        /// Shared by the proxy retry loop, the reconnect handler and Dispose. Only Dispose cancels
        /// it in this class, which ends the loop and aborts pending connects.
        /// </summary>
        private CancellationTokenSource _pingCancellationToken;
        /// <summary>
        /// Assigned only in _StartTwoMonitors and read by _MoveToSecondMonitor when the started
        /// event fires.
        /// </summary>
        private System.Windows.Forms.Screen _anotherScreen;
        private bool _onAnotherScreen;

        /// <summary>
        /// Selects the target in OnStartedEvent: true moves the window to the second screen, false
        /// embeds it in the external container.
        /// </summary>
        public bool OnAnotherScreen
        {
            get { return _onAnotherScreen; }
            set
            {
                _onAnotherScreen = value;
                _SendPropertyChanged("OnAnotherScreen");
            }
        }

        public ThumbnailIntermittentViewModel(MainViewModel mainViewModel, DisplayIntermittentViewModel displayViewModel) : base(mainViewModel, displayViewModel)
        {
            _displayViewModel = displayViewModel;
            StartedEvent += OnStartedEvent;
            _pingCancellationToken = new CancellationTokenSource();
        }

        private void OnStartedEvent(object sender, Guid e)
        {
            if (OnAnotherScreen)
            {
                _MoveToSecondMonitor();
            }
            else
            {
                _MoveToExternalAcquireContainer();
            }
        }

        public void OnGlobalStarting(Guid instanceId)
        {
            // Ignored while this thumbnail has no instance id yet, or when the starting instance
            // is this one. Otherwise, a Started acquire here is stopped as another instance
            // begins.
            if (_instanceGuid == Guid.Empty || instanceId == _instanceGuid)
                return;

            if (State == AcquireState.Started)
                Stop();
        }

        public void OnGlobalStarted(Guid instanceId)
        {
        }

        public void OnGlobalStopping(Guid instanceId)
        {
        }

        public void OnGlobalStopped(Guid instanceId)
        {
        }

        public override void Pin()
        {
            // BeginInvoke queues the stop on the UI thread, so Pin returns before Stop runs.
            // Pinning an intermittent thumbnail only stops it; it does not re-embed anything.
            Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
            {
                _logger.Info($"{ExamId} - > Pin");
                Stop();
            }));
        }

        public override ThumbnailSettings GetThumbnailSettings()
        {
            _logger.Info($"{ExamId} - > GetThumbnailSettings");
            // Trends are off here; both move paths turn them on once the window has been placed.
            return new ThumbnailSettings
            {
                ShowFenveza = true,
                ShowTrends = false,
                ShowVideo = true,
                ShowMinimizeButton = false,
                ViewMode = RCViewMode.Intermittent
            };
        }

        public override void InitExamData(MonitoringExam monitoringExam, int inspectionInterval)
        {
            base.InitExamData(monitoringExam, inspectionInterval);
            // The proxy connection runs on a pool thread, so InitExamData returns without waiting
            // for it.
            Task.Run(_RunRecorderProxy);
        }

        protected override void _StartAcquireProcess()
        {
            // State becomes Starting before the starting event is raised, and the screen flag is
            // reset first. A one-monitor start therefore always takes the embedding path.
            State = AcquireState.Starting;
            OnAnotherScreen = false;
            TriggerStartingEvent();
            base._StartAcquireProcess();            
        }

        protected override void _StartOneMonitor()
        {
            _StartAcquireProcess();
        }

        protected override void _StartTwoMonitors(System.Windows.Forms.Screen anotherScreen)
        {
            _anotherScreen = anotherScreen;
            _StartAcquireProcess();
            // Set after the start call, and read again by OnStartedEvent.
            OnAnotherScreen = true;            
        }

        protected override bool _OnCanStartExecute()
        {
            // Start is refused while this thumbnail is starting, started or stopping, and while
            // the display reports any thumbnail in the starting state.
            return  State != AcquireState.Starting &&
                    State != AcquireState.Started &&
                    State != AcquireState.Stopping &&
                    !_displayViewModel.AnyInStartingState;
        }

        private void _MoveToExternalAcquireContainer()
        {
            _logger.Info($"{ExamId} - > _MoveToExternalAcquireContainer");
            Task.Run(() =>
            {
                try
                {
                    // Child style is applied before reparenting so that the window is hosted
                    // inside the external container.
                    WindowBehavior.SetWindowStylesChild(_originalWindowHandle);

                    var externalHandle = _displayViewModel.GetExternalAcquireContainerHandle();
                    _logger.Info($"{ExamId} - MoveToExternalAcquireContainer handles: {_originalWindowHandle}, {externalHandle}");
                    WindowBehavior.SetParent(_originalWindowHandle, externalHandle);
                    WindowBehavior.ShowWindowAsync(_originalWindowHandle, 3); //SW_MAXIMIZE                    
                    
                    // Once embedded, trends are shown, unlike in GetThumbnailSettings.
                    _rcChannel.SetThumbnailSettings(new ThumbnailSettings
                    {
                        ShowFenveza = true,
                        ShowTrends = true,
                        ShowVideo = true,
                        ShowMinimizeButton = false,
                        ViewMode = RCViewMode.Intermittent
                    });
                    
                    // IsUnpinned is changed through the UI dispatcher because this code runs on a
                    // pool thread.
                    Application.Current.Dispatcher?.Invoke(() =>
                    {
                        IsUnpinned = true;
                    });
                }
                catch (Exception e)
                {
                    // Any failure while moving or configuring kills the acquire process, passing
                    // false.
                    _logger.Error(e);
                    _KillAcquireProcess(false);
                }
            });
        }

        private void _MoveToSecondMonitor()
        {
            _logger.Info($"{ExamId} - > _MoveToSecondMonitor");
            Task.Run(async () =>
            {
                try
                {
                    // Shows the window normally first. The one-second wait lets this take effect
                    // before the window is moved to the other screen's bounds and maximized.
                    WindowBehavior.ShowWindowAsync(_originalWindowHandle, 1);                    
                    await Task.Delay(1000).ConfigureAwait(false);
                    WindowBehavior.MoveWindow(_originalWindowHandle, _anotherScreen.Bounds.X, _anotherScreen.Bounds.Y, _anotherScreen.Bounds.Width, _anotherScreen.Bounds.Height, true);
                    WindowBehavior.ShowWindowAsync(_originalWindowHandle, 3); //SW_MAXIMIZE
                    
                    // On a separate screen the minimize button is shown, unlike in the embedded
                    // case.
                    _rcChannel.SetThumbnailSettings(new ThumbnailSettings
                    {
                        ShowFenveza = true,
                        ShowTrends = true,
                        ShowVideo = true,
                        ShowMinimizeButton = true,
                        ViewMode = RCViewMode.Intermittent
                    });
                    
                    Application.Current.Dispatcher?.Invoke(() =>
                    {
                        IsUnpinned = true;
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    _KillAcquireProcess(false);
                }
            });
        }
        
        /// <summary>
        /// Retries until the ping token is cancelled on any failure except an exception whose message is
        /// "InsufficientPrivilegesString", waiting 5 seconds between attempts as the proxy's own
        /// ping loop does. Started from InitExamData on a pool thread.
        /// </summary>
        public async void _RunRecorderProxy()
        {
            _logger.Info($"{ExamId} - > RunRecorderProxy");
            
            while (!_pingCancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The endpoint, access code and identity are rebuilt on every pass from the
                    // currently selected connection.
                    var remoteControlEndpointUri = new BindingsFactory(
                        MainViewModel.LoginViewModel.SelectedConnection.ConnectionScheme,
                        true).CreateRemoteControlEndpointUri(
                            MainViewModel.LoginViewModel.SelectedConnection.Port,
                            true,
                            MainViewModel.LoginViewModel.SelectedConnection.Host);

                    var accessInfo = MainViewModel.PatientState.RequestAccessInfo(ExamId, 
                        4591, 
                        ralvaTra.Patient.Extensions.AccessApplicationTypes.FenvezaRemoteControl);
                    var identity = MainViewModel.PatientState.GetServerIdentity();
                    var endpointAddress = new EndpointAddress(remoteControlEndpointUri, new DnsEndpointIdentity(identity));
                
                    // A new proxy is created on each retry; the previous one is detached and
                    // disposed first.
                    if (RecorderProxy != null)
                    {
                        RecorderProxy.ConnectionFailed -= _RecorderProxyOnConnectionFailed;
                        RecorderProxy.Dispose();
                    }
                    RecorderProxy = new ThumbnailRecorderProxy(accessInfo.AccessCode, endpointAddress);
                    RecorderProxy.ConnectionFailed += _RecorderProxyOnConnectionFailed;
                
                    await RecorderProxy.ConnectToRecorderServer(_pingCancellationToken);
                
                    // The loop ends after one completed connect call whether or not the proxy
                    // initialized. Later drops are handled by _RecorderProxyOnConnectionFailed.
                    if (RecorderProxy.Initialized)
                    {
                        _logger.Info($"{ExamId} - RecorderProxy initialized");
                        RecorderProxy.StartRefresh(0);
                        RecorderProxy.AddPostProcessor(StatusIndicatorViewModel, false);
                    }
                    else
                    {
                        _logger.Info($"{ExamId} - RecorderProxy NOT initialized");
                    }
                    return;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    // Only this exact message ends the loop; every other exception rebuilds the
                    // endpoint and proxy and tries again after the wait.
                    if (e.Message != "InsufficientPrivilegesString")
                    {
                        await Task.Delay(5000).ConfigureAwait(false);
                        continue;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Reconnects the existing proxy instead of building a new one, and blocks the raising
        /// thread until the connect finishes. It uses the same token, so it stops after Dispose.
        /// </summary>
        private void _RecorderProxyOnConnectionFailed(object sender, EventArgs e)
        {
            RecorderProxy?.ConnectToRecorderServer(_pingCancellationToken).Wait();
        }

        /// <summary>
        /// An exit that was not requested through _KillAcquireProcess is counted as a failed start
        /// with the result AcquireExitedWithoutRequest.
        /// </summary>
        protected override void _AcquireProcessOnExited(object sender, EventArgs e)
        {
            if (!_killProcessRequested)
            {
                // The failed attempt is recorded on a pool thread, and the base exit handling runs
                // right away in either case.
                Task.Run(() =>
                {
                    _AddUnsuccessfulAttempt(MonitoringResult.AcquireExitedWithoutRequest);
                });
            }
            
            base._AcquireProcessOnExited(sender, e);
        }
        
        public override void Dispose()
        {
            try
            {
                // Cancelling first stops the retry loop and pending connects. The handler is
                // detached before disposal so that the proxy cannot trigger a reconnect while
                // being torn down. Errors are logged, not rethrown.
                _pingCancellationToken.Cancel();
                if (RecorderProxy != null)
                    RecorderProxy.ConnectionFailed -= _RecorderProxyOnConnectionFailed;
                RecorderProxy?.Dispose();
                _KillAcquireProcess(true);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
