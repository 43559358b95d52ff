/*
 * Starts the central monitor: configures log4net, turns off display auto-rotation where supported,
 * registers one PatientDataSource in the Unity container as IPatientData, then resolves
 * MainViewModel and opens a MainWindow. The registration must come first because MainViewModel's
 * constructor takes IPatientData. A startup failure is logged and shown, and after a one-second
 * pause the process ends with exit code -1.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using log4net;
using ralvaTra.Monitoring.CentralMonitor.ViewModels;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Utils;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using MainViewModel = ralvaTra.Monitoring.CentralMonitor.ViewModels.MainViewModel;
using Unity;
using Toolbox.Utils;
using Toolbox.Utils.ViewModelServices;
using WindowsDisplayAPI;
using ralvaTra.Localization;
using Screen = System.Windows.Forms.Screen;
namespace ralvaTra.Monitoring.CentralMonitor
{
	// Note! We can not use dependency injection in this class due to startup.
	public partial class App
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(App));

		public App()
		{
			// WPF elements default to en-US formatting; overriding the default Language makes
			// bindings format with the current culture instead.
			FrameworkElement.LanguageProperty.OverrideMetadata(
			typeof(FrameworkElement),
			new FrameworkPropertyMetadata(
				XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		[DllImport("User32.dll", EntryPoint = "SetDisplayAutoRotationPreferences")]
		private static extern bool SetDisplayAutoRotationPreferences(int value);

		protected override void OnStartup(StartupEventArgs e)
		{
			log4net.Config.XmlConfigurator.Configure();
			_logger.Info("Starting Central Monitor");
			try
			{
				// Windows 6.2 and later provide this User32 function, so the call is skipped on
				// earlier systems; a false return is only logged.
				if (Environment.OSVersion.Version >= new Version(6, 2) && !SetDisplayAutoRotationPreferences(1))
				{
					_logger.Warn("Failed to disable display auto rotation");
				}
				
				DispatcherUnhandledException += App_DispatcherUnhandledException;
				var dataSource = new PatientDataSource();
				UnityResolver.UnityContainer.RegisterInstance<IPatientData>(dataSource);

				CreateWindows();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				new MessageBoxService().ShowErrorMessage(Strings.ErrorString, ex.Message, null);
				System.Threading.Thread.Sleep(1000);
				Environment.Exit(-1);
			}
		}

		private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			MessageBox.Show(e.Exception.ToString(), "Uncaught Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		private void CreateWindows()
		{
			var idx = 0;
			var mainViewModel = UnityResolver.UnityContainer.Resolve<MainViewModel>();
			
			foreach (var displayName in MonitorsHelper.DisplayNames)
			{
				var screen = Screen.AllScreens.FirstOrDefault(x => x.DeviceName == displayName.Value);
				if (screen != null)
				{
					// Only the first entry gets a window. idx counts every entry, so if the first
					// display has no matching Screen, no window is created.
					if (idx == 0)
					{
						var mainWindow = new MainWindow();
						// The key is the space-stripped monitor name, and
						// MonitorsHelper.ActiveMonitorUID reads it back from the active window's
						// Title.
						mainWindow.Title = displayName.Key;
						SetMonitorStartupPosition(mainWindow, screen);
						mainWindow.DataContext = mainViewModel;
						mainWindow.Show();
					}
				}
				idx++;
			}
		}

		void SetMonitorStartupPosition(Window window, Screen screen)
		{
			window.WindowState = WindowState.Normal;
			// Manual is needed for Top and Left to take effect; the Loaded handler then maximizes
			// the window on that screen.
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.Top = screen.WorkingArea.Top;
			window.Left = screen.WorkingArea.Left;
		}
	}
}
