using System;
using System.Collections.Generic;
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

        /// <summary>
        /// Signs in with SelectedConnection, UserName and Password; a refused login throws (a
        /// FaultException&lt;LoginFault&gt; from the patient client) and leaves the state logged out.
        /// </summary>
        public void Login(bool bypassMinimumClientVersion = false)
        {
            _Login(SelectedConnection, UserName, Password, bypassMinimumClientVersion);
            LoggedIn?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void _Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion = false)
        {
            _state._ConnectToPatientClient();
            _state._PatientClient.Login(connection.ConnectionId, username, password, bypassMinimumClientVersion);
            UserName = username;
            LoggedInUser = _data.GetLoggedInUser();
            IsLoggedIn = true;
        }

        public void ExecuteLogout()
        {
            if (!IsLoggedIn)
                return;
            try
            {
                _data.Logout();
            }
            finally
            {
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
