using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels.Settings;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using log4net;
using DateTimeExtensions = Toolbox.Utils.ExtensionMethods.DateTimeExtensions;
using Strings = ralvaTra.Localization.Strings;

namespace ralvaTra.Acquire.ViewModels
{
    public class OperatorViewModel : RecorderViewModelBase, ISaveApplyDiscardViewModel
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof (OperatorViewModel));

        /// <summary>
        /// Taken only by _CheckOnlineTransfer, around its whole body, so two timer passes never
        /// work on the transfer at the same time.
        /// </summary>
        private readonly object _transferLock = new object();
		private bool _showMinimizeButton = true;
        /// <summary>
        /// Read once in the constructor from RecordFromFileSettings. Its UseFileToRecordFrom
        /// decides whether both start paths first ask the record-from-file question.
        /// </summary>
        private RecordFromFileModel _recordFromFileInfo;
        private double _patientInfoMaxWidth;

        /// <summary>
        /// True only while _OnRecorderProxyPropertyChanged moves the tab to Impedance in reaction
        /// to the amplifier. The SelectedTab setter then passes false to _DoImpdanceTest, so the
        /// impedance-test user on the server is not updated for a switch the user did not make
        /// here.
        /// </summary>
        private bool _isRemoteTabChange;
        /// <summary>
        /// Set by _OnIsProperlyRecording. It decides whether ToggleRecordingCommand starts or
        /// stops, and which check _CanToggleRecording uses.
        /// </summary>
        private volatile bool _isStartButtonVisible;
        private string _recordingText;
        private Brush _recordingTextColor;
        private string _recorderID;
        /// <summary>
        /// Guards only the read and the write of _selectedTab. The notifications and amplifier mode
        /// changes in the setter run outside the lock.
        /// </summary>
        private readonly object _tabLock = new object();
        private SelectedAcquireTab _selectedTab;
        /// <summary>
        /// Null for a remote proxy and after Dispose. _transferTimerCount counts the passes, and
        /// the count limits retries of _InitRemoteServiceConnectionAsync to every third pass.
        /// </summary>
        private Timer _transferTimer;
        private int _transferTimerCount;
        /// <summary>
        /// Amplifier mode seen at the last logged-in status change. It is compared with the new
        /// mode, so only a real transition between FENVEZAData and ImpedanceCheck can move the tab.
        /// </summary>
        private AmplifierModes _lastAmplifierMode;
        /// <summary>
        /// Raised when a recording start registers the exam or when a split begins. It is lowered
        /// only by _EnableLockButton, and while it is raised RecordNow and StartRecording cannot
        /// execute.
        /// </summary>
        private volatile bool _registeringExamAndStartingTransfer;
        /// <summary>
        /// Raised by both start paths and lowered when AmplifierStatus reports FENVEZAData. While
        /// it is raised, ImpedanceModeAllowed is false.
        /// </summary>
        private volatile bool _isStartingFENVEZA;
        /// <summary>
        /// Makes a second start request return at once while one is under way. Both start paths
        /// reset it in a finally block.
        /// </summary>
        private volatile bool _isStartingRecording;
        private bool _isVideoTabEnabled;
        /// <summary>
        /// Raised by StartImpedance and lowered when the amplifier reports ImpedanceCheck. While it
        /// is raised, FENVEZAModeAllowed is false.
        /// </summary>
        private volatile bool _startingImpedance;
        /// <summary>
        /// Set by the SelectedTab setter and cleared at the next logged-in amplifier mode change. A
        /// mode change caused by a tab change therefore does not switch the tab a second time.
        /// </summary>
        private bool _switchingTabs;
        /// <summary>
        /// True by default: opening the FENVEZA tab runs _ExecuteStartRecording through
        /// StartFENVEZA, unless SetFENVEZATabRecordingStartMode(false) has been called.
        /// </summary>
        private bool _fenvezaTabRecordingStartMode = true;

        /// <summary>
        /// Written by _CanStopRecording each time the command manager queries StopRecordingCommand,
        /// so it follows the last query result.
        /// </summary>
        private bool _canPauseRecording;

        /// <summary>
        /// Set in the constructor to 15% of the main window width. For example, a width of 1920
        /// gives 288.
        /// </summary>
        public double PatientInfoMaxWidth
        {
            get { return _patientInfoMaxWidth; }
            set
            {
                _patientInfoMaxWidth = value;
                _SendPropertyChanged("PatientInfoMaxWidth");
            }
        }

	    public bool ShowMinimizeButton
	    {
	        get { return _showMinimizeButton; }
            set
            {
                _showMinimizeButton = value;
                _SendPropertyChanged("ShowMinimizeButton");
            }
	    }

        public bool IsStartButtonVisible
        {
            get { return _isStartButtonVisible; }
            set
            {
                _isStartButtonVisible = value;
                _SendPropertyChanged("IsStartButtonVisible");
            }
        }

        public string RecordingText
        {
            get { return _recordingText; }
            set
            {
                _recordingText = value;
                _SendPropertyChanged("RecordingText");
            }
        }

        public Brush RecordingTextColor
        {
            get { return _recordingTextColor; }
            set
            {
                _recordingTextColor = value;
                _SendPropertyChanged("RecordingTextColor");
            }
        }

        /// <summary>
        /// Resolved lazily: a read that finds null calls UpdateRecorderID, which goes through the
        /// setter and raises a notification. If no bed is found the value stays null, and each
        /// later read tries the lookup again.
        /// </summary>
        public string RecorderID
        {
            get
            {
                if (_recorderID == null)
                {
                    UpdateRecorderID();
                }

                return _recorderID;
            }
            set
            {
                if (_recorderID == value) return;
                
                _recorderID = value;
                _SendPropertyChanged("RecorderID");
            }
        }

        /// <summary>
        /// Under remote control the bed comes from the exam being recorded, otherwise from the bed
        /// assigned to this computer. A missing bed gives null through ?.. Any exception, for
        /// example from a null Exam when reading BedId, is logged and the old value is kept.
        /// </summary>
        public void UpdateRecorderID()
        {
            try
            {
                if (MainViewModel.IsRemoteControl)
                {
                    RecorderID = MainViewModel.PatientState.GetBedById(RecorderProxy.Exam.BedId)?.BedName;
                }
                else
                {
                    RecorderID = MainViewModel.PatientState.GetCurrentComputerBed()?.BedName;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error updating RecorderID", ex);
            }
        }

        public SelectedAcquireTab SelectedTab
        {
            get
            {
                lock (_tabLock)
                {
                    return _selectedTab;
                }
            }
            set
            {
                // The getter takes _tabLock. Setting the current tab again returns here, so no
                // mode change or notification is repeated.
                if (SelectedTab == value) return;

                // A request for Impedance is dropped silently when ImpedanceModeAllowed is false,
                // for example while _isStartingFENVEZA is still raised after a start.
                if (value == SelectedAcquireTab.Impedance && ImpedanceModeAllowed == false) return;

                lock (_tabLock)
                {
                    _logger.Info("Changing the value of the _selectedTab to " + value.ToString());
                    // The full stack is logged so the source of each tab change can be traced in
                    // the log.
                    _logger.Info("StackTrace: " + Environment.StackTrace);
                    _selectedTab = value;
                }

                _SendPropertyChanged("SelectedTab");
                _SendPropertyChanged("IsImpedanceViewVisible");
                _SendPropertyChanged("IsSOLTEZAWiFENVEZAAmplifier");
                // Marks the next amplifier mode change as caused by this tab switch.
                // _OnRecorderProxyPropertyChanged clears it without moving the tab back.
                _switchingTabs = true;

                if (value == SelectedAcquireTab.FENVEZA)
                {
                    // Restores the video panel's last mode before the FENVEZA start is queued.
                    // Each ?. step tolerates a missing toolbar or video model.
                    FENVEZAViewModel?.RightToolbarViewModel?.VideoViewModel?.ShowLastMode();

                    // StartFENVEZA is queued on the dispatcher, so it runs after the tab change and
                    // its notifications have finished.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                try
                                {
                                    StartFENVEZA();
                                }
                                catch (Exception ex)
                                {
                                    // The queued start runs after this setter has returned, so its
                                    // errors are reported through State.Error instead of reaching
                                    // the caller.
                                    State.Error = ex;
                                }
                            }));
                }
                else if (value == SelectedAcquireTab.Impedance)
                {
                    // When the change comes from the amplifier (_isRemoteTabChange), false is
                    // passed so the server's impedance-test user is left alone.
                    _DoImpdanceTest(!_isRemoteTabChange);
                }
                else
                {
                    // Every other tab, including None and Login, goes through CheckTurnOffHeadBox,
                    // which logs recorder errors and swallows them.
                    CheckTurnOffHeadBox();
                }

                // Leaving the impedance view for a non-FENVEZA tab returns the amplifier to FENVEZA, but
                // only when FENVEZA data is wanted and the switch is allowed.
                if ((value == SelectedAcquireTab.AmplifierSetup ||
                    value == SelectedAcquireTab.Patient ||
                    value == SelectedAcquireTab.Settings ||
                    value == SelectedAcquireTab.Video) &&
                    RecorderProxy.AmplifierStatus.Mode == AmplifierModes.ImpedanceCheck &&
                    RecorderProxy.DesiredRecordingMode.HasFlag(RecordingModes.FENVEZAData) &&
                    _CanSwitchToMode(AmplifierModes.FENVEZAData))
                {
                    _logger.Info(String.Format("SelectedTab: {0} - change mode to FENVEZAData from Impedance", value));
                    RecorderProxy.ChangeAmplifierMode(AmplifierModes.FENVEZAData);
                }

                // These derived properties depend only on the tab, so they are refreshed once the
                // mode logic has run.
                _SendPropertyChanged("ShouldAboutButtonBeVisible");
                _SendPropertyChanged("ShouldMinimizeButtonBeBelowCloseButton");
                _SendPropertyChanged("IsFENVEZAViewVisible");
                _SendPropertyChanged("ContinuousImpedanceOn");
            }
        }

        /// <summary>
        /// True for None, Patient and AmplifierSetup. ShouldAboutButtonBeVisible evaluates it
        /// against the current tab on each read.
        /// </summary>
        private bool GetShouldAboutButtonBeVisible(SelectedAcquireTab selectedTab)
        {
            return selectedTab == SelectedAcquireTab.None ||
                    selectedTab == SelectedAcquireTab.Patient ||
                    selectedTab == SelectedAcquireTab.AmplifierSetup;
        }

        public bool ShouldAboutButtonBeVisible
        {
            get { return GetShouldAboutButtonBeVisible(SelectedTab); }
        }

        private bool GetShouldMinimizeButtonBeBelowCloseButton(SelectedAcquireTab selectedTab)
        {
            return selectedTab == SelectedAcquireTab.FENVEZA;
        }

        public bool ShouldMinimizeButtonBeBelowCloseButton
        {
            get { return GetShouldMinimizeButtonBeBelowCloseButton(SelectedTab); }
        }

        /// <summary>
        /// IgnoreDataMember keeps this property out of data-contract serialization. The value is
        /// read from the login view model on each access.
        /// </summary>
        [IgnoreDataMember]
        public string VersionString
        {
            get
            {
                return MainViewModel.LoginViewModel.VersionString;
            }
        }

        public FENVEZAViewModel FENVEZAViewModel { get; private set; }
		/// <summary>
		/// Created only under team-monitor control, as a FENVEZAViewModelCM sharing the same
		/// VideoViewModel. Otherwise it stays null.
		/// </summary>
		public FENVEZAViewModel FENVEZAViewModelTM { get; private set; }
        public AcquireImpedanceViewModel ImpedanceViewModel { get; private set; }
        public SelectPatientViewModel SelectPatientViewModel { get; private set; }
        public VideoViewModel VideoViewModel { get; private set; }
        public SetupViewModel SetupViewModel { get; private set; }

        /// <summary>
        /// The == true comparison turns a null anywhere in the setup chain into false.
        /// </summary>
        public bool IsSOLTEZAWiFENVEZAAmplifier => SetupViewModel?.AmplifierSelectViewModel?.IsSOLTEZAWiFENVEZAAmplifier == true;

        /// <summary>
        /// Each read builds a new Command from a can-execute method and an execute method. The
        /// other command properties work the same way.
        /// </summary>
        public Command RecordNowCommand
        {
            get
            {
                return new Command(
                    _CanRecordNow,
                    _ExecuteRecordNow);
            }
        }

        public Command EndRecordingCommand
        {
            get
            {
                return new Command(
                    _CandEndRecording,
                    _ExecuteEndRecording);
            }
        }

        /// <summary>
        /// Ending is offered only on a local instance whose recorder has started recording. A
        /// missing main view model or recorder gives false. An exception is reported through
        /// MainViewModel.Error and disables the command.
        /// </summary>
        private bool _CandEndRecording()
        {
            try
            {
                if (MainViewModel == null || MainViewModel.RecorderProxy == null)
                {
                    return false;
                }

                if (!MainViewModel.RecorderProxy.HasStartedRecording)
                {
                    return false;
                }

                if (MainViewModel.IsRemoteControl)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
                return false;
            }
        }

        /// <summary>
        /// MainViewModel.EndRecording runs only after confirmation. Any other answer leaves the
        /// recording running and is logged as a user cancel.
        /// </summary>
        private void _ExecuteEndRecording()
        {
            try
            {
                _logger.Info("USER - _ExecuteEndRecording");
                if (_GetUserResponseAreYouSureEndRecording())
                {
                    MainViewModel.EndRecording();
                }
                else
                {
                    _logger.Info("USER - cancel EndRecording");
                }
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        private bool _GetUserResponseAreYouSureEndRecording()
        {
            // During catch-up an error message is shown and false is returned without offering the
            // end dialog.
            if (State.CatchupInProgress)
            {
                var service = ServiceContainer.Current.GetService<IMessageBoxService>();
                service.ShowSucceedMessage( 
                    Strings.ErrorString, 
                    Strings.CantEndRecordingWhileCatchupString);
                return false;
            }
            else
            {
                // The wording changes with the amplifier connection state, so the user is told
                // when the amplifier is already disconnected.
                var viewModel = new CloseActionViewModel
                {
                    Message = State.IsAmplifierConnected ? Strings.AreYouSureStopRecordingString : Strings.AreYouSureStopRecordingAmpNotConnectedString
                };
                
                // The modal dialog blocks until it is closed, and its answer is then read from
                // CloseAction. Only StopRecording returns true. Cancel and any other value return
                // false.
                _GetService<IDialogService>().ShowTopMostModalDialog(
                        "ralvaTra.Acquire.Controls.Dialogs.EndRecordingActionView",
                        "ralvaTra.Acquire.Controls", viewModel);

                switch (viewModel.CloseAction)
                {
                    case CloseAction.Cancel:
                        return false;
                    case CloseAction.StopRecording:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public Command StartRecordingCommand
        {
            get
            {
                return new Command(
                    _CanStartRecording,
                    _ExecuteStartRecording);
            }
        }

        /// <summary>
        /// Pauses through RecorderProxy.StopRecording. _CanStopRecording allows it only when the
        /// recorder should not be recording to the amplifier.
        /// </summary>
        public Command StopRecordingCommand
        {
            get
            {
                return new Command(
                    _CanStopRecording,
                    _ExecuteStopRecording);
            }
        }

        /// <summary>
        /// A single button that starts or stops, depending on IsStartButtonVisible at the time it
        /// is executed.
        /// </summary>
        public Command ToggleRecordingCommand
        {
            get
            {
                return new Command(
                    _CanToggleRecording,
                    _ExecuteToggleRecording);
            }
        }

        /// <summary>
        /// Hides the setup view. It is allowed only for a local proxy whose amplifier is not in
        /// impedance check, and a failing check gives false.
        /// </summary>
        public Command ShowPatientViewCommand
        {
            get
            {
                return new Command(
                    _CanShowPatientView,
                    () =>
                    { 
                        try
                        {
                            this.MainViewModel.IsSetupViewVisible = false;
                        }
                        catch(Exception ex)
                        {
                            this.State.Error = ex;
                        }
                    });
            }
        }

        private bool _CanShowPatientView()
        {
            try
            {
                return RecorderProxy != null && RecorderProxy.AmplifierStatus.Mode != AmplifierModes.ImpedanceCheck && !RecorderProxy.IsRemoteProxy;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Inserts a MonitoringInspectionEvent through the events view model. It is available only
        /// while the recorder should be recording. A null events view model makes Execute do
        /// nothing.
        /// </summary>
        public Command AddMICEventCommand
        {
            get
            {
                return new Command(
                    _CanAddMicEvent,
                    () =>
                    {
                        try
                        {
                            MainViewModel.EventsViewModel?.InsertEventCommand.Execute(EventTypes.MonitoringInspectionEvent);
                        }
                        catch (Exception ex)
                        {
                            State.Error = ex;
                        }
                    });
            }
        }

        private bool _CanAddMicEvent()
        {
            try
            {
                return RecorderProxy != null && RecorderProxy.ShouldBeRecording;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        public Command LaunchReviewCommand
        {
            get
            {
                return new Command(
                    _CanLaunchReview,
                    _ExecuteLaunchReview);
            }
        }

        /// <summary>
        /// _CanToggleCalibrationMode always returns false, so this command never executes.
        /// </summary>
        public Command ToggleCalibrationModeCommand
        {
            get
            {
                return new Command(
                    _CanToggleCalibrationMode,
                    _ExecuteToggleCalibrationMode);
            }
        }

        /// <summary>
        /// Child view models are built first. The timer and _OnIsProperlyRecording follow, so the
        /// start button and recording text match the recorder state as soon as the constructor
        /// finishes.
        /// </summary>
        public OperatorViewModel(MainViewModel main, RecorderProxy recorder)
            : base(main, recorder)
        {
            // Example: a main window 1000 wide gives a patient info width of 150.
            PatientInfoMaxWidth = main.MainWindowWidth*0.15;
            SetupViewModel = new SetupViewModel(main, recorder);
            SelectPatientViewModel = new SelectPatientViewModel(main, recorder);
            ImpedanceViewModel = new AcquireImpedanceViewModel(main, recorder);
			// One VideoViewModel, with horizontal PTZ orientation, is shared by FENVEZAViewModel
			// and FENVEZAViewModelTM.
			VideoViewModel = new VideoViewModel(main, recorder, ptzOrientation: Orientation.Horizontal);
            FENVEZAViewModel = new FENVEZAViewModel(main, recorder, VideoViewModel);
            if (MainViewModel.IsUnderTeamMonitorControl)
            {
                FENVEZAViewModelTM = new FENVEZAViewModelCM(main, recorder, VideoViewModel, this);
            }

            var settings = new RecordFromFileSettings();
            this._recordFromFileInfo = settings.ReadExamInfo();

            if (!RecorderProxy.IsRemoteProxy)
            {
                // 10000 ms. Because the handler restarts the timer in its finally block, each pass
                // starts about ten seconds after the previous one ended.
                _transferTimer = new Timer(10000);
                _transferTimer.AutoReset = false; // We trigger the timer manually to make sure it doesn't overlap with itself
                _transferTimer.Elapsed += _CheckOnlineTransfer;
                _transferTimer.Start();
            }
            _OnIsProperlyRecording();

            // After each login on a dual connection, a local recorder that has an exam starts
            // remote access setup for that exam again.
            main.LoginViewModel.LoggedIn += delegate(object sender, EventArgs e)
            {
                if (main.PatientState.IsDualConnection)
                {
                    if (!RecorderProxy.IsRemoteProxy)
                    {
                        if (RecorderProxy.Exam != null)
                        {
                            _InitRemoteServiceConnectionAsync(RecorderProxy.Exam.ExamId);
                        }
                    }
                }
            };

            // Runs when the login view model locks the screen after inactivity.
            main.LoginViewModel.InactivityLogout += _LoginViewModelInactivityLogout;
        }

        /// <summary>
        /// Hides the setup view first, then leaves the impedance tab and turns the head box off
        /// only if no FENVEZA data is wanted.
        /// </summary>
        private void _LoginViewModelInactivityLogout()
        {
            _logger.Info("Locking Acquire after inactivity");
            MainViewModel.IsSetupViewVisible = false;

            // When the screen locks, the impedance view is left. The head box is turned off only
            // if no FENVEZA data is wanted.
            if (SelectedTab == SelectedAcquireTab.Impedance)
            {
                SelectedTab = SelectedAcquireTab.FENVEZA;
            }
            
            if(!RecorderProxy.DesiredRecordingMode.HasFlag(RecordingModes.FENVEZAData))
            {
                RecorderProxy.TurnOffHeadbox();
            }
        }

        /// <summary>
        /// After the base handler, a session with no tab selected opens on Patient.
        /// HasRemoteControlLicense is re-announced so bindings read the license client again.
        /// </summary>
        protected override void _OnLoggedIn(object sender, EventArgs eventArgs)
        {
            base._OnLoggedIn(sender, eventArgs);

            if (SelectedTab == SelectedAcquireTab.None)
            {
                SelectedTab = SelectedAcquireTab.Patient;
            }

            _SendPropertyChanged("HasRemoteControlLicense");
        }

        /// <summary>
        /// Runs on a timer thread. A pass returns early unless the connection is dual, the
        /// perspective records FENVEZA data and an exam exists. It then either cancels a running
        /// transfer (AutomaticCancel), or makes sure an access code exists and starts
        /// TransferRecordingToServer. The finally block restarts the one-shot timer after every
        /// pass.
        /// </summary>
        private void _CheckOnlineTransfer(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The count is incremented on every pass, including passes that return early, and
                // it drives the every-third-pass retry below.
                _transferTimer.Stop();
                _transferTimerCount++;

                lock (_transferLock)
                {
                    // CheckRefreshDualConnection is called on each pass. False means a local-only
                    // connection, and nothing is transferred.
                    if (MainViewModel.PatientState == null || !MainViewModel.PatientState.CheckRefreshDualConnection())
                    {
                        _logger.Debug("Can't start online import because the current connection is local only");
                        return;
                    }

                    // The perspective's amplifier setup must include FENVEZA data, otherwise there
                    // is nothing on the PC to transfer.
                    if (State == null || State.Perspective == null || !State.Perspective.AmplifierSetup.RecordingMode.HasFlag(RecordingModes.FENVEZAData))
                    {
                        _logger.Debug("Can't start online import because the exam is not being recorded to the PC");
                        return;
                    }

                    var exam = RecorderProxy.Exam;

                    if (exam == null)
                    {
                        return;
                    }

                    // Only AutomaticCancel is handled in this switch. It cancels a running
                    // transfer of a started recording and ends the pass. Every other behaviour
                    // falls through to the transfer start below.
                    switch (RecorderProxy.OnlineTransferBehavior)
                    {
                        case ImportBehavior.AutomaticCancel:
                            {
                                try
                                {
                                    if (RecorderProxy.HasStartedRecording)
                                    {
                                        if (MainViewModel.PatientState.IsTransferringExam(exam.ExamId))
                                        {
                                            _logger.Info("Cancelling Transfer of exam: " + exam.ExamId.ToString());
                                            MainViewModel.PatientState.CancelTransfer(exam.ExamId);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex);
                                }

                                return;
                            }
                    }

                    // An exam that is already being imported is left alone, so a running import is
                    // not started again.
                    if (MainViewModel.PatientState.IsTransferringExam(exam.ExamId))
                    {
                        _logger.Debug("The exam is already being imported online:" + exam.ExamId.ToString());
                        return;
                    }

                    // The recorder's stored connection. With a non-empty access code, the transfer
                    // starts now. With an empty code, a code is requested and stored, so the
                    // transfer starts on a later pass. Without a connection,
                    // _InitRemoteServiceConnectionAsync is retried.
                    var conn = RecorderProxy.GetInfo(InfoTypes.ConnectionInfo) as ConnectionV1;
                    if (conn != null)
                    {
                        // The true argument and the recorded path are passed with the server
                        // thumbprint and the exam id. The access code is added from the stored
                        // connection.
                        var exi = new ExamDataImportInfo(conn.ServerCertificateThumbprint, exam.ExamId, exam.RecordedPath, true);
                        exi.AccessCode = conn.AccessCode;
                        _logger.Debug("Exam access code to exam for online transfer present: " + (exi.AccessCode != System.Guid.Empty).ToString());
                        if (exi.AccessCode == System.Guid.Empty)
                        {
                            // The selected login connection is copied into a fresh ConnectionV1.
                            // When that copy has no host, the recorder's stored connection is
                            // copied over it instead.
                            ConnectionV1 newConn = new ConnectionV1();
                            MainViewModel.LoginViewModel.SelectedConnection.CopyTo(newConn);
                            if (newConn.Host == null)
                            {
                                conn.CopyTo(newConn);
                            }
                            // A localhost host never gets an access code, so for such a connection
                            // without a code every pass ends here.
                            if (!newConn.Host.ToLower().Contains("localhost"))
                            {
                                _logger.Debug("Requesting for access to the exam before try to start TransferRecordingToServer.");
                                MainViewModel.PatientState.CheckSync();
                                // The code is requested for recording access. An empty Guid leaves
                                // the recorder's connection unchanged, and the request is made
                                // again on the next pass.
                                System.Guid accessCode = MainViewModel.PatientState.RequestRemoteControlAccessCode(exam.ExamId, 4591, AccessApplicationTypes.Recording);
                                if (accessCode != System.Guid.Empty)
                                {
                                    newConn.AccessCode = accessCode;
                                    // SetInfo stores the code on the recorder. The transfer itself
                                    // starts on a later pass, once GetInfo returns a connection
                                    // with this code.
                                    RecorderProxy.SetInfo(newConn);
                                    _logger.DebugFormat("Requested new access code for exam: {0} ", exam.ExamId);
                                }
                            }
                        }
                        else
                        {
                            _logger.DebugFormat("Transfering exam: {0} to server with access code", exi.ExamId);
                            MainViewModel.PatientState.TransferRecordingToServer(exi);
                        } 
                    }
                    else
                    {
                        // The count is incremented before this check, so passes 3, 6, 9 and so on
                        // retry. At the ten-second interval that is about every thirty seconds.
                        if ((_transferTimerCount % 3) == 0) // Init only every ~30 seconds
                        {
                            _InitRemoteServiceConnectionAsync(exam.ExamId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                try
                {
                    // Restarting here keeps the one-shot timer alive after early returns and
                    // exceptions. After Dispose the field is null, and ?. skips the restart.
                    _transferTimer?.Start();
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex);
                    //Do nothing, this MAY be possible if it was called while the program was shutting down.
                }
            }
        }

        /// <summary>
        /// A started recording left in impedance check is returned to FENVEZA through StartFENVEZA,
        /// and a Video tab is replaced by Login. The base handler runs last, after these tab
        /// changes.
        /// </summary>
        protected override void _OnLoggedOut(object sender, EventArgs e)
        {
            if (RecorderProxy.HasStartedRecording && RecorderProxy.AmplifierStatus != null)
            {
                if (RecorderProxy.AmplifierStatus.Mode == AmplifierModes.ImpedanceCheck)
                {
                    StartFENVEZA();
                }
            }

            if (SelectedTab == SelectedAcquireTab.Video)
            {
                SelectedTab = SelectedAcquireTab.Login;
            }

            base._OnLoggedOut(sender, e);
        }

        /// <summary>
        /// Every recorder property change arrives here and is checked against several names in
        /// turn, so a single event can trigger more than one block.
        /// </summary>
        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsProperlyRecording")
            {
                _OnIsProperlyRecording();
            }

            if (e.PropertyName == "AmplifierStatus")
            {
                // A reported mode clears the matching in-flight flag, which allows switching to
                // the opposite mode again.
                if (RecorderProxy.AmplifierStatus.Mode == AmplifierModes.ImpedanceCheck)
                {
                    _startingImpedance = false;
                }
                else if (RecorderProxy.AmplifierStatus.Mode == AmplifierModes.FENVEZAData)
                {
                    _isStartingFENVEZA = false;
                }

                // Mode tracking runs only while logged in. _lastAmplifierMode is not updated while
                // logged out, so the next logged-in report is compared with the mode seen before.
                if (State.IsLoggedIn && _lastAmplifierMode != RecorderProxy.AmplifierStatus.Mode)
                {
                    if (!_switchingTabs)
                    {
                        // Example: last mode FENVEZAData, now ImpedanceCheck, and no tab switch
                        // pending, so the tab moves to Impedance with _isRemoteTabChange raised
                        // around the assignment. The reverse move also needs FENVEZA data to be
                        // desired.
                        if (RecorderProxy.AmplifierStatus.Mode == AmplifierModes.ImpedanceCheck
                          && _lastAmplifierMode == AmplifierModes.FENVEZAData)
                        {
                            _logger.Debug("OperatorViewModel: _OnRecorderProxyPropertyChanged: Switching SelectedTab to Impedance");
                            _isRemoteTabChange = true;
                            SelectedTab = SelectedAcquireTab.Impedance;
                            _isRemoteTabChange = false;
                        }
                        else if (RecorderProxy.AmplifierStatus.Mode == AmplifierModes.FENVEZAData
                               && _lastAmplifierMode == AmplifierModes.ImpedanceCheck
                               && RecorderProxy.DesiredRecordingMode.HasFlag(RecordingModes.FENVEZAData))
                        {
                            _logger.Debug("OperatorViewModel: _OnRecorderProxyPropertyChanged: Switching SelectedTab to FENVEZA");
                            SelectedTab = SelectedAcquireTab.FENVEZA;
                        }
                    }
                    // Cleared on the first logged-in mode change after a tab switch, whether or
                    // not that switch caused the change.
                    _switchingTabs = false;
                    _lastAmplifierMode = RecorderProxy.AmplifierStatus.Mode;
                }

                // Both allowed flags depend on the reported mode and on the in-flight flags, so
                // they are re-announced on every status change.
                _SendPropertyChanged("ImpedanceModeAllowed");
                _SendPropertyChanged("FENVEZAModeAllowed");
            }
            
            if (e.PropertyName ==  "AmplifierSetup")
            {
                // A new amplifier setup resets the impedance threshold, to 20 under remote control
                // or otherwise to the setup's value.
                _ResetImpedanceThreshold();
            }

            // Only for the StatX24 id or a Stratus id: a full-internal-storage warning ends a
            // properly running recording with force on the dispatcher and then shows a banner.
            if (SetupViewModel?.AmplifierSelectViewModel?.SelectedSetup?.AmplifierId == AmplifierConstants.StatX24 ||
                AmplifierConstants.IsStratusAmplifier(SetupViewModel?.AmplifierSelectViewModel?.SelectedSetup?.AmplifierId))
            {
                if ((e.PropertyName == "AmplifierStatusWarning" && RecorderProxy.AmplifierStatusWarning ==
                    Localization.Strings.AmplifierInternalStorageFullString))
                {
                    _DispatcherInvoke(
                        new Action(
                            () => 
                            {
                                try
                                {
                                    if (RecorderProxy.IsProperlyRecording)
                                    {
                                        _logger.Info("Ending recording because of storage full");
                                        // Read before EndRecording so the banner text can still
                                        // name the exam.
                                        var examId = RecorderProxy.Exam.Id;

                                        MainViewModel.EndRecording(forceEndRecording: true);
                                        RecorderProxy.StorageFullEndRecordingBanner =
                                            string.Format(Strings.StorageFullEndRecordingString, examId);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    MainViewModel.Error = ex;
                                }
                            }));
                }
            }

            // Split notifications. Started raises the registering flag, which blocks the start
            // commands, and stops the main view. Finished refreshes the exam and restarts. Release
            // lowers the flag and re-enables login.
            if (e.PropertyName == "NotifyRecordingSplitStarted")
            {
                _registeringExamAndStartingTransfer = true;

                MainViewModel.StopForSplit();
            }
            else if (e.PropertyName == "NotifyRecordingSplitFinished")
            {
                _ResetAfterFileSplit();
            }
            else if (e.PropertyName == "NotifyRecordingSplitRelease")
            {
                _EnableLogin();
            }
        }

        /// <summary>
        /// Decides whether a later StartFENVEZA starts a recording (true) or only switches the
        /// amplifier mode (false).
        /// </summary>
        public void SetFENVEZATabRecordingStartMode(bool startrecordingOnFENVEZATab)
        {
            _fenvezaTabRecordingStartMode = startrecordingOnFENVEZATab;
        }

        /// <summary>
        /// The start button shows only when the recorder is not properly recording and asks for the
        /// not-recording overlay. In every other case it is hidden.
        /// </summary>
        private void _OnIsProperlyRecording()
        {
            if (RecorderProxy.IsProperlyRecording)
            {
                IsStartButtonVisible = false;
            }
            else if (RecorderProxy.DisplayNotRecordingOverlay)
            {
                IsStartButtonVisible = true;
            }
            else
            {
                IsStartButtonVisible = false;
            }

            // Text and brush are set in an async dispatcher call. When recording, the commands are
            // also re-queried so their enabled state follows.
            _DispatcherInvokeAsync(new Action(() =>
                {
                    try
                    {
                        if (RecorderProxy.IsProperlyRecording)
                        {
                            CommandManager.InvalidateRequerySuggested();
                            RecordingText = "Recording";
                            RecordingTextColor = new SolidColorBrush(System.Windows.Media.Colors.Lime);
                        }
                        else
                        {
                            RecordingText = "Not recording";
                            RecordingTextColor = new SolidColorBrush(System.Windows.Media.Colors.Orange);
                        }
                    }
                    catch (Exception ex)
                    {
                        MainViewModel.Error = ex;
                    }
                }));
        }

        private void _ExecuteToggleCalibrationMode()
        {
        }

        private bool _CanToggleCalibrationMode()
        {
            return false;
        }

        /// <summary>
        /// Quick start needs quick patients to be allowed, a login, no started recording, no
        /// amplifier warning, no pending registration and a connected amplifier. Unlike
        /// _CanStartRecording it needs no selected patient, because _ExecuteRecordNow can create
        /// one.
        /// </summary>
        private bool _CanRecordNow()
        {
            return SelectPatientViewModel.QuickPatientAllowed &&
                    MainViewModel.LoginViewModel.IsLoggedIn &&
                    RecorderProxy.HasStartedRecording == false &&
                    String.IsNullOrEmpty(RecorderProxy.AmplifierStatusWarning)
                    && _registeringExamAndStartingTransfer == false
                    && RecorderProxy.AmplifierStatus.ConnectionStatus != AmplifierConnectionStatuses.Disconnected;
        }

        private void _ExecuteRecordNow()
        {
            try
            {
                // A quick patient is created only when none is selected and its command allows it.
                // The full start check then runs against that patient.
                if (SelectPatientViewModel.SelectedPatient == null && SelectPatientViewModel.CreateQuickPatientCommand.CanExecute(null))
                {
                    SelectPatientViewModel.CreateQuickPatient();
                }

                if (!_CanStartRecording())
                {
                    // Failing the check throws, so the message reaches the user through
                    // MainViewModel.Error.
                    throw new Exception("Unable to start recording now. Please try again.");
                }

                // A start already under way ends this call quietly, after any quick patient has
                // been created.
                if(_isStartingRecording)
                {
                    return;
                }

                if (_recordFromFileInfo.UseFileToRecordFrom)
                {
                    if (!_GetUserResponseAreYouSureRecordFromFile())
                    {
                        return;
                    }
                }
                
                // Both flags are raised before _StartRecording, and ImpedanceModeAllowed is
                // re-announced so the impedance tab is blocked during the start.
                _isStartingFENVEZA = true;
                _isStartingRecording = true;
                _SendPropertyChanged("ImpedanceModeAllowed");
                
                try
                {
                    _StartRecording();
                }
                finally
                {
                    _isStartingRecording = false;
                }
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        /// <summary>
        /// An exam RecordingMode of 2 or 6 sets isVideo, which blocks review. A null exam or mode
        /// leaves isVideo false, so only State.IsOpen decides.
        /// </summary>
        private bool _CanLaunchReview()
        {
            var exam = State.CurrentExam;
            var isVideo = exam?.RecordingMode != null && (exam.RecordingMode == 2 || exam.RecordingMode == 6);

            return State.IsOpen && !isVideo;
        }

        /// <summary>
        /// Exceptions are caught here because an async void method cannot pass them to its caller.
        /// The exam is read again from the data source and its exam type filled in before the visit
        /// is loaded.
        /// </summary>
        private async void _ExecuteLaunchReview()
        {
            try
            {
                using (new WaitCursor("Launching Review"))
                {
                    var exam = MainViewModel.DataSource.GetExam(SelectPatientViewModel.SelectedPatient.ExamInfo.ExamId);
                    MainViewModel.PatientState.PopulateExamTypeToExam(exam);
                    var visit = MainViewModel.DataSource.GetVisit(exam.VisitId);
                    await _LaunchReviewAsync(exam, visit);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        /// <summary>
        /// The launch runs on a thread-pool task. A missing ILaunchService, or under remote control
        /// an exam that cannot be reviewed yet, throws, and the await passes the exception back to
        /// _ExecuteLaunchReview.
        /// </summary>
        private async Task _LaunchReviewAsync(Exam exam, Visit visit)
        {
            await Task.Factory.StartNew(() =>
            {
                using (new WaitCursor("Launcing Review (async)", true))
                {
                    var service = _GetService<ILaunchService>();

                    if (service == null)
                    {
                        throw new NotSupportedException("Launch review is not supported in this application");
                    }

                    if (MainViewModel.IsRemoteControl)
                    {
                        if (!exam.CanReview)
                        {
                            throw new Exception(_LoadString("ExamHasNotBeenUploadedToTheServerYetString"));
                        }
                    }

                    service.LaunchReview(new object[] { exam, visit });
                }
            });
        }

        /// <summary>
        /// Each query stores its result in CanPauseRecording, which also notifies
        /// CanStartOrPauseRecording. On an exception the error is reported and pausing is allowed.
        /// </summary>
        private bool _CanStopRecording()
        {
            try
            {
                CanPauseRecording = !RecorderProxy.ShouldBeRecordingToAmp;
                return CanPauseRecording;
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
                CanPauseRecording = true;
                return true;
            }
        }

        private void _ExecuteStopRecording()
        {
            try
            {
                RecorderProxy.StopRecording();
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        /// <summary>
        /// All conditions must hold: not properly recording, no amplifier warning, no registration
        /// pending, a selected setup, a connected amplifier, and a selected patient with non-empty
        /// patient and exam ids. A null SelectedPatient stops the &amp;&amp; chain before its ids
        /// are read.
        /// </summary>
        private bool _CanStartRecording()
        {
            return
                RecorderProxy.IsProperlyRecording == false &&
                String.IsNullOrEmpty(RecorderProxy.AmplifierStatusWarning) &&
                _registeringExamAndStartingTransfer == false &&
                SetupViewModel.AmplifierSelectViewModel.SelectedSetup != null &&
                RecorderProxy.AmplifierStatus.ConnectionStatus != AmplifierConnectionStatuses.Disconnected &&
                SelectPatientViewModel.SelectedPatient != null &&
                String.IsNullOrEmpty(SelectPatientViewModel.SelectedPatient.PatientInfo.Id) == false &&
                String.IsNullOrEmpty(SelectPatientViewModel.SelectedPatient.ExamInfo.Id) == false;
        }

        /// <summary>
        /// The check follows the button: when the start button is visible the start check is used,
        /// otherwise the stop check, which also refreshes CanPauseRecording.
        /// </summary>
        private bool _CanToggleRecording()
        {
            return (IsStartButtonVisible && _CanStartRecording())
                || (!IsStartButtonVisible && _CanStopRecording());
        }

        private void _ExecuteToggleRecording()
        {
            try
            {
                if (IsStartButtonVisible)
                {
                    _ExecuteStartRecording();
                }
                else
                {
                    _ExecuteStopRecording();
                }
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        public bool RegisteringExamAndStartingTransfer => _registeringExamAndStartingTransfer;

        private void _ExecuteStartRecording()
        {
            try
            {
                if (_isStartingRecording)
                {
                    return;
                }

                // Raised before the start check, so even the fallback FENVEZA mode change blocks
                // impedance until FENVEZAData is reported.
                _isStartingFENVEZA = true;
                _isStartingRecording = true;
                _SendPropertyChanged("ImpedanceModeAllowed");

                // If a recording cannot be started, the amplifier is still switched to FENVEZA, so the
                // FENVEZA tab always shows live data.
                if (_CanStartRecording())
                {
                    if (_recordFromFileInfo.UseFileToRecordFrom)
                    {
                        if (!_GetUserResponseAreYouSureRecordFromFile())
                        {
                            return;
                        }
                    }

                    _StartRecording();
                }
                else
                {
                    RecorderProxy.ChangeAmplifierMode(AmplifierModes.FENVEZAData);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
            finally
            {
                // _isStartingRecording is reset on every exit. _isStartingFENVEZA is left raised until
                // the amplifier reports FENVEZAData.
                _isStartingRecording = false;
            }
        }

        /// <summary>
        /// Shows the transparent dialog and reads the answer afterwards. Only ContinueRecording
        /// returns true. Cancel and any other action return false.
        /// </summary>
        private bool _GetUserResponseAreYouSureRecordFromFile()
        {
            var viewModel = new StartRecordingFromFileViewModel();
            viewModel.Message = "You are about to start a recording from an existing file. \nData will NOT be collected from the connected amplifier.\n \nDo you want to continue?";

            _GetService<IDialogService>().ShowTransparentDialog(
                "ralvaTra.Acquire.Controls.Dialogs.StartRecordingFromFileView",
                "ralvaTra.Acquire.Controls",
                viewModel);

            switch (viewModel.RecordFromFileAction)
            {
                case RecordFromFileAction.Cancel:
                    return false;
                case RecordFromFileAction.ContinueRecording:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only stores the acquire flags for the selected patient's exam and the selected setup.
        /// Nothing here stops the recorder.
        /// </summary>
        public void EndRecording()
        {
            var ri = SelectPatientViewModel.SelectedPatient;
            var asu = SetupViewModel.AmplifierSelectViewModel.SelectedSetup;
            _StoreAmplifierExamAcquireFlags(asu, ri.ExamInfo.ExamId, RecorderProxy);
        }

        /// <summary>
        /// After a split, refreshes the selected exam's recording fields as _StartRecording does
        /// and restarts the overview setup recording. For a local recorder it then announces the
        /// exam change, restarts after the split and opens the exam state. A failure reports the
        /// error and lowers the registering flag. Otherwise the flag stays raised until
        /// NotifyRecordingSplitRelease calls _EnableLogin.
        /// </summary>
        private void _ResetAfterFileSplit()
        {
            var ri = SelectPatientViewModel.SelectedPatient;
            var asu = SetupViewModel.AmplifierSelectViewModel.SelectedSetup;

            try
            {
                if (!MainViewModel.IsRemoteControl)
                {
                    // OnlineTransfer is true for any behaviour other than AutomaticCancel.
                    ri.ExamInfo.OnlineTransfer = SetupViewModel.RecorderProxy.OnlineTransferBehavior != ImportBehavior.AutomaticCancel; ;
                    ri.ExamInfo.NoFENVEZAData = !asu.RecordingMode.HasFlag(RecordingModes.FENVEZAData);
                    ri.ExamInfo.RecordingMode = (int)asu.RecordingMode;

                    // HasVideo comes from the video view model, except for FENVEZADataNoVideo,
                    // where the stored value is kept.
                    if (asu.RecordingMode != RecordingModes.FENVEZADataNoVideo)
                    {
                        ri.ExamInfo.HasVideo = VideoViewModel.HasVideo;
                    }
                }

                MainViewModel.StartOverviewSetupRecording();
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
                _EnableLockButton();
                return;
            }

            if (!MainViewModel.IsRemoteControl)
            {
                try
                {
                    MainViewModel.PatientState.LocalPropertyChanged(LocalServiceHint.ExamRemoteControlStateChanged,
                                                                           ri.ExamInfo.ExamId);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                
                MainViewModel.StartAfterSplit();
                _OpenState(ri.ExamInfo);
            }
        }

        private void _EnableLogin()
        {
            MainViewModel.LoginViewModel.Splitting = false;
            _EnableLockButton();
        }

        /// <summary>
        /// The steps run in a fixed order: check the login, lock the exam and fill its fields, pass
        /// the license packet, start the recorder, store flags, set up remote access and start the
        /// overview. Only a fresh start then registers and opens the exam. Refreshes of the
        /// selected patient are suppressed for the whole try and restored in finally.
        /// </summary>
        private void _StartRecording()
        {
            var ri = SelectPatientViewModel.SelectedPatient;
            var asu = SetupViewModel.AmplifierSelectViewModel.SelectedSetup;

            try
            {
                SelectPatientViewModel.SetIgnoreRefresh(true);
                CommandManager.InvalidateRequerySuggested();

                // Captured before StartRecording changes HasStartedRecording. A resumed recording
                // returns early after lowering the registering flag.
                var recordingIsStartingFresh = !RecorderProxy.HasStartedRecording;

                if (!RecorderProxy.HasStartedRecording && !MainViewModel.LoginViewModel.IsLoggedIn)
                {
                    throw new InvalidOperationException("It shouldn't be possible to start recording unless user is logged in");
                }

                // Exam preparation runs only for a local first start. A resume skips the storage
                // question, the exam lock and the field updates.
                if (!MainViewModel.IsRemoteControl && !RecorderProxy.HasStartedRecording)
                {
                    if (asu.RecordingMode.HasFlag(RecordingModes.VideoData))
                    {
                        // The prompt is shown when the reported total storage is 0 or the
                        // remaining space is below the total. Answering Yes switches the amplifier
                        // to FENVEZA and returns without starting a recording.
                        if (RecorderProxy.AmplifierStatus.InternalStorageTotalMB == 0 || RecorderProxy.AmplifierStatus.InternalStorageRemainingMB < RecorderProxy.AmplifierStatus.InternalStorageTotalMB)
                        {
                            _logger.Info("Asking the user if he wants to overwrite the data on the card. Stack:" + Environment.StackTrace);
                            if (Toolbox.Utils.Interfaces.MessageBoxResult.Yes == _GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("OverwritePreviousDataQuestionString"), _LoadString("AmplifierPreviousDataWillBeOverwrittenString")))
                            {
                                RecorderProxy.ChangeAmplifierMode(AmplifierModes.FENVEZAData);
                                return;
                            }
                        }
                    }
                
                    // False means another computer holds the exam. The exception ends the start
                    // and is shown through MainViewModel.Error.
                    if (MainViewModel.DataSource.LockExam(ri.ExamInfo.ExamId) == false)
                    {
                        throw new Exception("The exam is currently being recorded on a different computer. Please make sure you have selected the correct patient.");
                    }

                    if (!MainViewModel.IsRemoteControl)
                    {
                        ri.ExamInfo.OnlineTransfer = SetupViewModel.RecorderProxy.OnlineTransferBehavior != ImportBehavior.AutomaticCancel; ;
                        ri.ExamInfo.NoFENVEZAData = !asu.RecordingMode.HasFlag(RecordingModes.FENVEZAData);
                        ri.ExamInfo.RecordingMode = (int)asu.RecordingMode;

                        if (asu.RecordingMode != RecordingModes.FENVEZADataNoVideo)
                        {
                            ri.ExamInfo.HasVideo = VideoViewModel.HasVideo;
                        }

                        // Recording path, bed, local time rounded to the second and UTC time are
                        // stamped on the exam before it is handed to StartRecording.
                        ri.ExamInfo.RecordedPath = MainViewModel.DataSource.GetExamRecordingPath(ri.ExamInfo.ExamId);
                        ri.ExamInfo.Bed = MainViewModel.PatientState.GetCurrentComputerBed();
                        ri.ExamInfo.RecordedDate = TimeTools.Now.RoundToSecond();
                        ri.ExamInfo.RecordedDateUTC = DateTime.UtcNow;
                    }
                }

                // NoData is refused for every start, fresh or resumed.
                if (asu.RecordingMode == RecordingModes.NoData)
                {
                    throw new Exception("UnExpected Recording Mode");
                }

                // A local recorder whose license client is an AcquireLicenseClient passes that
                // client's packet to the recorder before starting.
                if (this.MainViewModel != null && this.MainViewModel.PatientState != null && this.MainViewModel.State.LicenseClient is AcquireLicenseClient && !RecorderProxy.IsRemoteProxy)
                {
                    var s = (this.MainViewModel.State.LicenseClient as AcquireLicenseClient).GetPacket();
                    RecorderProxy.SetInfo(s);
                }

                // Raised just before StartRecording. It stays raised until _EnableLockButton runs
                // on one of the exits below.
                _registeringExamAndStartingTransfer = true;
                // The wait cursor is shown only while the recorder start call runs.
                using (new WaitCursor("Starting Record"))
                {
                    RecorderProxy.StartRecording(new PatientInfo(ri.PatientInfo), new VisitInfo(ri.VisitInfo), new ExamInfo(ri.ExamInfo), asu.RecordingMode);
                }
                // Flags are stored for every start that gets this far, including resumes. Errors
                // inside are only logged.
                _StoreAmplifierExamAcquireFlags(asu, ri.ExamInfo.ExamId, RecorderProxy);
                
                if (!RecorderProxy.IsRemoteProxy)
                {
                    _InitRemoteServiceConnectionAsync(ri.ExamInfo.ExamId);
                }

                MainViewModel.StartOverviewSetupRecording();

                // A resumed recording stops here. Only a fresh start reaches the exam registration
                // below.
                if (!recordingIsStartingFresh)
                {
                    _EnableLockButton();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is shown and lowers the registering flag. The
                // finally block still restores patient refresh.
                MainViewModel.Error = ex;
                _EnableLockButton();
                return;
            }
            finally
            {
                SelectPatientViewModel.SetIgnoreRefresh(false);
            }
            // For a local fresh start, errors from registering the exam are logged and shown, but
            // the state is still opened and the flag lowered.
            if (!MainViewModel.IsRemoteControl)
            {
                try
                {
                    _UpdateExam(ri.ExamInfo);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    State.Error = ex;
                }

                _OpenState(ri.ExamInfo);
                _EnableLockButton();
            }
        }

        /// <summary>
        /// Reads the stored flags and adds StatX24 or StratusAmplifier depending on the amplifier
        /// id. It then sets exactly one of OnlineTransferEnabled and OnlieTransferDisabled, and
        /// errors are only logged.
        /// </summary>
        private void _StoreAmplifierExamAcquireFlags(AmplifierSetup setup, Guid examId, RecorderProxy recorderProxy)
        {
            try
            {
                ExamAcquireFlags flags;
                if (setup.AmplifierId == AmplifierConstants.StatX24)
                {
                    flags = MainViewModel.DataSource.GetExamAcquireFlags(examId);
                    flags |= ExamAcquireFlags.StatX24;
                }
                else if(AmplifierConstants.IsStratusAmplifier(setup.AmplifierId))
                {
                    flags = MainViewModel.DataSource.GetExamAcquireFlags(examId);
                    flags |= ExamAcquireFlags.StratusAmplifier;
                }
                else
                {
                    flags = MainViewModel.DataSource.GetExamAcquireFlags(examId);
                }

                // Example: stored flags with OnlineTransferEnabled and a behaviour of
                // AutomaticCancel end with that bit cleared and OnlieTransferDisabled set. The
                // same happens when OnlineTransferEnabled on the recorder is false.
                if (recorderProxy.OnlineTransferBehavior.Equals(ImportBehavior.AutomaticCancel) || !recorderProxy.OnlineTransferEnabled)
                {
                    flags &= ~ExamAcquireFlags.OnlineTransferEnabled;
                    flags |= ExamAcquireFlags.OnlieTransferDisabled;
                }
                else
                {
                    flags &= ~ExamAcquireFlags.OnlieTransferDisabled;
                    flags |= ExamAcquireFlags.OnlineTransferEnabled;
                }
                
                MainViewModel.DataSource.SetExamAcquireFlags(examId, flags);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Callers here do not await the returned task. On a pool thread, after a one-second wait,
        /// a logged-in local recorder looks for an exam access matching the recorder's code. If
        /// none matches and the login host is not localhost, a new code is requested and stored on
        /// the recorder. An empty exam id returns at once, and all errors are logged.
        /// </summary>
        private Task _InitRemoteServiceConnectionAsync(Guid examId)
        {
            return Task.Run(
                () =>
                {
                    try
                    {
                        if (examId == Guid.Empty) return;

                        System.Threading.Thread.Sleep(1000);
                        if (MainViewModel.LoginViewModel.IsLoggedIn == false)
                        {
                            return;
                        }

                        if (!MainViewModel.IsRemoteControl)
                        {
                            ExamAccess ea = null;
                            var remoteControlConnectionInfo = RecorderProxy.GetInfo(InfoTypes.ConnectionInfo) as ConnectionV1;
                            if (remoteControlConnectionInfo != null)
                            {
                                // Matches the recorder's stored access code against the exam's
                                // access records. No stored connection leaves ea null and leads to
                                // a new request.
                                ea = MainViewModel.DataSource.GetExamAccessInfo2(examId).FirstOrDefault(x => x.ExamAccessId == remoteControlConnectionInfo.AccessCode);
                            }

                            if (ea == null)
                            {
                                // The selected connection is cast and changed directly here,
                                // whereas _CheckOnlineTransfer works on a copy.
                                var newConn = (ConnectionV1)MainViewModel.LoginViewModel.SelectedConnection;
                                if (newConn.Host.ToLower().Contains("localhost"))
                                {
                                    return;
                                }
                            
                                _logger.Info("Requesting for access to the exam");
                                MainViewModel.PatientState.CheckSync();
                                var accessCode = MainViewModel.PatientState.RequestRemoteControlAccessCode(examId, 4591, AccessApplicationTypes.Recording);
                                newConn.AccessCode = accessCode;
                                RecorderProxy.SetInfo(newConn);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Failed to initiate remote control!", ex);
                    }
                });
        }
       
        /// <summary>
        /// Registers the exam first, then tells the patient state that the exam's remote-control
        /// state changed.
        /// </summary>
        private void _UpdateExam(ralvaTra.Patient.Data.Exam exam)
        {
            MainViewModel.DataSource.RegisterExam2(exam);
            MainViewModel.PatientState.LocalPropertyChanged(LocalServiceHint.ExamRemoteControlStateChanged, exam.ExamId);
        }

        private void _OpenState(ralvaTra.Patient.Data.Exam exam)
        {
            MainViewModel.OpenState(exam);
        }

        /// <summary>
        /// Lowers the registering flag and makes WPF re-query every command's CanExecute, so
        /// RecordNow and StartRecording can be enabled again.
        /// </summary>
        private void _EnableLockButton()
        {
            _registeringExamAndStartingTransfer = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The timer is stopped, disposed and set to null first, so a pass that finishes afterwards
        /// finds null in its finally block and does not restart it. Child view models are disposed
        /// after the base.
        /// </summary>
        public override void Dispose()
        {
            if (_transferTimer != null)
            {
                _transferTimer.Stop();
                _transferTimer.Dispose();
                _transferTimer = null;
            }

            base.Dispose();
            _OnDispose();
        }

        /// <summary>
        /// FENVEZAViewModel is null-checked, and the other four children are disposed without a
        /// check.
        /// </summary>
        private void _OnDispose()
        {
            if (FENVEZAViewModel != null)
            {
                FENVEZAViewModel.Dispose();
            }
            SetupViewModel.Dispose();
            SelectPatientViewModel.Dispose();
            ImpedanceViewModel.Dispose();
            VideoViewModel.Dispose();
        }

        internal void Load()
        {
            SetupViewModel.Load();
        }

        public bool IsFENVEZAViewVisible => SelectedTab == SelectedAcquireTab.FENVEZA;

        /// <summary>
        /// Errors from the recorder's head box check are logged and swallowed so a tab change is
        /// not interrupted.
        /// </summary>
        public void CheckTurnOffHeadBox()
        {
            try
            {
                RecorderProxy.CheckTurnOffHeadBox();
            }
            catch(Exception ex)
            {
                //Not serious
                _logger.Error(ex);
            }
        }

        public bool IsImpedanceViewVisible => SelectedTab == SelectedAcquireTab.Impedance;

        /// <summary>
        /// On the impedance tab it can update the server's test user, then starts impedance mode
        /// and sets the threshold. For any other tab except FENVEZA it runs the recorder's head box
        /// check directly.
        /// </summary>
        private void _DoImpdanceTest(bool updateImpedanceTestUserOnServer)
        {
            _SendPropertyChanged("IsImpedanceViewVisible");
            _SendPropertyChanged("IsSOLTEZAWiFENVEZAAmplifier");

            if (SelectedTab == SelectedAcquireTab.Impedance)
            {
                if (updateImpedanceTestUserOnServer)
                {
                    RecorderProxy.UpdateImpedanceTestUserOnServer();
                }

                StartImpedance();

                if (ImpedanceViewModel == null)
                {
                    return;
                }

                // The SOLTEZAWiFENVEZA amplifier is fixed at threshold 1 and locked. Other
                // amplifiers stay editable and get a reset only when the threshold is 0.
                if (this.IsSOLTEZAWiFENVEZAAmplifier)
                {
                    ImpedanceViewModel.SelectedThreshold = 1;
                    ImpedanceViewModel.CanChangeThreshold = false;
                }
                else
                {
                    ImpedanceViewModel.CanChangeThreshold = true;
                    if (ImpedanceViewModel.SelectedThreshold == 0)
                    {
                        _ResetImpedanceThreshold();
                    }
                }
            }
            else if (SelectedTab != SelectedAcquireTab.FENVEZA)
            {
                RecorderProxy.CheckTurnOffHeadBox();
            }
        }

        /// <summary>
        /// Remote control uses 20. A local recorder takes the threshold from its amplifier setup.
        /// </summary>
        private void _ResetImpedanceThreshold()
        {
            if (MainViewModel.IsRemoteControl)
            {
                ImpedanceViewModel.SelectedThreshold = 20;
            }
            else
            {
                ImpedanceViewModel.SelectedThreshold = RecorderProxy.AmplifierSetup.ImpedanceThreshold;
            }
        }

        public bool IsVideoTabEnabled
        {
            get { return _isVideoTabEnabled; }
            set
            {
                _isVideoTabEnabled = value;
                _SendPropertyChanged("IsVideoTabEnabled");
            }
        }

        public void StartFENVEZA()
        {
            // On the FENVEZA tab, a recording either starts or only the amplifier mode changes,
            // depending on SetFENVEZATabRecordingStartMode.
            if (_fenvezaTabRecordingStartMode)
            {
                _ExecuteStartRecording();
            }
            else
            {
                RecorderProxy.ChangeAmplifierMode(AmplifierModes.FENVEZAData);
            }

           // Re-announced because the start, or the mode change, may have changed what
           // CanStartOrPauseRecording returns.
           _SendPropertyChanged("CanStartOrPauseRecording");
        }

        /// <summary>
        /// Errors from the mode request go to MainViewModel.Error instead of reaching the tab
        /// setter.
        /// </summary>
        public void StartImpedance()
        {
            try
            {
                // The flag is raised before the request, so FENVEZA mode is refused until the
                // amplifier reports impedance check.
                _startingImpedance = true;
                _SendPropertyChanged("FENVEZAModeAllowed");
                RecorderProxy.ChangeAmplifierMode(AmplifierModes.ImpedanceCheck);
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        /// <summary>
        /// Both are computed by _CanSwitchToMode on each read and re-announced whenever the
        /// in-flight flags or the amplifier status change.
        /// </summary>
        public bool FENVEZAModeAllowed => _CanSwitchToMode(AmplifierModes.FENVEZAData);

        public bool ImpedanceModeAllowed => _CanSwitchToMode(AmplifierModes.ImpedanceCheck);

        private bool _CanSwitchToMode(AmplifierModes mode)
        {
            // While a switch to one mode is still in flight, switching to the other is refused.
            // This stops impedance and FENVEZA requests from crossing each other.
            if (mode == AmplifierModes.FENVEZAData && _startingImpedance)
            {
                return false;
            }

            if (mode == AmplifierModes.ImpedanceCheck && _isStartingFENVEZA)
            {
                return false;
            }

            // Without a selected setup that has an amplifier description, no switch is allowed.
            if (SetupViewModel.AmplifierSelectViewModel == null || SetupViewModel.AmplifierSelectViewModel.SelectedSetup == null || SetupViewModel.AmplifierSelectViewModel.SelectedSetup.Amplifier == null)
            {
                return false;
            }

            var description = SetupViewModel.AmplifierSelectViewModel.SelectedSetup.Amplifier;
            if (RecorderProxy == null || description == null)
            {
                return false;
            }

            // When AmplifierOptions has bit value 8 set, impedance check is never allowed.
            if (mode == AmplifierModes.ImpedanceCheck && (description.AmplifierOptions & 8) == 8)
            {
                return false;
            }
            
            // With bit value 1 set, only a mode already reported as current or preview is allowed.
            // Example: current FENVEZAData with preview ImpedanceCheck allows both, while current
            // and preview FENVEZAData allow only FENVEZAData.
            if ((description.AmplifierOptions & 1) == 1)
            {
                return RecorderProxy.AmplifierStatus.Mode == mode || RecorderProxy.AmplifierStatus.PreviewMode == mode;
            }

            // With neither option bit deciding the case and no switch in flight, every mode is
            // allowed.
            return true;
        }

        /// <summary>
        /// The save/apply/discard interface is answered from SetupViewModel and State. IsChanged
        /// means the setup's ApplyCommand can execute.
        /// </summary>
        bool ISaveApplyDiscardViewModel.IsChanged
        {
            get { return SetupViewModel.ApplyCommand.CanExecute(null); }
        }

        bool ISaveApplyDiscardViewModel.IsCatchupInProgress
        {
            get { return State.CatchupInProgress; }
        }


        bool ISaveApplyDiscardViewModel.IsAcquireSystem
        {
            get { return State.IsRecorder; }
        }

        bool ISaveApplyDiscardViewModel.ShouldBeRecordingToAmp
        {
            get { return State.ShouldBeRecordingToAmp; }
        }

        bool ISaveApplyDiscardViewModel.IsAmplifierConnected
        {
            get { return State.IsAmplifierConnected; }
        }

        ICommand ISaveApplyDiscardViewModel.SaveCommand
        {
            get { return SetupViewModel.SaveCommand; }
        }

        ICommand ISaveApplyDiscardViewModel.ApplyCommand
        {
            get { return SetupViewModel.ApplyCommand; }
        }

        ICommand ISaveApplyDiscardViewModel.DiscardCommand
        {
            get { return SetupViewModel.DiscardCommand; }
        }

        /// <summary>
        /// Read from the license client on each access. _OnLoggedIn re-announces it after login.
        /// </summary>
        public bool HasRemoteControlLicense
        {
            get { return MainViewModel.State.LicenseClient.IsAllowed(Features.HasRemoteControl); }
        }

        public bool CanPauseRecording
        {
            get
            {
                return _canPauseRecording;
            }
            set
            {
                if (value != _canPauseRecording)
                {
                    _canPauseRecording = value;
                    _SendPropertyChanged("CanPauseRecording");
                    _SendPropertyChanged("CanStartOrPauseRecording");
                }
            }
        }

        /// <summary>
        /// True when a start is possible or pausing is allowed. It reads the cached
        /// CanPauseRecording, which only _CanStopRecording updates.
        /// </summary>
        public bool CanStartOrPauseRecording
        {
            get
            {
                return
                    _CanStartRecording() ||
                    CanPauseRecording;
            }
        }

        /// <summary>
        /// The position in this array is the event index passed to InsertEventByIndexCommand: F1 is
        /// 0 and F10 is 9.
        /// </summary>
        private static readonly Key[] _fkeys = new[]
        {
            Key.F1, Key.F2,  Key.F3,  Key.F4,  Key.F5,
            Key.F6, Key.F7,  Key.F8,  Key.F9, Key.F10
        };

        /// <summary>
        /// Returns true only when a shortcut was executed. A shortcut whose command refuses to
        /// execute falls through to the next check.
        /// </summary>
        public bool HandleCommonKeyEventArgs(Key key, Key systemKey)
        {
            // Key shortcuts act only on the FENVEZA tab. On other tabs, false lets the key pass on.
            if(SelectedTab != SelectedAcquireTab.FENVEZA)
            {
                return false;
            }

            var events = MainViewModel?.EventsViewModel;
            if(events  != null)
            {
                for(var i = 0; i < _fkeys.Length; i++)
                {
                    // WPF reports Alt combinations and F10 as Key.System with the real key in
                    // systemKey, so both forms are matched. Example: F3 inserts event index 2 if
                    // the command allows that index.
                    if(key == _fkeys[i] || (key == Key.System && systemKey == _fkeys[i]))
                    {
                        if(events.InsertEventByIndexCommand.CanExecute(i))
                        {
                            events.InsertEventByIndexCommand.Execute(i);
                            return true;
                        }
                    }
                }
            }

            // Ctrl is read from the live keyboard state, not from modifiers carried in the event
            // arguments.
            var ett = FENVEZAViewModel?.RightToolbarViewModel?.FENVEZAToolbarViewModel;
            if(ett != null)
            {
                //Ctrl+D
                if((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && key == Key.D)
                {
                    if(ett.DeblockCommand.CanExecute(null))
                    {
                        ett.DeblockCommand.Execute(null);
                        return true;
                    }
                }
            }

            // Ctrl+Return triggers the reaction-time stimulator when it exists and its command can
            // execute.
            var sv = FENVEZAViewModel?.RightToolbarViewModel?.ReactionTimeStimulatorViewModel;
            if(sv != null)
            {
                //Ctrl+ENTER
                if((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && key == Key.Return)
                {
                    if(sv.StimulateCommand.CanExecute(null))
                    {
                        sv.StimulateCommand.Execute(null);
                        return true;
                    }
                }
            }

            // Unhandled keys return false so the caller can process them further.
            return false;
        }
    }
}
