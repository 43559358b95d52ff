/*
 * Starts the WPF acquisition application and wires up its services. Main reads the command line,
 * sends the rolling log to an exam-specific file when started with /cm, shows a branded splash
 * screen otherwise, and then builds and runs the App. OnStartup parses the remaining switches (/m,
 * /x, /a, /r, /cm) and exits if a conflicting process is already running. It then picks WCF or
 * dummy remote-control buses and registers them, along with the patient data, patient state and
 * view model factory, before base startup runs. The static _isCM flag decides whether a failure
 * exits silently or shows a message box.
 */
using ralvaTra.Acquire.Controls;
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Acquire.ViewModels.Routine;
using ralvaTra.Branding;
using ralvaTra.Localization;
using ralvaTra.Monitoring.Domain.RC;
using ralvaTra.Patient.Controls.ViewModelServices;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using log4net;
using log4net.Appender;
using log4net.Config;
using Unity;
using Unity.Lifetime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ViewModelServices;
using FileDialogService = Toolbox.Utils.ViewModelServices.FileDialogService;
using MessageBoxService = Toolbox.Utils.ViewModelServices.MessageBoxService;

namespace ralvaTra.Acquire.Routine
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(App));
        
        /// <summary>
        /// Set in Main before SetExamSpecificLogFilename and OnStartup run, because both branch on
        /// it.
        /// </summary>
        private static bool _isCM;

        public App()
        {
            // OverrideMetadata throws if called again for the same type, so App must be
            // constructed only once per process. After this call, bindings format numbers and
            // dates in the current culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(
            XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            ApplicationLanguages.ApplySelectedLanguage();

            // The |= keeps any protocols that were already enabled and adds the listed ones.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13; // Allow Tls1.1 to Tls1.3
        }

        /// <summary>
        /// WPF windows and the dispatcher require a single-threaded apartment on the entry thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Logging is configured before anything else so that later startup failures reach the
            // log.
            XmlConfigurator.Configure();

            try
            {
                SetExecutionState.KeepDisplayAwake();
                
                string[] args = Environment.GetCommandLineArgs();
                // GetCommandLineArgs also contains the executable path, but that entry does not
                // start with "/cm". A switch such as "/CM" followed by a Guid matches because the
                // comparison ignores case.
                _isCM = args.Any(x => x.StartsWith("/cm", StringComparison.OrdinalIgnoreCase));

                // Must follow the _isCM assignment, because the log file is redirected only in CM
                // mode.
                SetExamSpecificLogFilename();

                _logger.Debug("Command Line arguments: " + string.Join(" ", args));
                
                if (!_isCM)
                {
                    string brandFilename = string.Format("SplashScreen{0}.png", BrandHelper.GetBrand().GetShortBrandName());
                    var splashScreen = new SplashScreen(brandFilename);
                    splashScreen.Show(autoClose: true);
                }

                _logger.Debug("Creating App");
                App app = new App();
                _logger.Debug("app.InitializeComponent()");
                app.InitializeComponent();
                _logger.Debug("app.Run()");
                // Run starts the message loop and raises Startup, which reaches OnStartup below.
                app.Run();
            }
            catch (Exception exception)
            {
                // A startup exception is only logged. Main then returns and the process ends.
                _logger.Error(exception);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _logger.Info("Starting Acquire (" + Tools.GetThisProcessNameAndVersion() + ")");
            _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol);

            try
            {

                // The handler is subscribed first, so exceptions raised later on the dispatcher
                // are logged.
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                ShutdownMode = ShutdownMode.OnMainWindowClose;

                string[] args = e.Args;
                // Each switch value is the text after its two-character prefix, so "/mhost:9000"
                // gives "host:9000". SingleOrDefault throws when a switch is repeated; the generic
                // catch below handles that and exits.
                string remoteEndpoint = args.Where(a => a.ToLower().StartsWith("/m")).Select(a => a.Substring(2)).SingleOrDefault();
                string remoteAcquireServiceHost = args.Where(a => a.ToLower().StartsWith("/x")).Select(a => a.Substring(2)).SingleOrDefault();
                if (!string.IsNullOrEmpty(remoteAcquireServiceHost))
                {
                    _logger.Info("Remote Acquire Host: " + remoteAcquireServiceHost);
                }

                // The list includes the current process, so Length > 1 means a second instance.
                // That is tolerated only when a remote endpoint was passed.
                Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                var acquireProcesses = Process.GetProcessesByName("Fenmerio.Acquire").ToList();
                // Processes whose name contains "TransferProgress" are dropped. Any process left
                // in the list blocks startup even when a remote endpoint is given.
                foreach (var p in acquireProcesses.Where(x => x.ProcessName.Contains("TransferProgress")).ToList())
                {
                    acquireProcesses.Remove(p);
                }
                if ((processes.Length > 1 && string.IsNullOrEmpty(remoteEndpoint)) || acquireProcesses.Count > 0)
                {
                    _logger.Info(Strings.AcquireAlreadyRunningString);
                    MessageBox.Show(Strings.AcquireAlreadyRunningString);
                    // The pause follows the modal message box, and the process then exits with
                    // code -1.
                    Thread.Sleep(2000);
                    Environment.Exit(-1);
                }

                Guid accessCode = Guid.Empty;
                // TryParse leaves Guid.Empty when the switch is absent (null input) or unparsable,
                // so a bad value is ignored silently.
                Guid.TryParse(args.Where(a => a.ToLower().StartsWith("/a")).Select(a => a.Substring(2)).SingleOrDefault(), out accessCode);

                Guid autoStartExamId = Guid.Empty;
                Guid.TryParse(args.Where(a => a.ToLower().StartsWith("/r")).Select(a => a.Substring(2)).SingleOrDefault(), out autoStartExamId);

                Guid cmId = Guid.Empty;

                if (_isCM)
                {
                    // Uses a three-character prefix, so "/cm" followed by a Guid yields that Guid.
                    Guid.TryParse(args.Where(a => a.ToLower().StartsWith("/cm")).Select(a => a.Substring(3)).SingleOrDefault(), out cmId);
                }

                IRemoteControlReceiveBus receiveBus;
                IRemoteControlGetBus getBus;

                if (_isCM)
                {
                    receiveBus = new WcfRemoteControlReceiveBus(cmId);
                    getBus = new WcfRemoteControlGetBus(cmId);
                }
                else
                {
                    receiveBus = new DummyRemoteControlReceiveBus();
                    getBus = new DummyRemoteControlGetBus();
                }

                // The call is made on whichever bus pair was chosen above, dummy or WCF.
                var cmProc = getBus.GetCMProcessId();

                // ContainerControlledLifetimeManager makes the container hand out this one
                // instance for every later resolve.
                UnityResolver.UnityContainer.RegisterInstance<IRemoteControlReceiveBus>(receiveBus, new ContainerControlledLifetimeManager());
                UnityResolver.UnityContainer.RegisterInstance<IRemoteControlGetBus>(getBus, new ContainerControlledLifetimeManager());
                _logger.Info("Registrering Unity Instances");

                ServiceContainer.Current.AddService<IRunProcessService>(new RunProcessService());
                ServiceContainer.Current.AddService<IFileDialogService>(new FileDialogService());

                IPatientData dataSource = new PatientDataSource();
                UnityResolver.UnityContainer.RegisterInstance<IPatientData>(dataSource);
                // The proxy receives the parsed switches. Absent switches arrive as Guid.Empty or
                // null strings.
                var patientState = new AcquirePatientStateManagerProxy(dataSource) { AutoStartExamId = autoStartExamId, AcquireRemoteEndpoint = remoteEndpoint, AcquireAccessCode = accessCode, RemoteAcquireServiceHost = remoteAcquireServiceHost };
                UnityResolver.UnityContainer.RegisterInstance<PatientStateManager>(patientState);

                // Class handlers apply to every TextBox and PasswordBox in the application, not
                // just one window.
                EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));
                EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));

                // All registrations come before base.OnStartup, which raises the Startup event.
                UnityResolver.UnityContainer.RegisterInstance<ViewModelFactory>(new RoutineViewModelFactory());
                base.OnStartup(e);
                _logger.Debug("OnStartup Finished");

            }
            catch (ConfigSettingsNotFoundException confEx)
            {
                _logger.Error(confEx);
                // In CM mode the process exits here with -1, before any dialog is shown.
                SilentlyCloseIfCM();
                new MessageBoxService().ShowErrorMessage(Strings.ErrorString, "No Configuration Database was found on the system. Application will close.", null);
                Environment.Exit(-1);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                SilentlyCloseIfCM();
                new MessageBoxService().ShowErrorMessage(Strings.ErrorString, ex.Message, null);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Selecting all text on focus means the first keystroke replaces the existing content.
        /// </summary>
        private void _TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
            else if (sender is PasswordBox)
            {
                (sender as PasswordBox).SelectAll();
            }
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled stays false, so the exception still ends the application once the dialog
            // is closed.
            _logger.Error(e.Exception);
            SilentlyCloseIfCM();
            MessageBox.Show(e.Exception.ToString(), "Uncaught Exception", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private static void SetExamSpecificLogFilename()
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                if (_isCM)
                {
                    // Only the first RollingFileAppender is redirected; any others keep their
                    // files.
                    var rfAppender = LogManager.GetRepository().GetAppenders().OfType<RollingFileAppender>().FirstOrDefault();

                    if (rfAppender != null)
                    {
                        Guid examId;
                        string newExamId = args.Where(a => a.ToLower().StartsWith("/r")).Select(a => a.Substring(2)).SingleOrDefault();
                        if (Guid.TryParse(newExamId, out examId))
                        {
                            // Once we have the exam id set on the command line, log in a new file specific for that Examiantion
                            var oldFile = rfAppender.File;
                            var oldFilename = System.IO.Path.GetFileNameWithoutExtension(oldFile);
                            var oldPath = System.IO.Path.GetDirectoryName(oldFile);
                            var oldExtension= System.IO.Path.GetExtension(oldFile);
                            // For example, "logs\Acquire.log" with exam G becomes
                            // "logs\AcquireTM\Acquire.G.<ticks>.log". The ticks keep repeated runs
                            // for the same exam in separate files.
                            rfAppender.File = System.IO.Path.Combine(oldPath, "AcquireTM", $"{oldFilename}.{examId}.{DateTime.Now.Ticks}{oldExtension}");
                            // ActivateOptions makes the appender close the old file and open the
                            // new path.
                            rfAppender.ActivateOptions();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure, logging continues in the original file and startup proceeds.
                _logger.Error(e);
            }
        }
        /// <summary>
        /// Called before any dialog, so a CM-launched run ends without waiting for user input.
        /// </summary>
        private void SilentlyCloseIfCM()
        {
            if (_isCM)
            {
                Environment.Exit(-1);
            }
        }
    }
}
