/*
 * Main window of the acquisition UI, wired to the MainViewModel that App registers before this
 * window is created. Its constructor registers dialog and touch-keyboard services and binds the
 * view model as DataContext. It also makes touches on any text or password box show the touch
 * keyboard. On load it registers a DPI provider, switches to full screen, notifies the view model
 * and creates a startup shortcut. On closing it asks the view model whether exiting may proceed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Acquire.Controls.Touch;
using ralvaTra.Acquire.ViewModels;
using log4net;
using Microsoft.Practices.Unity;
using System;
using System.ComponentModel;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using System.Reflection;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ViewModelServices;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Acquire
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ErrorHandlerWindow
    {
        static ILog _logger = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// The error handler passed to the base is the MainViewModel that App added as
        /// IErrorHandler.
        /// </summary>
        public MainWindow() : base(ServiceContainer.Current.GetService<IErrorHandler>())
        {
            try
            {
                // One DialogService instance serves both the dialog and reconnect-dialog
                // interfaces.
                var dialogService = new DialogService(this);
                ServiceContainer.Current.AddService<IDialogService>(dialogService);
                ServiceContainer.Current.AddService<IReconnectDialogService>(dialogService);
                ServiceContainer.Current.AddService<ITouchKeyboardProvider>(new TouchKeyboardProvider());
                InitializeComponent();

                // Returns the instance App registered, not a new view model.
                DataContext = UnityResolver.UnityContainer.Resolve<MainViewModel>();

                Loaded += _MainWindowLoaded;
                this.Closing += _MainWindowClosing;

                // Make sure these controls when focussed activate the touchscreen keyboard
                EventManager.RegisterClassHandler(typeof(TextBox), Control.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));
                // Class handlers are process-wide, covering every TextBox and PasswordBox in the
                // application, not just this window.
                EventManager.RegisterClassHandler(typeof(PasswordBox), Control.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));
            }
            catch (Exception exc)
            {
                _logger.Error("MainWindow ctor failed", exc);

                throw;
            }
        }

        void _OnTextboxTouch(object sender, RoutedEventArgs e)
        {
            ServiceContainer.Current.GetService<ITouchKeyboardProvider>().ShowTouchKeyboard();
        }

        #region Overrides

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        #endregion Overrides

        /// <summary>
        /// The command and WindowState are changed together so the view model's IsFullScreen flag
        /// matches the window.
        /// </summary>
        void _ToggleFullScreen(Acquire.ViewModels.MainViewModel model)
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
                ServiceContainer.Current.AddService<IDpiScaleProvider>(new DpiScaleProvider(this));

                var mwVM = DataContext as Acquire.ViewModels.MainViewModel;

                // Only enters full screen; a window already in full screen is left as it is.
                if (!mwVM.IsFullScreen)
                    _ToggleFullScreen(mwVM);

                mwVM.MainWindowLoaded();

                //#66184 Starting up acquire from within acquire 
                CreateStartupShortcut();
            }
            catch (Exception exception)
            {
                // Load errors are shown and logged, but the window stays open.
                MessageBox.Show(exception.ToString());
                _logger.Error(exception);
            }
        }

        //#66184 Starting up acquire from within acquire 
        private void CreateStartupShortcut()
        {
            // Hands the helper the current user's Startup folder and the path of the running
            // executable.
            StartupHelper helper = new StartupHelper();
            string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string acquireExe = Assembly.GetExecutingAssembly().Location;
            helper.CreateAcquireShortcut(startupFolder, acquireExe);
        }

        private void _MainWindowClosing(object sender, CancelEventArgs e)
        {
            using (new Toolbox.Utils.UITools.WaitCursor($"{GetType().Name} - _MainWindowClosing"))
            {
                var model = DataContext as Acquire.ViewModels.MainViewModel;

                // When Exit returns false, the close is cancelled and the window stays open.
                if (!model.Exit())
                {
                    e.Cancel = true;
                    return;
                }
            }

        }
    }
}
