/*
 * Shows the patient server configuration step and, once loaded, points its data context at the
 * matching view model of the current wizard state manager.
 */
namespace ralvaTra.Acquire.Config.Wizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Server.Config.Wizard.ViewModels;

    /// <summary>
    /// Interaction logic for DesktopPatientServerConfigurationStepPage.xaml
    /// </summary>
    public partial class DesktopPatientServerConfigurationStepPage : Page
    {
        public DesktopPatientServerConfigurationStepPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler( OnLoaded );
        }

        /// <summary>
        /// Assigned on load rather than in the constructor, so it sees the state manager that is
        /// current when the page enters the tree.
        /// </summary>
        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            this.DataContext = ServerConfigWizardStateManager.Current.PatientServerConfigurationStepViewModel;
        }
    }
}
