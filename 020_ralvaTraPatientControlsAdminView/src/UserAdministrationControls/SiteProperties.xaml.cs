/*
 * Code-behind for the site properties view; its constructor only loads the layout defined in the
 * paired XAML.
 */
using System.Windows.Controls;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for SiteProperties.xaml
    /// </summary>
    public partial class SiteProperties
    {
        public SiteProperties()
        {
            InitializeComponent();
        }
   }
}
