/*
 * Shows the main server step and, on load, takes its view model from the current wizard state
 * manager.
 */
namespace ralvaTra.Acquire.Config.Wizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Acquire.Config.Wizard.ViewModels;
    using ralvaTra.Server.Config.Wizard.ViewModels;

    /// <summary>
    /// Interaction logic for MainServerStepPage.xaml
    /// </summary>
    public partial class MainServerStepPage : Page
    {
        public MainServerStepPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler( OnLoaded );
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // The page relies on the current manager being a DesktopConfigWizardStateManager, the
            // type read here for MainServerStepViewModel.
            var stateManager = ServerConfigWizardStateManager.Current as DesktopConfigWizardStateManager;
            this.DataContext = stateManager.MainServerStepViewModel;
        }
    }
}
