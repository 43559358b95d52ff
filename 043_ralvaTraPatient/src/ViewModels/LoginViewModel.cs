using System;
using System.Collections.Generic;
using System.IO;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The login of the patient applications: signs in through the local patient client of the
    /// state manager and holds the logged in user until logout.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private readonly PatientStateManager _state;
        private readonly IPatientData _data;
        private readonly HashSet<Guid> _failedTasksShown = new HashSet<Guid>();

        public event EventHandler LoggedIn;
        public event EventHandler LoggedOut;
        public event EventHandler LoginClicked;
        public event EventHandler CancelClicked;

        /// <summary>
        /// File in CommonPaths.LocalAppData holding the user name of the last successful login.
        /// </summary>
        public const string LastLoggedInUserFileName = "LastLoggedInUser.txt";
        /// <summary>
        /// Raised before a logout; a handler sets Cancel (where CanCancel) to keep the user logged in.
        /// </summary>
        public event EventHandler<LoggingOutEventArgs> LoggingOut;

        public class LoggingOutEventArgs : EventArgs
        {
            public bool CanCancel { get; private set; }
            public bool Cancel { get; set; }

            public LoggingOutEventArgs(bool canCancel)
            {
                CanCancel = canCancel;
            }
        }

        public LoginViewModel(PatientStateManager state, IPatientData data)
        {
            _state = state;
            _data = data;
        }

        protected LoginViewModel()
        {
        }

        private IConnection _selectedConnection;
        public virtual IConnection SelectedConnection
        {
            get { return _selectedConnection; }
            set { _selectedConnection = value; _SendPropertyChanged("SelectedConnection"); }
        }

        public string UserName { get; set; }

        private ConnectionsViewModel _connectionsViewModel;
        /// <summary>
        /// The stored connections to choose SelectedConnection from (read when first used).
        /// </summary>
        public ConnectionsViewModel ConnectionsViewModel
        {
            get { return _connectionsViewModel ?? (_connectionsViewModel = new ConnectionsViewModel()); }
        }

        public Command LoginCommand
        {
            get { return new Command(() => SelectedConnection != null && !IsLoginInProgress, _ExecuteLoginClicked); }
        }

        public Command CancelCommand
        {
            get { return new Command(() => true, () => CancelClicked?.Invoke(this, EventArgs.Empty)); }
        }

        /// <summary>
        /// A refused login is reported through the state's Error; a successful one remembers the
        /// user name for the next start.
        /// </summary>
        private void _ExecuteLoginClicked()
        {
            LoginClicked?.Invoke(this, EventArgs.Empty);
            try
            {
                Login();
                File.WriteAllText(Path.Combine(CommonPaths.LocalAppData, LastLoggedInUserFileName), UserName);
            }
            catch (Exception e)
            {
                _state.Error = e;
            }
        }

        public string Password { get; set; }

        private bool _isLoggedIn;
        public virtual bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set { _isLoggedIn = value; _SendPropertyChanged("IsLoggedIn"); }
        }

        private User _loggedInUser;
        public User LoggedInUser
        {
            get { return _loggedInUser; }
            set { _loggedInUser = value; _SendPropertyChanged("LoggedInUser"); _SendPropertyChanged("IsAdmin"); _SendPropertyChanged("IsSiteAdmin"); }
        }

        public bool IsAdmin => LoggedInUser != null && LoggedInUser.Admin;

        public bool IsSiteAdmin => LoggedInUser != null && LoggedInUser.SiteAdmin == true;

        public bool IsAcquire => _state != null && _state.IsAcquire;

        public bool IsLoginInProgress { get; private set; }

        /// <summary>
        /// Set by whoever logs out for inactivity (no user to ask, so the logout cannot be cancelled).
        /// </summary>
        public bool IsInactivityLogOut { get; protected set; }

        /// <summary>
        /// "Evaluation" while the server runs without activation, else null.
        /// </summary>
        public string EvaluationString { get; private set; }

        /// <summary>
        /// Signs in with SelectedConnection, UserName and Password; a refused login throws (a
        /// FaultException&lt;LoginFault&gt; from the patient client) and leaves the state logged out.
        /// </summary>
        public void Login(bool bypassMinimumClientVersion = false)
        {
            IsLoginInProgress = true;
            try
            {
                _Login(SelectedConnection, UserName, Password, bypassMinimumClientVersion);
            }
            finally
            {
                IsLoginInProgress = false;
            }
            EvaluationString = _data.IsActivated() ? null : _LoadString("EvaluationString");
            LoggedIn?.Invoke(this, EventArgs.Empty);
        }

        private IPatientClient _loginService;

        /// <summary>
        /// Signs in through the given patient client instead of the state manager's.
        /// </summary>
        public void SetLoginService(IPatientClient loginService)
        {
            _loginService = loginService;
        }

        protected virtual void _Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion = false)
        {
            _state._ConnectToPatientClient();
            (_loginService ?? _state._PatientClient).Login(connection.ConnectionId, username, password, bypassMinimumClientVersion);
            UserName = username;
            LoggedInUser = _data.GetLoggedInUser();
            IsLoggedIn = true;
        }

        public void ExecuteLogout()
        {
            if (!IsLoggedIn)
                return;
            var args = new LoggingOutEventArgs(!IsInactivityLogOut);
            LoggingOut?.Invoke(this, args);
            if (args.Cancel && args.CanCancel)
                return;
            try
            {
                _data.Logout();
            }
            finally
            {
                IsInactivityLogOut = false;
                EvaluationString = null;
                LoggedInUser = null;
                IsLoggedIn = false;
                _failedTasksShown.Clear();
                LoggedOut?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A failed task is reported once per login.
        /// </summary>
        public bool ShouldShowFailedTaskMessage(Guid taskItemId)
        {
            return _failedTasksShown.Add(taskItemId);
        }
    }
}
