/*
 * Abstract WPF startup for reader applications. The constructor widens the allowed TLS versions
 * and fixes the UI language. OnStartup installs global handlers, starts the patient client, has
 * the subclass create the data source, state proxy and reader view model, and registers them with
 * Unity and ServiceContainer. It then opens the connection and reads command-line switches into
 * static properties. Subclasses supply these objects through the two abstract ref-parameter
 * methods, called in that order, and can build a configuration string with _SetupConfigConnection;
 * OnExit disconnects the proxy.
 */
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Controls.ViewModelServices;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using log4net;
using Unity;
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Toolbox.Utils;
using Toolbox.Utils.Interactivity;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ViewModelServices;

namespace ralvaTra.Patient.Common
{
    /// <summary>
    /// Common startup for LinkApp. Reading from Patient DB
    /// </summary>
    public abstract class ReaderAppCommon : Application
    {
        static ILog _logger = LogManager.GetLogger(typeof(ReaderAppCommon));

        /// <summary>
        /// Stays Guid.Empty unless a parsable /EXAMID= argument is given at startup.
        /// </summary>
        public static Guid DirectLaunchExamId { get; protected set; }
        /// <summary>
        /// Starts as a default instance; OnStartup sets flags on it from command-line switches.
        /// </summary>
        public static ReaderParameters ReaderParams { get; set; } = new ReaderParameters();

        /// <summary>
        /// Allow secure protocols and set the UI language
        /// </summary>
        public ReaderAppCommon()
        {
            // The |= adds TLS 1.1, 1.2 and 1.3 to whatever protocols are already enabled rather
            // than replacing them.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            ApplicationLanguages.ApplySelectedLanguage();
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs arg) =>
            {
                foreach (Exception oEx in arg.Exception.InnerExceptions)
                {
                    _logger.Error("Some async operation has failed and was unobserved", oEx);
                }
                arg.SetObserved();
            };

