/*
 * WPF code-behind: the constructor's InitializeComponent call builds the control from its XAML and
 * connects its named elements.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for MorpheusAmplifierSetupView.xaml
    /// </summary>
    public partial class MorpheusAmplifierSetupView : UserControl
    {
        public MorpheusAmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
