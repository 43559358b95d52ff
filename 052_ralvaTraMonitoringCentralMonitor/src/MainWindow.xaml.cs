/*
 * Hosts the MainViewModel on screen. It registers a DialogService for this window, maximizes and
 * enters full screen once loaded, and keeps the border style in step with the window state. On
 * closing it asks the view model to exit and stops every thumbnail's acquisition.
 * _ToggleFullScreen changes the view model's IsFullScreen flag and the window's WindowState
 * together, whether triggered by Loaded or by the maximize command.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using log4net;
using ralvaTra.Monitoring.CentralMonitor.ViewModels;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using MainViewModel = ralvaTra.Monitoring.CentralMonitor.ViewModels.MainViewModel;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Monitoring.CentralMonitor
{
	public partial class MainWindow
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MainWindow));

		public MainWindow()
			: base(ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>())
		{
			try
			{
				// One DialogService instance serves both IDialogService and
				// IReconnectDialogService, and it is added before InitializeComponent builds the
				// XAML content.
				var dialogServices = new DialogService(this);
				ServiceContainer.Current.AddService<IDialogService>(dialogServices);
				ServiceContainer.Current.AddService<IReconnectDialogService>(dialogServices);
				InitializeComponent();
				Loaded += _MainWindowLoaded;
				Closing += _MainWindowClosing;
			}
			catch (Exception e)
			{
				_logger.Error("MainWindow ctor failed", e);
				throw;
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
		}

		private void _ToggleFullScreen(MainViewModel model)
		{
			if (model.IsFullScreen)
			{
				model.ExitFullScreenCommand.Execute(null);
				WindowState = WindowState.Normal;
			}
			else
			{
				model.EnterFullScreenCommand.Execute(null);
				WindowState = WindowState.Maximized;
			}
		}

		private void _MainWindowLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				WindowState = WindowState.Maximized;

				// vm is null when DataContext is not a MainViewModel; the resulting exception is
				// shown and logged by the catch below.
				var vm = DataContext as MainViewModel;
				if (!vm.IsFullScreen)
				{
					_ToggleFullScreen(vm);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
				_logger.Error(ex);
			}
		}

		private void _MainWindowClosing(object sender, CancelEventArgs e)
		{
			using (new WaitCursor(GetType().Name + " - _MainWindowClosing"))
			{
				var model = DataContext as MainViewModel;
				if (model == null)
				{
					return;
				}

				// A false result cancels the close, and thumbnails are stopped in either case;
				// MainViewModel.Exit disposes the view models and shuts the application down.
				if (!model.Exit())
				{
					e.Cancel = true;
				}
				_KillAcquireProcesses(model);
			}
		}

		private void _OnMaximizeWindowCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void _OnMaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			_ToggleFullScreen(DataContext as MainViewModel);
		}

		private void _OnMinimizeWindowCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void _OnMinmizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SystemCommands.MinimizeWindow(this);
		}

		private void _OnCloseWindowCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void _OnCloseWindowExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SystemCommands.CloseWindow(this);
		}

		private void _SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Maximized windows drop their border and any other state gets a single border; the
			// inequality checks skip assigning a style that is already set.
			if ((WindowState == WindowState.Maximized) && (WindowStyle != WindowStyle.None))
			{
				WindowStyle = WindowStyle.None;
			}
			if ((WindowState != WindowState.Maximized) && (WindowStyle != WindowStyle.SingleBorderWindow))
			{
				WindowStyle = WindowStyle.SingleBorderWindow;
			}
		}

		private void _KillAcquireProcesses(MainViewModel mainViewModel)
		{
			if (mainViewModel == null)
			{
				return;
			}

			try
			{
				foreach (var operatorViewModel in
					mainViewModel.OperatorViewModel.Displays)
				{
					foreach (var itemViewModel in
						operatorViewModel.Thumbnails)
					{
						// StopAsync is started for each thumbnail without waiting for it; any
						// exception while walking the displays is discarded so closing goes on.
						itemViewModel.StopAsync();
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