            SystemFontSettings settings = new SystemFontSettings();
            this.Resources["DefaultFontFamily2"] = settings.SelectedFontFamily;
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.TextBox), TextBox.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.PasswordBox), PasswordBox.GotFocusEvent, new RoutedEventHandler(_TextBoxGotFocus));
            _LaunchPatientClient();
            // The cast works because the proxy is usable as a PatientStateManager, just as its
            // registration under that type in _SetupServicesAndViewModels requires.
            PatientStateManager state = (PatientStateManager)_SetupServicesAndViewModels(e);
            base.OnStartup(e);
            object mainTemplateColorAsObject = this.FindResource(Brushes.MainTemplateColorBrushKey);
            state.MainTemplateColor = ((System.Windows.Media.SolidColorBrush)mainTemplateColorAsObject).Color;
            state.InitializeConnection();

            // This array also holds the executable path as its first item. /EXAMID= and
            // /MOVE_EXAM_TO_REVIEWED are matched case-sensitively, SELFCONTAINED ignoring case. If
            // a later /EXAMID= fails to parse, TryParse resets exId to Guid.Empty and no id is
            // stored.
            var args = Environment.GetCommandLineArgs();
            Guid exId = Guid.Empty;
            foreach (var a in args)
            {
                _logger.Debug("Command line arg: " + a);
                if (a.StartsWith("/EXAMID="))
                    Guid.TryParse(a.Replace("/EXAMID=", ""), out exId);
                if (a.StartsWith("/MOVE_EXAM_TO_REVIEWED"))
                    ReaderAppCommon.ReaderParams.IsMoveExamToReviewedWorkflowStateRequested = true;
                if (a.StartsWith("SELFCONTAINED",StringComparison.CurrentCultureIgnoreCase))
                {
                    ReaderAppCommon.ReaderParams.IsSelfContainedMode = true;
                }
            }
            if (exId != Guid.Empty)
            {
                DirectLaunchExamId = exId;
            }
        }

        protected virtual PatientStateManagerProxy _SetupServicesAndViewModels(System.Windows.StartupEventArgs e)
        {
            ServiceContainer.Current.AddService<IMessageBoxService>(new MessageBoxService());

            PatientDataSource source = null;
            PatientStateManagerProxy state = null;
            var isSpecial = false;
            // The subclass fills source, state and isSpecial through ref parameters; they go into
            // Unity before the reader view model is created, so the container already holds them
            // while it is built.
            _CreateSourceAndProxy(e, ref source, ref state, ref isSpecial);
            UnityResolver.UnityContainer.RegisterInstance<IPatientData>(source);
            UnityResolver.UnityContainer.RegisterInstance<PatientStateManager>(state);
            UnityResolver.UnityContainer.RegisterInstance<PatientStateManagerProxy>(state);

            ReaderViewModel model = null;
            // isSpecial, as set by _CreateSourceAndProxy, is passed on unchanged to the view-model
            // factory.
            _CreateReaderViewModel(e, state, isSpecial, ref model);

            ServiceContainer.Current.AddService<IErrorHandler>(state);
            UnityResolver.UnityContainer.RegisterInstance<IErrorHandler>(state);

            // The reader view model serves as the launch service.
            ServiceContainer.Current.AddService<ILaunchService>(model);
            UnityResolver.UnityContainer.RegisterInstance<ReaderViewModel>(model);

            var taskProgress = new TaskProgressViewModel2(source, state);
            ServiceContainer.Current.AddService<ITasksService>(taskProgress);

            ServiceContainer.Current.AddService<IFileDialogService>(new FileDialogService());
            ServiceContainer.Current.AddService<IReportViewService>(new ReportViewService());
            ServiceContainer.Current.AddService<IRunProcessService>(new RunProcessService());

            // e.Args excludes the executable path, so an empty array means no arguments were
            // given; only then is the exam list refreshed on startup.
            if (e.Args == null || e.Args.Length == 0)
            {
                ((ReviewExamListViewModel)model.ReviewExamListViewModel).SetRefreshExamListOnStartup(true);
            }

            return state;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // The proxy was registered under PatientStateManager, so resolving that type
                // yields it; failures are logged and shown so base.OnExit still runs.
                var state = Unity.UnityContainerExtensions.Resolve(UnityResolver.UnityContainer, typeof(PatientStateManager)) as PatientStateManagerProxy;
                if (state != null)
                {
                    ((PatientStateManager)state).Disconnect();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                MessageBox.Show(ex.Message, "Error");
            }
            base.OnExit(e);
        }

        protected abstract void _CreateReaderViewModel(StartupEventArgs e, PatientStateManagerProxy proxy, bool isSpecial, ref ReaderViewModel model);
        protected abstract void _CreateSourceAndProxy(StartupEventArgs e, ref PatientDataSource source, ref PatientStateManagerProxy proxy, ref bool isSpecial);

        protected virtual void _LaunchPatientClient()
        {
            PatientClientLauncher.LaunchPatientClient();
        }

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

        /// <summary>
        /// Builds a string of '|'-prefixed values, using only the first argument containing rsa=
        /// and the first containing acd=. Each is stripped of surrounding double quotes and its
        /// first four characters, which are the prefix when the argument starts with it. Example:
        /// rsa=abc and "acd=xyz" give |abc|xyz; with neither present the result is empty.
        /// </summary>
        protected static string _SetupConfigConnection(StartupEventArgs e)
        {
            var rsaArg = e.Args.FirstOrDefault(a => a.Contains(@"rsa="));
            var acdArg = e.Args.FirstOrDefault(a => a.Contains(@"acd="));

            var config = string.Empty;
            if (!string.IsNullOrEmpty(rsaArg))
                config += string.Format("|{0}", rsaArg.Trim('\"').Substring(4));
            if (!string.IsNullOrEmpty(acdArg))
                config += string.Format("|{0}", acdArg.Trim('\"').Substring(4));

            return config;
        }

    }
}
