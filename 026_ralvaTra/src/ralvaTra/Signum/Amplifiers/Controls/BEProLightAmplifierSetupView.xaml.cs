/*
 * WPF code-behind whose constructor calls InitializeComponent, which builds the control from its
 * XAML and connects its named elements.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for BEProLightAmplifierSetupView.xaml
    /// </summary>
    public partial class BEProLightAmplifierSetupView : UserControl
    {
        public BEProLightAmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
