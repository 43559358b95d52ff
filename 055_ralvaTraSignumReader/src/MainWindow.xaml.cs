/*
 * Hosts the reader's main window and routes window-level input and lifecycle events to the exam
 * container and error services. The constructor picks the self-contained export view or the
 * standard standalone view, registers dialog and main-window services, and binds the DataContext
 * to the container's ReaderViewModel. When App has set a direct-launch exam id, loading starts a
 * background thread that waits for the patient state before launching a review. F11 toggles full
 * screen; arrow and typing keys aimed at editors are left to those controls, and other keys go to
 * the exam container. Closing is cancelled if the exams refuse to close.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ralvaTra.Localization;
using ralvaTra.Patient.Common;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Exceptions;
using ralvaTra.Signum.ViewModels;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using Unity;

namespace ralvaTra.Signum.Reader
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : IMainWindow
	{
		private static ILog _logger = LogManager.GetLogger(typeof(MainWindow));
		private WindowState _lastWindowState;
		private WindowStyle _lastWindowStyle;
		private bool _isFullScreen = false;
		public MainWindow()
		{
			InitializeComponent();
            InitStandaloneReaderGrid();

			ServiceContainer.Current.AddService<IDialogService>(new DialogService(this));

            if (!DesignerProperties.GetIsInDesignMode(this))
			{
                this.DataContext = UnityResolver.UnityContainer.Resolve<ReaderViewModel>();
            }

			IErrorHandler errorHandler = ServiceContainer.Current.GetService<IErrorHandler>();
			errorHandler.ExceptionCaught += _ErrorHandlerExceptionCaught;
			Loaded += _MainWindowLoaded;
			ServiceContainer.Current.AddService<IMainWindow>(this);
			
		}

		private void _MainWindowLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				ServiceContainer.Current.AddService<IDpiScaleProvider>( new DpiScaleProvider(this));

				WpfWindow.Restore(this);

				try
				{
					System.Windows.Forms.Screen curScreen = System.Windows.Forms.Screen.FromHandle((new System.Windows.Interop.WindowInteropHelper(this).Handle));	
				}
				catch (Exception)
				{
					System.Windows.MessageBox.Show("Can't get window handle!", "Error", System.Windows.MessageBoxButton.OK, 
					System.Windows.MessageBoxImage.Hand);
				}

				// DirectLaunchExamId is non-empty only when App started in standalone file mode.
				if (ReaderAppCommon.DirectLaunchExamId != Guid.Empty)
				{
					using (new WaitCursor(false))
					{
                        // The exam carries only the generated id, which the launch service pairs
                        // with ReaderAppCommon.ReaderParams.
                        Exam exam = new Exam();
                        exam.ExamId = ReaderAppCommon.DirectLaunchExamId;
                        // The DataContext arrives as the thread argument, and the thread polls
                        // PatientState.IsReady every 500 ms with no timeout. LaunchReview then
                        // runs on this background thread, not the UI thread.
                        Thread thread = new Thread((dataContext) =>
                        {
							using (new WaitCursor(false))
							{
                                while (!(dataContext as ReaderViewModel).PatientState.IsReady)
                                {
                                    Thread.Sleep(500);
                                }

								using (new WaitCursor(false))
								{
									ServiceContainer.Current.GetService<ILaunchService>().LaunchReview(exam, ReaderAppCommon.ReaderParams);
								}
							}
                        });
						// As a background thread it cannot keep the process alive if the window
						// closes before the patient state is ready.
						thread.IsBackground = true;
						thread.Start(this.DataContext);
					}
				}

			}
			catch (InvalidFileException)
			{
				// A corrupt input file gets a dedicated message. Any other failure is handed to
				// the shared error handler through its Error property.
				ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.FileCorruptHeader, Strings.FileCorruptError);
			}
			catch (Exception ex)
			{
				IErrorHandler errorHandler = ServiceContainer.Current.GetService<IErrorHandler>();
				errorHandler.Error = ex;
			}
		}

		private void _ErrorHandlerExceptionCaught(object sender, ErrorHandlerEventArgs e)
		{
			// The exception is always logged first. The message box service handles display when
			// it is registered; otherwise a plain MessageBox is built here.
			_logger.Error(e.Exception);
			IMessageBoxService msgBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
			if (msgBoxService != null)
			{
				msgBoxService.ShowExceptionErrorMessage(Strings.PatientErrorString, sender, e);
			}
			else
			{
				string errorText = e.Exception.Message;
				// A message ending in "String" is treated as a resource key and looked up.
				// Otherwise a LocalizedException contributes its localized text.
				if(errorText.EndsWith("String"))
				{
					errorText = StringLoader.LoadString(errorText);
				}
				else
				{
					if (e.Exception is LocalizedException)
					{
						errorText = (e.Exception as LocalizedException).LocalizedMessage;
					}
				}


				// Fault and localized exceptions show only their text; every other exception also
				// shows its stack trace.
				if (e.Exception is System.ServiceModel.FaultException || e.Exception is LocalizedException)
				{
					MessageBox.Show(this, errorText, Strings.ReaderErrorString, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				else
				{
                    MessageBox.Show(this, errorText + "\n" + e.Exception.StackTrace, Strings.ReaderErrorString, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Resets a wait cursor that may still be active when the error occurred.
                Mouse.SetCursor(Cursors.Arrow);
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// The exam container sees the wheel event before the base window handling.
			ServiceContainer.Current.GetService<IExamContainerService>().OnMouseWheel(e);
			base.OnMouseWheel(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			//fullscreen mode
			if (e.Key == Key.F11)
			{
				// The current state and style are saved before switching to borderless maximized,
				// so the next F11 restores them exactly.
				if (!_isFullScreen)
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
			} 
			// do not handle KeyDown events when the source is one of the below types
			else if ((e.Key == Key.Down || e.Key == Key.Up || 
					 e.Key == Key.Left || e.Key == Key.Right) && 
					 (e.OriginalSource is TextBox || e.OriginalSource is ComboBoxItem|| e.OriginalSource is ComboBox))
			{
				// Arrow keys coming from text boxes and combo boxes are left unhandled so the
				// control moves its own caret or selection.
				e.Handled = false;
				base.OnPreviewKeyDown(e);
			}
			// update grid cells when up and down arowkeys are pressed
			else if ((e.Key == Key.Down || e.Key == Key.Up) && (e.OriginalSource is System.Windows.Controls.DataGridCell))
			{
				// Up and Down in a DataGrid cell pass through so the grid changes rows.
				e.Handled = false;
				base.OnPreviewKeyDown(e);
			}
			// do not handle keydown events when typing
			else if ((FENVEZAKeys.IsAlphanumericKey(e.Key) || e.Key == Key.Space) && e.OriginalSource is TextBox)
			{
				// Letters, digits and space typed into a TextBox must reach it instead of
				// triggering reader shortcuts.
				e.Handled = false;
				base.OnPreviewKeyDown(e);
			}
			else
			{
				var key = e.Key;
				// With Alt held, WPF reports Key.System and puts the real key in SystemKey.
				if (e.Key == Key.System)
				{
					key = e.SystemKey;
				}
				// Whether the event counts as handled depends on whether the exam container
				// consumed the key.
				e.Handled = ServiceContainer.Current.GetService<IExamContainerService>().OnKeyDown(key);
				base.OnPreviewKeyDown(e);
			}
		}

		private void _Closing(object sender, CancelEventArgs e)
		{
			_logger.Info("_Closing called");
			try
			{
                IExamContainerService exService = ServiceContainer.Current.GetService<IExamContainerService>();
				// If any exam refuses to close, the window stays open and its placement is not
				// backed up. Errors are logged and closing continues.
				if (!exService.CloseAllExams(true))
				{
					e.Cancel = true;
					return;
				}

                WpfWindow.Backup(this);
            }
            catch (Exception ex)
			{
				_logger.Error("_Closing error", ex);
			}
		}

        private void InitStandaloneReaderGrid()
        {
            if (!IsSelfContainedOption())
            {
                var view = new StandaloneReaderView();
                StandaloneReaderGrid.Children.Add(view);
            }
            else
            {
                var selfContainedView = new StandaloneReaderSelfContainedExportView();
                StandaloneReaderGrid.Children.Add(selfContainedView);
            }
        }

        private bool IsSelfContainedOption()
        {
            string[] args = Environment.GetCommandLineArgs();
			// Matches "SELFCONTAINED" against every argument, ignoring case.
			return args.Any(arg => String.Equals(arg, "SELFCONTAINED", StringComparison.CurrentCultureIgnoreCase));
		}
        
    }
}
