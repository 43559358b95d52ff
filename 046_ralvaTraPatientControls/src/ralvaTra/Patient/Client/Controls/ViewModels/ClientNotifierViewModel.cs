/*
 * Turns client-logic and task-manager events into bindable state for a tray-style notifier:
 * tooltip text and image, balloon title, message and icon, and flags that show the balloon, popup
 * or settings tab, or request application exit. Shutdown is tracked in two steps: ShuttingDown
 * saves the current tooltip, and ShutdownCancelled restores it and sets the state back to
 * Connected. Every balloon goes through _NotifyClient, which is silent during shutdown and only
 * raises ShowBalloon when DisplayMessages is on. DisplayMessages is persisted to a file in local
 * app data. ConsoleText keeps a capped, newest-first log of lines.
 */
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Client.Controls.ViewModels
{
    public class ClientNotifierViewModel : PatientViewModelBase, IConsoleViewModel
    {
        #region Constructors

        public ClientNotifierViewModel(PatientClientStateManager state)
            : base(state, true)
        {
            // Runs after the base constructor has set State, because this setter also raises
            // ToolTipImagePath, which reads State.CurrentState.
            ToolTipText = _LoadString("DisconnectedString");
            TaskService = ServiceContainer.Current.GetService<ITasksService>();

            state.ClientLogics.ShuttingDown += _OnClientLogicsShuttingDown;
            state.ClientLogics.ExecuteShutdown += _OnClientLogicsExecuteShutdown;
            state.ClientLogics.ShutdownCancelled += _OnClientLogicsShutdownCancelled;
            state.ClientLogics.NewBalloonMessage += _OnClientLogicsNewBalloonMessage;
            state.ClientLogics.NewTooltipMessage += _OnClientLogicsNewTooltipMessage;

            ShowBalloonSettingsCommand = new Command(_CanShowBalloonSettings, _ExecuteShowBalloonSettings);
            // Loads the persisted balloon preference last. Assigning DisplayMessages inside it
            // also writes the value straight back to the file.
            _LoadSettings();
        }

        void _OnClientLogicsNewTooltipMessage(object sender, TooltipMessageEventArgs e)
        {
            ToolTipText = e.Message;
        }

        void _OnClientLogicsShutdownCancelled(object sender, EventArgs e)
        {
            // Restores the tooltip captured in _OnClientLogicsShuttingDown. If no shutdown started
            // first, the saved value is still null.
            ToolTipText = _tooltipTextBeforeShutdown;
            State.CurrentState = PatientClientState.Connected;
            BalloonMessage = _LoadString("PatientClientAutoShutdownCancelledString");
        }

        void _OnClientLogicsShuttingDown(object sender, EventArgs e)
        {
            // Captures the tooltip before overwriting it so that a cancelled shutdown can put it
            // back.
            _tooltipTextBeforeShutdown = ToolTipText;
            ToolTipText = _LoadString("ShuttingDownString");
            // Setting ShuttingDown here also mutes _NotifyClient until the state changes again.
            State.CurrentState = PatientClientState.ShuttingDown;
        }

        void _OnClientLogicsExecuteShutdown(object sender, EventArgs e)
        {
            ShouldExitApplication = true;
        }

        void _OnClientLogicsNewBalloonMessage(object sender, BalloonMessageEventArgs e)
        {
            // Icon lookup needs Application.Current for resource lookup, so with no running
            // application the message is dropped entirely.
            if (Application.Current == null) return;

            string iconPath = string.Empty;

            switch (e.MessageType)
            {
                // Info leaves iconPath empty, which selects the two-argument overload, so
                // _NotifyClient falls back to the default patient image.
                case ClientLogicsMessageType.Info:
                    break;
                case ClientLogicsMessageType.Warning:
                    iconPath = ((BitmapImage)Application.Current.TryFindResource(Images.Warning32ImageKey)).UriSource.ToString();
                    break;
            }

            // An update-only message replaces just the balloon text. The title and icon stay as
            // they are, and ShowBalloon is not set again.
            if (e.UpdateMessageOnly)
            {
                BalloonMessage = e.Message;
            }
            else
            {
                if (!string.IsNullOrEmpty(iconPath))
                    _NotifyClient(e.Title, e.Message, iconPath);
                else
                    _NotifyClient(e.Title, e.Message);
            }
        }

        #endregion

        #region _ShowBalloonMessagesEnabled Members

        protected void _LoadSettings()
        {
            bool enableShowBalloonMessages = false;
            try
            {
                // A missing file is created with "False". If the file holds text that TryParse
                // rejects, the out value is false, so balloons stay off.
                if (File.Exists(_showBalloonMessagesEnabledSettingFile))
                {
                    bool.TryParse(File.ReadAllText(_showBalloonMessagesEnabledSettingFile), out enableShowBalloonMessages);
                }
                else
                {
                    File.WriteAllText(_showBalloonMessagesEnabledSettingFile, enableShowBalloonMessages.ToString());
                }
            }
            catch (Exception ex)
            {
                // On an I/O error the value stays false, and the DisplayMessages assignment below
                // then tries to save it again.
                _logger.Error("Error in _LoadShowBalloonMessagesEnabledSetting.", ex);
            }

            DisplayMessages = enableShowBalloonMessages;
        }

        /// <summary>
        /// Called from the DisplayMessages setter on every assignment, including the one made while
        /// loading.
        /// </summary>
        protected void _SaveSettings()
        {
            try
            {
                File.WriteAllText(_showBalloonMessagesEnabledSettingFile, DisplayMessages.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _SaveShowBalloonMessagesEnabledSetting.", ex);
            }
        }

        #endregion

        #region Event handling

        protected override void _LoggedOut(object sender, EventArgs e)
        {
            try
            {
                ToolTipText = _LoadString("DisconnectedString");

                // Pairs with the subscription in _LoggedIn so that repeated login/logout cycles do
                // not stack duplicate task handlers.
                State.ClientLogics.TaskManager.NewInfoReady -= _TaskManagerNewInfoReady;
            }
            catch (Exception ex)
            {
                this._Logger.Error(ex);
            }
        }
        protected override void _LoggedIn(object sender, EventArgs e)
        {
            try
            {
                // The format string takes the connection name as {0} and the user name as {1}. An
                // exception in this block is caught and ignored, and if it happens here the
                // subscription below is skipped.
                ToolTipText = string.Format(
                    _LoadString("LoggedInMessageString"),
                    State.LoginViewModel.SelectedConnection.ConnectionName,
                    State.LoginViewModel.LoggedInUser.UserName);

                State.ClientLogics.TaskManager.NewInfoReady += _TaskManagerNewInfoReady;
            }
            catch
            {
            }
        }
        void _TaskManagerNewInfoReady(object sender, NewInfoEventArgs e)
        {
            try
            {
                string iconPath = null;

                // New, Schedulated and Paused, like any unlisted status, leave iconPath null, so
                // _NotifyClient uses the default patient image. For example, Failed and
                // CompletedWithErrors share the failed-task icon.
                switch (e.TaskStatus)
                {
                    default:
                        break;

                    case TaskStatus.New:
                    case TaskStatus.Schedulated:
                    case TaskStatus.Paused:
                        break;

                    case TaskStatus.Started:
                        iconPath = ((BitmapImage)Application.Current.TryFindResource(Images.Tasks32ImageKey)).UriSource.ToString();
                        break;

                    case TaskStatus.Cancelled:
                        iconPath = ((BitmapImage)Application.Current.TryFindResource(Images.TaskCancelled32ImageKey)).UriSource.ToString();
                        break;

                    case TaskStatus.Completed:
                        iconPath = ((BitmapImage)Application.Current.TryFindResource(Images.TaskSucceeded32ImageKey)).UriSource.ToString();
                        break;

                    case TaskStatus.Failed:
                    case TaskStatus.CompletedWithErrors:
                        iconPath = ((BitmapImage)Application.Current.TryFindResource(Images.TaskFailed32ImageKey)).UriSource.ToString();
                        break;
                }

                // Title and Message are read through LocalizedMessage, so a null Title or Message
                // ends up in the catch and is only logged.
                _NotifyClient(e.Title.LocalizedMessage, e.Message.LocalizedMessage, iconPath);
            }
            catch (Exception ex)
            {
                this._Logger.Error(ex);
            }
        }

        #endregion

        private void _NotifyClient(string title, string message, string imagePath)
        {
            // Balloon requests that arrive during a pending shutdown are dropped. Tooltip updates
            // still happen elsewhere.
            if (State.CurrentState == PatientClientState.ShuttingDown)
                return;

            BalloonTitle = title;
            BalloonMessage = message;

            // Only null selects the default image. An empty string would be stored as the path.
            if (imagePath != null)
                BalloonImagePath = imagePath;
            else
                BalloonImagePath = ((BitmapImage)Application.Current.TryFindResource(Images.Patient32ImageKey)).UriSource.ToString();

            // Title, message and image are updated even when DisplayMessages is false. Only the
            // ShowBalloon flag follows the user preference.
            ShowBalloon = DisplayMessages;
        }

        private void _NotifyClient(string title, string message)
        {
            _NotifyClient(title, message, null);
        }

        #region Implementation

        private void _ShowPopup()
        {
            ShowPopup = true;
        }

        #endregion

        #region Base Class Overrides

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
        }
        #endregion

        #region Properties

        ITasksService _taskService;
        public ITasksService TaskService
        {
            get { return _taskService; }
            set
            {
                _taskService = value;
                _SendPropertyChanged("TaskService");
            }
        }

        #region ConsoleText

        private List<string> _consoleBuilder = new List<string>();

        private object _consoleLock = new object();

        /// <summary>
        /// Lines are stored newest-first, so the joined text shows the most recent entry at the
        /// top.
        /// </summary>
        public string ConsoleText
        {
            get
            {
                string consoleText = string.Empty;

                try
                {
                    // Locks the list itself, the same object used by the setter and ClearConsole,
                    // so reads do not interleave with inserts or clears.
                    lock (_consoleBuilder)
                    {
                        return string.Join(string.Empty, _consoleBuilder);
                    }
                }
                catch (Exception ex)
                {
                    // The initial empty string is returned only when the join throws. The
                    // exception is handed to State.Error.
                    State.Error = ex;
                }

                return consoleText;
            }
            set
            {
                try
                {
                    lock (_consoleBuilder)
                    {
                        // Trimming happens before the insert. With 201 entries, one is removed to
                        // leave 200, then the new line makes 201, so the list never exceeds 201
                        // entries.
                        while (_consoleBuilder.Count > 200)
                        {
                            _consoleBuilder.RemoveAt(_consoleBuilder.Count - 1);
                        }

                        // Each entry ends with exactly one CRLF added here unless it already has
                        // one. For example, "abc" is stored as "abc\r\n", while "abc\r\n" is
                        // stored unchanged.
                        if (value.EndsWith("\r\n"))
                        {
                            _consoleBuilder.Insert(0, value);
                        }
                        else
                        {
                            _consoleBuilder.Insert(0, value + "\r\n");
                        }
                    }

                    // Raised outside the lock so that bound readers calling the getter do not run
                    // while the lock is held.
                    _SendPropertyChanged("ConsoleText");
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        #endregion
        #region ToolTipText

        private string _toolTipText;

        public string ToolTipText
        {
            get { return _toolTipText; }
            set
            {
                _toolTipText = value;
                _SendPropertyChanged("ToolTipText");
                // The image depends on State.CurrentState rather than on the text. Raising it with
                // every tooltip change is what lets the view re-read it after state transitions.
                _SendPropertyChanged("ToolTipImagePath");
            }
        }

        #endregion
        #region ToolTipImagePath

        public string ToolTipImagePath
        {
            get
            {
                // Disconnected shows the 24-pixel task image. Every other state shows the 32-pixel
                // patient image.
                if (State.CurrentState == PatientClientState.Disconnected)
					return ((BitmapImage)Application.Current.TryFindResource(Images.Tasks24ImageKey)).UriSource.ToString();
				else
                    return ((BitmapImage)Application.Current.TryFindResource(Images.Patient32ImageKey)).UriSource.ToString();
            }
        }

        #endregion
        #region ShouldExitApplication

        private bool _shouldExitApplication;

        public bool ShouldExitApplication
        {
            get { return _shouldExitApplication; }
            set
            {
                _shouldExitApplication = value;
                _SendPropertyChanged("ShouldExitApplication");
            }
        }

        #endregion

        #region ShowSettingsTab

        private bool _showSettingsTab;

        public bool ShowSettingsTab
        {
            get { return _showSettingsTab; }
            set
            {
                _showSettingsTab = value;
                _SendPropertyChanged("ShowSettingsTab");

                // Setting the tab to true also opens the popup. Setting it to false leaves
                // ShowPopup unchanged.
                if (value == true)
                {
                    _ShowPopup();
                }
            }
        }

        #endregion

        #region ShowBalloonMessagesEnabled

        private bool _displayMessages;

        /// <summary>
        /// Each assignment is written to the settings file immediately, even when the value is
        /// unchanged.
        /// </summary>
        public bool DisplayMessages
        {
            get { return _displayMessages; }
            set
            {
                _displayMessages = value;
                _SendPropertyChanged("DisplayMessages");
                _SaveSettings();
            }
        }

        #endregion

        #region ShowPopup

        private bool _showPopup;

        public bool ShowPopup
        {
            get { return _showPopup; }
            set
            {
                _showPopup = value;
                _SendPropertyChanged("ShowPopup");
            }
        }

        #endregion

        #region ShowBalloon

        private bool _showBalloon;

        /// <summary>
        /// _NotifyClient sets this on every notification. When it is already true, only a change
        /// notification is raised.
        /// </summary>
        public bool ShowBalloon
        {
            get { return _showBalloon; }
            set
            {
                _showBalloon = value;
                _SendPropertyChanged("ShowBalloon");
            }
        }

        #endregion

        #region ShowBalloonSettings

        /// <summary>
        /// Always returns true, so the command can always execute.
        /// </summary>
        private bool _CanShowBalloonSettings()
        {
            return true;
        }

        private void _ExecuteShowBalloonSettings()
        {
            ShowSettingsTab = true;
        }

        #endregion

        #region BalloonTitle

        private string _balloonTitle;

        public string BalloonTitle
        {
            get { return _balloonTitle; }
            set
            {
                _balloonTitle = value;
                _SendPropertyChanged("BalloonTitle");
            }
        }

        #endregion
        #region BalloonMessage

        private string _balloonMessage;

        public string BalloonMessage
        {
            get { return _balloonMessage; }
            set
            {
                _balloonMessage = value;
                _SendPropertyChanged("BalloonMessage");
            }
        }

        #endregion
        #region BalloonImagePath

        private string _balloonImagePath;

        public string BalloonImagePath
        {
            get { return _balloonImagePath; }
            set
            {
                _balloonImagePath = value;
                _SendPropertyChanged("BalloonImagePath");
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Hides the base property with a typed view of it. The as cast yields null if the base
        /// state is some other type.
        /// </summary>
        public new PatientClientStateManager State
        {
            get { return base.State as PatientClientStateManager; }
        }

        #endregion

        #region ShowBalloonSettingsCommand

        public Command ShowBalloonSettingsCommand { get; private set; }

        #endregion

        #region Implementation

        private string _tooltipTextBeforeShutdown;

        private static ILog _logger = LogManager.GetLogger(typeof(ClientNotifierViewModel));

        /// <summary>
        /// One file per user profile, shared by every instance of this view model, holding the text
        /// "True" or "False".
        /// </summary>
        protected static readonly string _showBalloonMessagesEnabledSettingFile = Path.Combine(CommonPaths.LocalAppData, "ShowBalloonMessagesEnabled.dat");

        #endregion
        #endregion

        /// <summary>
        /// Uses the same lock as ConsoleText so that a clear cannot race an insert. The change
        /// notification follows once the list is empty.
        /// </summary>
        public void ClearConsole()
        {
            lock (_consoleBuilder)
            {
                _consoleBuilder.Clear();
            }
            _SendPropertyChanged("ConsoleText");
        }
    }
}
