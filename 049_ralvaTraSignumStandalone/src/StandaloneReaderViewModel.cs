/*
 * Opens exam files in the standalone application and shows each one in its own reader window. A
 * file can come from DirectOpenFile, from the browse dialog, or from a path given to
 * LaunchReview(string). Each route builds an Exam and passes it to LaunchReview(params object[]).
 * That method builds the reader state through StandaloneReaderBuilder, connects and opens it,
 * creates the window on the UI dispatcher, and blocks the calling thread until the window closes.
 * The application shuts down once no windows remain.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Settings;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Extensions;
using ralvaTra.Localization;
using ralvaTra.Signum.ViewModels;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Standalone
{
    public class StandaloneReaderViewModel : ReaderViewModel, IStandaloneLaunchService
    {
        public override bool IsPreview
        {
            get
            {
                return true;
            }
        }

        public Command BrowseExamCommand { get;  private set; }

        public override string Title
        {
            get
            {
                // Shows only the part before the first '|'. So "a.edf|…" gives "<base title> -
                // a.edf", and after LaunchReview clears DirectOpenFile to "" the title becomes
                // "<base title> - ".
                var target = DirectOpenFile.Split('|').First();
                return String.Format("{0} - {1}", base.Title, target);
            }
        }

        /// <summary>
        /// May carry the '|' launch string that StandaloneReaderStateManager.ConnectToReaderService
        /// parses. LaunchReview uses it once, in place of the exam's path.
        /// </summary>
        public string DirectOpenFile { get; set; }

        protected StandalonePatientStateManager PatientState { get; set; }

        public StandaloneReaderViewModel(IPatientData patientData, StandalonePatientStateManager patientState) : base(patientData, patientState)
        {
            PatientState = patientState;
            BrowseExamCommand = new Command(() =>
            {
                return true;
            }, _BrowseExam);
        }

        private void _BrowseExam()
        {
            var fileResult = ServiceContainer.Current.GetService<IFileDialogService>().ShowOpenFileDialog("European Data Format (.edf)|*.edf", "*.edf", false);
            
            // Exactly one selected file is required, and it must exist. The new exam gets a fresh
            // id and is opened through the registered launch service.
            if(fileResult.Length != 1 || !File.Exists(fileResult[0]))
                return;
            
            var exam = new Patient.Data.Exam();
            exam.Path = fileResult[0];
            exam.ExamId = Guid.NewGuid();

            ServiceContainer.Current.GetService<ILaunchService>().LaunchReview(new object[]{exam});
        }

        public override void LaunchReview(params object[] states)
        {
            try
            {
                // The first state must be an Exam. A second state that is a ReaderParameters turns
                // on self-contained export and hides the event palette.
                if (states.Length == 0 || states[0] is Exam == false)
                    throw new InvalidOperationException("Exam must be supplied!");

                var exam = states[0] as Exam;
                // Because DirectOpenFile is then cleared, only the first launch uses it; later
                // launches open their exam's own path.
                if (!String.IsNullOrEmpty(DirectOpenFile))
                {
                    exam.Path = DirectOpenFile;
                    DirectOpenFile = "";
                }

                var readerState = _CreateBuilder().Build();

                if (states.Length > 1)
                {
                    ReaderParameters readerParameters = states[1] as ReaderParameters;
                    if (readerParameters != null)
                    {
                        readerState.IsSelfContainedExport = readerParameters.IsSelfContainedMode;
                        readerState.ViewModels.PanelViewModel.ShowEventPalette = !readerParameters.IsSelfContainedMode;
                    }
                }

                // Guid.Empty is passed because the standalone reader substitutes its own access
                // code. If connect or open fails, the method returns before any window is created.
                if (!readerState.ConnectToReaderService(exam.Path, Guid.Empty) || !readerState.Open(Guid.Empty))
                    return;
                
                // The event is set in the window's Closed handler, so WaitOne holds this thread
                // for as long as the window is open.
                AutoResetEvent wait = new AutoResetEvent(false);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Window w = readerState.CreateReader();
                    w.Closed += (sender, e) =>
                    {
                        wait.Set();

                        // Ensure application is closed when last window is closed.
                        if (Application.Current != null && Application.Current.Windows.Count == 0)
                            Application.Current.Shutdown(0);
                    };
                    w.Show();
                });
                
                wait.WaitOne();
            }
            catch(InvalidFileException)
            {
                // A corrupt file gets its own message box; all other failures go to the error
                // handler.
                _GetService<IMessageBoxService>().ShowErrorMessage(
                    Strings.FileCorruptHeader,
                    Strings.FileCorruptError);
            }
            catch (Exception x)
            {
                _GetService<IErrorHandler>().Error = x;
            }
        }

        protected virtual ReaderBuilder _CreateBuilder()
        {
            return new StandaloneReaderBuilder(_PatientData, PatientState);
        }

        /// <summary>
        /// Wraps a plain path in a new Exam with a fresh id. A DirectOpenFile that is still set
        /// takes precedence over this path.
        /// </summary>
        public void LaunchReview(string path)
        {
            var exam = new Exam();
            exam.ExamId = Guid.NewGuid();
            exam.Path = path;

            LaunchReview(new object[]{exam});
        }

        /// <summary>
        /// No named pipe is created for the reader in standalone mode.
        /// </summary>
        protected override void _CreateReaderNamedPipe()
        {
        }
    }
}
