/*
 * Starts the WPF application: Main keeps the display awake, shows a branded splash screen and runs
 * the App, whose OnStartup configures logging, refuses to start when another copy is already
 * running, parses the /m, /a and /r command-line switches, and registers the patient data source,
 * state manager and MainViewModel in the Unity container and service container before the base
 * startup runs. Any failure during startup logs the error, shows a message box and ends the
 * process with exit code -1.
 */
using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using ralvaTra.Acquire.ViewModels;
using MainViewModel = ralvaTra.Acquire.ViewModels.MainViewModel;
using ralvaTra.Branding;
using ralvaTra.Localization;
using ralvaTra.Monitoring.Domain.RC;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using log4net;
using Unity;
using Unity.Lifetime;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ViewModelServices;

namespace ralvaTra.Acquire {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        private static readonly ILog _logger = LogManager.GetLogger(typeof (App));

        [DllImport("User32.dll")]
        private static extern bool SetDisplayAutoRotationPreferences(int value);

        public App() {
            // The flags are ORed in, so protocols already enabled stay enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            // Without this override WPF elements format bindings with en-US; the override makes
            // them use the current culture's IETF tag.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof (FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            ApplicationLanguages.ApplySelectedLanguage();
        }
        [STAThread]
        public static void Main() {
            // A failure to keep the display awake is only logged; startup carries on.
            try {
                SetExecutionState.KeepDisplayAwake();
            }
            catch (Exception ex) {
                _logger.Error("Unable to set Thread Execution State", ex);
            }
            // The image name is built from the brand's short name, so a short name of "X" loads
            // "SplashScreenX.png"; Show(true) closes the splash automatically once the application
            // has started.
            SplashScreen spl = new SplashScreen(string.Format("SplashScreen{0}.png", BrandHelper.GetBrand().GetShortBrandName()));
            spl.Show(true);
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
        protected override void OnStartup(StartupEventArgs e) {
            _logger.Debug("Configuring log4net");
            log4net.Config.XmlConfigurator.Configure();
            _logger.Info("Starting Acquire (" + Tools.GetThisProcessNameAndVersion() + ")");
            _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol);

            try {
                // The auto-rotation call is only attempted on OS version 6.2 or later; a false
                // return is logged as a warning and startup continues.
                if (Environment.OSVersion.Version >= new Version(6, 2) && !SetDisplayAutoRotationPreferences(1))
                {
                    _logger.Warn("Failed to disable display auto rotation");
                }

                DispatcherUnhandledException += App_DispatcherUnhandledException;
                // With this mode, closing the last window does not end the process; shutdown has
                // to be requested explicitly.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                //Handle command line arguments, such as Acquire endpoint
                var arguments = e.Args;
                // The switch match ignores case and the two-character prefix is cut off, so
                // "/Mhost" yields "host"; if two arguments match, SingleOrDefault throws and the
                // generic catch below ends the process.
                var remoteEndpoint = arguments.Where(a => a.ToLower().StartsWith("/m")).Select(a => a.Substring(2)).SingleOrDefault();
                var processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                var legacyRunning = Process.GetProcessesByName("Fenmerio.Acquire.Pro");
                // More than one process with this name is accepted only when a remote endpoint was
                // given; the other named process blocks startup in every case.
                if ((processes.Length > 1 && string.IsNullOrEmpty(remoteEndpoint)) || legacyRunning.Length > 0) {
                    _logger.Info(Strings.AcquireAlreadyRunningString);
                    MessageBox.Show(Strings.AcquireAlreadyRunningString);
                    // The pause before Environment.Exit gives the logger time to write the
                    // message.
                    Thread.Sleep(2000);
                    Environment.Exit(-1);
                }

                _logger.Debug("Registering Unity Instances");

                var accessCodeArgument = arguments.Where(a => a.ToLower().StartsWith("/a")).Select(a => a.Substring(2)).SingleOrDefault();
                var autoStartExamArgument = arguments.Where(a => a.ToLower().StartsWith("/r")).Select(a => a.Substring(2)).SingleOrDefault();
                Guid examAccessCode;
                // When the switch is missing or is not a valid GUID, TryParse leaves the value as
                // Guid.Empty.
                Guid.TryParse(accessCodeArgument, out examAccessCode);
                Guid autoStartExamId;
                Guid.TryParse(autoStartExamArgument, out autoStartExamId);
                var patientDataSource = new PatientDataSource();
                UnityResolver.UnityContainer.RegisterInstance<IPatientData>(patientDataSource);
                UnityResolver.UnityContainer.RegisterInstance<IRemoteControlReceiveBus>(new DummyRemoteControlReceiveBus(), new ContainerControlledLifetimeManager());
                UnityResolver.UnityContainer.RegisterInstance<IRemoteControlGetBus>(new DummyRemoteControlGetBus(), new ContainerControlledLifetimeManager());
                var patientStateManager = new AcquirePatientStateManagerProxy(patientDataSource);
                UnityResolver.UnityContainer.RegisterInstance<PatientStateManager>(patientStateManager);
                patientStateManager.AcquireRemoteEndpoint = remoteEndpoint;
                patientStateManager.AcquireAccessCode = examAccessCode;
                patientStateManager.AutoStartExamId = autoStartExamId;

                _logger.Debug("Creating MainViewModel");

                var mainModel = new MainViewModel(patientDataSource, patientStateManager);

                _logger.Debug("Registering MainViewModel");

                // MainWindow's constructor reads this IErrorHandler and resolves MainViewModel
                // from Unity, so both must be registered before the window is built.
                ServiceContainer.Current.AddService<IErrorHandler>(mainModel);
                UnityResolver.UnityContainer.RegisterInstance(mainModel);
                UnityResolver.UnityContainer.RegisterInstance(new ViewModelFactory());
                _logger.Debug("Calling base.OnStartup");

                base.OnStartup(e);

                _logger.Debug("Finished OnStartup");
            }
            catch (ConfigSettingsNotFoundException ex) {
                _logger.Error(ex);
                new MessageBoxService().ShowErrorMessage(Strings.ErrorString, "No Configuration Database was found on the system. Application will close.");
                Thread.Sleep(1000);
                Environment.Exit(-1);
            }
            catch (Exception ex) {
                _logger.Error(ex);
                new MessageBoxService().ShowErrorMessage(Strings.ErrorString, ex.Message);
                Thread.Sleep(1000);
                Environment.Exit(-1);
            }
        }
        /// <summary>
        /// Handled is left false, so after the message box the exception still goes on as
        /// unhandled.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            // Show unhandled exceptions to user
            MessageBox.Show(e.Exception.ToString(), "Uncaught Exception", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
