/*
 * WPF code-behind whose constructor runs InitializeComponent, loading the control's XAML and
 * connecting the elements declared there by name.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for TELLERA32AmplifierSetupView.xaml
    /// </summary>
    public partial class TELLERA32AmplifierSetupView : UserControl
    {
        public TELLERA32AmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
