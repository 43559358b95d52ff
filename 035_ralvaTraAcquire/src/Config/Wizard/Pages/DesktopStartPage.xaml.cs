/*
 * Binds the wizard's start page to the start page view model of the current wizard state manager,
 * assigned each time the page raises Loaded.
 */
namespace ralvaTra.Acquire.Config.Wizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Server.Config.Wizard.ViewModels;

    /// <summary>
    /// Interaction logic for DesktopStartPage.xaml
    /// </summary>
    public partial class DesktopStartPage : Page
    {
        public DesktopStartPage()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            this.DataContext = ServerConfigWizardStateManager.Current.StartPageViewModel;
        }
    }
}
