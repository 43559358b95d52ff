/*
 * WPF code-behind: the constructor calls InitializeComponent, which creates the control from its
 * XAML and connects named elements.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for StatX24AmplifierSetupView.xaml
    /// </summary>
    public partial class StatX24AmplifierSetupView : UserControl
    {
        public StatX24AmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
