/*
 * Top-level view model of the central monitor window. It owns the OperatorViewModel, exposes the
 * patient state's login view model and reacts to its events: a login loads the user's settings and
 * builds the operator view models, and a logout hides the content. The full-screen commands switch
 * IsFullScreen together with MainWindowWidth, and Exit tears down all view models and connections
 * before shutting the application down.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Config;
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels
{
	public class MainViewModel : ViewModelBase
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MainViewModel));

		public MainViewModel(IPatientData patientData, CentralMonitorPatientStateManagerProxy patientState)
		{
			// This fallback width is kept when the configured value is missing or not a number;
			// for example, "1376" gives 1376 and "abc" leaves 1024.
			_normalWidth = 1024;
			// OperatorViewModel is created here, before any login, and is only filled by
			// InitViewModels once a user logs in.
			OperatorViewModel = new OperatorViewModel(this);
			DataSource = patientData;
			PatientState = patientState;

			if (double.TryParse(ConfigurationManager.AppSettings[ConfigHelper.MainWindowWidth], out var width)) _normalWidth = width;
			MainWindowWidth = _normalWidth;

			ExitCommand = new Command(() => true, _ExecuteExit);
			EnterFullScreenCommand = new Command(() => !IsFullScreen, _ExecuteEnterFullScreen);
			ExitFullScreenCommand = new Command(() => IsFullScreen, _ExecuteExitFullScreen);

			patientState.LoginViewModel.LoggedIn += _OnLoggedIn;
			patientState.LoginViewModel.LoggedOut += _OnLoggedOut;
			patientState.LoginViewModel.CancelClicked += _OnLoginCancelled;
		}

		private bool _visible;

		public IPatientData DataSource { get; private set; }
		public CentralMonitorPatientStateManagerProxy PatientState { get; private set; }
		public OperatorViewModel OperatorViewModel { get; set; }
		public LoginViewModel LoginViewModel => PatientState.LoginViewModel;

		public AppConfig Config { get; set; }

		/// <summary>
		/// Event View Model
		/// </summary>
		public EventsViewModel EventsViewModel { get; private set; }
		public SignumStateManager State { get; protected set; }

		public bool Visible
		{
			get => _visible;
			set
			{
				_visible = value;
				_SendPropertyChanged(nameof(Visible));
			}
		}

		public Command ExitCommand { get; }
		public Command EnterFullScreenCommand { get; }
		public Command ExitFullScreenCommand { get; }

		private bool _isFullScreen;

		public Action Loaded;
		private readonly double _normalWidth;
		private double _mainWindowWidth;

		public bool IsFullScreen
		{
			get { return _isFullScreen; }
			set
			{
				_isFullScreen = value;
				_OnSendPropertyChanged("IsFullScreen");
			}
		}

		public double MainWindowWidth
		{
			get => _mainWindowWidth;
			set
			{
				_mainWindowWidth = value;
				_OnSendPropertyChanged("MainWindowWidth");
			}
		}

		public Exception Error { get; set; }

		public bool Exit()
		{
			// Dispose runs before Shutdown, and true is returned once both have completed.
			Dispose();
			Application.Current.Shutdown();
			return true;
		}

		private void _ExecuteExit()
		{
			_Logger.Info("_ExecuteExit");
			// Closing the main window raises its Closing handler, which calls Exit, so this
			// command ends the application through the same path as the window's close button.
			Application.Current.MainWindow?.Close();
		}

		private void _ExecuteEnterFullScreen()
		{
			try
			{
				// NaN is WPF's automatic size value, so the width holds no fixed number while full
				// screen; leaving full screen restores _normalWidth.
				MainWindowWidth = double.NaN;
				IsFullScreen = true;
			}
			catch (Exception ex)
			{
				Error = ex;
			}
		}

		private void _ExecuteExitFullScreen()
		{
			try
			{
				IsFullScreen = false;
				MainWindowWidth = _normalWidth;
			}
			catch (Exception ex)
			{
				Error = ex;
			}
		}

		private void _OnLoggedIn(object sender, EventArgs e)
		{
			try
			{
				_logger.Debug("LoadUserSettings");
				// User settings are loaded before _Initialize builds AppConfig and the operator
				// view models.
				UserConfiguration.CurrentConfiguration.LoadUserSetting(PatientState.LoginViewModel.LoggedInUser.UserSetting);
				_Initialize();
			}
			catch (Exception ex)
			{
				// State is never assigned, so the error is only logged.
				_logger.Error(ex);
			}
		}

		private void _OnLoggedOut(object sender, EventArgs e)
		{
			_Logger.Info("_OnLoggedOut");
			Visible = false;
		}

		private void _OnLoginCancelled(object sender, EventArgs e)
		{
		}

		private void _Initialize()
		{
			Config = new AppConfig(true);

			// Visible is set before InitViewModels, so the content is shown even if that call
			// throws into _OnLoggedIn's catch.
			Visible = true;
			OperatorViewModel.InitViewModels();
		}

		public override void Dispose()
		{
			using (new WaitCursor("Disposing View Models"))
			{
				// Each teardown step has its own try block, so a failure is logged and the later
				// steps still run; the user is logged out before the login view model is disposed.
				try
				{
					LoginViewModel?.ExecuteLogout();
					LoginViewModel?.Dispose();
				}
				catch (Exception ex)
				{
					_Logger.Error("Error disposing LoginViewModel: " + ex);
				}

				try
				{
					// dispose aux viewmodels
					_Logger.Debug("Disposing OperatorViewModel");
					OperatorViewModel?.Dispose();
				}
				catch (Exception ex)
				{
					_Logger.Error("Error disposing OperatorViewModel: " + ex);
				}
				try
				{
					_Logger.Debug("Disposing EventsViewModel");
					EventsViewModel?.Dispose();
				}
				catch (Exception ex)
				{
					_Logger.Error("Error disposing EventsViewModel: " + ex);
				}

				try
				{
					_Logger.Info("Exiting - PatientState.SetClosing, _CloseState");
					// The patient state is disconnected and marked as closing before State is
					// closed and disposed; State is only touched when it is non-null.
					PatientState.Disconnect();
					PatientState.SetClosing();
					State?.Close(false);
					_Logger.Debug("Disposing PatientState");
					State?.Dispose();
				}
				catch (Exception ex)
				{
					if (State != null)
					{
						_Logger.Error("PatientState.SetClosing or _CloseState failed", ex);
						State.Error = ex;
					}
				}

				try
				{
					_Logger.Debug("Disconnecting from PatientClient");
					PatientState?.Disconnect();
				}
				catch (Exception ex)
				{
					_Logger.Error("Error disconnecting from PatientClient: " + ex);
				}
			}
		}
	}
}
