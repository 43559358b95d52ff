/*
 * Code-behind for the overview configuration control, which only loads its XAML content in the
 * constructor.
 */
using System.Windows.Controls;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;

namespace ralvaTra.Signum.Controls.Overviews
{
    /// <summary>
    /// Interaction logic for OverviewsConfig.xaml
    /// </summary>
    public partial class OverviewsConfig : UserControl
    {
        public OverviewsConfig()
        {
            InitializeComponent();
        }
    }
}
