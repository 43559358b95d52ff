using System;
using System.Threading.Tasks;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// Login view model that also hands the password to the recorder after a successful login.
    /// </summary>
    public class AcquireLoginViewModel : LoginViewModel
    {
        private bool _splitting;

        public AcquireLoginViewModel(PatientStateManager state, IPatientData data) : base (state, data)
        {
            LoggingOut += (sender, e) =>
            {
                if (IsInactivityLogOut)
                    InactivityLogout?.Invoke();
            };
        }

        public RecorderProxy RecorderProxy { get; set; }

        /// <summary>
        /// Raised once a login has brought the user and server data over.
        /// </summary>
        public event EventHandler SyncFinished;

        /// <summary>
        /// Raised when the session is logged out for inactivity.
        /// </summary>
        public event Action InactivityLogout;

        /// <summary>
        /// Set while a recording is being split into a new file.
        /// </summary>
        public bool Splitting
        {
            get { return _splitting; }
            set { _splitting = value; _SendPropertyChanged(nameof(Splitting)); }
        }

        public string VersionString => Tools.GetThisProcessVersion();

        public bool CanLogout()
        {
            return IsLoggedIn;
        }

        /// <summary>
        /// Completes with true at the next login, false when the login is cancelled.
        /// </summary>
        public Task<bool> GetLoggedInOrCancelledTask()
        {
            var result = new TaskCompletionSource<bool>();
            EventHandler loggedIn = null, cancelled = null;
            loggedIn = (s, e) => { LoggedIn -= loggedIn; CancelClicked -= cancelled; result.TrySetResult(true); };
            cancelled = (s, e) => { LoggedIn -= loggedIn; CancelClicked -= cancelled; result.TrySetResult(false); };
            LoggedIn += loggedIn;
            CancelClicked += cancelled;
            return result.Task;
        }

        protected override void _Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion = false)
        {
            base._Login(connection, username, password, bypassMinimumClientVersion);
            // Runs only if base._Login did not throw. RecorderProxy must be assigned before login.
            RecorderProxy.SetAccess(password);
            SyncFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
