using System;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Base of the patient view models: the data source, the shared PatientStateManager and its
    /// login, logout and static-data notices, which arrive through the virtual methods below.
    /// The flag (named by callers isSubViewModel, requiresLogin or irregularStateCheck) is kept in
    /// _IsSubViewModel for the derived classes.
    /// </summary>
    public class PatientViewModelBase : ViewModelBase
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(PatientViewModelBase));

        protected IPatientData _PatientDataSource { get; private set; }

        public PatientStateManager State { get; private set; }

        protected bool _IsSubViewModel { get; private set; }

        private bool _refreshPropertySubscribed;

        /// <summary>
        /// The bed a new exam gets when this computer has none; Guid.Empty (no bed) unless set.
        /// </summary>
        protected Guid _defaultBedId;

        public PatientViewModelBase(IPatientData source, PatientStateManager state, bool isSubViewModel = false, bool requiresLogin = false, bool irregularStateCheck = false)
        {
            _PatientDataSource = source;
            State = state;
            _IsSubViewModel = isSubViewModel || requiresLogin || irregularStateCheck;
            if (State == null)
                return;
            State.StaticDataRefreshed += _OnStaticDataRefreshed;
            if (State.LoginViewModel != null)
            {
                State.LoginViewModel.LoggedIn += _LoggedIn;
                State.LoginViewModel.LoggedOut += _LoggedOut;
            }
        }

        public PatientViewModelBase(PatientStateManager state, bool isSubViewModel)
            : this(state._PatientData, state, isSubViewModel)
        {
        }

        public Exception Error
        {
            get { return State.Error; }
            set { State.Error = value; }
        }

        public virtual bool IsReadOnly { get; set; }

        private void _OnStaticDataRefreshed(object sender, PatientStateManager.StateManagerRefreshEventArgs e)
        {
            _StaticDataRefreshed(e.RefreshHint);
        }

        protected virtual void _StaticDataRefreshed(RefreshHint hint)
        {
        }

        protected virtual void _LoggedIn(object sender, EventArgs e)
        {
        }

        protected virtual void _LoggedOut(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Local property changes (LocalPropertyChanged on the state) reach _RefreshProperty once
        /// this has been called.
        /// </summary>
        protected void _SubscribeToRefreshProperty()
        {
            if (_refreshPropertySubscribed)
                return;
            _refreshPropertySubscribed = true;
            State.RefreshProperty += _OnRefreshProperty;
        }

        private void _OnRefreshProperty(object sender, PatientStateManager.RefreshPropertyEventArgs e)
        {
            _RefreshProperty(e.LocalServiceHint, e.UniqueId);
        }

        protected virtual void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
        }

        /// <summary>
        /// Queues action on the UI thread; in the acquire application only when overrideIsAquire
        /// is set.
        /// </summary>
        protected void _DispatcherBeginInvoke(Action action, bool overrideIsAquire)
        {
            if (State.IsAquireApplication && !overrideIsAquire)
                return;
            base._DispatcherBeginInvoke(action, false);
        }

        /// <summary>
        /// Asks a yes/no question; without a message box service (no UI) valueIfBlocked is the answer.
        /// </summary>
        protected bool _PromptUser(string question, bool valueIfBlocked)
        {
            var messageBox = _GetService<IMessageBoxService>();
            if (messageBox == null)
                return valueIfBlocked;
            return messageBox.ShowYesNoQuestion(_LoadString("Confirm"), question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Tells the user that the server refused a change for lack of privileges.
        /// </summary>
        protected void _ShowNotEnoughPrivileges()
        {
            _logger.Warn(_LoadString("InsufficientPrivilegesString"));
            _GetService<IMessageBoxService>()?.ShowWarningMessage(_LoadString("InsufficientPrivilegesString"), _LoadString("InsufficientPrivilegesString"));
        }

        protected void _DisplayInfoMessage(string caption, string message)
        {
            _logger.Info(caption + ": " + message);
            _GetService<IMessageBoxService>()?.ShowInfoMessage(caption, message);
        }

        public override void Dispose()
        {
            if (State == null)
                return;
            State.StaticDataRefreshed -= _OnStaticDataRefreshed;
            State.RefreshProperty -= _OnRefreshProperty;
            if (State.LoginViewModel != null)
            {
                State.LoginViewModel.LoggedIn -= _LoggedIn;
                State.LoginViewModel.LoggedOut -= _LoggedOut;
            }
        }
    }
}
