/*
 * Code-behind for a view whose DataGrid, PART_DataGrid, is reset by any left mouse press that
 * reaches the control. The selection is cleared and every cell leaves edit mode before the base
 * handler runs.
 */
using ralvaTra.Patient.CommonUI;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.OtherSensorsEditor
{
    /// <summary>
    /// Interaction logic for OtherSensorsView.xaml
    /// </summary>
    public partial class OtherSensorsView : UserControl
    {
        #region Constructor
        public OtherSensorsView()
        {
            InitializeComponent();
        }

        #endregion
        #region Overrides

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            PART_DataGrid.UnselectAll();
            DataGridHelper.UneditAllCells(PART_DataGrid);
            base.OnMouseLeftButtonDown(e);
        }


        #endregion
    }
}
