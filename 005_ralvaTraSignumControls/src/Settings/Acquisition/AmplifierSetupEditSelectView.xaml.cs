/*
 * Code-behind for the amplifier setup edit/select user control; the constructor only loads the
 * XAML.
 */
using System.Windows.Controls;
using Unity;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
	public partial class AmplifierSetupEditSelectView : UserControl
    {
        public AmplifierSetupEditSelectView()
        {
            InitializeComponent();
        }
    }
}
