/*
 * Hosts the main view: the constructor registers dialog and touch-keyboard services, takes
 * MainViewModel from Unity as its DataContext and hooks load, close and touch events. On load it
 * makes the window borderless and maximized, forces the view model into full screen and creates a
 * startup-folder shortcut, while closing is cancelled whenever the view model's Exit returns
 * false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ralvaTra.Acquire.Controls;
using ralvaTra.Acquire.Controls.Touch;
using ralvaTra.Acquire.ViewModels;
using MainViewModel = ralvaTra.Acquire.ViewModels.MainViewModel;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using Unity;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using Toolbox.Utils.ViewModelServices;
using Application = System.Windows.Application;

namespace ralvaTra.Acquire {
    public partial class MainWindow : ErrorHandlerWindow {

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// The base window takes the IErrorHandler that App.OnStartup registered, so this window
        /// must not be created before that registration.
        /// </summary>
        public MainWindow() : base(ServiceContainer.Current.GetService<IErrorHandler>()) {
            try {
                // A single DialogService instance is registered for both dialog interfaces.
                var d = new DialogService(this);
                ServiceContainer.Current.AddService<IDialogService>(d);
                ServiceContainer.Current.AddService<IReconnectDialogService>(d);
                ServiceContainer.Current.AddService<ITouchKeyboardProvider>(new TouchKeyboardProvider());
                InitializeComponent();
                DataContext = UnityResolver.UnityContainer.Resolve<MainViewModel>();
                Loaded += _MainWindowLoaded;
                Closing += _MainWindowClosing;
                // Class handlers apply to every TextBox and PasswordBox in the application, not
                // only those in this window, so touching any of them shows the touch keyboard.
                EventManager.RegisterClassHandler(typeof(System.Windows.Controls.TextBox), UIElement.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));
                EventManager.RegisterClassHandler(typeof(System.Windows.Controls.PasswordBox), UIElement.TouchDownEvent, new RoutedEventHandler(_OnTextboxTouch));
            }
            catch (Exception ex) {
                _logger.Error("MainWindow ctor failed", ex);
                throw;
            }
        }

        private void _OnTextboxTouch(object sender, RoutedEventArgs e) {
            ServiceContainer.Current.GetService<ITouchKeyboardProvider>().ShowTouchKeyboard();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            // This runs when the constructor assigns DataContext; if the DataContext is not a
            // MainViewModel, the null reference exception is caught and only logged.
            if (e.Property == DataContextProperty) {
                try {
                    MainViewModel mainModel = DataContext as MainViewModel;
                    _logger.Debug("SetupViewModel.Load()");
                    mainModel.OperatorViewModel.SetupViewModel.SetInitialDisplaySize();
                }
                catch (Exception ex) {
                    _logger.Error(ex);
                }
            }
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Runs the matching view-model command and sets WindowState, so IsFullScreen and the
        /// window state change together.
        /// </summary>
        private void _ToggleFullScreen(MainViewModel model) {
            if (model.IsFullScreen) {
                model.ExitFullScreenCommand.Execute(null);
                WindowState = WindowState.Normal;
            }
            else {
                model.EnterFullScreenCommand.Execute(null);
                WindowState = WindowState.Maximized;
            }
        }

        private void _MainWindowLoaded(object sender, RoutedEventArgs e) {
            try {
                // The DPI scale provider is only registered after the window has loaded.
                ServiceContainer.Current.AddService<IDpiScaleProvider>(new DpiScaleProvider(this));
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;
                MainViewModel mainModel = DataContext as MainViewModel;
                // The window is already maximized and borderless at this point, and the toggle
                // only runs the enter-full-screen command when the view model is not yet in full
                // screen.
                if (!mainModel.IsFullScreen) {
                    _ToggleFullScreen(mainModel);
                }
                mainModel.MainWindowLoaded();

                CreateStartupShortcut();
            }
            catch (Exception ex) {
                // A load failure is shown and logged, but the window stays open.
                MessageBox.Show(ex.ToString());
                _logger.Error(ex);
            }
        }

        private void _MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            using (new WaitCursor(GetType().Name + " - _MainWindowClosing", false)) {
                var mainModel = DataContext as MainViewModel;

                // A false return from Exit cancels the close, and the wait cursor stays visible
                // while Exit runs.
                if (mainModel.Exit() == false) {
                    e.Cancel = true;
                }
            }
        }

        private void CreateStartupShortcut()
        {

            // Runs on every load, pointing a shortcut in the user's Startup folder at the running
            // assembly's path.
            new StartupHelper().CreateAcquireShortcut(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup), System.Reflection.Assembly.GetExecutingAssembly().Location);

        }

        /// <summary>
        /// Keeps the border style in line with the window state: maximized means borderless, and
        /// any other state gets a single border. Size changes before the window has loaded are
        /// ignored.
        /// </summary>
        private void _SizeChanged(object sender, SizeChangedEventArgs e) {
            try {
                if (!IsLoaded) {
                    return;
                }
                if (WindowState == WindowState.Maximized && WindowStyle != WindowStyle.None) {
                    WindowStyle = WindowStyle.None;
                }
                if (WindowState != WindowState.Maximized && WindowStyle != WindowStyle.SingleBorderWindow) {
                    WindowStyle = WindowStyle.SingleBorderWindow;
                }
            }
            catch (Exception ex) {
                _logger.Error(ex);
            }
        }
    }
}
