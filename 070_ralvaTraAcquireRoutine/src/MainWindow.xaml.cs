/*
 * Hosts the routine acquire UI in a full-screen window. The constructor registers one
 * DialogService under three service interfaces, plus a touch keyboard provider, and makes touching
 * any TextBox or PasswordBox open the touch keyboard. Once loaded, the window builds the
 * RoutineMainViewModel from the patient data and state proxy that App registered. It installs the
 * view model as error handler, Unity instance and DataContext, adds a launch service, enters full
 * screen and hides the loading overlay. Closing is vetoed when the view model's Exit returns
 * false, and the window style follows the maximized state.
 */
#region Namespaces

using ralvaTra.Acquire.Controls.Touch;
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using Microsoft.Practices.Unity;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using Toolbox.Utils.ViewModelServices;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Services;

#endregion

namespace ralvaTra.Acquire.Routine
{
    public partial class MainWindow : ErrorHandlerWindow
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// The base gets whatever IErrorHandler the container holds at construction. The loaded
        /// handler later passes the view model to SetErrorHandler and registers it as
        /// IErrorHandler.
        /// </summary>
        public MainWindow()
            : base(ServiceContainer.Current.GetService<IErrorHandler>())
		{
            // One DialogService instance, built on this window, answers the dialog, reconnect and
            // download-client interfaces.
            var dialogService = new DialogService(this);
            ServiceContainer.Current.AddService<IDialogService>(dialogService);
            ServiceContainer.Current.AddService<IReconnectDialogService>(dialogService);
            ServiceContainer.Current.AddService<IDownloadClientService>(dialogService);
            ServiceContainer.Current.AddService<ITouchKeyboardProvider>(new TouchKeyboardProvider());

			InitializeComponent();
            Loaded += _MainWindowLoaded;
            Closing += _MainWindowClosing;
            // These class handlers apply to every TextBox and PasswordBox in the application, and
            // each touch asks the registered provider to show the keyboard.
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));
            EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));
		}

        private void _OnTextboxTouch(object sender, RoutedEventArgs e)
        {            
            ServiceContainer.Current.GetService<ITouchKeyboardProvider>().ShowTouchKeyboard();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        private void _ToggleFullScreen(MainViewModel model)
        {
            // The view model's full-screen flag is flipped through its commands, and the window
            // state follows it: leaving full screen restores Normal, and entering full screen
            // maximizes.
            if (model.IsFullScreen)
            {
                model.ExitFullScreenCommand.Execute(null);
                WindowState = WindowState.Normal;
            }
            else
            {
                model.EnterFullScreenCommand.Execute(null);
                //This is a hack to get the title bar to disappear. Can't find a better way to do this
                WindowState = WindowState.Maximized;
            }
        }

        private void _MainWindowLoaded(object sender, RoutedEventArgs e)
		{
            try
            {
                ServiceContainer.Current.AddService<IDpiScaleProvider>(new DpiScaleProvider(this));
                // The cast needs App to have registered an AcquirePatientStateManagerProxy as
                // PatientStateManager. Any other type throws InvalidCastException here, which the
                // general catch reports before exiting.
                MainViewModel model = new RoutineMainViewModel(UnityResolver.UnityContainer.Resolve<IPatientData>(), (AcquirePatientStateManagerProxy)UnityResolver.UnityContainer.Resolve<PatientStateManager>());
                ServiceContainer.Current.AddService<IErrorHandler>(model);

                SetErrorHandler(model);
                UnityResolver.UnityContainer.RegisterInstance<MainViewModel>(model);
                ILaunchService launchService = new ApplicationLauncher(model.DataSource, model.PatientState);
                ServiceContainer.Current.AddService<ILaunchService>(launchService);

                DataContext = model;

                // The toggle runs only when the view model is not yet in full screen, so startup
                // enters full-screen mode instead of toggling out of it.
                if (!model.IsFullScreen)
                {
                    _ToggleFullScreen(model);
                }
    
                model.MainWindowLoaded();
                // The loading overlay is collapsed only after MainWindowLoaded returns, so any
                // exception leaves it visible.
                PART_Loading.Visibility = Visibility.Collapsed;
            }
            catch (ConfigSettingsNotFoundException cfgEx)
            {
                _logger.Error(cfgEx);
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), "No Configuration Database was found on the system. Application will close.");
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), "No Configuration Database was found on the system. Application will close.");
                Environment.Exit(-1);
            }
            catch (Exception ee)
            {
                _logger.Error(ee);
                // The remote-control failure is recognised by comparing the exception message with
                // the fault code. Unlike other errors, this path shows its message and returns
                // without exiting, so the window stays open with the overlay still shown.
                if (ee.Message.Equals(FaultCodes.ExamRemoteControlNotAvailable))
                {
                    new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("Remote Control"), StringLoader.LoadString("FailedConnectionRemoteProxyString"));
                    new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("Remote Control"), StringLoader.LoadString("FailedConnectionRemoteProxyString"));
                    return;
                }

                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), ee.Message);
                new MessageBoxService().ShowErrorMessage(StringLoader.LoadString("ErrorString"), ee.Message);
                Environment.Exit(-1);
            }
		}

		private void _MainWindowClosing(object sender, CancelEventArgs e)
		{
            using (new WaitCursor(false))
            {
                // The wait cursor covers the Exit call, and a false result cancels the close.
                if (!((MainViewModel)DataContext).Exit())
                {
                    e.Cancel = true;
                }
            }
		}

		private void _OnMaximizeWindowCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void _OnMaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The maximize command toggles full screen rather than simply maximizing the window.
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

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
            try
            {
                var model = DataContext as MainViewModel;
                // Wheel input reaches the review display only when the model, State and
                // ReviewDisplay all exist. Otherwise the base handler is not called either.
                if (model != null && model.State != null && model.State.ReviewDisplay != null)
                {
                    model.State.ReviewDisplay.OnMouseWheel(e);
                    base.OnMouseWheel(e);
                }
            }
            catch (Exception ee)
            {
                // Exceptions are handed to the view model's Error property instead of escaping the
                // input handler.
                var model = DataContext as MainViewModel;
                if (model != null)
                {
                    model.Error = ee;
                }             
            }
		}

        private void _SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Workaround for bug which sometimes shows title bar even in full screen
            if (WindowState == WindowState.Maximized)
            {
                // The style is assigned only when it differs, so repeated size changes leave it
                // alone.
                if (WindowStyle != System.Windows.WindowStyle.None)
                {
                    WindowStyle = WindowStyle.None;
                }
            }

            // Any state other than maximized, including minimized, restores the single border and
            // title bar.
            if (WindowState != WindowState.Maximized)
            {
                if (WindowStyle != WindowStyle.SingleBorderWindow)
                {
                    WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                }
            }
        }
	}
}
