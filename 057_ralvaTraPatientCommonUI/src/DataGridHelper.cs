/*
 * Provides extension methods that reach the row and cell containers of a WPF DataGrid and steer
 * its selection and editing. GetCell finds a row's DataGridCellsPresenter through VisualHelper,
 * scrolling the row into view when the presenter has not been built yet. GetAllCellsForRow and
 * GetAllCells loop over columns and rows through GetCell, and UneditAllCells turns editing off on
 * every cell found. Rows and cells without existing containers are skipped rather than reported.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

namespace ralvaTra.Patient.CommonUI
{
    public static class DataGridHelper
    {
        public static DataGridRow GetSelectedRow(this DataGrid grid)
        {
            return grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;
        }

        /// <summary>
        /// Returns null for a null row or on any exception, such as a column index out of range or
        /// a presenter still missing after the scroll.
        /// </summary>
        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            try
            {
                if (row != null)
                {
                    var presenter = VisualHelper.GetVisualChild<DataGridCellsPresenter>(row);
                    if (presenter == null)
                    {
                        grid.ScrollIntoView(row, grid.Columns[column]);
                        presenter = VisualHelper.GetVisualChild<DataGridCellsPresenter>(row);
                    }
                    return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Only rows with generated containers contribute, because ContainerFromIndex gives null
        /// for the others and a null row yields no cells.
        /// </summary>
        public static List<DataGridCell> GetAllCells(this DataGrid grid)
        {
            List<DataGridCell> list = new List<DataGridCell>();
            for (int i = 0; i < grid.Items.Count; i++)
            {
                var row = grid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                list.AddRange(GetAllCellsForRow(grid, row));
            }
            return list;
        }

        public static IEnumerable<DataGridCell> GetAllCellsForRow(this DataGrid grid, DataGridRow row)
        {
            var list = new List<DataGridCell>();
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                var cell = grid.GetCell(row, i);
                if (cell != null) list.Add(cell);
            }
            return list;
        }

        public static void UneditAllCells(this DataGrid grid)
        {
            grid.GetAllCells()
              .ForEach(x => x.IsEditing = false);
        }

        /// <summary>
        /// Does not itself set IsEditing. It only gives the cell focus and makes sure the cell is
        /// selected, or its whole row when the grid selects full rows.
        /// </summary>
        public static void SetEditMode(this DataGridCell cell)
        {
            if (!cell.IsFocused)
            {
                cell.Focus();
            }
            var grid = VisualHelper.FindVisualParent<DataGrid>(cell);
            if (grid != null)
            {
                if (grid.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    if (!cell.IsSelected)
                        cell.IsSelected = true;
                }
                else
                {
                    var row = VisualHelper.FindVisualParent<DataGridRow>(cell);
                    if (row != null && !row.IsSelected)
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Outside Extended mode the result always has exactly one element, which is null when
        /// nothing is selected or the selected item is not a T. In Extended mode items of other
        /// types are dropped, so an empty array is possible.
        /// </summary>
        public static T[] GetTypedSelectedItemsAsArray<T>(this DataGrid grid) where T : class
        {
            if (grid.SelectionMode != DataGridSelectionMode.Extended)
            {
                return new T[] { grid.SelectedItem as T };
            }
            var selected = new List<T>();
            foreach (var item in grid.SelectedItems)
            {
                if (item is T)
                {
                    selected.Add(item as T);
                }
            }
            return selected.ToArray();
        } 
    }
}
