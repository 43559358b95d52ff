/*
 * Sets up the WPF application. The constructor adds TLS 1.1, 1.2 and 1.3 to the allowed protocols
 * before any web request runs. On startup it loads the log4net configuration, then logs the
 * process name, version and the resulting protocol set.
 */
using System.Net;
using System.Windows;

namespace ClientUpdate {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(App));

        public App()
        {
            // Support TLS 1.1, 1.2 and 1.3
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Configuration is loaded before the first Info call so that those startup lines reach
            // the configured appenders.
            log4net.Config.XmlConfigurator.Configure();
            _logger.Info("Starting ClientUpdate (" + Toolbox.Utils.Tools.GetThisProcessNameAndVersion() + ")");
            _logger.Info("Allowed protocols for ServicePointManager.SecurityProtocol: " + ServicePointManager.SecurityProtocol.ToString());
            base.OnStartup(e);
        }
    }
}
