/*
 * Code-behind for a WPF user control with no logic of its own beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for TELLERASleepAmplifierSetupView.xaml
    /// </summary>
    public partial class TELLERASleepAmplifierSetupView : UserControl
    {
        public TELLERASleepAmplifierSetupView()
        {
            // Builds the element tree from the paired XAML; named elements are unset until this
            // runs.
            InitializeComponent();
        }
    }
}
