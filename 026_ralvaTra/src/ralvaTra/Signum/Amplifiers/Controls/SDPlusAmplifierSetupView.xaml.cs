/*
 * WPF code-behind whose only step is InitializeComponent in the constructor, building the control
 * from its XAML and named elements.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for SDPlusAmplifierSetupView.xaml
    /// </summary>
    public partial class SDPlusAmplifierSetupView : UserControl
    {
        public SDPlusAmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
