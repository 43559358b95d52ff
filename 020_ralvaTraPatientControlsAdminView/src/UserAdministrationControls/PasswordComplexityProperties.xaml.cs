/*
 * Code-behind for the password complexity properties view, with no logic beyond the constructor
 * loading the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for PasswordComplexityProperties.xaml
    /// </summary>
    public partial class PasswordComplexityProperties : UserControl
    {
        public PasswordComplexityProperties()
        {
            InitializeComponent();
        }
    }
}
