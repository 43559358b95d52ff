/*
 * Builds the XAML-defined all-channel view; the code-behind adds no logic.
 */
namespace ralvaTra.Acquire.Controls
{
    using System.Windows.Controls;

    public partial class AllChannelControl : UserControl
    {
        public AllChannelControl()
        {
            this.InitializeComponent();
        }
    }
}
