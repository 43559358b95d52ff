/*
 * Starts the acquire application. It sets the UI language to the current culture, refuses to run a
 * second copy, and reads the command-line switches. It then registers the patient data source, the
 * patient state proxy, helper services and the routine view model factory before base startup
 * runs. Configuration and other startup failures are logged, shown in an error box, and end the
 * process with exit code -1.
 */
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Acquire.ViewModels.Routine;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Controls.ViewModelServices;
using ralvaTra.Signum.Data;
using log4net;
using log4net.Config;
using Microsoft.Practices.Unity;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Diagnostics;

using Toolbox.Utils.ViewModelServices;

namespace ralvaTra.Acquire.Routine
{
    public partial class App
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(App));

        public App()
        {
            // Overriding the default Language metadata makes bindings format numbers and dates
            // with the current culture instead of the WPF default. It is done in the constructor
            // so that it comes before any element is created.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(
                CultureInfo.CurrentCulture.IetfLanguageTag)));       
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            _logger.Info("Starting Acquire");

            // The running process counts itself among the processes with its name, so a count
            // above 1 means another copy exists. In that case the process exits after a two-second
            // pause, before anything is registered.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                _logger.Info("Acquire application already running");

                MessageBox.Show("Acquire application is already running.");

                Thread.Sleep(2000);

                Environment.Exit(-1);
            }

            try
            {
                // With explicit shutdown, closing windows does not end the application, so the
                // failure paths here and in MainWindow call Environment.Exit.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                var args = e.Args;
                // Switches are matched by prefix regardless of case, and the two prefix characters
                // are dropped, so /Mscanner01 yields host "scanner01". A missing switch gives
                // null. Two matching switches make SingleOrDefault throw, and the general catch
                // then reports the error and exits.
                var host = args.Where(a => a.ToLower().StartsWith("/m")).Select(a => a.Substring(2)).SingleOrDefault();

                Guid accessCode;
                // The TryParse result is ignored, so a missing or unparsable /a or /r value leaves
                // the Guid at its default.
                Guid.TryParse(args.Where(a => a.ToLower().StartsWith("/a")).Select(a => a.Substring(2)).SingleOrDefault(), out accessCode);

                Guid autoStartExamId;
                Guid.TryParse(args.Where(a => a.ToLower().StartsWith("/r")).Select(a => a.Substring(2)).SingleOrDefault(), out autoStartExamId);

                ServiceContainer.Current.AddService<IRunProcessService>(new RunProcessService());
                ServiceContainer.Current.AddService<IFileDialogService>(new FileDialogService());

                var patientData = new PatientDataSource();
                // The same PatientDataSource instance is registered here and handed to the proxy.
                // MainWindow resolves both and casts the PatientStateManager back to
                // AcquirePatientStateManagerProxy, so the registered type must stay that proxy.
                UnityResolver.UnityContainer.RegisterInstance<IPatientData>(patientData);
                var patientState = new AcquirePatientStateManagerProxy(patientData) { AutoStartExamId = autoStartExamId, AcquireRemoteEndpoint = host, AcquireAccessCode = accessCode };
                UnityResolver.UnityContainer.RegisterInstance<PatientStateManager>(patientState);         

                // Class handlers fire for every TextBox and PasswordBox in the application, not
                // only those in one window.
                EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));
                EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));
                
                UnityResolver.UnityContainer.RegisterInstance<ViewModelFactory>(new RoutineViewModelFactory());

                base.OnStartup(e);
            }
            catch (ConfigSettingsNotFoundException cfgEx)
            {
                _logger.Error(cfgEx);
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), "No Configuration Database was found on the system. Application will close.");
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), "No Configuration Database was found on the system. Application will close.");
                Environment.Exit(-1);
            }
            catch (Exception ee)
            {
                _logger.Error(ee);
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), ee.Message);
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), ee.Message);
                Environment.Exit(-1);
            }
        }

        private void _TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // PasswordBox does not derive from TextBox, so each type is tested and handled
            // separately.
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
                return;
            }

            if (sender is PasswordBox)
            {
                (sender as PasswordBox).SelectAll();
                return;
            }
        }
    }
}
