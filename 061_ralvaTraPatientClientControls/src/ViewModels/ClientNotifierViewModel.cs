/*
 * Holds the notification-area state of the patient client for a WPF view: tooltip text and icon,
 * balloon title, message and image, flags for the popup, settings tab and application exit, and a
 * rolling console log. The constructor subscribes to the ClientLogics shutdown, balloon and
 * tooltip events, and each handler turns an event into property changes raised through
 * _SendPropertyChanged. The login and logout overrides set the tooltip and attach or detach the
 * TaskManager NewInfoReady handler, which picks a balloon image from the task status. Both balloon
 * paths end in _NotifyClient, which does nothing while State.CurrentState is ShuttingDown and
 * shows the balloon only when DisplayMessages is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Client.Controls.ViewModels
{
	public class ClientNotifierViewModel : PatientViewModelBase, IConsoleViewModel
	{
		/// <summary>
		/// Console entries with the newest at index 0. Every read, write and clear locks this list
		/// itself.
		/// </summary>
		private List<string> _consoleBuilder = new List<string>();

		private object _consoleLock = new object();

		private ITasksService _taskService;

		private string _toolTipText;

		private bool _shouldExitApplication;

		private bool _showSettingsTab;

		private bool _displayMessages;

		private bool _showPopup;

		private bool _showBalloon;

		private string _balloonTitle;

		private string _balloonMessage;

		private string _balloonImagePath;

		/// <summary>
		/// Tooltip captured when shutdown starts, so that a cancelled shutdown can put it back.
		/// </summary>
		private string _tooltipTextBeforeShutdown;

		public ITasksService TaskService
		{
			get
			{
				return _taskService;
			}
			set
			{
				_taskService = value;
				_SendPropertyChanged("TaskService");
			}
		}

		public string ConsoleText
		{
			get
			{
                var result = string.Empty;
                try
                {
                    lock (_consoleBuilder)
                    {
                        // Each stored entry already ends in "\r\n", so joining with no separator
                        // yields one line per entry, newest first.
                        result = string.Join(string.Empty, _consoleBuilder);
                        return result;
                    }
                }
                catch(Exception ex)
                {
                    // Any failure is reported through State.Error, and the getter then returns an
                    // empty string.
                    State.Error = ex;

                    return result;
                }
			}
			set
			{
                try
                {
                    lock (_consoleBuilder)
                    {
                        // Drops the oldest entries from the end before inserting, so the list
                        // holds at most 201 entries afterwards. For example, with 205 entries the
                        // last five are removed, and the insert brings the count to 201.
                        while (_consoleBuilder.Count > 200)
                        {
                            _consoleBuilder.RemoveAt(_consoleBuilder.Count - 1);
                        }

                        // A value that already ends in CRLF is stored as is, and any other value
                        // gets one CRLF appended. A null value throws here, and the catch below
                        // stores that error in State.Error.
                        if (value.EndsWith("\r\n"))
                        {
                            _consoleBuilder.Insert(0, value);
                        }
                        else
                        {
                            _consoleBuilder.Insert(0, value + "\r\n");
                        }
                    }
                    // Raised after the lock is released, so the view's read of ConsoleText does
                    // not run while the lock is held.
                    _SendPropertyChanged("ConsoleText");
                }
                catch(Exception ex)
                {
                    State.Error = ex;
                }
			}
		}

		public string ToolTipText
		{
			get
			{
				return _toolTipText;
			}
			set
			{
				_toolTipText = value;
				_SendPropertyChanged("ToolTipText");
				// ToolTipImagePath is computed from State, so raising it here refreshes the icon
				// whenever the tooltip text changes.
				_SendPropertyChanged("ToolTipImagePath");
			}
		}

		public string ToolTipImagePath
		{
			get
			{
				// The tasks icon shows only while StartingUp, and the patient icon shows in every
				// other state.
				if (State.CurrentState == PatientClientState.StartingUp)
				{
					return (Application.Current.TryFindResource(Images.Tasks24ImageKey) as BitmapImage).UriSource.ToString();
				}
				return (Application.Current.TryFindResource(Images.Patient32ImageKey) as BitmapImage).UriSource.ToString();
			}
		}

		public bool ShouldExitApplication
		{
			get
			{
				return _shouldExitApplication;
			}
			set
			{
				_shouldExitApplication = value;
				_SendPropertyChanged("ShouldExitApplication");
			}
		}

		public bool ShowSettingsTab
		{
			get
			{
				return _showSettingsTab;
			}
			set
			{
				_showSettingsTab = value;
				_SendPropertyChanged("ShowSettingsTab");
				// Only setting true opens the popup. Setting false leaves ShowPopup unchanged.
				if (value)
				{
					_ShowPopup();
				}
			}
		}

		public bool DisplayMessages
		{
			get
			{
				return _displayMessages;
			}
			set
			{
				_displayMessages = value;
				_SendPropertyChanged("DisplayMessages");
				_SaveSettings();
			}
		}

		public bool ShowPopup
		{
			get
			{
				return _showPopup;
			}
			set
			{
				_showPopup = value;
				_SendPropertyChanged("ShowPopup");
			}
		}

		public bool ShowBalloon
		{
			get
			{
				return _showBalloon;
			}
			set
			{
				_showBalloon = value;
				_SendPropertyChanged("ShowBalloon");
			}
		}

		public string BalloonTitle
		{
			get
			{
				return _balloonTitle;
			}
			set
			{
				_balloonTitle = value;
				_SendPropertyChanged("BalloonTitle");
			}
		}

		public string BalloonMessage
		{
			get
			{
				return _balloonMessage;
			}
			set
			{
				_balloonMessage = value;
				_SendPropertyChanged("BalloonMessage");
			}
		}

		public string BalloonImagePath
		{
			get
			{
				return _balloonImagePath;
			}
			set
			{
				_balloonImagePath = value;
				_SendPropertyChanged("BalloonImagePath");
			}
		}

		/// <summary>
		/// Hides the base State with a typed view of it. Because of the "as" cast, this returns
		/// null if the base state is of any other type.
		/// </summary>
		public new PatientClientStateManager State
		{
			get
			{
				return base.State as PatientClientStateManager;
			}
		}

		public Command ShowBalloonSettingsCommand
		{
			get;
			private set;
		}

		public ClientNotifierViewModel(PatientClientStateManager state) : base(state, true)
		{
			// Starts with the disconnected tooltip, matching the logged-out state.
			ToolTipText = _LoadString("DisconnectedString");
			TaskService = ServiceContainer.Current.GetService<ITasksService>();
			state.ClientLogics.ShuttingDown += _OnClientLogicsShuttingDown;
			state.ClientLogics.ExecuteShutdown += _OnClientLogicsExecuteShutdown;
			state.ClientLogics.ShutdownCancelled += _OnClientLogicsShutdownCancelled;
			state.ClientLogics.NewBalloonMessage += _OnClientLogicsNewBalloonMessage;
			state.ClientLogics.NewTooltipMessage += _OnClientLogicsNewTooltipMessage;
			ShowBalloonSettingsCommand = new Command(_CanShowBalloonSettings, _ExecuteShowBalloonSettings);
			// Sets DisplayMessages to true, so balloons are shown by default.
			_LoadSettings();
		}

		private void _OnClientLogicsNewTooltipMessage(object sender, TooltipMessageEventArgs e)
		{
			ToolTipText = e.Message;
		}

		private void _OnClientLogicsShutdownCancelled(object sender, EventArgs e)
		{
			// Restores the tooltip saved in _OnClientLogicsShuttingDown and sets Connected,
			// whatever the state was before shutdown began. Setting only BalloonMessage changes
			// the text but does not set ShowBalloon.
			ToolTipText = _tooltipTextBeforeShutdown;
			State.CurrentState = PatientClientState.Connected;
			BalloonMessage = _LoadString("PatientClientAutoShutdownCancelledString");
		}

		private void _OnClientLogicsShuttingDown(object sender, EventArgs e)
		{
			_tooltipTextBeforeShutdown = ToolTipText;
			ToolTipText = _LoadString("ShuttingDownString");
			// While ShuttingDown, _NotifyClient suppresses every new balloon.
			State.CurrentState = PatientClientState.ShuttingDown;
		}

		private void _OnClientLogicsExecuteShutdown(object sender, EventArgs e)
		{
			ShouldExitApplication = true;
		}

		private void _OnClientLogicsNewBalloonMessage(object sender, BalloonMessageEventArgs e)
		{
			// The image lookups below need Application.Current, so the handler returns when it is
			// null.
			if (Application.Current == null)
			{
				return;
			}
			string imagePath = string.Empty;
			// Only BackupCompleted gets the warning icon. Other types leave imagePath empty, which
			// leads to the two-argument call and the default patient icon.
			switch (e.MessageType)
			{
			case ClientLogicsMessageType.BackupCompleted:
				imagePath = (Application.Current.TryFindResource(Images.Warning32ImageKey) as BitmapImage).UriSource.ToString();
				break;
			}
			// Replaces only the text of the current balloon and leaves the title, image and
			// ShowBalloon alone. This path also skips the ShuttingDown check in _NotifyClient.
			if (e.UpdateMessageOnly)
			{
				BalloonMessage = e.Message;
			}
			else if (!string.IsNullOrEmpty(imagePath))
			{
				_NotifyClient(e.Title, e.Message, imagePath);
			}
			else
			{
				_NotifyClient(e.Title, e.Message);
			}
		}

		private bool _CanShowBalloonSettings()
		{
			return true;
		}

		private void _ExecuteShowBalloonSettings()
		{
			ShowSettingsTab = true;
		}

		private void _LoadSettings()
		{
			DisplayMessages = true;
		}

		private void _SaveSettings()
		{
		}

		protected override void _LoggedOut(object sender, EventArgs e)
		{
			ToolTipText = _LoadString("DisconnectedString");
			// Mirrors the subscription made in _LoggedIn, so repeated login and logout cycles do
			// not stack handlers.
			State.ClientLogics.TaskManager.NewInfoReady -= _TaskManagerNewInfoReady;
		}

		protected override void _LoggedIn(object sender, EventArgs e)
		{
			try
			{
				// The format gets the connection name and the user name. If anything here throws,
				// the exception is swallowed, and the NewInfoReady subscription on the next line
				// is skipped as well.
				ToolTipText = string.Format(_LoadString("LoggedInMessageString"), State.LoginViewModel.SelectedConnection.ConnectionName, State.LoginViewModel.LoggedInUser.UserName);
				State.ClientLogics.TaskManager.NewInfoReady += _TaskManagerNewInfoReady;
			}
			catch
			{
			}
		}

		private void _TaskManagerNewInfoReady(object sender, NewInfoEventArgs e)
		{
			string imagePath = null;
			// Aborted reuses the failed icon. Any other status leaves imagePath null, and
			// _NotifyClient then uses the patient icon.
			switch (e.TaskStatus)
			{
			case TaskStatus.Cancelled:
				imagePath = (Application.Current.TryFindResource(Images.TaskCancelled32ImageKey) as BitmapImage).UriSource.ToString();
				break;
			case TaskStatus.Succeeded:
				imagePath = (Application.Current.TryFindResource(Images.TaskSucceeded32ImageKey) as BitmapImage).UriSource.ToString();
				break;
			case TaskStatus.Failed:
				imagePath = (Application.Current.TryFindResource(Images.TaskFailed32ImageKey) as BitmapImage).UriSource.ToString();
				break;
			case TaskStatus.Aborted:
				imagePath = (Application.Current.TryFindResource(Images.TaskFailed32ImageKey) as BitmapImage).UriSource.ToString();
				break;
			case TaskStatus.Running:
				imagePath = (Application.Current.TryFindResource(Images.Tasks32ImageKey) as BitmapImage).UriSource.ToString();
				break;
			}
			_NotifyClient(e.Title, e.Message, imagePath);
		}

		private void _NotifyClient(string title, string message, string imagePath)
		{
			if (State.CurrentState != PatientClientState.ShuttingDown)
			{
				BalloonTitle = title;
				BalloonMessage = message;
				// Only null falls back to the patient icon, and the two-argument overload always
				// passes null. An empty string would be assigned as is.
				if (imagePath != null)
				{
					BalloonImagePath = imagePath;
				}
				else
				{
					BalloonImagePath = (Application.Current.TryFindResource(Images.Patient32ImageKey) as BitmapImage).UriSource.ToString();
				}
				// The balloon data is updated even when DisplayMessages is false. In that case
				// ShowBalloon is set to false.
				ShowBalloon = DisplayMessages;
			}
		}

		private void _NotifyClient(string title, string message)
		{
			_NotifyClient(title, message, null);
		}

		private void _ShowPopup()
		{
			ShowPopup = true;
		}

		protected override void _StaticDataRefreshed(RefreshHint hint)
		{
		}

		public void ClearConsole()
		{
            // Takes the same lock as the ConsoleText getter and setter, so clearing cannot
            // interleave with a trim or an insert.
            lock (_consoleBuilder)
            {
                _consoleBuilder.Clear();
            }
			_SendPropertyChanged("ConsoleText");
		}
	}
}
