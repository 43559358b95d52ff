/*
 * Drives an external recorder during live recordings and maps its files onto exams.
 * Nic1RecordingState opens a WCF channel to the recorder on demand through RecorderIF and replaces
 * the channel when it faults. Every query method reaches the recorder through that property and
 * turns a failure into a log entry plus a neutral result. It keeps one Nic1ExamInfo per recorded
 * file: the constructor seeds the entry for the starting exam, GetRecordedPathForExam fills in its
 * path, and DetectRecordingSplit adds a numbered copy of the exam each time the recorder moves to
 * a new file. OpenClosePatientInfoWindow works on the recorder window through UI Automation and a
 * native window message instead of the channel.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Automation;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Holds the recorder channel and the list of recorded files for one recording session,
    /// starting from the exam passed to the constructor.
    /// </summary>
    class Nic1RecordingState
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Nic1RecordingState));
        /// <summary>
        /// Cached channel, created lazily by RecorderIF and dropped once its communication state
        /// turns Faulted.
        /// </summary>
        private IRecorderCommunicator _recorderIF = null;

        /// <summary>
        /// One entry per recorder file, in the order the files were seen. DetectRecordingSplit
        /// compares against the last entry's path, and the count gives the next split number.
        /// </summary>
        public List<Nic1ExamInfo> Nic1ExamInfos = new List<Nic1ExamInfo>();

        public Nic1RecordingState(ModalityFlags flags, Guid examId)
        {
            this.ModalityFlags = flags;
            // Seeding one entry here gives First() and Last() in the other methods an element to
            // read.
            Nic1ExamInfo examInfo = new Nic1ExamInfo(examId);
            this.Nic1ExamInfos.Add(examInfo);
        }

        public IRecorderCommunicator RecorderIF
        {
            get
            {
                // A cached channel is reused unless WCF reports it Faulted. A faulted channel can
                // no longer carry calls, so it is aborted and a new one is built below.
                if (_recorderIF != null)
                {
                    ICommunicationObject c = _recorderIF as ICommunicationObject;
                    if (c != null && c.State == CommunicationState.Faulted)
                    {
                        _logger.Error("(get) RecorderIF - RecorderIF communications object is in the Faulted state. Will try to create a new instance.");
                        c.Abort();
                        _recorderIF = null;
                    }
                    else
                        return _recorderIF;
                }

                try
                {
                    IRecorderCommunicator recorderIF = null;
                    // The condition increments before comparing, so the body runs at most 30
                    // times. With the 500 ms pause after each failed try, the property can block
                    // for about 15 seconds.
                    for (int i = 0; i++ < 3 * 10; )
                    {
                        try
                        {
                            _logger.Info("(get) RecorderIF - create communications object.");
                            recorderIF = ChannelFactory<IRecorderCommunicator>.CreateChannel(PatientNervusWrapperPipeHelper.CreateBinding(true), PatientNervusWrapperPipeHelper.GetEndpoint());
                            if (recorderIF != null)
                            {
                                // Ping confirms that the recorder actually answers. A failed ping
                                // falls into the catch and then the retry pause.
                                recorderIF.Ping();
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Info("(get) RecorderIF - Ping error", e);
                        }

                        Thread.Sleep(500);
                    }

                    _recorderIF = recorderIF;

                    return recorderIF;
                }
                catch (Exception e)
                {
                    _logger.Error("(get) RecorderIF failed.", e);
                }

                // Reached only when something outside the retry loop throws.
                return null;
            }
        }

        public ModalityFlags ModalityFlags
        {
            get;
            set;
        }
        /// <summary>
        /// Returns false both when the recorder reports it is not running and when the call throws.
        /// </summary>
        public bool IsRecorderRunning
        {
            get
            {
                try
                {
                    return this.RecorderIF.IsRecorderRunning();
                }
                catch (Exception e)
                {
                    _logger.Error("(get) IsRecorderRunning failed.", e);
                }

                return false;
            }
        }
        /// <summary>
        /// Returns ExternalRecorderMode.None on any error, which GetStableRecordingMode treats the
        /// same as a mode not known yet.
        /// </summary>
        public ExternalRecorderMode RecorderMode
        {
            get
            {
                try
                {
                    return this.RecorderIF.GetRecorderMode();
                }
                catch (Exception e)
                {
                    _logger.Error("(get) RecorderMode failed.", e);
                }

                return ExternalRecorderMode.None;
            }
        }

        /// <summary>
        /// Polls RecorderMode while it reads None, at most 10 more times 100 ms apart, so it waits
        /// about one second and may still return None. Example: the reads None, None, then a real
        /// mode return after two sleeps.
        /// </summary>
        public ExternalRecorderMode GetStableRecordingMode()
        {
            ExternalRecorderMode mode = this.RecorderMode;
            for (int i = 1; i <= 10 && mode == ExternalRecorderMode.None; mode = this.RecorderMode, i++)
            {
                Thread.Sleep(100);
                _logger.Debug("GetStableRecordingMode retry - retry count is " + i);
            }

            return mode;
        }

        /// <summary>
        /// Stores the recorder's current file on the exam only for the first recording of the
        /// session, when there is exactly one entry and its path is still empty. The filename is
        /// read before that check, so the recorder is queried even when nothing gets stored.
        /// </summary>
        public void GetRecordedPathForExam(Exam exam)
        {
            try
            {
                _logger.Info("Getting exam path in rec area. ExamId: " + exam.ExamId);
                string path = this.RecorderIF.GetCurrentExamFilename();

                if (!string.IsNullOrEmpty(exam.RecordedPath) || Nic1ExamInfos.Count != 1 || !string.IsNullOrEmpty(Nic1ExamInfos.First().ExamPath))
                {
                    _logger.Warn("RecordedPath already set. ExamId: " + exam.ExamId);
                }

                if (this.Nic1ExamInfos.Count == 1 && string.IsNullOrEmpty(this.Nic1ExamInfos.First().ExamPath))
                {
                    this.Nic1ExamInfos.First().ExamPath = path;


                    exam.RecordedPath = path;
                    exam.RecordedDate = DateTime.Now;
                    exam.RecordingMode = (int) RecordingMode.LiveRecording;
                    // HasVideo reads the recorder's current video folder, so it reflects the
                    // recording in progress at the time of this call.
                    exam.HasVideo = this._HasCurrentRecordingVideo();
                }
            }
            catch (Exception e)
            {
                _logger.Error("GetRecordedPathForExam failed.", e);
            }
        }

        /// <summary>
        /// Compares the recorder's current file with the last known one. When they differ and the
        /// new name is not empty, the recorder has started a new file, and a copy of the exam is
        /// made for it. Returns that copy, or null when nothing changed or the recorder call
        /// failed.
        /// </summary>
        public Exam DetectRecordingSplit(Exam exam)
        {
            Exam newExam = null;

            try
            {
                string path = this.RecorderIF.GetCurrentExamFilename();
                if (path != this.Nic1ExamInfos.Last().ExamPath && !string.IsNullOrEmpty(path))
                {
                    newExam = new Exam(exam);
                    newExam.ExamId = Guid.NewGuid();
                    // The split number is the entry count plus one. With only the first file
                    // known, count 1 gives suffix (2); the new entry is added below, so the next
                    // split gets (3).
                    newExam.Id = this._GetUniqueExamId(exam.Id, this.Nic1ExamInfos.Count + 1);
                    newExam.RecordedDate = DateTime.Now;
                    newExam.RecordedPath = path;
                    newExam.HasVideo = this._HasCurrentRecordingVideo();
                    // The copy starts its own workflow at Initiated instead of inheriting the
                    // source exam's state.
                    newExam.WorkflowState = null;
                    newExam.WorkflowStateId = FixedWorkflowStates.Initiated;

                    Nic1ExamInfo examInfo = new Nic1ExamInfo(newExam.ExamId);
                    examInfo.ExamPath = path;
                    this.Nic1ExamInfos.Add(examInfo);
                }
            }
            catch (Exception e)
            {
                _logger.Error("DetectRecordingSplit failed.", e);
            }

            return newExam;
        }

        /// <summary>
        /// Opens the recorder's info window by sending a command to its main window, then presses
        /// that window's close button. Both pauses come from app settings in milliseconds and
        /// default to 1000 when a setting is missing or not an integer. Any lookup that finds
        /// nothing logs a warning and ends the method.
        /// </summary>
        public void OpenClosePatientInfoWindow()
        {
            try
            {
                int openDelay;
                int closeDelay;

                if (!int.TryParse(ConfigurationManager.AppSettings["Nic1WaitBeforeSendingPatientPanelOpen_mS"], out openDelay))
                {
                    openDelay = 1000;
                }

                if (!int.TryParse(ConfigurationManager.AppSettings["Nic1WaitBeforeSendingPatientPanelClose_mS"], out closeDelay))
                {
                    closeDelay = 1000;
                }

                _logger.Debug("OpenClosePatientInfoWindow - Nic1WaitBeforeSendingPatientPanelOpen_mS: " + openDelay + " - Nic1WaitBeforeSendingPatientPanelClose_mS: " + closeDelay);

                // Searches only top-level windows, matching on the window class name.
                AutomationElement nervus = AutomationElement.RootElement.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "NicOneRecorder"));
                if (nervus == null)
                {
                    _logger.Warn("Recorder main window not found.");
                    return;
                }

                // The window gets focus before the open delay so that it is active before it
                // receives the command.
                nervus.SetFocus();

                Thread.Sleep(openDelay);
                IntPtr hWnd = new IntPtr(nervus.Current.NativeWindowHandle);
                _logger.Debug("Send command to Recorder - Open Test Properties Info window.");
                // Sends WM_COMMAND with the command id in wParam. SendMessage blocks until the
                // recorder window has processed the message.
                SendMessage(hWnd, WM_COMMAND, TEST_INFO_CMD_ID, 0);
                // The close delay gives the info window time to appear before the search for it.
                Thread.Sleep(closeDelay);
                // Searches everything under the recorder window for the element with automation id
                // 2020.
                AutomationElement infoWin = nervus.FindFirst(TreeScope.Descendants,
                    new PropertyCondition(AutomationElement.AutomationIdProperty, "2020"));

                if (infoWin == null)
                {
                    _logger.Warn("Recorder Patient Info window not found.");
                    return;
                }

                AutomationElement buttonClose = infoWin.FindFirst(TreeScope.Descendants,
                    new PropertyCondition(AutomationElement.AutomationIdProperty, "158"));
                if (buttonClose == null)
                {
                    _logger.Warn("Recorder Patient Info - Close button not found.");
                    return;
                }

                // Presses the button through the UI Automation invoke pattern rather than a
                // simulated mouse click.
                InvokePattern clickPattern = buttonClose.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;

                if (buttonClose == null)
                {
                    _logger.Warn("Recorder Patient Info - Close button not clickable.");
                    return;
                }

                _logger.Debug("Recorder Patient Info - Close button pushed.");
                clickPattern.Invoke();
            }
            catch (Exception e)
            {
                _logger.Error("OpenClosePatientInfoWindow failed.", e);
            }
        }

        /// <summary>
        /// True when the recorder's current video folder holds at least one file with an .avi
        /// extension, compared without regard to case, so ".AVI" also counts. Any error, including
        /// a missing folder, yields false.
        /// </summary>
        private bool _HasCurrentRecordingVideo()
        {
            try
            {
                return (from f in Directory.EnumerateFiles(this.RecorderIF.GetCurrentVideoPath()).ToList()
                        where Path.GetExtension(f).Equals(".avi", StringComparison.InvariantCultureIgnoreCase)
                        select f).ToList().Count > 0;
            }
            catch (Exception e)
            {
                _logger.Error("_HasCurrentRecordingVideo failed.", e);
            }

            return false;
        }

        /// <summary>
        /// Builds a numbered id for a split exam. Example: currentId "FENVEZA 12 (1)" with splitNo 3
        /// gives "FENVEZA 12 (3)", because an existing "(n)" suffix is replaced rather than stacked.
        /// </summary>
        private string _GetUniqueExamId(string currentId, int splitNo)
        {
            try
            {
                // The id group takes runs of word characters, each followed by optional hyphens
                // and spaces. Example: "ABC-7" with splitNo 2 gives id "ABC-7" and the result
                // "ABC-7 (2)".
                Regex pattern = new Regex(@"(?<id>(\w+\-*\s*)+)(\((?<no>[0-9]+)\))*");
                Match match = pattern.Match(currentId);

                string id = match.Groups["id"].Value;
                string no = match.Groups["no"].Value;

                // When the id contains no word character at all, the match fails, both groups are
                // empty, and the whole id is kept.
                if (string.IsNullOrEmpty(id))
                {
                    id = currentId;
                }

                // TrimEnd drops the space the pattern takes in before a "(n)", so the new suffix
                // is not preceded by two spaces.
                return string.Format("{0} ({1})", id.TrimEnd(new char[] { ' ' }), splitNo);
            }
            catch (Exception)
            {
            }

            // Reached only when the regex step throws. For a null id the concatenation yields just
            // "(n)".
            return currentId + "(" + splitNo + ")";
        }

        #region Native method windows
        /// <summary>
        /// The standard Win32 code for a command message.
        /// </summary>
        const uint WM_COMMAND = 0x0111;
        const Int32 TEST_INFO_CMD_ID = 40462;

        [DllImport("User32.dll")]
        private static extern bool SendMessage(IntPtr hWnd, uint Msg, Int32 wParam, Int32 lParam);
        #endregion
    }

    /// <summary>
    /// Bookkeeping for one recorded file: the exam it belongs to and its path on the recorder.
    /// </summary>
    class Nic1ExamInfo
    {
        public Nic1ExamInfo(Guid examId)
        {
            this.ExamId = examId;
        }

        public Guid ExamId
        {
            get;
            set;
        }
        public string ExamPath
        {
            get;
            set;
        }
        public Guid AccessCode
        {
            get;
            set;
        }
        public bool IsOnlineImportNotPossibleLogged
        {
            get;
            set;
        }
        public bool IsEmptyAccessCodeLogged
        {
            get;
            set;
        }
    }
}
