/*
 * Prepares the process for the acquisition UI and builds the shared objects its windows later
 * resolve. The constructor adds TLS 1.1 and 1.2 and sets WPF's default language to the current
 * culture. OnStartup then configures logging and turns off display auto-rotation. It stops
 * start-up when another copy runs without a moniker, and reads the /m, /a and /r arguments. It
 * then registers the patient data source, the state-manager proxy and the main view model in the
 * Unity container and service container. Any failure on that path is logged, shown, and ends the
 * process with exit code -1.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Net;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Threading;
using log4net;
using System.Runtime.InteropServices;
using System.Threading;
using Toolbox.Utils;
using Microsoft.Practices.Unity;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ViewModelServices;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Acquire.ViewModels;

namespace ralvaTra.Acquire
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static ILog _logger = LogManager.GetLogger(typeof(App));

        [DllImport("User32.dll", EntryPoint = "SetDisplayAutoRotationPreferences")]
        static extern bool SetDisplayAutoRotationPreferences(int value);

        public App()
        {
            // The |= keeps whatever protocols are already enabled and adds TLS 1.1 and 1.2;
            // OnStartup logs the resulting set.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Without this override WPF formats bound dates and numbers as en-US regardless of the
            // machine culture; OverrideMetadata may only run once per type per process.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                        System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            // Reads log4net settings from the application config, so it must come before the first
            // _logger call.
            log4net.Config.XmlConfigurator.Configure();

            _logger.Info("Starting Acquire (" + Tools.GetThisProcessNameAndVersion() + ")");
            _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol.ToString());

            try
            {
                // Disable display auto rotation
                if (Environment.OSVersion.Version >= new Version(6, 2) && !SetDisplayAutoRotationPreferences(1))
                {
                    _logger.Warn("Failed to disable display auto rotation");
                }

                this.DispatcherUnhandledException += App_DispatcherUnhandledException;

                // The application keeps running after its windows close until Shutdown is called
                // explicitly.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // Check Args for -moniker or /m
                var args = e.Args;
                // An argument such as "/MHost" yields "Host", because the prefix match ignores
                // case. Two /m arguments make SingleOrDefault throw, which the general catch turns
                // into an exit.
                var moniker = (from a in args.Where(a => a.ToLower().StartsWith("/m"))
                               select a.Substring(2)).SingleOrDefault();
                // The result includes this process, so a length above 1 means another copy is
                // already running.
                var processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                var processesInstant = Process.GetProcessesByName("iFENVEZA.Acquire.Pro");

                // A second copy may start only when it is given a moniker. Any running
                // iFENVEZA.Acquire.Pro blocks start-up either way.
                if ((processes.Length > 1 && String.IsNullOrEmpty(moniker)) || processesInstant.Length > 0)
                {
                    _logger.Info(StringLoader.LoadString("AcquireAlreadyRunningString"));
                    MessageBox.Show(StringLoader.LoadString("AcquireAlreadyRunningString"));
                    MessageBox.Show(StringLoader.LoadString("AcquireAlreadyRunningString"));
                    Thread.Sleep(2000);
                    Environment.Exit(-1);
                }

                Guid addr;
                // With no /a argument, or text that is not a GUID, TryParse leaves addr as
                // Guid.Empty.
                Guid.TryParse((from a in args.Where(a => a.ToLower().StartsWith("/a"))
                               select a.Substring(2)).SingleOrDefault(), out addr);

                Guid autoStartExamId;
                // As with addr, autoStartExamId stays Guid.Empty when /r is absent or malformed.
                Guid.TryParse((from a in args.Where(a => a.ToLower().StartsWith("/r"))
                               select a.Substring(2)).SingleOrDefault(), out autoStartExamId);



                IPatientData patientData = new PatientDataSource();

                // The variable's declared type IPatientData is the key used for the registration.
                UnityResolver.UnityContainer.RegisterInstance(patientData);

                var pstmp = new AcquirePatientStateManagerProxy(patientData);

                // Registered under the base PatientStateManager type, so code resolving that type
                // receives this proxy.
                UnityResolver.UnityContainer.RegisterInstance<ralvaTra.Patient.ViewModels.PatientStateManager>(pstmp);


                // These are set after registration on the same instance, so resolvers still see
                // the argument values.
                pstmp.AcquireRemoteEndpoint = moniker;
                pstmp.AcquireAccessCode = addr;
                pstmp.AutoStartExamId = autoStartExamId;

                // The view model shares the same data source and proxy that the container hands
                // out.
                var vm = new MainViewModel(patientData, pstmp);

                // Add MainWindow as ErrorHandler
                ServiceContainer.Current.AddService<IErrorHandler>(vm);

                // MainViewModel for injected construction
                UnityResolver.UnityContainer.RegisterInstance(vm);

                UnityResolver.UnityContainer.RegisterInstance(new ViewModelFactory());

                // Called only after every registration so anything the base startup creates finds
                // them in place.
                base.OnStartup(e);
            }
            catch (ConfigSettingsNotFoundException exc)
            {
                // A missing configuration database gets its own fixed message before the process
                // exits.
                _logger.Error(exc);

                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), "No Configuration Database was found on the system. Application will close.");
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), "No Configuration Database was found on the system. Application will close.");

                Thread.Sleep(1000);
                Environment.Exit(-1);
            }
            catch (Exception exc)
            {
                _logger.Error(exc);

                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), exc.Message);
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), exc.Message);

                Thread.Sleep(1000);
                Environment.Exit(-1);
            }
        }

        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so after the box is closed WPF still treats the exception
            // as unhandled.
            MessageBox.Show(e.Exception.ToString(), "Uncaught Exception", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        
    }
}
