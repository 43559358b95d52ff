/*
 * Code-behind for a dialog control whose constructor only loads its markup-defined content through
 * InitializeComponent; it holds no other logic.
 */
using System.Windows.Controls;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for NotchFrequencyDialog.xaml
    /// </summary>
    public partial class NotchFrequencyDialog : UserControl
    {
        public NotchFrequencyDialog()
        {
            this.InitializeComponent();
        }
    }
}
