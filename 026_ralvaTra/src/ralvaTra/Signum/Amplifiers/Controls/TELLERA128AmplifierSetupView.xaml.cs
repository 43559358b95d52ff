/*
 * Code-behind for a WPF user control whose layout comes entirely from its paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for TELLERA128AmplifierSetupView.xaml
    /// </summary>
    public partial class TELLERA128AmplifierSetupView : UserControl
    {
        public TELLERA128AmplifierSetupView()
        {
            // Builds the element tree from the XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
