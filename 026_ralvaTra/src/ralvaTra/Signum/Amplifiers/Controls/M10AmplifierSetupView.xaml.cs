/*
 * WPF code-behind: the constructor runs InitializeComponent to build the control from its XAML and
 * connect named elements.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for M10AmplifierSetupView.xaml
    /// </summary>
    public partial class M10AmplifierSetupView : UserControl
    {
        public M10AmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
