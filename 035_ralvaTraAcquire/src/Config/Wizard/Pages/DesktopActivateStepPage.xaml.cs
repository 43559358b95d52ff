/*
 * Binds the activation step page to the activate-step view model of the current wizard state
 * manager, looked up only once the page has loaded.
 */
namespace ralvaTra.Acquire.Config.Wizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Server.Config.Wizard.ViewModels;

    /// <summary>
    /// Interaction logic for DesktopActivateStepPage.xaml
    /// </summary>
    public partial class DesktopActivateStepPage : Page
    {
        public DesktopActivateStepPage()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // Loaded can fire again when the page re-enters the tree, so each time it re-reads the
            // manager's current view model.
            this.DataContext = ServerConfigWizardStateManager.Current.ActivateStepViewModel;
        }
    }
}
