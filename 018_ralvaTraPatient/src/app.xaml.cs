/*
 * Starts the WPF application: the constructor adds newer TLS versions to the allowed protocols,
 * Main shows a brand-specific splash screen before creating and running the app, and OnStartup
 * configures log4net, logs the process name, version and protocols, and then registers a
 * LicenseViewModel2 instance as the LicenseViewModelBase in the Unity container.
 */
namespace ralvaTra.Patient
{
    using System;
    using System.Net;
    using System.Windows;

    using log4net;
    using log4net.Config;

    using Unity;

    using ralvaTra.Branding;
    using ralvaTra.Patient.Common;
    using ralvaTra.Patient.ViewModels;
    using ralvaTra.Patient.ViewModels.Admin;

    using Toolbox.Utils;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : AppCommon
    {
        private static ILog _logger = LogManager.GetLogger(typeof(App));

        #region Constructor
        public App()
        {
            // OR-ing keeps any protocols already allowed and adds TLS 1.1, 1.2 and 1.3.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        }
        #endregion

        #region Entry point and OnStartup
        [STAThread]
        public static void Main()
        {
            // A short brand name "X" gives the file name "SplashScreenX.png".
            string splashScreenName = string.Format("SplashScreen{0}.png", BrandHelper.GetBrand().GetShortBrandName());
            var splashScreen = new SplashScreen(splashScreenName);

            // Passing true makes WPF close the splash screen automatically once the application
            // has loaded.
            splashScreen.Show(true);

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Configured first so the startup log lines below use the log4net configuration.
            XmlConfigurator.Configure();
            string appname = Tools.GetThisProcessNameAndVersion();

            _logger.Info("Starting Patient (" + appname + ")");
            _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol);
            base.OnStartup(e);
            // Registered after base startup, so later resolutions of LicenseViewModelBase get this
            // one instance.
            UnityResolver.UnityContainer.RegisterInstance<LicenseViewModelBase>(UnityResolver.UnityContainer.Resolve<LicenseViewModel2>());
        }
        #endregion
    }
}
