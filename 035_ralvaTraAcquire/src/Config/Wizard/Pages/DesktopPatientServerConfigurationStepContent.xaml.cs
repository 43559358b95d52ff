/*
 * Builds the XAML-defined patient server configuration content and adds no logic; it sets no data
 * context, so it inherits one from its host.
 */
namespace ralvaTra.Acquire.Config.Wizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DesktopPatientServerConfigurationStepContent.xaml
    /// </summary>
    public partial class DesktopPatientServerConfigurationStepContent : UserControl
    {
        public DesktopPatientServerConfigurationStepContent()
        {
            this.InitializeComponent();
        }
    }
}
