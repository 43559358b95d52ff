/*
 * Shows the step for choosing import behavior, taking its data context on load from the current
 * wizard state manager.
 */
namespace ralvaTra.Acquire.Config.Wizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Acquire.Config.Wizard.ViewModels;
    using ralvaTra.Server.Config.Wizard.ViewModels;

    /// <summary>
    /// Interaction logic for SelectImportBehaviorStepPage.xaml
    /// </summary>
    public partial class SelectImportBehaviorStepPage : Page
    {
        public SelectImportBehaviorStepPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler( OnLoaded );
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // Relies on the current manager being a DesktopConfigWizardStateManager, since
            // SelectImportBehaviorStepViewModel is read through that type.
            var stateManager = ServerConfigWizardStateManager.Current as DesktopConfigWizardStateManager;
            this.DataContext = stateManager.SelectImportBehaviorStepViewModel;
        }
    }
}
