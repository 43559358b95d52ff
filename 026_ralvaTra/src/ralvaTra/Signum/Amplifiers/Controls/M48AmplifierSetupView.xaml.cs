/*
 * WPF code-behind whose constructor calls InitializeComponent, loading the control's XAML and
 * connecting the elements it names.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.Controls
{
    /// <summary>
    /// Interaction logic for M48AmplifierSetupView.xaml
    /// </summary>
    public partial class M48AmplifierSetupView : UserControl
    {
        public M48AmplifierSetupView()
        {
            InitializeComponent();
        }
    }
}
