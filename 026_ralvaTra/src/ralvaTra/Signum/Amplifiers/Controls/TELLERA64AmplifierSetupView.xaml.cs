/*
 * Code-behind for a WPF user control; its constructor only loads the paired XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for TELLERA64AmplifierSetupView.xaml
    /// </summary>
    public partial class TELLERA64AmplifierSetupView : UserControl
    {
        public TELLERA64AmplifierSetupView()
        {
            // Builds the element tree from the XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
