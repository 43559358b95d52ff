/*
 * Launches external programs for an exam: the recording application named in the modality's XML
 * file, a review reader, and a remote-control instance of the acquisition program. Each public
 * entry point first calls _Prepare, which stores the exam and visit from the untyped states array
 * in fields that later steps read, so states must begin with an Exam and then a Visit. Launch
 * checks confirm that the configured executable exists and that no recording application of any
 * modality is already running. _RunProcess assembles the command line and starts the process
 * through IRunProcessService. Errors either show a modality-configuration message or are stored in
 * _State.Error.
 */
using System;
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Xml;
using System.Linq;
using System.Reflection;
using ralvaTra.Localization;
using log4net;
using System.ServiceModel;


namespace ralvaTra.Patient.ViewModels.Services
{
    public class ApplicationLauncher: ILaunchService
    {
       
        private const string _readerName = @"Fenmerio.Review.exe";
        private const string _desktopReaderName = @"Fenmerio.Desktop.Review.exe";

        private Visit _Visit { get; set; }
        private Exam _Exam { get; set; }

        private IPatientData _PatientDataSource { get; set; }
        private PatientStateManager _State { get; set; }
        
        private ILog _logger = LogManager.GetLogger(typeof(ApplicationLauncher));

        public ApplicationLauncher(IPatientData source, PatientStateManager state)
        {
            _State = state;
            _PatientDataSource = source;
        }

        /// <summary>
        /// Needs at least two states, with an Exam first and a Visit second; extra entries are
        /// ignored. Any mismatch throws NotSupportedException, which the public callers record in
        /// _State.Error.
        /// </summary>
        private void _Prepare(params Object[] states)
        {
            if (states == null || states.Length < 2)
            {
                throw new NotSupportedException("Exam and Visit must be supplied!");
            }

            Exam exam = states[0] as Exam;
            Visit visit = states[1] as Visit;

            if (exam == null || visit == null)
            {
                throw new NotSupportedException("Exam and Visit must be supplied!");
            }

            _Visit = visit;
            _Exam = exam;
        }

        public Boolean CanLaunchRecord(params Object[] states)
        {
            LaunchServiceStatus status;
            return CanLaunchRecord(out status, states);
        }

        /// <summary>
        /// status stays Unknown when preparation or file reading fails before a check runs. XML
        /// parse errors and InvalidOperationException are treated as a misconfigured modality and
        /// shown to the user, while any other exception is stored in _State.Error; all three paths
        /// return false.
        /// </summary>
        public Boolean CanLaunchRecord(out LaunchServiceStatus status, params Object[] states)
        {
            status = LaunchServiceStatus.Unknown;
            try
            {
                _Prepare(states);
                return _CanLaunchRecord(out status);
            }
            catch (XmlException)
            {
                _ShowModalityFileError();
            }
            catch (InvalidOperationException)
            {
                _ShowModalityFileError();
            }
            catch (Exception ex)
            {
                _State.Error = ex;
            }

            return false;
        }
       
        /// <summary>
        /// Runs two checks in order. The exam's own recording executable must exist, and then every
        /// modality's recording program is looked up by process name; a single running instance of
        /// any of them turns the status into FileLocked.
        /// </summary>
        private Boolean _CanLaunchRecord(out LaunchServiceStatus status)
        {
            //testing whether the application excutable file exists
            ModalityXmlFileHelper helper = new ModalityXmlFileHelper(_State.IsAcquire);
            helper.Open(_Exam.ExamType.Modality.ClientModalityXmlFileName(_State.LoginViewModel.SelectedConnection));
            if (!_CanRunProcess(helper.RecordNode, out status))
            {
                return false;
            }

            //checking whether another scanning is running
            Boolean isExaminationRunning = false;
            foreach (var modality in _State.Modalities)
            {
                try
                {
                    helper = new ModalityXmlFileHelper(_State.IsAcquire);
                    helper.Open(modality.ClientModalityXmlFileName(_State.LoginViewModel.SelectedConnection));

                    // The process name is the record application's file name without its
                    // extension, so a path "C:\Apps\Rec.exe" looks for processes named "Rec".
                    var processes = System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(helper.RecordNode.ApplicationPath));
                    try
                    {
                        if (processes.Count() > 0)
                        {
                            isExaminationRunning = true;
                            break;
                        }
                    }
                    finally
                    {
                        foreach (var exeProccess in processes)
                        {
                            exeProccess.Dispose();
                        }
                    }
                }
                catch (XmlException)
                {
                }
            }
            if (isExaminationRunning)
            {
                status = LaunchServiceStatus.FileLocked;
            }
                
