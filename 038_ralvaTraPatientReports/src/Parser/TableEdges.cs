using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser
{
	/// <summary>
	/// Class for determining if cursor is on edge of table cell. 
	/// Used in certain operations such as adjusting column sizes.
	/// </summary>
    public class TableEdges
    {
		/// <summary>
		/// Tables found by PopulateTables; cursor checks only consider these tables.
		/// </summary>
		List<TextPointer> _tableStart;
		List<Table> _tables;

		/// <summary>
		/// Collection to change for setting column width
		/// </summary>
		TableColumnCollection _collectionToChange;

		/// <summary>
		/// Column index found where cursor is on.
		/// </summary>
		int _columnIndex;

		/// <summary>
		/// Count all table where flowdocument is intialized.
		/// </summary>
		public int TableCount => _tables.Count();
		
		/// <summary>
		/// Default constructor
		/// </summary>
        public TableEdges()
        {
			_tableStart = new List<TextPointer>();
			_tables = new List<Table>();
			_columnIndex = -1;
			_collectionToChange = null;
        }

		/// <summary>
		/// Populate present tables in document
		/// </summary>
		/// <param name="flowDoc"></param>
		public void PopulateTables(FlowDocument flowDoc)
		{
			_tables.Clear();
			var parser = new DocumentParser();
			_tables = parser.ShallowWalk<Table>(flowDoc);
        }

		/// <summary>
		/// Set the column width with given deltawidth
		/// </summary>
		/// <param name="DeltaWidth"></param>
		public void SetColumnWidth(int DeltaWidth)
		{
			// Nothing happens until IsOnColumnEdge has found a column.
			if (_collectionToChange == null)
            {
				return;
            }
			double accumulatedWidth = 0.0;
			for (int i = 0; i < _collectionToChange.Count(); i++)
			{
				// change width for Divider. Based on that it is on or not
				var tableColumn = _collectionToChange[i];
				// The column to the left of the found cell's divider is resized; an index of 0 or
				// -1 matches no column.
				if (i == _columnIndex - 1)
				{
					// Assumes pixel widths; the result is held to at least 10, so 5 with a delta
					// of -20 becomes 10.
					double width = tableColumn.Width.Value + DeltaWidth;
					if (width < 10.0)
					{
						width = 10;
					}
					tableColumn.Width = new GridLength(width);
				}
				// The total is computed but not used afterwards.
				accumulatedWidth += tableColumn.Width.Value;
			}
		}

		/// <summary>
		/// Determine cursor is on edge of table column
		/// </summary>
		/// <param name="flowDoc"></param>
		/// <param name="currentCursor"></param>
		/// <returns>true, if cursor is on edge</returns>
        public bool IsOnColumnEdge(FlowDocument flowDoc, TextPointer currentCursor)
        {
			var parser = new DocumentParser();

			if (currentCursor == null)
            {
				return false;
            }
			
			foreach (var table in _tables)
            {
				// 1. Only search for the table header column when inside.
				var tableRange = new TextRange(table.ContentStart, table.ContentEnd);
				bool bContains = false;
				try
				{
					// Contains can throw for a pointer from another document, which is treated as
					// not inside.
					bContains = tableRange.Contains(currentCursor);
				}
				catch (Exception)
				{
					bContains = false;
				}
					
				if (bContains)
				{
					var cells = new List<TableCell>();
                    parser.InputTag = currentCursor;
                    parser.Tag = null;
                    parser.Index = -1;
					var listCell = parser.TraverseTable<TableCell>(table);
					bool firstCell = true;
					foreach (var cell in listCell)
					{
						if (firstCell)
						{
							// The first cell is skipped because there is no divider to its left.
							firstCell = false;
						}
						else
						{
							// The range covers only the first position of the cell, so only a
							// cursor at the cell start counts as an edge.
							var textRange = new TextRange(cell.ContentStart,
							cell.ContentStart.GetPositionAtOffset(1, LogicalDirection.Forward));

							// 2. is in header cell? store the column index found value
							if (_FindCellInRow(parser, cell, textRange))
							{
								var tableAdjust = _GetTable(cell);
								if (tableAdjust == null)
                                {
									// not found as inserted ( never happend)
									return false;
                                }

								// get what columns we have in that table
								var list = tableAdjust.Columns;
								// 3. so store the new adjustable column with new index
								_collectionToChange = list;
								_columnIndex = parser.Index;
								return true;
                            }
                        }
					}
					return false;
				}
            }
			return false;
		}

		private void parse_FindCursor(object sender, object visitedObject, bool start)
		{
			DocumentParser parser = sender as DocumentParser;
			if (parser == null)
			{
				return;
			}
			if (visitedObject is TableCell cell)
            {
				var textRange = new TextRange(cell.ContentStart,
							cell.ContentStart.GetPositionAtOffset(1, LogicalDirection.Forward));
				_FindCellInRow(parser, cell, textRange);
				return;
			}
		}

		/// <summary>
		/// On a hit, stores the cell and its index in its row in the parser.
		/// </summary>
		private static bool _FindCellInRow(DocumentParser parser, TableCell cell, TextRange range)
		{
			if (range.Contains(parser.InputTag as TextPointer))
			{
				var row = cell.Parent as TableRow;
				int index = 0;
				foreach (var holder in row.Cells)
				{
					if (holder == cell)
					{
						parser.Tag = cell;
						parser.Index = index;
						return true;
					}
					index++;
				}
			}
			return false;
		}

		/// <summary>
		/// Get the table from inscructured flowdocument 
		/// </summary>
		/// <param name="cell"></param>
		/// <returns></returns>
		private Table _GetTable(TableCell cell)
        {
			var row = cell.Parent as TableRow;
			if (row != null)
            {
				var rowGroup = row.Parent as TableRowGroup;
				if (rowGroup != null)
                {
					var tableParent = rowGroup.Parent as Table;
					// Only tables collected by PopulateTables are returned.
					foreach(var item in _tables)
                    {
						if (tableParent == item)
                        {
							return tableParent;
                        }
                    }
                }
            }
			return null;
        }
    }
}
