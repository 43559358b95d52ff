/*
 * Chooses at startup between a standalone reader that opens a file named by the first command-line
 * argument and a service-connected data source, then builds the reader view model. The data source
 * and patient state proxy are linked so that the source reports errors to the proxy. The view
 * model is always a StandaloneReaderViewModel built after a standalone patient state manager is
 * registered in the Unity container. The resolved ReaderViewModel is disposed on exit.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using ralvaTra.Patient.App.Common;
using ralvaTra.Patient.Common;
using ralvaTra.Patient.Data;
using System.ServiceModel;
using System.ServiceModel.Description;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Connected;
using ralvaTra.Patient.Data.Connected;
using ralvaTra.Signum.ViewModels.Connected;
using ralvaTra.Signum.ViewModels;
using log4net.Config;
using Toolbox.Utils;
using ralvaTra.Signum.Standalone;
using ralvaTra.Patient.ViewModels;
using System.Windows.Interop;
using System.IO;
using log4net;
using ralvaTra.Patient.ViewModels.Connected;
using Microsoft.Practices.Unity;

namespace ralvaTra.Signum.Reader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ReaderAppCommon
    {
        public App()
        {
            _logger.Info("Starting Signum.Reader");
        }

        protected override void _CreateSourceAndProxy( StartupEventArgs e, ref PatientDataSource source,
                                                       ref PatientStateManagerProxy proxy,
                                                       ref bool isSpecial )
        {
            //check if file is given for open on start
            if ((e.Args != null) && (e.Args.Length != 0) && (e.Args.Length >= 1) && (File.Exists(e.Args[0])))
            {
                // A first argument naming an existing file switches to standalone mode, and a
                // fresh exam id is generated so that the main window starts a review when it
                // loads.
                isSpecial = true;
                source = new StandaloneDataSource();
                proxy = new StandalonePatientStateManager(source);
                source.ErrorHandler = proxy;
                DirectLaunchExamId = Guid.NewGuid();
            }
            else
            {
                //in service application the PatientState object isn't the same between main window dialogs and the ReviewActivity
                source = new PatientDataSource();
                proxy = new PatientStateManagerProxy(source);
                source.ErrorHandler = proxy;
                // Guid.Empty tells the main window not to start a review on load.
                DirectLaunchExamId = System.Guid.Empty;
            }
        }

        protected override void _CreateReaderViewModel(StartupEventArgs e, PatientStateManagerProxy proxy, bool isSpecial, 
            ref ReaderViewModel model)
        {
            // When startup chose the service-connected proxy, a separate standalone manager with
            // its own standalone data source is created here, so a standalone manager is always
            // registered below.
            StandalonePatientStateManager standaloneProxy = proxy as StandalonePatientStateManager;
            if (!(proxy is StandalonePatientStateManager))
                standaloneProxy = new StandalonePatientStateManager(new StandaloneDataSource());
            StandalonePatientStateManager StandaloneProxy = standaloneProxy;
            if (StandaloneProxy.IsConnectedToPatientClient == false)
                StandaloneProxy.InitializeConnection();
            // Registering the instance lets Unity supply this manager when it builds the
            // StandaloneReaderViewModel resolved next.
            UnityResolver.UnityContainer.RegisterInstance(StandaloneProxy);
            
            var standaloneModel = UnityResolver.UnityContainer.Resolve<StandaloneReaderViewModel>();
            if (isSpecial)
                standaloneModel.DirectOpenFile = e.Args[0] + _SetupConfigConnection(e);
            model = standaloneModel;
            // The same view model is also registered as the IStandaloneLaunchService.
            ServiceContainer.Current.AddService<IStandaloneLaunchService>(standaloneModel);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Disposal failures are logged and swallowed so that exit still completes.
            try
            {
                var reader = UnityResolver.UnityContainer.Resolve<ReaderViewModel>();
                reader.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private static ILog _logger = LogManager.GetLogger(typeof(App));
    }
}