            // At this point status is either OK or FileLocked, because a missing executable
            // already returned; only OK allows the launch.
            return status == LaunchServiceStatus.OK;
        }

        public Boolean LaunchRecord(params Object[] states)
        {
            return LaunchRecordWithExitAction(null, states);
        }
        
        public Boolean LaunchRecordWithExitAction(EventHandler exitAction, params Object[] states)
        {
            int processId;
            return LaunchRecordWithExitAction(exitAction, out processId, states);
        }

        /// <summary>
        /// Returns the id reported by IRunProcessService, or leaves processId at 0 when
        /// preparation, the checks or the start fail. The exit action, if given, is handed to the
        /// service for when the process ends.
        /// </summary>
        public Boolean LaunchRecordWithExitAction(EventHandler exitAction, out int processId, params Object[] states)
        {
            processId = 0;
            try
            {
                _Prepare(states);
                ModalityXmlFileHelper helper = new ModalityXmlFileHelper(_State.IsAcquire);
                helper.Open(_Exam.ExamType.Modality.ClientModalityXmlFileName(_State.LoginViewModel.SelectedConnection));

                _logger.Info("LaunchRecordWithExitAction called for - PatientId: " + _Visit.PatientId.ToString() + ", VisitId: " + _Visit.VisitId.ToString() + ", ExamId: " + _Exam.ExamId.ToString());

                LaunchServiceStatus status;
                // The check reopens the XML files on its own, while the helper opened above
                // supplies the record node that is actually launched.
                if (!_CanLaunchRecord(out status))
                {
                    return false;
                }

                processId = _RunProcess(helper.RecordNode, exitAction);
                return true;
            }
            catch (XmlException)
            {
                _ShowModalityFileError();

            }
            catch (InvalidOperationException)
            {
                _ShowModalityFileError();
            }
            catch (Exception ex)
            {
                _State.Error = ex;
            }

            return false;
        }

