/*
 * Defines a DataGrid in which clicking a column header does not sort directly by that column. The
 * grid raises NeedSortingUpdate with the clicked column's SortMemberPath, then applies whatever
 * column name and direction SetCurrentSort last stored. The handler runs synchronously, so a
 * SetCurrentSort call made inside it takes effect on the same click. For example, if a click on
 * "Name" leads the handler to call SetCurrentSort("Name", Descending), the column whose
 * SortMemberPath is "Name" gets that direction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Patient.Controls
{
    /// <summary>
    /// Event data that carries a single string.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public string Value { get; set; }
    }

    public class SortingDataGrid: DataGrid
    {
        public event EventHandler<StringEventArgs> NeedSortingUpdate;
        private ListSortDirection _direction;
        private string _columnName;

        static SortingDataGrid()
        {
        }

        /// <summary>
        /// Only stores the values, which are read at the next header click.
        /// </summary>
        public void SetCurrentSort(string columnName, ListSortDirection direction)
        {
            _columnName = columnName;
            _direction = direction;
        }

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {   
            NeedSortingUpdate?.Invoke(this, new StringEventArgs { Value = eventArgs.Column.SortMemberPath });

            // Fails with an exception if two columns share the stored SortMemberPath.
            var column = Columns.SingleOrDefault(c => c.SortMemberPath == _columnName);
            if (column == null)
                return; //can't find need column in grid columns.
            
            column.SortDirection = _direction;
            // The base receives fresh arguments for the matched column rather than the clicked
            // one.
            base.OnSorting(new DataGridSortingEventArgs(column));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
        }
    }
}
