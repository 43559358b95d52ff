/*
 * Hosts the reader's main window and wires it into the service container by registering dialog,
 * DPI and main-window services, taking its data context from Unity, and showing errors raised
 * through the shared error handler. After loading, it restores the window position. When startup
 * supplied a direct-launch exam id, it starts the review on a background thread once the patient
 * state is ready. Key and mouse-wheel input goes to the exam container service, except for keys
 * that text boxes, combo boxes and grid cells need. F11 toggles full screen, and closing is
 * cancelled when the exam container does not close all exams.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Connected;
using System.ServiceModel;
using ralvaTra.Signum.Data.Exceptions;
using System.Windows.Interop;
using Microsoft.Practices.Unity;
using Toolbox.Utils.Interfaces;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;
using ralvaTra.Patient.Common;
using ralvaTra.Signum.Data;
using System.Threading;
using System.Windows.Controls;
using log4net;

namespace ralvaTra.Signum.Reader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            //register the dialog service
            ServiceContainer.Current.AddService<IDialogService>(new DialogService(this));

            //Resolve the datacontext from unity - tell it to run its ctor and collect and resolve all its dependecies - if any
            if (!DesignerProperties.GetIsInDesignMode(this))
                DataContext = UnityResolver.UnityContainer.Resolve<ReaderViewModel>();

            //register to exceptioncaught events
            ServiceContainer.Current.GetService<IErrorHandler>().ExceptionCaught += new EventHandler<ErrorHandlerEventArgs>(_ErrorHandlerExceptionCaught);
            // Work that needs the created window, such as its native handle and DPI, is deferred
            // to the Loaded event.
            Loaded += new RoutedEventHandler(_MainWindowLoaded);

            //register the mainwindow to service container
            ServiceContainer.Current.AddService<ralvaTra.Signum.Data.IMainWindow>(this);
        }

        private void _MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //register the dpi to window services
                ServiceContainer.Current.AddService<IDpiScaleProvider>(new DpiScaleProvider(this));
                //Reset the window position
                WpfWindow.Restore(this);
                try
                {
                    // Only probes whether the native handle maps to a screen, since the returned
                    // screen is not kept. A failure shows a message but does not stop loading.
                    System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                }
                catch (Exception)
                {
                    MessageBox.Show("Can't get window handle!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // new Guid() equals Guid.Empty, the value App sets when no file was given, so the
                // review launch happens only in standalone file mode.
                if (ReaderAppCommon.DirectLaunchExamId != new Guid())
                {
                    using (new Toolbox.Utils.UITools.WaitCursor(false))
                    {
                        Exam exam = new Exam();
                        exam.ExamId = ReaderAppCommon.DirectLaunchExamId;
                        // The thread checks every 500 ms until the view model's patient state is
                        // ready, then asks the launch service to open the exam with the reader
                        // parameters. It runs in the background, so the load handler returns at
                        // once and the waiting thread does not keep the process alive at exit.
                        ParameterizedThreadStart launch = (dataContext) =>
                        {
                            using (new Toolbox.Utils.UITools.WaitCursor(false))
                            {
                                while (!(dataContext as ReaderViewModel).PatientState.IsReady)
                                    Thread.Sleep(500);
                                using (new Toolbox.Utils.UITools.WaitCursor(false))
                                {
                                    ServiceContainer.Current.GetService<ILaunchService>().LaunchReview(exam, ReaderAppCommon.ReaderParams);
                                }
                            }
                        };
                        // DataContext is passed as the thread argument and cast back to
                        // ReaderViewModel inside the delegate.
                        new Thread(launch) { IsBackground = true }.Start(DataContext);
                    }
                }
            }
            catch (InvalidFileException)
            {
                // A corrupt file gets its own header and message instead of the generic error
                // path.
                var messagebox = ServiceContainer.Current.GetService<IMessageBoxService>();
                messagebox.ShowErrorMessage(StringLoader.LoadString("FileCorruptHeader"),
                                                StringLoader.LoadString("FileCorruptError"), null);
            }
            catch (Exception ex)
            {
                // Other failures go to the shared error handler, the same service whose
                // ExceptionCaught event this window subscribes to.
                ServiceContainer.Current.GetService<IErrorHandler>().Error = ex;
            }
        }


        /// <summary>
        /// Logs the exception and shows it through the message box service when one is registered.
        /// Otherwise it falls back to a plain MessageBox owned by this window.
        /// </summary>
        void _ErrorHandlerExceptionCaught(object sender, ErrorHandlerEventArgs e)
        {
            _logger.Error(e.Exception);
            var messagebox = ServiceContainer.Current.GetService<IMessageBoxService>();
            if (messagebox != null)
            {
                messagebox.ShowExceptionErrorMessage(StringLoader.LoadString("PatientErrorString"), sender, e, null);
            }
            else
            {
                string s = e.Exception.Message;
                // A message ending in "String", such as "XString", is treated as a resource key
                // and replaced by its loaded text. Otherwise, a LocalizedException supplies its
                // LocalizedMessage.
                if (s.EndsWith("String"))
                    s = StringLoader.LoadString(s);
                else
                {
                    LocalizedException le = e.Exception as LocalizedException;
                    if (le != null)
                        s = le.LocalizedMessage;
                }
                // Fault and localized exceptions show only the message, while any other exception
                // also shows its stack trace.
                if ((e.Exception is FaultException) || ((e.Exception is LocalizedException)))
                    MessageBox.Show(this, s, StringLoader.LoadString("ReaderErrorString"), MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                    MessageBox.Show(this, s + "\n" + e.Exception.StackTrace, StringLoader.LoadString("ReaderErrorString"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            //--- necessary fox not frozzen mouse cursor --- 
            Mouse.SetCursor(Cursors.Arrow);
        }

        #region Overrides of Control

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // The exam container sees the wheel first, and the base call then lets normal handling
            // continue.
            ServiceContainer.Current.GetService<IExamContainerService>().OnMouseWheel(e);
            base.OnMouseWheel(e);
        }

        #endregion

        #region Overrides of UIElement

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The Key.System is supplied when alt or F10 is pressed (etc) and the actual key needs to be got from the SystemValue property
            Key keyPressed = e.Key;
            // F11 toggles full screen by saving the current state and style and removing the style
            // before maximizing, so the maximized window has no title bar or border. A second
            // press restores both. The key returns early, neither marked handled nor passed to the
            // exam container.
            if (e.Key == Key.F11)
            {
                if (_isFullScreen == false)
                {
                    _isFullScreen = true;
                    _lastWindowState = this.WindowState;
                    _lastWindowStyle = this.WindowStyle;
                    this.WindowStyle = WindowStyle.None;
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    _isFullScreen = false;
                    this.WindowStyle = _lastWindowStyle;
                    this.WindowState = _lastWindowState;
                }
                return;
            }
            // Arrow keys inside text boxes, combo boxes and combo box items stay with those
            // controls for caret movement and item selection.
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right)
            {
                if (e.OriginalSource is TextBox || e.OriginalSource is ComboBoxItem || e.OriginalSource is ComboBox)
                {
                    e.Handled = false;
                    base.OnPreviewKeyDown(e);
                    return;
                }

            }
            // Up and Down inside a data grid cell are left to the grid.
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                if (e.OriginalSource is DataGridCell)
                {
                    e.Handled = false;
                    base.OnPreviewKeyDown(e);
                    return;
                }

            }
            // Keys accepted by FENVEZAKeys.IsAlphanumericKey, plus space, must reach a focused
            // text box as typing rather than act as exam shortcuts.
            if (FENVEZAKeys.IsAlphanumericKey(e.Key) || e.Key == Key.Space)
            {
                if (e.OriginalSource is TextBox)
                {
                    e.Handled = false;
                    base.OnPreviewKeyDown(e);
                    return;
                }
            }
            if (e.Key == Key.System)
            {
                keyPressed = e.SystemKey;
            }

            // The exam container decides whether the key is consumed. A true result marks this
            // preview event handled, so ordinary key handlers further along the route do not
            // receive it.
            e.Handled = ServiceContainer.Current.GetService<IExamContainerService>().OnKeyDown(keyPressed);

            base.OnPreviewKeyDown(e);
        }
        #endregion

        private void _Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _logger.Info("_Closing called");
            try
            {
                var container = ServiceContainer.Current.GetService<ralvaTra.Signum.Data.IExamContainerService>();
                // A false result from CloseAllExams cancels the window close and skips saving the
                // window position.
                if (container.CloseAllExams(true) == false)
                {
                    e.Cancel = true;
                    return;
                }
                // Backup is the counterpart of the WpfWindow.Restore call in the load handler.
                WpfWindow.Backup(this);
            }
            catch (Exception ex)
            {
                // An exception here is logged, and the close goes ahead.
                _logger.Error("_Closing error", ex);
            }
        }

        /// <summary>
        /// State and style from before entering full screen, put back on the next F11 press.
        /// </summary>
        private WindowState _lastWindowState = WindowState.Normal;
        private WindowStyle _lastWindowStyle;
        private bool _isFullScreen;

        private static ILog _logger = LogManager.GetLogger(typeof(MainWindow));

    }
}
