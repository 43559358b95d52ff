/*
 * Chooses at startup between a standalone file-based patient data source and the regular one, and
 * builds the reader's main view model. If the first command-line argument is an existing file,
 * standalone mode sets a fresh exam id for a direct launch. Otherwise the regular source and proxy
 * are used and the id stays empty. The view model step receives that proxy and flag. On exit, the
 * container's ReaderViewModel is disposed.
 */
using System;
using System.IO;
using System.Windows;
using ralvaTra.Branding;
using ralvaTra.Patient.Common;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Standalone;
using ralvaTra.Signum.ViewModels;
using log4net;
using Unity;
using Toolbox.Utils;

namespace ralvaTra.Signum.Reader
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App  : ReaderAppCommon
	{
		private static ILog _logger = LogManager.GetLogger(typeof(App));

		public App()
		{
			_logger.Info("Starting Signum.Reader (" + Tools.GetThisProcessNameAndVersion() + ")");
		}

		[System.STAThreadAttribute()]
		public static void Main()
		{
			SplashScreen s = new SplashScreen(string.Format("SplashScreen{0}.png",BrandHelper.GetBrand().GetShortBrandName() ));
			s.Show(true);

			
			App app = new App();
			app.InitializeComponent();
			app.Run();
		}

		protected override void _CreateSourceAndProxy(StartupEventArgs e, ref PatientDataSource source,
			ref PatientStateManagerProxy proxy, ref bool isSpecial)
		{
			// Standalone mode requires the first argument to name a file that exists; no
			// arguments, or a missing file, falls through to the regular source.
			if (e.Args != null && e.Args.Length > 0 && e.Args.Length>=1 && File.Exists(e.Args[0]))
			{
				isSpecial = true;

				source = new StandaloneDataSource();
				proxy = new StandalonePatientStateManager(source);
				source.ErrorHandler = proxy;
				// MainWindow's load handler starts an automatic review launch only when this id is
				// non-empty.
				DirectLaunchExamId = Guid.NewGuid();
			}
			else
			{
				source = new PatientDataSource();
				proxy = new PatientStateManagerProxy(source);
				source.ErrorHandler = proxy;
				DirectLaunchExamId = Guid.Empty;
            }
		}

		protected override void _CreateReaderViewModel(StartupEventArgs e, PatientStateManagerProxy proxy , bool isSpecial,
			ref ReaderViewModel model)
		{

			// Both branches end up with a standalone manager: file mode reuses the proxy, and the
			// regular mode builds a separate one on its own standalone data source.
			StandalonePatientStateManager manager = proxy as StandalonePatientStateManager;
			if (!(proxy is StandalonePatientStateManager))
			{
				manager = new StandalonePatientStateManager(new StandaloneDataSource());
			}
			if(!manager.IsConnectedToPatientClient)
				manager.InitializeConnection();
            UnityResolver.UnityContainer.RegisterInstance<StandalonePatientStateManager>(manager);
            StandaloneReaderViewModel viewmodel = UnityResolver.UnityContainer.Resolve<StandaloneReaderViewModel>();


			if (isSpecial)
			{
				// Holds the file path from the first argument followed by the string
				// _SetupConfigConnection returns.
				viewmodel.DirectOpenFile = e.Args[0] + _SetupConfigConnection(e);
				model = viewmodel;
			}
			else
			{	
				model = UnityResolver.UnityContainer.Resolve<ReaderViewModel>();
			}

            // The standalone view model becomes the launch service even when the returned model is
            // the plain ReaderViewModel.
            ServiceContainer.Current.AddService<IStandaloneLaunchService>(viewmodel);
        }

		protected override void OnExit(ExitEventArgs e)
		{
			// Disposal errors are logged and not rethrown, so exit always completes.
			base.OnExit(e);
			try
			{
				ReaderViewModel model = UnityResolver.UnityContainer.Resolve<ReaderViewModel>();
				model.Dispose();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}
	}
}
