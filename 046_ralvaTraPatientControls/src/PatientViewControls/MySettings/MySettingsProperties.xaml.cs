/*
 * Code-behind for a user control that only loads its XAML-defined content and keeps no logic or
 * state.
 */
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.MySettings
{
    /// <summary>
    /// Interaction logic for MySettingsProperties.xaml
    /// </summary>
    public partial class MySettingsProperties : UserControl
    {
        public MySettingsProperties()
        {
            this.InitializeComponent();
        }
    }
}
