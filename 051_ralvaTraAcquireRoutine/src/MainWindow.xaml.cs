/*
 * Hosts the acquisition routine's main window. The constructor checks the command line for a "/cm"
 * argument, registers dialog, reconnect and touch-keyboard services in the shared service
 * container, and hooks window and touch events. The view model is only created later, in the
 * Loaded handler, which makes it the error handler, registers it with Unity, sets it as
 * DataContext and starts it; any failure there ends the process. The closing, key, mouse-wheel and
 * maximize handlers reach the model through DataContext. In "/cm" mode the window starts
 * minimized, borderless and hidden from the taskbar, and the ScreenLocker overlay covers it while
 * a modal dialog is open.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using Unity;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using Toolbox.Utils.ViewModelServices;
using ralvaTra.Acquire.Controls.Touch;
using ralvaTra.Acquire.ViewModels;
using MainViewModel = ralvaTra.Acquire.ViewModels.MainViewModel;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Patient.Controls;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Services;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Acquire.Routine {
    public partial class MainWindow : ErrorHandlerWindow {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainWindow));
        /// <summary>
        /// Set once in the constructor. It decides which dialog and message box services are used,
        /// the window style, and whether a load failure shows a message before exiting.
        /// </summary>
        private readonly Boolean _isCM;

        #endregion

        #region Properties

        public Boolean IsLocked { get; set; }

        #endregion

        #region Construction and Destruction

        public MainWindow() : base(ServiceContainer.Current.GetService<IErrorHandler>()) {
            String[] cargs = Environment.GetCommandLineArgs();
            // Case-insensitive prefix match over every argument, including the executable path, so
            // "/CM" or "/cmx" also switch the mode on.
            _isCM = cargs.Any(x => x.StartsWith("/cm", StringComparison.OrdinalIgnoreCase));

            DialogService dialogService = null;
            if (_isCM) {
                // Only this service raises the modal events, so ScreenLocker appears while a
                // dialog is open and is collapsed again when it closes.
                dialogService = new AcquireTeamMonitorDialogService(this);
                (dialogService as AcquireTeamMonitorDialogService).ModalDialogOpened += (sender, e) => ScreenLocker.Visibility = Visibility.Visible;
                (dialogService as AcquireTeamMonitorDialogService).ModalDialogClosed += (sender, e) => ScreenLocker.Visibility = Visibility.Collapsed;
            } else {
                dialogService = new DialogService(this);
            }
            // One instance is registered under both IDialogService and IReconnectDialogService, so
            // both interfaces resolve to the same object.
            ServiceContainer.Current.AddService<IDialogService>(dialogService);
            ServiceContainer.Current.AddService<IReconnectDialogService>(dialogService);
            ServiceContainer.Current.AddService<ITouchKeyboardProvider>(new TouchKeyboardProvider());

            this.InitializeComponent();
            this.Loaded += _MainWindowLoaded;
            this.Closing += _MainWindowClosing;

            // Class handlers fire for every TextBox and PasswordBox in the application, not only
            // those in this window. Touching any of them asks the registered provider to show the
            // touch keyboard.
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));
            EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));

            this._AdjustVisualStyle();

            // Starts hidden; afterwards only the modal dialog events above change it.
            ScreenLocker.Visibility = Visibility.Collapsed;
        }

        #endregion

        private void _OnTextboxTouch(object sender, RoutedEventArgs e) {
            ServiceContainer.Current.GetService<ITouchKeyboardProvider>().ShowTouchKeyboard();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            // Escape stops photic stimulation first. The key still continues through the
            // forwarding and base routing below.
            if (e.Key == Key.Escape) {
                this._StopPhotic();
            }

            RoutineReviewDisplayViewModel reviewDisplay = ServiceContainer.Current.GetService<IReviewDisplay>() as RoutineReviewDisplayViewModel;
            if (reviewDisplay != null) {
                // The null-conditional chain treats any missing link as "not playing", so keys
                // reach the review display only while playback runs.
                if (reviewDisplay.State?.PlayerManager?.IsPlaying == true) {
                    reviewDisplay.OnKeyDown(e.Key, Key.None, true);
                }
            }

            // Always reached, so normal key routing happens whether or not the key was forwarded.
            base.OnPreviewKeyDown(e);
        }

        private void _StopPhotic() {
            try {
                // Each link can be null, for example before Loaded has set DataContext; in that
                // case nothing is stopped. Exceptions are logged and swallowed so key handling
                // goes on.
                PhoticViewModel photicViewModel = (this.DataContext as MainViewModel)?.OperatorViewModel?.FENVEZAViewModel?.RightToolbarViewModel?.PhoticViewModel;
                if (photicViewModel != null) {
                    photicViewModel.ExecuteStopNowCommand();
                }
            } catch (Exception x) {
                _logger.Error(x);
            }
        }

        /// <summary>
        /// Keeps the model flag and the window state in step and expects a non-null model. For
        /// example, if IsFullScreen is true, ExitFullScreenCommand runs and the window returns to
        /// Normal.
        /// </summary>
        private void _ToggleFullScreen(MainViewModel model) {
            if (model.IsFullScreen) {
                model.ExitFullScreenCommand.Execute(null);
                this.WindowState = WindowState.Normal;
            } else {
                model.EnterFullScreenCommand.Execute(null);
                this.WindowState = WindowState.Maximized;
            }
        }


        #region Event Handlers

        private void _MainWindowLoaded(object sender, RoutedEventArgs e) {
            _logger.Debug("_MainWindowLoaded");
            try {
                // Registered first, before any step that can fail.
                ServiceContainer.Current.AddService<IDpiScaleProvider>(new ralvaTra.Signum.ViewModels.DpiScaleProvider(this));

                if (_isCM) {
                    ServiceContainer.Current.AddService<IMessageBoxService>(new AcquireTeamMonitorMessageBoxService());
                    PART_Loading.Visibility = Visibility.Collapsed;    // Otherwise it covers the TM window
                }
                else {
                    // Outside "/cm" mode the window is made maximized and borderless before the
                    // model is built.
                    this.WindowState = WindowState.Maximized;
                    this.WindowStyle = WindowStyle.None;
                }
                _logger.Debug("Creating RoutineMainViewModel");
                // The resolved PatientStateManager must be the proxy type. Any other type throws
                // here, which the general catch below turns into an exit.
                MainViewModel main = new RoutineMainViewModel(
                    UnityResolver.UnityContainer.Resolve<IPatientData>(),
                    (AcquirePatientStateManagerProxy)UnityResolver.UnityContainer.Resolve<PatientStateManager>());
                ServiceContainer.Current.AddService<IErrorHandler>(main);
                // Replaces the error handler given to the base constructor, so errors from here on
                // go to the model.
                base.SetErrorHandler(main);

                // Later Unity resolutions of this type get this same instance.
                UnityResolver.UnityContainer.RegisterInstance(main);

                ILaunchService launchService = new ApplicationLauncher(main.DataSource, (PatientStateManager)main.PatientState);
                ServiceContainer.Current.AddService<ILaunchService>(launchService);

                this.DataContext = main;

                // Skipped in "/cm" mode. Otherwise, if the model is not yet full screen, the
                // toggle enters full screen and maximizes the window.
                if (!main.IsFullScreen && !_isCM) {
                    this._ToggleFullScreen(main);
                }

                _logger.Debug("Calling  main.MainWindowLoaded(");
                // Runs after DataContext is set, so bindings exist when the model starts.
                main.MainWindowLoaded();

                // The loading overlay is cleared only after the model has started without an
                // exception.
                PART_Loading.Visibility = Visibility.Collapsed;


                _logger.Debug("_CreateStartupShortcut");
                // Puts a shortcut to this assembly's location into the current user's Startup
                // folder.
                this._CreateStartupShortcut();
            }
            catch (ConfigSettingsNotFoundException x) {
                // A missing configuration database gets its own message, then the process ends
                // with code -1.
                _logger.Error(x);
                (new MessageBoxService()).ShowErrorMessage(Localization.Strings.ErrorString, "No Configuration Database was found on the system. Application will close.", null);
                Environment.Exit(-1);
            }
            catch (Exception x) {
                _logger.Error(x);
                // In "/cm" mode no message is shown. Otherwise the exception message is compared
                // with the remote-control fault code to pick the text. Every branch exits with -1.
                if (_isCM) {
                    // silent close
                    Environment.Exit(-1);
                }
                else {
                    if (x.Message.Equals(FaultCodes.ExamRemoteControlNotAvailable)) {
                        (new MessageBoxService()).ShowErrorMessage(StringLoader.LoadString("Remote Control"), Localization.Strings.FailedConnectionRemoteProxyString, null);
                        Environment.Exit(-1);
                    }
                    else {
                        (new MessageBoxService()).ShowErrorMessage(Localization.Strings.ErrorString, x.Message, null);
                        Environment.Exit(-1);
                    }
                }
            }
        }


        private void _MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            MainViewModel main = (MainViewModel)this.DataContext;
            // With no model, for example when Loaded failed early, the window closes without
            // asking.
            if (main == null)
                return;

            try {
                using (new WaitCursor(false)) {
                    // The model can veto the close by returning false from Exit().
                    if (!main.Exit())
                        e.Cancel = true;
                }
            }
            catch (Exception x) {
                // After an exception Cancel is still false, so the window closes once the message
                // is dismissed.
                MessageBox.Show(x.ToString());
            }
        }

        private void _OnMaximizeWindowCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void _OnMaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs e) {
            // Before Loaded, DataContext is not a MainViewModel, so the toggle receives null.
            this._ToggleFullScreen(this.DataContext as MainViewModel);
        }

        private void _OnMinimizeWindowCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void _OnMinmizeWindowExecuted(object sender, ExecutedRoutedEventArgs e) {
            SystemCommands.MinimizeWindow(this);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e) {
            try {
                MainViewModel main = this.DataContext as MainViewModel;
                // Wheel input is forwarded only when a review display exists. Without one, the
                // base handler is not called either.
                if (main != null && main.State != null && main.State.ReviewDisplay != null) {
                    ((IDisplayBase)(main.State.ReviewDisplay)).OnMouseWheel(e);
                    base.OnMouseWheel(e);
                }
            }
            catch (Exception ex) {
                MainViewModel main = this.DataContext as MainViewModel;
                if (main != null) {
                    // Errors go to the model's Error property instead of being thrown out of the
                    // input handler.
                    main.Error = ex;
                }
            }
        }

        private void _SizeChanged(object sender, SizeChangedEventArgs e) {
            try {
                // Ignored before load, so the settings from the constructor and the Loaded handler
                // stand.
                if (this.IsLoaded == false)
                    return;

                // Maximized means borderless and any other state gets a single border. After load
                // this also applies to the minimized "/cm" window.
                if (this.WindowState == WindowState.Maximized && this.WindowStyle != System.Windows.WindowStyle.None) {
                    this.WindowStyle = WindowStyle.None;
                }

                if (this.WindowState != WindowState.Maximized && this.WindowStyle != System.Windows.WindowStyle.SingleBorderWindow) {
                    this.WindowStyle = WindowStyle.SingleBorderWindow;
                }
            }
            catch (Exception x) {
                _logger.Error(x);
            }
        }

        #endregion

        #region Helper functions

        private void _CreateStartupShortcut() {
            StartupHelper helper = new StartupHelper();
            String startPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            helper.CreateAcquireShortcut(startPath, Assembly.GetExecutingAssembly().Location);
        }

        #endregion

        #region Team Monitor

        /// <summary>
        /// Called from the constructor after InitializeComponent, so the window is first shown
        /// already minimized.
        /// </summary>
        private void _AdjustVisualStyle() {
            if (_isCM) {
                // Hide taskbar when in TeamMonitor mode
                this.ShowInTaskbar = false;
                this.WindowState = WindowState.Minimized;
                this.WindowStyle = WindowStyle.None;
            }
        }

        #endregion
    }
}
