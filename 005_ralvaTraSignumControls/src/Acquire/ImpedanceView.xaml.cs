/*
 * Code-behind for a user control whose constructor only loads the markup-defined content through
 * InitializeComponent; it holds no other logic.
 */
using System.Windows.Controls;
using ralvaTra.Localization;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Acquire
{
    /// <summary>
    /// Interaction logic for ImpedanceView.xaml
    /// </summary>
    public partial class ImpedanceView : UserControl
    {
        public ImpedanceView()
        {
            InitializeComponent();
        }
    }
}
