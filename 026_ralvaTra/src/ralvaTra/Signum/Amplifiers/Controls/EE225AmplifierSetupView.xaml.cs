/*
 * WPF code-behind: the constructor runs InitializeComponent, which loads the control's XAML and
 * connects the named elements it declares.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for EE225AmplifierSetupView.xaml
    /// </summary>
    public partial class EE225AmplifierSetupView : UserControl
    {
        public EE225AmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
