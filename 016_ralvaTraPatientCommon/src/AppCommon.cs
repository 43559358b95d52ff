/*
 * Boots a WPF application that reads from a patient data source. The constructor fixes the UI
 * language. OnStartup installs global handlers, starts the patient client, then builds one
 * PatientDataSource and one PatientStateManager and passes them to the view models and services it
 * registers in both the Unity container and ServiceContainer. The state manager doubles as the
 * error handler, and its connection opens only at the end. OnExit looks the same state manager up
 * in Unity and disconnects it, and subclasses can swap parts through the protected virtual
 * factories.
 */
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Controls.ViewModelServices;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using Unity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Toolbox.Utils;
using Toolbox.Utils.Interactivity;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ViewModelServices;
using log4net;
using ralvaTra.Patient.ViewModels.Logics;

namespace ralvaTra.Patient.Common
{
    /// <summary>
    /// Common startup for LinkApp. Reading from Patient DB
    /// </summary>
    public class AppCommon : Application
    {
        static ILog _logger = LogManager.GetLogger(typeof(AppCommon));

        /// <summary>
        /// Set the UI language
        /// </summary>
        public AppCommon()
        {
            // WPF elements default to en-US for Language whatever the thread culture is, so this
            // override makes bindings format numbers and dates by the current culture. The
            // override is allowed once per type in an AppDomain.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            ApplicationLanguages.ApplySelectedLanguage();
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Faulted tasks whose exceptions were never read arrive here; each inner exception is
            // logged and the whole is marked observed so the runtime does not escalate it.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args) =>
            {
                foreach (Exception oEx in args.Exception.InnerExceptions)
                {
                    _logger.Error("Some async operation has failed and was unobserved", oEx);
                }
                args.SetObserved();
            };

            SystemFontSettings settings = new SystemFontSettings();
            this.Resources["DefaultFontFamily2"] = settings.SelectedFontFamily;
            // Class handlers cover every TextBox, including derived types, and every PasswordBox;
            // PasswordBox needs its own registration because it is not a TextBox.
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.TextBox), TextBox.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.PasswordBox), PasswordBox.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));
            // With the default launcher, a failure here is shown and logged inside
            // PatientClientLauncher and startup continues.
            _LaunchPatientClient();
            var source = new PatientDataSource();
            UnityResolver.UnityContainer.RegisterInstance<IPatientData>(source);

            //UI Stuff

            ServiceContainer.Current.AddService<IMessageBoxService>(new MessageBoxService());

            // One instance is the error handler in ServiceContainer, in Unity and on the data
            // source, so all three paths report to the same object.
            PatientStateManager state = _CreatePatientStateManager(source);
            ServiceContainer.Current.AddService<IErrorHandler>(state);
            source.ErrorHandler = state;

            ILaunchService launchService = _CreateLaunchService(source, state);
            ServiceContainer.Current.AddService(launchService);
            UnityResolver.UnityContainer.RegisterInstance<PatientStateManager>(state);
            UnityResolver.UnityContainer.RegisterInstance<IErrorHandler>(state);
            var taskProgress = new TaskProgressViewModel2(source, state);

            var mainViewModel = new MainViewModel(source, state);
            UnityResolver.UnityContainer.RegisterInstance<MainViewModel>(mainViewModel);

            ServiceContainer.Current.AddService<IPagingService>(mainViewModel);
            ServiceContainer.Current.AddService<IFileDialogService>(new FileDialogService());
            ServiceContainer.Current.AddService<IReportViewService>(new ReportViewService());
            ServiceContainer.Current.AddService<IRunProcessService>(new RunProcessService());
            ServiceContainer.Current.AddService<ITasksService>(taskProgress);

            // Services are registered before base.OnStartup raises the Startup event, so startup
            // code can already find them. FindResource throws if the key is missing, and the cast
            // throws if the resource is not a SolidColorBrush.
            base.OnStartup(e);
            object mainTemplateColorAsObject = this.FindResource(Brushes.MainTemplateColorBrushKey);
            state.MainTemplateColor = ((System.Windows.Media.SolidColorBrush)mainTemplateColorAsObject).Color;
            state.InitializeConnection();
        }

        /// <summary>
        /// Create ILaunchService
        /// </summary>
        /// <param name="source"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        protected virtual ILaunchService _CreateLaunchService(IPatientData source, PatientStateManager state)
        {
            return new ViewModels.Services.ApplicationLauncher(source, state);
        }

        /// <summary>
        /// Create instnace of PatientStateManager
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        protected virtual PatientStateManager _CreatePatientStateManager(IPatientData source)
        {
            return new PatientStateManager(source);
        }

        protected virtual void _LaunchPatientClient()
        {
            PatientClientLauncher.LaunchPatientClient();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // The catch logs and shows any failure while disconnecting, so base.OnExit still
                // runs.
                var state = Unity.UnityContainerExtensions.Resolve(UnityResolver.UnityContainer, typeof(PatientStateManager)) as PatientStateManager;
                if (state != null)
                {
                    state.Disconnect();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                MessageBox.Show(ex.Message, "Error");
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Selecting the whole content on focus lets typing replace it; any other sender is
        /// ignored.
        /// </summary>
        private void _TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            if (textBox != null)
                textBox.SelectAll();
            else
            {
                var passwordBox = sender as System.Windows.Controls.PasswordBox;
                if (passwordBox != null)
                    passwordBox.SelectAll();
            }

        }

    }
}
