/*
 * WPF code-behind whose only logic is the constructor calling InitializeComponent to build the
 * control from its XAML markup.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for EE511AmplifierSetupView.xaml
    /// </summary>
    public partial class EE511AmplifierSetupView : UserControl
    {
        public EE511AmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
