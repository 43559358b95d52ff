/*
 * Code-behind for the user properties view; apart from the constructor that loads the XAML-defined
 * layout, it adds no logic.
 */
using ralvaTra.Patient.Data;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for UserProperties.xaml
    /// </summary>
    public partial class UserProperties : UserControl
    {
        public UserProperties()
        {
            InitializeComponent();
        }
    }
}
