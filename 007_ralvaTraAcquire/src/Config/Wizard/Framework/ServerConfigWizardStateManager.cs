using System;
using System.Collections.Generic;
using ralvaTra.Patient.Server.Config.ViewModels;
using ralvaTra.Patient.Server.Logics.License;
using Toolbox.Utils;

namespace ralvaTra.Server.Config.Wizard.ViewModels
{
    /// <summary>
    /// Holds the steps of a configuration wizard and the state they share; the pages read their view models from Current.
    /// </summary>
    public abstract class ServerConfigWizardStateManager : ViewModelBase
    {
        protected List<ServerConfigWizardViewModelBase> _steps;
        private int _currentIndex = -1;
        private string _currentTaskStatus;

        protected ServerConfigWizardStateManager()
        {
            Current = this;
            CurrentUserLogin = Environment.UserDomainName + "\\" + Environment.UserName;
        }

        public static ServerConfigWizardStateManager Current { get; private set; }

        /// <summary>
        /// True when the local licence carries a valid activation signature.
        /// </summary>
        public virtual bool Activated => LicenseSchemaLogic.GetInstance().IsActivated;

        public bool IsAcquireConfigWizard { get; protected set; }

        public bool UseDefaultSettings { get; set; }

        /// <summary>
        /// The Windows login the wizard runs under (domain\user).
        /// </summary>
        public string CurrentUserLogin { get; private set; }

        public string CurrentTaskStatus
        {
            get { return _currentTaskStatus; }
            set { _currentTaskStatus = value; _SendPropertyChanged(nameof(CurrentTaskStatus)); }
        }

        public AdministratorViewModel AdministratorViewModel { get; private set; }

        public StartPageViewModel StartPageViewModel { get; protected set; }
        public CertificateStepViewModel CertificateStepViewModel { get; protected set; }
        public SqlServerStepViewModel SqlServerStepViewModel { get; protected set; }
        public SqlServerUpgradeStepViewModel SqlServerUpgradeStepViewModel { get; protected set; }
        public PatientServerConfigurationStepViewModel PatientServerConfigurationStepViewModel { get; protected set; }
        public ActivateStepViewModel ActivateStepViewModel { get; protected set; }
        public FinalStepViewModel FinalStepViewModel { get; protected set; }

        /// <summary>
        /// The step shown now; the steps are created and the first one loaded on first use.
        /// </summary>
        public ServerConfigWizardViewModelBase CurrentStep
        {
            get
            {
                if (_steps == null)
                {
                    AdministratorViewModel = _CreateAdminViewModel();
                    _CreateViewModels();
                    _SetSteps();
                    NavigateNext();
                }
                return _currentIndex < _steps.Count ? _steps[_currentIndex] : null;
            }
        }

        /// <summary>
        /// Goes to the next step and loads it; past the last step there is none.
        /// </summary>
        public void NavigateNext()
        {
            _currentIndex++;
            if (_currentIndex < _steps.Count)
                _steps[_currentIndex]._LoadStep();
            _SendPropertyChanged(nameof(CurrentStep));
        }

        protected abstract void _CreateViewModels();

        protected abstract void _SetSteps();

        protected abstract AdministratorViewModel _CreateAdminViewModel();
    }
}
