/*
 * Keeps the state of one exam opened through a reader service. It pulls segments, channel count,
 * notch frequency, exam, patient, video sync, license and events through _Reader, decompresses and
 * deserializes them into base-class properties, and sends event edits back. RefreshExamData picks
 * the batched GetExamData2 path for servers at 2.0 or later and per-item GetExamData calls for
 * older ones. A timer autosaves pending changes, and Close asks about unsaved work before tearing
 * down the reader, video helper and timers. A ReaderConnectionNotAvailableException assigned to
 * Error starts a background reconnect loop instead of being stored. Prune preview swaps in pruned
 * segments and video sync locally and keeps the previous ones for revert, while Prune and
 * UndoPrune ask the server to apply or undo a virtual prune.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using LicenseInfo = ralvaTra.Signum.Data.LicenseInfo;
using MessageBox = System.Windows.MessageBox;
using MessageBoxResult = Toolbox.Utils.Interfaces.MessageBoxResult;
using Unity;

using ralvaTra.Signum.LittleHelper;


namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Builds on SignumStateManager and shares its _Reader, _Proxy, _closing flag, Segments and
    /// Events; nearly every exam-data call below goes through _Reader.
    /// </summary>
    public class ReaderStateManager : SignumStateManager, IEEGToPCTimeConverter 
    {
        #region Fields
        /// <summary>
        /// Static, so one logger serves every instance of this class.
        /// </summary>
        static private ILog _logger = LogManager.GetLogger(typeof(ReaderStateManager));
        /// <summary>
        /// Created on demand in _HandleVideoSyncRefresh once the video player version is above 1,
        /// and disposed and cleared in Close.
        /// </summary>
        private VideoEndpointsHelper _veh = null;
        /// <summary>
        /// Caches the answer of _Reader.CanModify(). This private field is never cleared in this
        /// class, so the first answer obtained holds for the object's lifetime.
        /// </summary>
        private bool? _canModify;
        /// <summary>
        /// Wraps the proxy's license client. RefreshExamData2 feeds it with the license info read
        /// from the reader.
        /// </summary>
        protected ReviewLicenseClient _reviewLicenseClient;
        /// <summary>
        /// Set only by _HandlePatientInfoRefresh, from the patient id the reader reports.
        /// </summary>
        protected Guid _currentPatientId;
        /// <summary>
        /// System.Threading.Timer created by _StartAutoSaveTimer and stopped by _StopAutoSaveTimer;
        /// its callback runs on a thread-pool thread.
        /// </summary>
        private Timer _autoSaveTimer;
        /// <summary>
        /// Guard that lets only one chunked event download run at a time. It is volatile because it
        /// is set and read on thread-pool threads started by Task.Run.
        /// </summary>
        private volatile bool _isGettingEvents;
        /// <summary>
        /// Lazily filled by VideoPlayerVersion and never reset, so the version is worked out at
        /// most once per instance.
        /// </summary>
        private int? _videoPlayerVersion;
        /// <summary>
        /// Segments as they were before _Prune replaced them; _Revert puts them back.
        /// </summary>
        private Segments _originalSegments;
        /// <summary>
        /// Only touched by _PrunedEventsCollectionChanged, which mirrors add and remove actions
        /// into it while prune preview is on.
        /// </summary>
        private EventCollection _originalEvents;
        /// <summary>
        /// Deep copy of the video sync info taken by _Prune before pruning, so _Revert can reset
        /// the video files to it.
        /// </summary>
        private VideoSyncInfo _originalVideoSync;
        private bool _isInPrunePreviewMode;
        private UserConfiguration _userConfiguration;
        /// <summary>
        /// A non-null value means a reconnect is in progress. The Error setter and ReconnectAsync
        /// check it so that a second connection failure does not start another worker.
        /// </summary>
        private BackgroundWorker _reconnectThread;
        /// <summary>
        /// Used both as the first delay and as the period, so the autosave callback fires every
        /// 10000 ms.
        /// </summary>
        private TimeSpan _autoSaveInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The Segments object seen on the last dead-view update. It starts as an empty Segments,
        /// so the first update compares against that.
        /// </summary>
        private Segments _lastRefreshSegments = new Segments();
    
        public VideoEndpointsHelper VideoEndpointsHelper
        {
            get { return _veh; }
        }
        #endregion //Fields

        #region Properties

        /// <summary>
        /// Lazily computed write permission. Without a reader it returns false and caches nothing,
        /// so a later call can still query the reader once it exists.
        /// </summary>
        public bool CanModify
        {
            get
            {
                if (_canModify.HasValue) return _canModify.Value;

                if (_Reader == null) return false;

                _canModify = _Reader.CanModify();
                return _canModify.Value;
            }
        }

        /// <summary>
        /// Patient data can be edited when no exam is selected. With an exam, the user needs Create
        /// access on it and the exam must not be a retrieved local copy. Both enum values are cast
        /// to int, so they are compared by number.
        /// </summary>
        public bool CanModifyPatient
        {
            get
            {
                if (_Reader == null) return false;

                if (CurrentExam == null) return true;
                return ((int)CurrentExam.CurrentUserAccessLevel == (int)AccessLevel.Create && 
                        !CurrentExam.IsRetrievedLocalCopy);
            }
        }

        public UserConfiguration Configuration
        {
            get { return _userConfiguration; }
            set { _userConfiguration = value; }
        }


        /// <summary>
        /// Exposes the review wrapper instead of the proxy's raw license client. After the
        /// parameterless constructor this returns null, because that constructor creates no
        /// wrapper.
        /// </summary>
        public override Patient.Data.LicenseClient LicenseClient
        {
            get
            {
                return _reviewLicenseClient;
            }
        }

        /// <summary>
        /// Derived state managers can override this to report a light reader; here it is always
        /// false.
        /// </summary>
        public virtual bool IsLightReader { get { return false; } }

        #endregion //Properties

        /// <summary>
        /// Close reads IsMoveExamToReviewedWorkflowStateRequested from these parameters to decide
        /// whether to offer the Reviewed workflow step.
        /// </summary>
        public ReaderParameters ReaderParams { get; set; } = new ReaderParameters();

        #region  c-tors

        /// <summary>
        /// Wires this instance to the proxy's static-data refresh, the perspective change event and
        /// the static user configuration. Because the configuration event is static, it keeps this
        /// object reachable until Dispose unsubscribes.
        /// </summary>
        public ReaderStateManager(IPatientData patientData,
                                  PatientStateManager proxy,
                                  Guid instanceId,
                                  PerspectiveSelector perspectiveSelector=null)
            :base(patientData, proxy, instanceId, perspectiveSelector)
        {
            _logger.Debug("ReaderStateManager created");
            // These subscriptions are removed in _ClearEvents and matched there. The config
            // subscription is removed in Dispose.
            _Proxy.StaticDataRefreshed += _StaticDataRefreshed;
            _reviewLicenseClient = new ReviewLicenseClient(proxy.LicenseClient);
            PerspectiveChanged += _PerspectiveChanged;

            UserConfiguration.CurrentConfiguration.ConfigChanged += CurrentConfiguration_ConfigChanged;
        }

        /// <summary>
        /// Passes a null proxy to the base and subscribes to nothing, so none of the proxy-driven
        /// refreshes reach an instance built this way.
        /// </summary>
        public ReaderStateManager() 
            : base((PatientStateManager)null)
        {
            _logger.Debug("ReaderStateManager created");
        }
        #endregion //c-tors

        #region Methods

        /// <summary>
        /// The view models are created only after base.SetInterfaces has stored the display, and
        /// each call replaces ViewModels with a new set.
        /// </summary>
        public override void SetInterfaces(IReviewDisplay reviewDisplay)
        {
            base.SetInterfaces(reviewDisplay);
            ViewModels = _CreateViewModels();
        }

        /// <summary>
        /// Hook for derived classes to supply their own ReaderViewModels built on this state
        /// manager, the patient data and the proxy.
        /// </summary>
        protected virtual ReaderViewModels _CreateViewModels()
        {
            return new ReaderViewModels(this, _PatientData, _Proxy);
        }

        /// <summary>
        /// A window of its own for this reader (the standalone viewer opens one per file); the
        /// application's resources supply the view for this state. Not virtual: under Mono, which
        /// has no WPF, a virtual with a Window in its signature breaks every derived state manager.
        /// </summary>
        public Window CreateReader()
        {
            return new Window { DataContext = this, Content = this };
        }

        /// <summary>
        /// Both the due time and the period are the autosave interval in milliseconds, 10000 with
        /// the default value.
        /// </summary>
        protected override void _StartAutoSaveTimer()
        {
            _autoSaveTimer = new Timer(_AutoSave, null,
                                       (int) _autoSaveInterval.TotalMilliseconds,
                                       (int) _autoSaveInterval.TotalMilliseconds);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It saves only when the user may modify, changes are
        /// pending and no close is under way. Exceptions are logged here because an exception
        /// escaping a timer callback would end the process.
        /// </summary>
        private void _AutoSave(object state)
        {
            try
            {
                if (CanModify && PendingChanges && !_closing)
                {
                    SavePendingChanges();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Reacts only when the proxy is ready, this exam is not closing and the hint carries the
        /// Patient or Exam bit. For example, Patient|Exam leads to one _RefreshExamInfo call, while
        /// a hint with neither bit does nothing.
        /// </summary>
        private void _StaticDataRefreshed(object sender, PatientStateManager.StateManagerRefreshEventArgs e)
        {
            try
            {
                if (_Proxy.IsReady && !_closing)
                {
                    if (((e.RefreshHint & PatientStateManager.RefreshHints.Patient) ==
                        PatientStateManager.RefreshHints.Patient) ||
                        ((e.RefreshHint & PatientStateManager.RefreshHints.Exam) ==
                        PatientStateManager.RefreshHints.Exam))
                    {
                        _RefreshExamInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns false when a close is already running or the user cancels the save prompt.
        /// Otherwise it returns true, even when a teardown step failed and its exception went to
        /// Error. The order matters: prompt and save first, then stop background work, then dispose
        /// the reader and video helper, then clear the access code.
        /// </summary>
        public override bool Close(bool canCancel)
        {
            try
            {
                // Re-entrancy guard: a second Close while one is running returns false at once.
                if (_closing)
                    return false;

                _closing = true;

                var msService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (PendingChanges && CanModify)
                {
                    var mainWindow = ServiceContainer.Current.GetService<IMainWindow>();
                    MessageBoxResult res;
                    // canCancel decides whether the user is offered Cancel at all; the Yes/No form
                    // can never abort the close.
                    if (canCancel)
                    {
                        res = msService.ShowYesNoCancelQuestion(Strings.PendingChangesString,
                                                                Strings.SaveChangesQuestion,
                                                                Application.Current.MainWindow);
                    }
                    else
                    {
                        res = msService.ShowYesNoQuestion(Strings.PendingChangesString,
                                                          Strings.SaveChangesQuestion,
                                                          Application.Current.MainWindow);
                    } 
                
                    // Only a Cancel answer aborts the close, and it returns false. Yes saves first.
                    // Any other answer carries on closing without saving.
                    if (res == MessageBoxResult.Cancel)
                    {
                        _closing = false;
                        return false;
                    }
                    if (res == MessageBoxResult.Yes)
                        SavePendingChanges();
                }

                // Asks the reconnect worker to stop; _Reconnect checks CancellationPending between
                // attempts and before closing the tab.
                if (_reconnectThread != null)
                    _reconnectThread.CancelAsync();

                // The base class's info update timer is disposed and cleared so it cannot fire
                // against a reader that is about to be disposed.
                if (_InfoUpdateTimer != null)
                {
                    _InfoUpdateTimer.Dispose();
                    _InfoUpdateTimer = null;
                }

                if (_reconnectThread != null)         // if we need to reconnect, we need to have 
                    _reconnectThread.CancelAsync(); // some time for the thread to end itself

                // The autosave callback already skips saving while _closing is true; stopping the
                // timer here ends the callbacks altogether.
                _StopAutoSaveTimer();

                // The Reviewed workflow step is offered only when the user asked for it and the
                // close is not caused by an inactivity logout. Its failures go to the proxy's
                // Error, so the rest of the close still runs.
                if (!_Proxy.LoginViewModel.IsInactivityLogOut && ReaderParams.IsMoveExamToReviewedWorkflowStateRequested)
                {
                    try
                    {
                        string question = Strings.MarkPhysicianNameAsReviewerQuestion;

                        string fullQuestion = "Exam '" + CurrentExam.Id + "'\n\n" + question;
                        if (msService.ShowYesNoQuestion(Strings.ReviewString, fullQuestion, null) == MessageBoxResult.Yes)
                        {
                            // The Exam passed here carries only the keys and the new PhysicianId,
                            // and the accompanying name list holds just PhysicianId, so this call
                            // is meant to change that one property.
                            _PatientData.UpdateExamProperties(new Exam() { ExamId = CurrentExam.ExamId, VisitId = CurrentExam.VisitId, PhysicianId = _Proxy.LoginViewModel.LoggedInUser.UserId }, new[] { nameof(Exam.PhysicianId) });
                            _PatientData.SetWorkflowState(CurrentExam.ExamId, FixedWorkflowStates.Reviewed);
                            _Proxy.LocalPropertyChanged(LocalServiceHint.ExamsTab, CurrentExam.ExamId);
                        }
                    }
                    catch (Exception ex)
                    {
                        _Proxy.Error = ex;
                    }
                }

                // A failure in _ExamClosing is assigned to Error and does not stop the reader and
                // video helper from being disposed.
                try
                {
                    _ExamClosing();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }


                if (Reader != null)
                {
                    Reader.Dispose();
                    Reader = null;
                }

                if (_veh != null)
                {
                    _veh.Dispose();
                    _veh = null;
                }

                // The reader service is closed before the local-copy prompt, and the access code
                // is cleared so that _Reconnect refuses to reopen this exam afterwards.
                _TryCloseReader();
                _CheckDeleteRetrievedLocalCopy();    
                
                _AccessCode = Guid.Empty;    
                _ExamClosed();
                _closing = false;
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        return true;
        }

        /// <summary>
        /// Applies only to exams that are retrieved local copies. The user decides whether the
        /// retrieved exam data is deleted, and a No answer keeps it.
        /// </summary>
        private void _CheckDeleteRetrievedLocalCopy()
        {
            if (CurrentExam != null && CurrentExam.IsRetrievedLocalCopy)
            {
                var msService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (msService.ShowYesNoQuestion(Strings.DeleteLocalCopyQuestionString,
                                                Strings.DoYouWishToDeleteLocalCopyQuestionString) == MessageBoxResult.Yes)
                {
                    _PatientData.DeleteRetrievedExamData(CurrentExam.ExamId);
                }
            }
        }

        /// <summary>
        /// Change(-1, -1) sets an infinite due time and period, so no new callback is scheduled
        /// before the timer is disposed.
        /// </summary>
        private void _StopAutoSaveTimer()
        {
            if (_autoSaveTimer != null)
            {
                _autoSaveTimer.Change(-1, -1);
                _autoSaveTimer.Dispose();
                _autoSaveTimer = null;
            }
        }
        /// <summary>
        /// Removes the StaticDataRefreshed subscription made in the constructor before the base
        /// removes its own handlers.
        /// </summary>
        protected override void _ClearEvents()
        {
            _Proxy.StaticDataRefreshed -= _StaticDataRefreshed;
            base._ClearEvents();
        }

        protected override void _ExamClosed()
        {
            base._ExamClosed();
        }

        public override void RefreshExamData(ReaderRefreshHint hint)
        {
            using (new WaitCursor(false))
            {
            try
            {
                    if (ServerVersion >= new Version(2, 0))
                    {
                        RefreshExamData2(hint);
                    }
                    else
                    {
                        _DoOldRefresh(hint);
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    _logger.Error(ex);
                    Error = new ReaderConnectionNotAvailableException();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Collects the requested info types from the hint flags and fetches them in one
        /// GetExamData2 round trip, then handles each result in turn. Events and analyses are
        /// loaded through their own calls outside the batch. For example, hint Video|Events
        /// requests only VideoSyncInfo and starts the event download separately.
        /// </summary>
        protected override void RefreshExamData2(ReaderRefreshHint hint)
        {
            if (_closing)
                return;

            var infoTypes = new List<Guid>();
            // Only the exact All value adds these four types; the flag tests below add the others
            // according to the bits the hint carries.
            if (hint == ReaderRefreshHint.All)
            {
                infoTypes.Add(InfoTypes.Segments);
                infoTypes.Add(InfoTypes.ChannelCount);
                infoTypes.Add(ExtensionInfoTypes.NotchFrequencyInfo);
                infoTypes.Add(InfoTypes.LicenseInfo);
            }
            if ((hint & ReaderRefreshHint.Video) == ReaderRefreshHint.Video)
                infoTypes.Add(InfoTypes.VideoSyncInfo);

            if ((hint & ReaderRefreshHint.Events) == ReaderRefreshHint.Events)
            {
                // The returned task is not awaited, so the event download runs alongside the batch
                // request below.
                _GetEventsFromServerAsync();
            }
            if ((hint & ReaderRefreshHint.Exam) == ReaderRefreshHint.Exam)
                infoTypes.Add(InfoTypes.ExamId);

            if ((hint & ReaderRefreshHint.Patient) == ReaderRefreshHint.Patient)
                infoTypes.Add(InfoTypes.PatientId);

            if ((hint & ReaderRefreshHint.Analyses) == ReaderRefreshHint.Analyses)
                _RefreshAnalyses();

            _logger.Debug("Fetch Exam Data");
            // Each requested type is later located in the result with Single. A missing or
            // duplicated entry therefore throws and ends this refresh, and RefreshExamData logs
            // the exception.
            var res = _Reader.GetExamData2(infoTypes.ToArray());
            // SingleOrDefault over a Guid list yields Guid.Empty when the type is absent, so each
            // of these tests means "was this type requested".
            if (infoTypes.SingleOrDefault(s => s == InfoTypes.Segments) != Guid.Empty)
                Segments =
                    Tools.DataContractDeserialize<Segments>(_Decompress(res.Single(s => s.Type == InfoTypes.Segments).Data));

            if (infoTypes.SingleOrDefault(s => s == InfoTypes.ChannelCount) != Guid.Empty)
                ChannelCount = (int) Tools.DataContractDeserialize(
                    _Decompress(res.Single(s => s.Type == InfoTypes.ChannelCount).Data), typeof(int), false);

            if (infoTypes.SingleOrDefault(s => s == ExtensionInfoTypes.NotchFrequencyInfo) != Guid.Empty)
            {
                var notchFrequencyInfo = Tools.DataContractDeserialize<NotchFrequencyInfo>(
                    _Decompress(res.Single(s => s.Type == ExtensionInfoTypes.NotchFrequencyInfo).Data));
                _HandleNotchFrequencyRefresh(notchFrequencyInfo);
            }

            if (infoTypes.SingleOrDefault(s => s == InfoTypes.ExamId) != Guid.Empty)
            {
                // The server may send no data for the exam id. A null buffer skips decompression
                // and is passed on as is.
                byte[] buffer = res.Single(s => s.Type == InfoTypes.ExamId).Data;
                if (buffer != null)
                    buffer = _Decompress(buffer);
                _HandleExamInfoRefresh(buffer);
            }

            if (infoTypes.SingleOrDefault(s => s == InfoTypes.VideoSyncInfo) != Guid.Empty)
            {
                byte[]  buffer = res.Single(s => s.Type == InfoTypes.VideoSyncInfo).Data;
                if (buffer != null)
                    buffer = _Decompress(buffer);
                _HandleVideoSyncRefresh(buffer, false);
            }
            if (infoTypes.SingleOrDefault(s => s == InfoTypes.EventCollectionInfo) != Guid.Empty)
            {
                var buffer = res.Single(s => s.Type == InfoTypes.EventCollectionInfo).Data;
                if (buffer != null)
                    buffer = _Decompress(buffer);
                _HandleEventRefresh(buffer);
            }
            if (infoTypes.SingleOrDefault(s => s == InfoTypes.PatientId) != Guid.Empty)
            {
                var buffer = res.Single(s => s.Type == InfoTypes.PatientId).Data;
                if (buffer != null)
                    buffer = _Decompress(buffer);
                _HandlePatientInfoRefresh(buffer);
            }
            // If the license data cannot be decompressed or deserialized, licenseInfo stays null
            // and that null is still handed to the license client.
            if (infoTypes.SingleOrDefault(s => s == InfoTypes.LicenseInfo) != Guid.Empty)
            {
                LicenseInfo licenseInfo = null;
                try
                {
                    licenseInfo = Tools.DataContractDeserialize<LicenseInfo>(
                        _Decompress(res.Single(s => s.Type == InfoTypes.LicenseInfo).Data));
                }
                catch(Exception ex)
                {
                }

                _reviewLicenseClient.SetLicenseInfo(licenseInfo);
            }
 
            // A failure here is logged and leaves ImpedanceCollection at its previous value.
            if (infoTypes.SingleOrDefault(s => s == InfoTypes.ContinuousImpedanceInfo) != Guid.Empty)
            {
                try
                {
                    ImpedanceCollection = Tools.DataContractDeserialize<ContinuousImpedanceCollection>(
                        _Decompress(res.Single(s => s.Type == InfoTypes.ContinuousImpedanceInfo).Data));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// A missing info counts as UseDefault. UseDefault resolves to the editable global
        /// parameters when they exist and otherwise to the user configuration. Any other value is
        /// applied as the server sent it.
        /// </summary>
        private void _HandleNotchFrequencyRefresh(NotchFrequencyInfo notchFrequencyInfo)
        {
            if (notchFrequencyInfo == null)
                notchFrequencyInfo = new NotchFrequencyInfo {NotchFrequency = NotchFrequency.UseDefault};

            if (notchFrequencyInfo.NotchFrequency == NotchFrequency.UseDefault)
            {
                if (ConfigCache.GlobalParametersEditable != null)
                    SelectedNotchFilterFrequency = ConfigCache.GlobalParametersEditable.NotchFrequency;
                else
                    SelectedNotchFilterFrequency = UserConfiguration.CurrentConfiguration.SelectedNotchFilterFrequencyEnum;
            }
            else
            {
                SelectedNotchFilterFrequency = notchFrequencyInfo.NotchFrequency;
            }
        }

        /// <summary>
        /// Pulls event chunks from the reader on a pool thread until the reader returns null or the
        /// exam starts closing. Chunks are merged without notifying the view, and resets are sent
        /// at doubling intervals so long downloads refresh the UI less and less often. For example,
        /// resets come after about 1 s, then 2 s later, then 4 s later, at roughly 1, 3 and 7 s,
        /// plus one final reset at the end.
        /// </summary>
        private Task _FetchEventsAsync()
        {
            return Task.Run(() =>
                        {
                            // If a download is already running, this task completes at once
                            // without fetching anything.
                            if (_isGettingEvents)
                                return;

                            _isGettingEvents = true;
                            try
                            {
                                var stopWatch = Stopwatch.StartNew();
                                double interval = 1;
                                var timeSpan = TimeSpan.FromSeconds(interval);
                                var list = new List<EventMarker>();
                                byte[] chunk;
                                while (!_closing && (chunk = _Reader.GetEventsChunk()) != null)
                                {
                                    var buffer = _Decompress(chunk);
                                    _AddOrReplaceEvents(buffer, false);

                                    if (stopWatch.Elapsed > timeSpan)
                                    {
                                        Events.SendReset();
                                        stopWatch.Restart();
                                        interval *= 2;
                                        timeSpan = TimeSpan.FromSeconds(interval);
                                    }

                                    // Sleep(0) gives up the rest of the time slice to any other
                                    // ready thread between chunks.
                                    Thread.Sleep(0);
                                }

                                Events.SendReset();
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(nameof(_FetchEventsAsync), ex);
                            }
                            finally
                            {
                                _isGettingEvents = false;
                            }
                        });
        }

        /// <summary>
        /// Deserializes an EventCollection from already decompressed bytes and merges it.
        /// </summary>
        private void _AddOrReplaceEvents(byte[] data, bool sendreset = true)
        {
            var evColl = Tools.DataContractDeserialize<EventCollection>(data);
            _AddOrReplaceEvents(evColl, sendreset);
        }

        public void AddOrReplaceEvents(IEnumerable<EventMarker> markers, bool sendreset = true)
        {
            _AddOrReplaceEvents(markers, sendreset);
        }

        /// <summary>
        /// Event types are populated from the markers before Reset2 puts them into Events. Passing
        /// sendreset false lets a caller merge several batches and send a single reset afterwards,
        /// as _FetchEventsAsync does.
        /// </summary>
        private void _AddOrReplaceEvents(IEnumerable<EventMarker> markers, bool sendreset = true)
        {
            var tellera = markers as EventMarker[] ?? markers.ToArray();
            _PopulateEventTypes(tellera);
            Events.Reset2(markers);
            if (sendreset)
                Events.SendReset();
        }

        /// <summary>
        /// Ignored while closing. A Guid exam id loads the exam, lets the proxy populate it and
        /// notifies the view. An exam in the Recording workflow state turns on dead-view updates;
        /// any other state turns them off.
        /// </summary>
        protected virtual void _HandleExamInfoRefresh(byte[] buffer)
        {
            if (_closing)
                return;

            // The "as Guid?" cast yields null when the deserialized value is not a Guid, and then
            // nothing is changed.
            var examId = Tools.DataContractDeserialize(buffer, typeof(Guid?), false) as Guid?;
            if (examId.HasValue)
            {
                _currentExamId = examId.Value;
                CurrentExam = _PatientData.GetExam(_currentExamId);
                _Proxy.PopulateExam(CurrentExam);
                _SendPropertyChanged("CurrentExam");
                if (CurrentExam?.WorkflowStateId == FixedWorkflowStates.Recording)
                {
                    UpdateDeadview = true;
                    _ConnectToRemoteControlService();
                }
                else
                {
                    UpdateDeadview = false;
                }
            }
        }

        private void _ConnectToRemoteControlService()
        {
        }

        /// <summary>
        /// Loads the patient for the id the reader reports and notifies the view. A null result
        /// from deserialization leaves the current patient in place.
        /// </summary>
        protected virtual void _HandlePatientInfoRefresh(byte[] buffer)
        {
            var patientId = Tools.DataContractDeserialize(buffer, typeof(Guid?), false) as Guid?;
            if (patientId.HasValue)
            {
                _currentPatientId = patientId.Value;
                CurrentPatient = _PatientData.GetPatient(_currentPatientId);
                _SendPropertyChanged("CurrentPatient");
            }
        }

        /// <summary>
        /// Exam info, segments and events are refreshed on every dead-view tick. Video sync is
        /// fetched only when Segments differs from the value remembered on the last tick, so an
        /// unchanged recording costs no video request.
        /// </summary>
        protected override void _OnUpdateDeadview()
        {
            _RefreshExamInfo();
            _RefreshSegments();
            _RefreshEvents();
            
            if (Segments.Equals(_lastRefreshSegments))
                return;

            _lastRefreshSegments = Segments;
            _RefreshVideoSync();
        }

        /// <summary>
        /// The first time video player version 2 or higher is in use, the endpoints helper is
        /// created. This dereferences CurrentExam, so the exam must already be loaded. Later calls
        /// refresh the helper only when its endpoint count differs from the number of stream
        /// numbers, for example 2 endpoints against 3 streams.
        /// </summary>
        protected virtual void _HandleVideoSyncRefresh(byte[] videoSyncInfoData, bool append = false)
        {
            _UpdateVideoSyncInfo(videoSyncInfoData, append);
        
            if (_veh == null && VideoPlayerVersion > 1)
            {
                _veh = new VideoEndpointsHelper(_Reader, _videoSyncInfo, _Proxy, this, CurrentExam.ExamId);
            }
            else if (_veh != null)
            {
                var count = _veh.Endpoints?.Count ?? 0;
                var len = _videoSyncInfo?.StreamNos?.Count() ?? 0;
                if (count != len)
                {
                    _veh.Refresh(_videoSyncInfo);
                }
            }
        }

        /// <summary>
        /// A null buffer, or a full (non-append) update with no video files, leaves an empty
        /// VideoSyncInfo. If _SetVideoHost rejects the host, it has already reset the info.
        /// Otherwise a full update replaces the info, and an append merges into a clone: known
        /// files gain the sync points they lack, and unknown files are added whole.
        /// </summary>
        protected void _UpdateVideoSyncInfo(byte[] videoSyncInfoData, bool append = false)
        {
            if (videoSyncInfoData == null)
            {
                _videoSyncInfo = new VideoSyncInfo();
                return;
            }


            var info = Tools.DataContractDeserialize<VideoSyncInfo>(videoSyncInfoData);


            if (!append && info.VideoFileCount == 0)
            {
                _videoSyncInfo = new VideoSyncInfo();
                return;
            }
                
            if (!_SetVideoHost(info))
                return;

            if (!append)
            {
                _videoSyncInfo = info;
                return;
            }

            // Merging into a clone means the current info is replaced only once the merge has
            // finished.
            var clone = _videoSyncInfo.Clone();
            foreach (var addedVideoFile in info.VideoFiles)
            {
                var basicVideoFileInfo = clone.GetVideoFile(addedVideoFile.VideoFileName);
                if (basicVideoFileInfo != null)
                {
                    foreach (var syncPoint in addedVideoFile.VideoSyncPoints)
                    {
                        if (basicVideoFileInfo.VideoSyncPoints.FirstOrDefault(x => syncPoint.Equals(x)) == null)
                        {
                            basicVideoFileInfo.Add(syncPoint);
                        }
                    }
                }
                else
                {
                    clone.Add(addedVideoFile);
                    continue;
                }

            }


            _videoSyncInfo = clone;
        }
        /// <summary>
        /// Servers older than 2.1, for example 2.0.9, always get player version 1. Newer servers
        /// use the version stored in the settings file. Any exception while reading it also falls
        /// back to 1, and the result is cached.
        /// </summary>
        public int VideoPlayerVersion
        {
            get
            {
                try
                {
                    if (_videoPlayerVersion != null)
                        return _videoPlayerVersion.Value;


                    if (ServerVersion < new Version(2,1))
                    {
                        _videoPlayerVersion = 1;
                        return _videoPlayerVersion.Value;
                    }

                    var val = MySettingsViewModel.LoadVideoPlayerVersionFromFile();
                    _videoPlayerVersion = val;
                    return _videoPlayerVersion.Value;

                }
                catch
                {
                }

            _videoPlayerVersion = 1;
            return _videoPlayerVersion.Value;
        }
        }

        /// <summary>
        /// An empty video host shows a configuration warning, clears the sync info and returns
        /// false, so the caller keeps nothing from this update. When a video path is given, the
        /// host is rewritten from the login's selected connection and the reported host.
        /// </summary>
        protected virtual bool _SetVideoHost(VideoSyncInfo videoSyncInfo)
        {
            if (string.IsNullOrEmpty(videoSyncInfo.VideoHost))
            {
                ServiceContainer.Current.GetService<IMessageBoxService>().ShowWarningMessage(Strings.VideoConfigurationString, Strings.VideoConfigurationError);
                _videoSyncInfo = new VideoSyncInfo();
                return false;
            }

            //interpret "localhost" as server address
            //VideoHost needs to be overwritten in case of local usb device 
            var connection = _Proxy.LoginViewModel.SelectedConnection;
            if (!string.IsNullOrWhiteSpace(videoSyncInfo.VideoPath))
            {
                videoSyncInfo.VideoHost = SignumPorts.GetDefaultVideoConnection(connection,
                    videoSyncInfo.VideoHost);
            }
            return true;
        }
    
        /// <summary>
        /// Null data is ignored. The events are replaced only when the new markers differ from the
        /// current ones in content or order, as SequenceEqual with the marker comparer sees them.
        /// </summary>
        void _HandleEventRefresh(byte[] eventCollection)
        {
            if (eventCollection == null)
                return;
            var tellera = new List<EventMarker>(Tools.DataContractDeserialize<EventMarker[]>(eventCollection));

            var newmarkers = tellera.ToArray();
            if (!Events.SequenceEqual(newmarkers, new EventMarkerEqualityComparer()))
            {
                _PopulateEventTypes(newmarkers);
                Events.Reset(newmarkers);
            }
        }

        protected override void _OnUpdateEvents(EventMarker[] eventMarkers, bool delete)
        {
            _SendEventChangesToServer(eventMarkers, delete);
        }

        /// <summary>
        /// Nothing is sent for an empty list or when the user may not modify. Deletions send all
        /// event ids as raw 16-byte Guids joined and compressed, so 3 markers give 48 bytes before
        /// compression. A single change is sent as EventInfo and several as one
        /// EventCollectionInfo. A faulted channel is rethrown as
        /// ReaderConnectionNotAvailableException to the caller instead of being assigned to Error.
        /// </summary>
        protected void _SendEventChangesToServer(EventMarker[] eventMarkers, bool delete)
        {
            // update event
            if (eventMarkers == null || eventMarkers.Length == 0 || !CanModify)
                return;

            try
            {
                if (delete)
                {
                    var ids = new List<byte>();
                    foreach (var marker in eventMarkers)
                        ids.AddRange(marker.EventId.ToByteArray());

                    var compressedIds = _compression.Compress(ids.ToArray());

                    _Reader.DeleteExamData(compressedIds, InfoTypes.CompressedEventIds);
                }
                else
                {
                    if (eventMarkers.Length == 1)
                        _Reader.SetExamData(Tools.DataContractSerialize(eventMarkers[0]),
                            InfoTypes.EventInfo);
                    else
                        _Reader.SetExamData(Tools.DataContractSerialize(new EventCollection(eventMarkers, false)),
                            InfoTypes.EventCollectionInfo);
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                throw new ReaderConnectionNotAvailableException();
            }
        }

        public virtual void ConvertCurrentFileAsync(string targetFilePath, ExamInfo exam, PatientInfo patient)
        {
        }

        /// <summary>
        /// Notifies the view only when the value actually changes.
        /// </summary>
        public bool IsInPrunePreviewMode
        {
            get { return _isInPrunePreviewMode; }
            set
            {
                if (_isInPrunePreviewMode == value)
                    return;
                 _isInPrunePreviewMode = value;
                _SendPropertyChanged("IsInPrunePreviewMode");
            }
        }

        /// <summary>
        /// Enters preview by pruning locally and jumping to the new exam start, or leaves it by
        /// restoring the saved segments and reloading the pager.
        /// </summary>
        public void TogglePrunePreview()
        {
            if (!IsInPrunePreviewMode)
            {
                _Prune();
                ReviewDisplay.SeekToPosition(Segments.ExamStartTime);
            }
            else
            {
                _Revert();
                PagerManager.Reload();
            }
        }

        /// <summary>
        /// True only when there are visible events, they produce at least one prune range, and
        /// pruning a clone of the segments leaves at least one segment. Any exception is logged and
        /// reported as false.
        /// </summary>
        public bool CanPruneWithCurrentEvents
        {
            get
            {
                try
                {
                    var visible = _GetAllVisibleEvents();
                    if (visible.Count == 0)
                        return false;

                    var pruneInfos = visible.GetPruneInfos2().ToArray();
                    if (pruneInfos.Length == 0)
                        return false;

                    var prunedSegments = Segments.Clone().Prune(pruneInfos);
                    return prunedSegments != null && prunedSegments.Count > 0;
                }
                catch(Exception ex)
                {
                    _logger.Error(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Requires server 2.1.4627.0 or later and otherwise does nothing. It sends the pruned
        /// segments to the reader as a VirtualPruneInfo and reloads the events the server now
        /// reports. It then clears the local segments and video sync and forces one dead-view
        /// update, so everything is read back from the server. Errors go to Error, and dead-view
        /// updates are switched off again in every case.
        /// </summary>
        internal void Prune()
        {
            if (ServerVersion < new Version(2, 1, 4627, 0))
                return;
  
            try
            {
                var pruneInfos = _GetAllVisibleEvents().GetPruneInfos2().ToArray();
                
                var virtualPruneInfo = new VirtualPruneInfo(Segments.Prune(pruneInfos));
                var vpdata = Tools.DataContractSerialize(virtualPruneInfo);
                _Reader.SetInfo(vpdata, virtualPruneInfo.InfoType, Guid.Empty);


                var res = _Reader.GetExamData2(new[] { InfoTypes.EventCollectionInfo });
                if (res != null && res.Length == 1)
                {
                    var eventsdata = Tools.DataContractDeserialize<EventCollection>(_Decompress(res[0].Data));
                    _PopulateEventTypes(eventsdata);
                    Events.Reset(eventsdata.ToArray());
                }

                // A single segment at DateTime.MinValue acts as a placeholder;
                // _PreRefreshSegmentProperty clears it, so the following refresh starts from empty
                // segments.
                Segments = new Segments(new[] { new Segment(DateTime.MinValue, DateTime.MinValue)},false);
                // With no sync info, _RefreshVideoSync takes its full-fetch branch instead of
                // appending to stale video files.
                _videoSyncInfo = null;
                UpdateDeadview = true;
                _UpdateDeadView();
                _Proxy.ClearCache();
                _Proxy.LocalPropertyChanged(LocalServiceHint.ExamsTab, _currentExamId);

                ReviewDisplay.SeekToPosition(Segments.ExamStartTime);
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            finally
            {
                UpdateDeadview = false;
            }
        }

        internal void UndoPrune()
        {
            if (ServerVersion < new Version(2, 1, 4627, 0))
                return;
            using (new WaitCursor(false))
            {
                try
                {
                    // One VirtualPruneInfo is serialized and sent, and a second one with the same
                    // flag is made only to supply its InfoType.
                    var vpdata = Tools.DataContractSerialize(new VirtualPruneInfo(undoPrune: true));
                    var vpInfo = new VirtualPruneInfo(undoPrune: true);
                    _Reader.SetInfo(vpdata, vpInfo.InfoType, Guid.Empty);

                    var res = _Reader.GetExamData2(new[] { InfoTypes.EventCollectionInfo });
                    if (res != null && res.Length == 1)
                    {
                        var eventsdata = Tools.DataContractDeserialize<EventCollection>(_Decompress(res[0].Data));
                        _PopulateEventTypes(eventsdata);
                        Events.Reset(eventsdata.ToArray());
                    }

                    // Same placeholder as in Prune. Video sync is then reloaded through the
                    // version-dependent refresh instead of being cleared.
                    Segments = new Segments(new[] { new Segment(DateTime.MinValue, DateTime.MinValue) }, false);
                    RefreshExamData(ReaderRefreshHint.Video);
                    UpdateDeadview = true;
                    _UpdateDeadView();
                    _Proxy.ClearCache();
                    _Proxy.LocalPropertyChanged(LocalServiceHint.ExamsTab, _currentExamId);

                    ReviewDisplay.SeekToPosition(Segments.ExamStartTime);
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
                finally
                {
                    UpdateDeadview = false;
                }
            }
        }
        /// <summary>
        /// Prune preview is purely local apart from the info pushed to the display's suppliers. The
        /// current segments and a clone of the video sync are saved first, and then both are cut
        /// with the same prune ranges. It returns false with the exception on Error if any step
        /// fails.
        /// </summary>
        private bool _Prune()
        {
            try
            {
                using (new WaitCursor(false))
                {
                    var events = _GetAllVisibleEvents();

                    _originalSegments = Segments;
                    var pruneInfos = events.GetPruneInfos2().ToArray();
                    var pruned = Segments.Prune(pruneInfos);
                    Segments = pruned.GetAllSegments();

                    // The clone is needed because VideoSyncInfo.Reset below changes the same
                    // object in place.
                    _originalVideoSync = VideoSyncInfo.Clone();
                    // Video files are cut with the same ranges that the segments were pruned to,
                    // so video and FENVEZA stay aligned.
                    var ancien = VideoSyncInfo.Prune(pruned.AsPruneInfos());
                    VideoSyncInfo.Reset(ancien.VideoFiles);

                    _SendRefresh();
                    _SendSegmentsToServer();

                    _SendPropertyChanged("Segments");
                    _SendPropertyChanged("AllEvents");
                    _SendPropertyChanged("VideoFiles");
                    IsInPrunePreviewMode = true;
                }
            }
            catch (Exception ex)
            {
                Error = ex;
                return false;
            }

            return true;
        }



        /// <summary>
        /// Only a ReviewDisplayViewModel has suppliers to inform. Each supplier's info manager
        /// receives its own new Segments built from the current ones, iterating a snapshot of the
        /// supplier list.
        /// </summary>
        private void _SendSegmentsToServer()
        {
            if (ReviewDisplay is ReviewDisplayViewModel)
                ((ReviewDisplayViewModel)ReviewDisplay).Suppliers.ToArray().ToList().ForEach(
                    s => s.InfoManager.SetInfo(new Segments(Segments, true)));
        }

        /// <summary>
        /// Visible means accepted by the current events filter; the result is a new collection, so
        /// pruning it does not touch Events.
        /// </summary>
        protected EventCollection _GetAllVisibleEvents()
        {
            return new EventCollection(Events.Where(e => EventsFilter.IsAccepted(e)), false);
        }
    
        private void _PrunedEventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsInPrunePreviewMode)
                return;

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // pruned events were deleted
                foreach (EventMarker removedEvent in e.OldItems)
                    _originalEvents.Remove(removedEvent);
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // pruned events were added
                foreach (EventMarker newEvent in e.NewItems)
                    _originalEvents.Add(newEvent);
            }
        }

        /// <summary>
        /// Restores the segments and video files saved by _Prune and publishes them the same way
        /// _Prune did. Failures go to Error, and preview mode stays on when one occurs.
        /// </summary>
        private void _Revert()
        {
            try
            {
                using (new WaitCursor(false))
                {
                    Segments = _originalSegments;
                    VideoSyncInfo.Reset(_originalVideoSync.VideoFiles);

                    _SendRefresh();
                    _SendSegmentsToServer();

                    _SendPropertyChanged("Segments");
                    _SendPropertyChanged("AllEvents");
                    _SendPropertyChanged("VideoFiles");
                    IsInPrunePreviewMode = false;
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        /// <summary>
        /// False when the exam is not open, when a WCF channel is in any state but Opened, or when
        /// the query throws. A reader that is not an ICommunicationObject skips the channel-state
        /// test and is asked directly.
        /// </summary>
        public virtual bool PendingChanges
        {
            get
            {
                try
                {
                    return IsOpen &&
                           (!(_Reader is ICommunicationObject communicationObject) ||
                            communicationObject.State == CommunicationState.Opened) &&
                           _Reader.PendingChanges();
                }
                catch
                {
                    return false;
                }
            }
        }

         
        /// <summary>
        /// Saves through the reader. A faulted channel is turned into
        /// ReaderConnectionNotAvailableException, which the Error setter handles by starting a
        /// reconnect; other failures are stored on Error.
        /// </summary>
        public void SavePendingChanges()
        {
            try
            {
                _Reader.SaveInfoChanges();
            }
            catch (CommunicationObjectFaultedException ex)
            {
                Error = new ReaderConnectionNotAvailableException();
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }
        #endregion //Methods

        #region Properties

        public override Exception Error
        {
            get
            {
                return base.Error;
            }
            set
            {
                // Connection-loss exceptions are never stored. They start a reconnect unless one
                // is already running, in which case they are dropped.
                if (value is ReaderConnectionNotAvailableException)
                {
                    if (_reconnectThread != null)
                        return;

                    ReconnectAsync();
                }
                else
                {
                    base.Error = value;
                }
            }
        }

        #endregion //Properties

        #region Handling Network Connection failure/reconnect

        /// <summary>
        /// Does nothing if a worker already exists. The worker supports cancellation so Close can
        /// stop it, and its completion handler clears the field so a later failure can start a new
        /// one.
        /// </summary>
        internal void ReconnectAsync()
        {
            if (_reconnectThread != null)
                return;

            _reconnectThread = new BackgroundWorker();
            _reconnectThread.DoWork += _ReconnectThreadDoWork;
            _reconnectThread.RunWorkerCompleted += _ReconnectThreadRunWorkerCompleted;
            _reconnectThread.WorkerSupportsCancellation = true;
            _reconnectThread.RunWorkerAsync();
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that started it. An
        /// exception from _Reconnect, such as the missing access code or a lost connection, arrives
        /// here as e.Error and is stored directly on base.Error, bypassing the reconnect logic of
        /// the override.
        /// </summary>
        private void _ReconnectThreadRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                base.Error = e.Error;
            }
            if (_reconnectThread != null)
            {
                _reconnectThread.Dispose();
                _reconnectThread = null;
            }
        }

        private void _ReconnectThreadDoWork(object sender, DoWorkEventArgs e)
        {
            _Reconnect();
        }

        /// <summary>
        /// One hour by default; derived classes can shorten or lengthen how long _Reconnect keeps
        /// trying.
        /// </summary>
        protected virtual TimeSpan _ReaderReconnectTimeout
        {
            get { return TimeSpan.FromHours(1); }
        }

        /// <summary>
        /// Needs the access code of the open exam and throws without it. It marks the state as
        /// reconnecting and closed, pauses playback while remembering its status, and retries
        /// connecting and opening until success, the timeout or cancellation. On success the reader
        /// is reset and fully refreshed and playback resumes. On failure the user is told and the
        /// exam tab is closed. IsReconnecting is cleared on every exit.
        /// </summary>
        private void _Reconnect()
        {
            using (new WaitCursor(false))
            {
                try
                {
                    _logger.Info("Reconnecting to Reader Service");
                    if (_AccessCode == Guid.Empty)
                        throw new InvalidOperationException("Can't reconnect when has no access code");

                    IsReconnecting = true;
                    IsOpen = false;
                    var playStatus = PlayStatus.Stop;
                    if (PlayerManager.IsPlaying)
                    {
                        playStatus = PlayerManager.CurrentPlayer.PlayStatus;
                        PlayerManager.PauseCurrentPlayer();
                    }

                    var stopwatch = Stopwatch.StartNew();
                    var timeout = _ReaderReconnectTimeout;
                    var isOpen = false;

                    while (stopwatch.Elapsed < timeout && !isOpen)
                    {
                        if (_reconnectThread != null && _reconnectThread.CancellationPending)
                            return;

                        try
                        {
                            // Both steps must succeed: the service connection is rebuilt first,
                            // and the reader is then opened again with the stored access code.
                            isOpen = _ConnectToReaderService(_ReaderServerAddress) && _Reader.Open(_AccessCode);
                        }
                        catch (AddressAccessDeniedException ex)
                        {
                            _ConnectionToReaderServerLost();
                            _logger.Error(ex);
                            return;
                        }
                        catch (EndpointNotFoundException)
                        {
                            continue; // try again to reconnect
                        }
                        catch (MessageSecurityException)
                        {
                            _ConnectionToReaderServerLost();
                            continue;
                        }
                        catch (FaultException<ReaderConnectionLostFaultFormat>)
                        {
                            _ConnectionToReaderServerLost();
                            continue;
                        }
                        catch (FaultException fex)
                        {
                            // The message is lower-cased first, so the text is matched regardless
                            // of case. An access violation leaves the loop with isOpen false,
                            // which leads to the failure message and closing the tab.
                            if (fex.Message.ToLower().Contains("access violation"))
                                break;
                            else
                                continue;
                        }
                        catch (CommunicationException)
                        {
                            _ConnectionToReaderServerLost();
                            continue;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            _ConnectionToReaderServerLost();
                            continue;
                        }
                        finally
                        {
                            // The pause is skipped after the last attempt and once cancellation is
                            // pending. With the one-hour default, 3600 s at 500 ms per pause
                            // allows at most 7200 pauses, fewer since each attempt also takes
                            // time.
                            if (stopwatch.Elapsed < timeout && !isOpen)
                            {
                                if (_reconnectThread == null || !_reconnectThread.CancellationPending)
                                    Thread.Sleep(500);
                            }
                        }
                    }
                    stopwatch.Stop();

                    if (_reconnectThread != null && _reconnectThread.CancellationPending)
                        return;

                    if (!isOpen)
                    {
                        // Invoke blocks this worker until the error message has been shown on the
                        // UI thread.
                        Application.Current.Dispatcher.Invoke(
                            () => ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(
                                Strings.ReconnectFailedString,
                                Strings.ConnectionToServerLostExamWillBeClosedString));

                        if (_reconnectThread != null && _reconnectThread.CancellationPending)
                            return;

                        // The reader is dropped before the tab closes, unless Close cancelled the
                        // worker while the message was shown.
                        _Reader = null;
                        _CloseExamAndTab();
                    }
                    else
                    {
                        // The reset hands the new service reader to the Reader wrapper before any
                        // data is requested from it again.
                        Reader.Reset(_Reader);
                        try
                        {
                            RefreshExamData(ReaderRefreshHint.All);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                        IsOpen = true;
                        if (playStatus != PlayStatus.Stop)
                            PlayerManager.ResumeCurrentPlayer(playStatus);
                    }
                }
                finally
                {
                    IsReconnecting = false;
                }
            }
        }

        /// <summary>
        /// Closes the reader and the exam tab and then always throws. Inside _Reconnect's catch
        /// blocks that FaultException leaves the retry loop and reaches the worker's completion
        /// handler as e.Error.
        /// </summary>
        private void _ConnectionToReaderServerLost()
        {
            _logger.Warn("_ConnectionToReaderServerLost()");
            _TryCloseReader();
            _CloseExamAndTab();
            throw new FaultException("The connection to the reader server was lost");
        }

        /// <summary>
        /// Recognizes the single DateTime.MinValue placeholder that Prune and UndoPrune install and
        /// empties it before the segment property is refreshed.
        /// </summary>
        protected override void _PreRefreshSegmentProperty()
        {
            if (Segments != null
                && Segments.Count == 1
                && Segments.ExamStartTime == DateTime.MinValue)
            {
                Segments.Clear();
            }
        }
        #endregion //Handling Network Connection failure/reconnect

        #region Perspective
        /// <summary>
        /// Only layout changes matter here, because they can move the timeline to a different grid
        /// row.
        /// </summary>
        private void _PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs e)
        {
            if (e.Changed.HasFlag(PerspectiveChangedProperties.Layout))
            {
                _SendPropertyChanged(nameof(TimelineLocation_RowIndex));
            }
        }

        /// <summary>
        /// Reacts only to the IsTimelineAtTop setting and ignores every other configuration change.
        /// </summary>
        private void CurrentConfiguration_ConfigChanged(object sender, BaseConfigChangedEventArgs<UserConfigPropertiesChanged> e)
        {
            if (e.Changes.ContainsKey(UserConfigPropertiesChanged.IsTimelineAtTop))
            {
                _SendPropertyChanged(nameof(TimelineLocation_RowIndex));
            }
        }

        /// <summary>
        /// ?? binds tighter than ?:, so a missing layout counts as timeline at top. At top gives
        /// row 1, otherwise row 3.
        /// </summary>
        public int TimelineLocation_RowIndex
        {
            get
            {
                return PerspectiveSelector.Perspective.Layout?.IsTimelineAtTop??true ? 1 : 3;
            }
        }


        #endregion //Perspective
        /// <summary>
        /// Unsubscribes from the static configuration event first, so the configuration no longer
        /// holds this instance, and then disposes the view models before the base.
        /// </summary>
        public override void Dispose()
        {
            UserConfiguration.CurrentConfiguration.ConfigChanged -= CurrentConfiguration_ConfigChanged;
            ViewModels?.Dispose();
            if (ViewModels != null)
                ViewModels = null;
            base.Dispose();
        }

        #region Refresh methods
        /// <summary>
        /// Per-item refresh for servers older than 2.0. Unlike the batched path, its results are
        /// deserialized without passing through _Decompress.
        /// </summary>
        private void _RefreshChannelCount()
        {
            var res = _Reader.GetExamData(InfoTypes.ChannelCount);
            ChannelCount = (int)Tools.DataContractDeserialize(res, typeof(int), false);
        }

        private void _RefreshNotchFrequency()
        {
            var notchFrequencyInfo = Tools.DataContractDeserialize<NotchFrequencyInfo>
                 (_Reader.GetExamData(ExtensionInfoTypes.NotchFrequencyInfo));
            _HandleNotchFrequencyRefresh(notchFrequencyInfo);
        }

        protected virtual void _RefreshPatientInfo()
        {
            var res = _Reader.GetExamData(InfoTypes.PatientId);
            _HandlePatientInfoRefresh(res);
        }

        /// <summary>
        /// With no video files known yet, the full sync info is fetched and replaces the current
        /// one. Otherwise only data from the last file's FENVEZAStart onwards is requested and
        /// appended.
        /// </summary>
        protected void _RefreshVideoSync()
        {
            byte[] res;

            if (_videoSyncInfo == null || _videoSyncInfo.VideoFileCount == 0)
            {
                res = _Reader.GetExamData(InfoTypes.VideoSyncInfo);
                _HandleVideoSyncRefresh(res, false);
                return;
            }
            res = _Reader.GetExamData3(InfoTypes.VideoSyncInfo, _videoSyncInfo.VideoFiles.Last().FENVEZAStart);
            _HandleVideoSyncRefresh(res, true);
        }

        protected override Task _OnRefreshEvents()
        {
            return _GetEventsFromServerAsync();
        }

        /// <summary>
        /// With events already loaded, one request passes the newest ModifiedDate and merges
        /// whatever comes back. An empty list triggers the full chunked download. In both cases the
        /// amplifier setup events are added afterwards.
        /// </summary>
        protected async Task _GetEventsFromServerAsync()
        {
            if (Events != null && Events.Count > 0)
            {
                var maxDate = Events.Max(x => x.ModifiedDate);
                var eventsChunk =
                    _Reader.GetExamData3(InfoTypes.EventCollectionInfo, maxDate);
                if (eventsChunk != null)
                {
                    _AddOrReplaceEvents(eventsChunk, true);
                }
            }
            else
            {
                await _FetchEventsAsync().ConfigureAwait(false);
            }
            await _InsertAmpSetupChangedEventsAsync();
        }

        /// <summary>
        /// Returns at once without a display. Otherwise it waits, checking every 100 ms, until the
        /// display has an info manager. It then labels each amplifier setup change using the
        /// distinct input types of all configured amplifiers, and adds only markers that Events
        /// does not already hold. Errors are logged.
        /// </summary>
        private async Task _InsertAmpSetupChangedEventsAsync()
        {
            try
            {
                if (ReviewDisplay == null) return;
                await Task.Delay(0).ConfigureAwait(false);
                while (ReviewDisplay.InfoManager == null)
                    await Task.Delay(100).ConfigureAwait(false);

                var asevents = ReviewDisplay.InfoManager.AmplifierSetupCollection.GetAmplifierSetupChangedEvents().ToArray();
                foreach (var m in asevents)
                {
                    m.Annotation =
                        m.AmplifierSetupChanges.GetMessageText(
                            ConfigCache.Amplifiers.SelectMany(a => a.AmplifierInputs.Select(i => i.Type)).Distinct().ToArray());
                }

                var diff = new List<EventMarker>();
                // Events is locked while it is compared, so no other code locking the same
                // collection can change it during the comparison.
                lock (Events)
                {
                    diff = asevents.Except(Events, new EventMarkerEqualityComparer()).ToList();
                }

                if (!diff.Any())
                    return;

                _AddOrReplaceEvents(diff, true);

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected virtual void _RefreshExamInfo()
        {
            var res = _Reader.GetExamData(InfoTypes.ExamId);
            _HandleExamInfoRefresh(res);
        }

        /// <summary>
        /// Same hint rules as RefreshExamData2: only the exact All value loads segments, channel
        /// count and notch frequency, and the flag bits choose the rest. Each item costs its own
        /// request here.
        /// </summary>
        private void _DoOldRefresh(ReaderRefreshHint hint)
        {
            if (hint == ReaderRefreshHint.All)
            {
                _RefreshSegments();
                _RefreshChannelCount();
                _RefreshNotchFrequency();
            }
            if ((hint & ReaderRefreshHint.Video) == ReaderRefreshHint.Video)
                _RefreshVideoSync();

            if ((hint & ReaderRefreshHint.Events) == ReaderRefreshHint.Events)
                _RefreshEvents();

            if ((hint & ReaderRefreshHint.Exam) == ReaderRefreshHint.Exam)
                _RefreshExamInfo();

            if ((hint & ReaderRefreshHint.Patient) == ReaderRefreshHint.Patient)
                _RefreshPatientInfo();
        }
        #endregion Refresh methods
    }
}
