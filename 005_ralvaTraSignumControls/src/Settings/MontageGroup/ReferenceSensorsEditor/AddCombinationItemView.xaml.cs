/*
 * Code-behind for AddCombinationItemView. The constructor only calls InitializeComponent to build
 * the view from its XAML, and no further logic is added.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data.Extensions;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.ReferenceSensorsEditor
{
    /// <summary>
    /// Interaction logic for AddCombinationItemView.xaml
    /// </summary>
    public partial class AddCombinationItemView : UserControl
    {
        #region Constructor

        public AddCombinationItemView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
