namespace ralvaTra.Acquire.Config.Wizard
{
    using System.ComponentModel;
    using System.Windows;
    using ralvaTra.Server.Config.Wizard.ViewModels;

    /// <summary>
    /// Shows the wizard's current step page and follows CurrentStep; closes past the last step.
    /// </summary>
    public partial class ServerConfigWizardWindow : Window
    {
        private readonly ServerConfigWizardStateManager _state;

        public ServerConfigWizardWindow(ServerConfigWizardStateManager state)
        {
            this.InitializeComponent();
            _state = state;
            this.DataContext = state;
            // The first read creates the steps and loads the first one.
            this._ShowCurrentStep();
            state.PropertyChanged += OnStatePropertyChanged;
        }

        private void OnStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ServerConfigWizardStateManager.CurrentStep))
                this._ShowCurrentStep();
        }

        private void _ShowCurrentStep()
        {
            var step = _state.CurrentStep;
            if (step == null)
                this.Close();
            else
                this.StepFrame.Navigate(step.ViewPath);
        }
    }
}
