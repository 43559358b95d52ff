/*
 * WPF code-behind: constructing the control runs InitializeComponent, which creates the elements
 * its XAML declares and connects the named ones.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for GeneralAmplifierSetupView.xaml
    /// </summary>
    public partial class GeneralAmplifierSetupView : UserControl
    {
        public GeneralAmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
