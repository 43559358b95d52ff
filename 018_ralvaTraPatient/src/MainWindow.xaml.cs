/*
 * Builds the main window and wires it to shared services: it registers one dialog service for this
 * window under two interfaces, resolves a state manager and the main view model from the Unity
 * container, and subscribes to the global error handler. On closing, the state manager can block
 * the close and the user is told why, while window state is backed up on close and restored on
 * load. Errors reported by the handler are logged, then shown through the message-box service or,
 * if none is registered, through a plain MessageBox.
 */
namespace ralvaTra.Patient
{
    using System;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.Windows;

    using log4net;

    using Unity;

    using ralvaTra.Patient.Controls;
    using ralvaTra.Patient.ViewModels;

    using ralvaTra.Localization;
    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static ILog _logger = LogManager.GetLogger(typeof(MainWindow));

        private PatientStateManager _state;

        #region Constructor

        public MainWindow()
        {
            this.InitializeComponent();

            // The same DialogService instance, built with this window, serves both dialog
            // interfaces.
            var dialogService = new DialogService(this);
            ServiceContainer.Current.AddService<ralvaTra.Patient.Data.IDialogService>(dialogService);
            ServiceContainer.Current.AddService<ralvaTra.Patient.Data.IReconnectDialogService>(dialogService);

            // PatientView.PatientView necessary to work around Binding restrictions
            this.PART_AdminView.PatientView = this.PART_PatientView;

            // State Manager
            _state = UnityResolver.UnityContainer.Resolve<PatientStateManager>();

            // Error Handler
            ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IErrorHandler>().ExceptionCaught += new EventHandler<ErrorHandlerEventArgs>(_ErrorHandlerExceptionCaught);

            #region DataContext
            // In the designer no view model is resolved, so the window renders without a
            // DataContext.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // Set DataContext
                this.DataContext = UnityResolver.UnityContainer.Resolve<MainViewModel>();
            }
            #endregion

            this.Loaded += new RoutedEventHandler(this._Loaded);
            this.Closing += new CancelEventHandler(this._Closing);
        }
        #endregion

        #region Event handlers

        #region Closing and Loaded

        private void _Closing(object sender, CancelEventArgs e)
        {
            // If no state manager was resolved, the close is never blocked here.
            if (_state != null && !_state.CanExit)
            {
                IMessageBoxService msgService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (msgService != null)
                {
                    msgService.ShowErrorMessage("Centrum cannot close", _state.PreventFromExitingMessage, this);
                }
                // Cancelling keeps the window open, but the backup below still runs.
                e.Cancel = true;
            }
            // Runs on every close attempt, including those cancelled above.
            WpfWindow.Backup(this);
        }

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            WpfWindow.Restore(this);
        }
        #endregion

        #region ErrorHandler

        private void _ErrorHandlerExceptionCaught(object sender, ErrorHandlerEventArgs e)
        {
            _logger.Error(e.Exception);

            IMessageBoxService msgService = ServiceContainer.Current.GetService<IMessageBoxService>();
            if (msgService != null)
            {
                msgService.ShowExceptionErrorMessage(Strings.PatientErrorString, sender, e, null);
            }
            else
            {
                // Fallback path used only when no message-box service is registered.
                string msg = e.Exception.Message;

                // Try to translate
                if (msg.EndsWith("String"))
                    msg = StringLoader.LoadString(msg);

                // FaultException messages are shown alone, while any other exception also gets its
                // stack trace after a newline.
                if (e.Exception is FaultException)
                    MessageBox.Show(this, msg, Strings.PatientErrorString, MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show(this, msg + "\n" + e.Exception.StackTrace, Strings.PatientErrorString, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Only forwards to the base class and adds no behaviour.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }
    }
}
