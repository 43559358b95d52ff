using System.Windows;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Interaction logic for HypnogramSelector.xaml
    /// </summary>
    public partial class HypnogramSelector
    {
    }
}