        private void _ShowModalityFileError()
        {
            ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.ErrorRecordingString, Strings.ModalityNotConfiguredString, null);
        }

        /// <summary>
        /// Opens an exam in the review reader, and stops after telling the user if the exam sits on
        /// a disconnected archive. A review node from the modality file with a non-blank
        /// application path takes priority. Otherwise the reader beside the entry assembly is used
        /// with the server address passed as /URL, but an already running reader reached through
        /// OpenExamHelper is asked first to open the exam.
        /// </summary>
        public void LaunchReview(params Object[] states)
        {
            
            try
            {
                _Prepare(states);

                ReaderParameters readerParameters = new ReaderParameters(states);

                if (IsOnDisconnectedArchive(_Exam))
                {
                    return;
                }

                ModalityXmlFileHelper helper = new ModalityXmlFileHelper(_State.IsAcquire);
                ModalityXmlFileHelper.ModalityNode node = new ModalityXmlFileHelper.ModalityNode();
                ModalityXmlFileHelper.ModalityNode modifiedNode = null;

                String reviewModalityFile = _Exam.ExamType.Modality.ClientModalityXmlFileName(_State.LoginViewModel.SelectedConnection);

                if (helper.Exists(reviewModalityFile))
                {
                    helper.Open(reviewModalityFile);

                    if (helper.ReviewNode != null && helper.ReviewNode.ApplicationPath.Trim().Length > 0)
                    {
                        modifiedNode = helper.ReviewNode;
                    }
                }

                if (modifiedNode == null)
                {
                    string folderName = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    node.ApplicationPath = Path.Combine(folderName, GetApplicationName(hint: "Reader")) + " /URL=" + _State.GetReaderServerAddress(_Exam.ExamId);

                    try
                    {
                        IOpenExam openExamService;
                        if ((openExamService = OpenExamHelper.Connect()) != null)
                        {
                            openExamService.OpenExam(_Exam.ExamId, readerParameters);
                            return;
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    node = modifiedNode;
                }

                // The three prefix fields take the values of a freshly constructed node, so the
                // review launch does not use the prefixes configured in the file.
                ModalityXmlFileHelper.ModalityNode emptyNode = new ModalityXmlFileHelper.ModalityNode();
                node.ExamPre = emptyNode.ExamPre;
                node.VisitPre = emptyNode.VisitPre;
                node.PatientPre = emptyNode.PatientPre;

                if (readerParameters.IsMoveExamToReviewedWorkflowStateRequested)
                {
                    // This replaces any parameters that came from the review node.
                    node.Parameters = "/MOVE_EXAM_TO_REVIEWED";
                }

                _RunProcess(node);
            }
            catch(ralvaTra.Signum.Data.NotReadyException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _State.Error = ex;
            }
        }

        public void LaunchApplication(params Object[] states)
        {
           
            try
            {
                Exam exam = states[0] as Exam;
                Visit visit = states[1] as Visit;
            }

            catch (Exception ex)
            {
                _State.Error = ex;
            }
        }

        /// <summary>
        /// Checks the mapped path rather than the configured one, so a configured routine
        /// executable passes only when the pro executable exists.
        /// </summary>
        private Boolean _CanRunProcess(ModalityXmlFileHelper.ModalityNode node, out LaunchServiceStatus status)
        {
            String executable = node.ApplicationPath;

            // Schematic support for Fenmerio Pro.
            // Currently Fenmerio Pro cannot use routine versions, so mapping is done here so that we for example do not need two seperate 
            // plugins in a spatial product.
            executable = _MapRoutineToPro(executable);

            if (!File.Exists(executable))
            {
                _logger.Error("_CanRunProcess - application not found: " + executable);
                status = LaunchServiceStatus.FileNotFound;
            }
            else
            {
                status = LaunchServiceStatus.OK;
            }


            return status == LaunchServiceStatus.OK;
        }

        /// <summary>
        /// Finds the routine executable name without regard to case and replaces it, along with
        /// everything after it, by the lower-case pro name while keeping the folder part. For
        /// example, "D:\Bin\" followed by the routine name becomes "D:\Bin\" followed by the pro
        /// name; a path without the routine name comes back unchanged.
        /// </summary>
        private static string _MapRoutineToPro(string executable)
        {
            int routineIndex = executable.ToLower().IndexOf("fenmerio.acquire.routine.exe");
            return routineIndex >= 0 ? executable.Substring(0, routineIndex) + "fenmerio.acquire.pro.exe" : executable;
        }

        /// <summary>
        /// Builds the argument string from the node and the prepared visit, exam and patient, then
        /// starts the process and returns the id from IRunProcessService.
        /// </summary>
        private int _RunProcess(ModalityXmlFileHelper.ModalityNode node, EventHandler exitAction = null)
        {
            //process parameters string:
            //  {applications specific} {VisitPre} {ExamPre} {PatientPre}"{PatientId}"
            String parameters = node.Parameters + " ";

            // Each prefix is followed by its id in braces, so Parameters "/A", VisitPre "/V" and
            // visit id g give "/A /V{g} " up to this point.
            if (!String.IsNullOrEmpty(node.VisitPre))
            {
                parameters = parameters + node.VisitPre + "{" + _Visit.VisitId.ToString() + "} ";
            }
            if (!String.IsNullOrEmpty(node.ExamPre))
            {
                parameters = parameters + node.ExamPre + "{" + _Exam.ExamId.ToString() + "} ";
            }
            if (!String.IsNullOrEmpty(node.PatientPre) && _Visit.Patient != null && _Visit.Patient != null)
            {
                // The patient id goes in double quotes with no trailing space.
                parameters = parameters + node.PatientPre + "\"" + _Visit.Patient.Id + "\"";
            }

            string param = "";
            string executable;
            {
                // Everything from the first " /" in ApplicationPath onward is treated as
                // arguments. For example, "C:\R\App.exe /URL=x" gives the executable
                // "C:\R\App.exe" and the leading arguments "/URL=x"; a match at index 0 is not
                // split.
                int i = node.ApplicationPath.IndexOf(" /");
                executable = node.ApplicationPath;
                string parametersExecutable = "";
                if (i > 0)
                {
                    executable = node.ApplicationPath.Substring(0, i);
                    parametersExecutable = node.ApplicationPath.Substring(i + 1);
                }
                param = parametersExecutable + " ";
            }
            // Same routine-to-pro mapping as in _CanRunProcess, so the checked file is the one started.
            executable = _MapRoutineToPro(executable);
            param = param + parameters;
            string path = "";
            if (!string.IsNullOrEmpty(_Exam.Path))
            {
                // The single-quoted exam path always comes first, so the final line reads
                // "/PATH='p' {path arguments} {parameters}", and it starts with a space when the
                // exam has no path.
                path = string.Format("/PATH='{0}'", _Exam.Path);
            }

            if (exitAction != null)
            {
                return ServiceContainer.Current.GetService<IRunProcessService>().RunWithExitAction(executable, path + " " + param, exitAction);
            }
            else
            {
                return ServiceContainer.Current.GetService<IRunProcessService>().Run(executable, path + " " + param);
            }
        }

        /// <summary>
        /// Only the "Reader" hint is supported. The desktop reader is chosen on acquisition
        /// stations when its file name resolves against the current working directory, and any
        /// other hint throws NotImplementedException.
        /// </summary>
        public virtual String GetApplicationName(String hint)
        {
            if (hint == "Reader")
            {
                // upgrade for desktop
                if (_State.IsAcquire && File.Exists(_desktopReaderName))
                {
                    return _desktopReaderName;
                }
                return _readerName;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true when the exam's archive is marked disconnected, after showing the error
        /// synchronously on the UI dispatcher; a null archive location counts as connected.
        /// </summary>
        public static Boolean IsOnDisconnectedArchive(Exam exam)
        {
            if (exam.ArchiveLocation != null && exam.ArchiveLocation.Disconnected == true)
            {
                Application.Current.Dispatcher.Invoke(new Action<string, string, Window>(ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage), Strings.ErrorOpeningExamError, String.Format(Strings.ArchiveDisconnectedMessageString, exam.ArchiveLocation.Label, exam.ArchiveLocation.Path), null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the pro acquisition executable from this process's own folder, passing the exam
        /// id after /r and the selected connection's remote-control endpoint after /m. It returns
        /// true even when an exception was reported.
        /// </summary>
        public Boolean LaunchRemoteControl(params Object[] states)
        {
            try
            {
                _Prepare(states);

                // Create the remote control client url
                BindingsFactory factory = new BindingsFactory(_State.LoginViewModel.SelectedConnection.ConnectionScheme, true, false);
                var remoteControlUri = factory.CreateRemoteControlEndpointUri(
                                            _State.LoginViewModel.SelectedConnection.Port, 
                                            true, 
                                            _State.LoginViewModel.SelectedConnection.Host,
                                            false
                                            );

                string executable 
                    = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)
                            + "\\" + "Fenmerio.Acquire.Pro.exe";

                bool exeExist = File.Exists(executable);
                _logger.Info($"LaunchRemoteControl - (ISSUE-4206 extra logging) exe file {(exeExist ? "exists" : "does not exist")}");

                ServiceContainer.Current.GetService<IRunProcessService>().Run(executable, "/r" + _Exam.ExamId.ToString() + " /m" + remoteControlUri.AbsoluteUri);
            }
            catch (XmlException)
            {
                _ShowModalityFileError();
            }
            catch (InvalidOperationException)
            {
                _ShowModalityFileError();
            }
            catch (Exception ex)
            {
                _State.Error = ex;
            }

            return true;
            
        }
    }
}
