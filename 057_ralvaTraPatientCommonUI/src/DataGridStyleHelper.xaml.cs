using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Patient.CommonUI
{
    /// <summary>
    /// Code behind for the datagrid.xaml style. Implements Excel style editing feature.
    /// </summary>
    public partial class DataGridStyleHelper
    {
        /// <summary>
        /// Changes DataGridCell to edit mode after single click.
        /// </summary>
        /// <param name="sender">DataGridCell.</param>
        /// <param name="e">Not used.</param>
        protected void _PARTDataGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler is also attached through styles, so the sender is checked rather than
            // assumed to be a cell; anything else is ignored.
            DataGridCell dataGridCell = sender as DataGridCell;
            // Cells that are already editing or read-only are left alone, so repeated clicks
            // inside an open editor are not disturbed.
            if (dataGridCell != null && !dataGridCell.IsEditing && !dataGridCell.IsReadOnly)
            {
                DataGridHelper.SetEditMode(dataGridCell);
            }
        }
        
        /// <summary>
        /// Changes CheckBox in DataGridCell to edit mode after pressing Space key.
        /// </summary>
        /// <param name="sender">DataGridCell.</param>
        /// <param name="e">KeyEventArgs.</param>
        protected void _PARTDataGridCellPreviewKeyDown(object sender, KeyEventArgs e)
        {
            DataGridCell dataGridCell = sender as DataGridCell;
            // Only the space bar acts, and only on a cell that is neither editing nor read-only.
            // e.Handled is never set, so the key still reaches the cell's content afterwards.
            if (dataGridCell != null && !dataGridCell.IsEditing && !dataGridCell.IsReadOnly && e.Key == Key.Space)
            {
                DataGridHelper.SetEditMode(dataGridCell);
                // Edit mode is forced on the cell itself after the grid-level call, so the cell
                // ends up editing whatever that call leaves behind.
                dataGridCell.IsEditing = true;
            }
        }
    }
}
