using System;
using System.ComponentModel;
using System.Windows;
using Toolbox.Utils;

namespace ralvaTra.Server.Config.Wizard.ViewModels
{
    /// <summary>
    /// One wizard step: its page (ViewPath), what it loads when shown and what it does on Next.
    /// </summary>
    public abstract class ServerConfigWizardViewModelBase : ViewModelBase
    {
        protected readonly BackgroundWorker _worker = new BackgroundWorker();
        private bool _isBusy;

        protected ServerConfigWizardViewModelBase(ServerConfigWizardStateManager state)
        {
            State = state;
            if (Application.Current != null)
                Application.Current.Exit += _OnApplicationExit;
        }

        public ServerConfigWizardStateManager State { get; private set; }

        public abstract Uri ViewPath { get; }

        public virtual string NextButtonText => _LoadString("NextString");

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; _SendPropertyChanged(nameof(IsBusy)); }
        }

        public Command NavigateNextCommand => new Command(_CanNavigateNext, _OnExecuteNavigateNext);

        protected virtual bool _CanNavigateNext()
        {
            return !IsBusy;
        }

        protected virtual void _OnExecuteNavigateNext()
        {
            State.NavigateNext();
        }

        /// <summary>
        /// Called when the step is shown: defaults first, then the stored values unless the defaults were chosen.
        /// </summary>
        protected virtual void _Load()
        {
            _LoadDefaults();
            if (!State.UseDefaultSettings)
                _LoadValues();
        }

        internal void _LoadStep()
        {
            _Load();
        }

        protected virtual void _LoadValues()
        {
        }

        protected virtual void _LoadDefaults()
        {
        }

        protected virtual void _OnApplicationExit(object sender, ExitEventArgs e)
        {
        }
    }
}
