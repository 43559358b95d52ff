using System.Windows;
using log4net;
using ralvaTra.Monitoring.TeamMonitor.ViewModels;
using ralvaTra.Patient.Data;
using DialogService = ralvaTra.Patient.ViewModels.DialogService;
using PatientDataSource = ralvaTra.Patient.ViewModels.PatientDataSource;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ViewModelServices;

namespace ralvaTra.Monitoring.TeamMonitor
{
	/// <summary>
	/// Start of the Team Monitor: the patient state, the main view model and the main window; the
	/// operator view model starts polling the server's monitoring exams once a user logs in.
	/// </summary>
	public partial class App
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(App));

		protected override void OnStartup(StartupEventArgs e)
		{
			log4net.Config.XmlConfigurator.Configure();
			_logger.Info("Starting Team Monitor");
			base.OnStartup(e);

			var dataSource = new PatientDataSource();
			var patientState = new TeamMonitorPatientStateManagerProxy(dataSource);
			dataSource.ErrorHandler = patientState;
			ServiceContainer.Current.AddService<IErrorHandler>(patientState);
			ServiceContainer.Current.AddService<IMessageBoxService>(new MessageBoxService());

			var mainViewModel = new MainViewModel(dataSource, patientState);
			var mainWindow = new MainWindow { DataContext = mainViewModel };
			ServiceContainer.Current.AddService<IDialogService>(new DialogService(mainWindow));
			// Closing the window (also through ExitCommand) disposes the view models and shuts down.
			mainWindow.Closing += (sender, args) => mainViewModel.Exit();
			MainWindow = mainWindow;
			mainWindow.Show();

			patientState.InitializeConnection();
		}
	}
}
