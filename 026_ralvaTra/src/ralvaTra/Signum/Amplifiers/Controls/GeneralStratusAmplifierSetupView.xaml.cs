/*
 * WPF code-behind whose constructor calls InitializeComponent, so the control's XAML is loaded and
 * its named elements connected on construction.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for GeneralStratusAmplifierSetupView.xaml
    /// </summary>
    public partial class GeneralStratusAmplifierSetupView : UserControl
    {
        public GeneralStratusAmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
