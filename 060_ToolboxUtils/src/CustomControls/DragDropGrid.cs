/*
 * Hosts plot panels (Grid or Expander children) side by side in columns and shows or hides them by
 * name. When _ShowPlot builds the columns, a 4-pixel GridSplitter column sits between each pair of
 * content columns, so content lands at even indices and splitters at odd ones. On Initialized,
 * PopulateList copies the direct Grid children into AvailablePlots in column order and subscribes
 * to each description's VisibilityChanged. Once SetupDone is true, each such change re-applies
 * visibility to every plot through _ShowPlot and _HidePlot. Hiding a plot records its width and
 * visible neighbours so a later show can put it back beside them. Expander order, collapse state
 * and widths can be saved to an XML file and restored from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace Toolbox.Utils.CustomControls
{
	/// <summary>
	/// A grid that has drag and drop 
	/// </summary>
	public class DragDropGrid : Grid
	{
		public static readonly DependencyProperty DragDropOrientationProperty = DependencyProperty.Register("DragDropOrientation", typeof(Orientation), typeof(DragDropGrid));

		public static readonly DependencyProperty SelectColorProperty = DependencyProperty.Register("SelectColor", typeof(Color), typeof(DragDropGrid));

		public static readonly DependencyProperty DropColorProperty = DependencyProperty.Register("DropColor", typeof(Color), typeof(DragDropGrid));
		public static readonly DependencyProperty DragDropTypeProperty = DependencyProperty.Register("DragDropType", typeof(Type), typeof(DragDropGrid));

		public static readonly DependencyProperty AvailablePlotsProperty = DependencyProperty.Register("AvailablePlots", typeof(Collection<GridPanelDescription>), typeof(DragDropGrid));

		UIElement _firstCol;
		/// <summary>
		/// Slot used when a plot has no usable neighbour; it starts at 0 and PopulateList only ever
		/// lowers it.
		/// </summary>
		int _leftmostColumn = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		public DragDropGrid()
		{
			// The property is registered without a default value, so each instance is given its
			// own collection here.
			AvailablePlots = new Collection<GridPanelDescription>();
			SetupDone = false;
			_firstBorder = new Border();
			_firstBorder.BorderBrush = new SolidColorBrush(Colors.Cyan);
			_firstBorder.BorderThickness = new Thickness(2);
			// Setting these colours goes through OnPropertyChanged, which builds the matching
			// border, so the border setup below repeats that with the same colours.
			SelectColor = Colors.Cyan;
			DropColor = Colors.Cyan;

			//set default values 
			_firstBorder = new Border();
			_firstBorder.BorderBrush = new SolidColorBrush(SelectColor);
			_firstBorder.BorderThickness = new Thickness(2);
			_secondborder = new Border();
			_secondborder.BorderBrush = new SolidColorBrush(DropColor);
			_secondborder.BorderThickness = new Thickness(2);
			DragDropType = typeof(Expander);
			DragDropOrientation = Orientation.Horizontal;
			// Children declared in markup are not yet present while the constructor runs, so
			// PopulateList waits for Initialized.
			Initialized += DragDropGrid_Initialized;

		}

		/// <summary>
		/// Populates the list of plots when the control is initialized.
		/// </summary>
		void DragDropGrid_Initialized(object sender, EventArgs e)
		{
			PopulateList();
		}

		/// <summary>
		/// Gates _UpdateVisiblePlots: until a caller sets this to true, VisibilityChanged events
		/// from the plot descriptions leave the layout unchanged.
		/// </summary>
		public Boolean SetupDone { get; set; }
		private Border _firstBorder = null;
		private Border _secondborder = null;
		/// <summary>
		/// Notifies of a property change
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Property names are compared as strings; only these two properties rebuild a border,
			// each time with a new Border and a brush of the new colour.
			if (e.Property.Name == "SelectColor")
			{
				_firstBorder = new Border();
				_firstBorder.BorderBrush = new SolidColorBrush(SelectColor);
				_firstBorder.BorderThickness = new Thickness(2);
			}
			else if (e.Property.Name == "DropColor")
			{
				_secondborder = new Border();
				_secondborder.BorderBrush = new SolidColorBrush(DropColor);
				_secondborder.BorderThickness = new Thickness(2);
			}
		}

		/// <summary>
		/// The orientation (vertical or horizontal) in which the drag items should be placed
		/// </summary>
		public Orientation DragDropOrientation
		{
			get { return (Orientation)GetValue(DragDropOrientationProperty); }
			set { SetValue(DragDropOrientationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the border around the dragging element
		/// </summary>
		public Color SelectColor
		{
			get { return (Color)GetValue(SelectColorProperty); }
			set { SetValue(SelectColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the border around the drop target which will be the selected color if it is a stack
		/// panel
		/// </summary>
		public Color DropColor
		{
			get { return (Color)GetValue(DropColorProperty); }
			set { SetValue(DropColorProperty, value); }
		}
		/// <summary>
		/// Specifies the Type to match for the drag drop items (default is Expander)
		/// </summary>
		public Type DragDropType
		{
			get { return (Type)GetValue(DragDropTypeProperty); }
			set { SetValue(DragDropTypeProperty, value); }
		}
		/// <summary>
		/// Specifies all plots for drag and drop function
		/// </summary>
		
		public Collection<GridPanelDescription> AvailablePlots
		{
			get { return (Collection<GridPanelDescription>)GetValue(AvailablePlotsProperty); }
			set { SetValue(AvailablePlotsProperty, value); }
		}
		/// <summary>
		/// Populates a list with all drag and drop able items
		/// </summary>
		public void PopulateList()
		{
			// Only direct Grid children are collected, each paired with its column so
			// AvailablePlots ends up in left-to-right order; Expander children and other elements
			// are ignored here.
			List<Tuple<int,Grid>> orderetGrids = new List<Tuple<int, Grid>>();

			foreach (UIElement item in Children)
			{

				Grid grid = item as Grid;
				
				if (grid != null)
				{

					int col = Grid.GetColumn(grid);
					orderetGrids.Add(new Tuple<int,Grid>(col, grid));
					if (col < _leftmostColumn)
					{
						_leftmostColumn = col;
					}




				}
			}

			// List.Sort is not stable, so two grids placed in the same column can come out in
			// either order.
			orderetGrids.Sort((a, b) => a.Item1.CompareTo(b.Item1));
			if(AvailablePlots != null){
				// Clearing drops the earlier descriptions, so calling this again rebuilds the list
				// from the current children.
				AvailablePlots.Clear();

				foreach (Tuple<int, Grid> t in orderetGrids)
				{

					GridPanelDescription gpd = new GridPanelDescription(t.Item2);
					// A visibility toggle on any one description triggers a full pass over all
					// plots, not just the changed one.
					gpd.VisibilityChanged += _PlotVisibilityChanged;
					AvailablePlots.Add(gpd);
				}
			}
		}


		private void _PlotVisibilityChanged(object sender, EventArgs e)
		{
			_UpdateVisiblePlots();
		}

		/// <summary>
		/// UIElements should have the right order in terms of expander columns. Elements in the
		/// visible element list are not changed. Hidden plots are added in the right order so that
		/// they can be called independently
		/// </summary>
		private void _UpdateVisiblePlots()
		{
			// Does nothing before SetupDone is set, or when AvailablePlots has been set to null.
			if (AvailablePlots != null && SetupDone)
			{
				foreach (GridPanelDescription gpd in AvailablePlots)
				{
					if (gpd.Visible)
					{
						// Both calls do nothing when the plot is already in the requested state:
						// _ShowPlot acts only on a missing column and _HidePlot only on an
						// existing one.
						_ShowPlot(gpd.Name);
					}
					else
					{
						_HidePlot(gpd.Name);
					}
					

				}
			}
		}

		public void ShowPlotByName(String name)
		{
			_ShowPlot(name);
		}

		private void _ShowPlot(String plotName)
		{
			// _GetColumnNumber returns -1 exactly when no child Expander or Grid carries this
			// name, which is how a hidden plot is recognised.
			int thisColumnNumber = _GetColumnNumber(plotName);
			//if plot is not shown add it
			if (thisColumnNumber < 0)
			{
				int columnToUse = -1;

				// First throws InvalidOperationException if AvailablePlots has no description with
				// this name; only Expander and Grid elements can be placed, and anything else
				// throws NotImplementedException.
				GridPanelDescription gpd = AvailablePlots.First(x => x.Name == plotName);
				Expander expander = gpd.Element as Expander;
				Grid grid = gpd.Element as Grid;

				if (expander != null || grid != null)
				{
					columnToUse = _getColumnToUse(gpd);

					if (columnToUse != -1)
					{

						int columnCounter = ColumnDefinitions.Count();
						// A slot past the end is clamped to the current count, so the plot is
						// appended.
						if (columnToUse > columnCounter)
						{
							columnToUse = columnCounter;
						}

						ColumnDefinition newColumnDefinitionForSplitter = new ColumnDefinition();
						newColumnDefinitionForSplitter.Width = new GridLength(4);
						// The width stored at hide time becomes a star weight, with 500 for a plot
						// that has no stored width; MinWidth keeps the column at 50 pixels or
						// more.
						double width = gpd.LastKnownWidth > 0 ? gpd.LastKnownWidth : 500;
						ColumnDefinition columnDefinition = new ColumnDefinition();
						columnDefinition.Width = new GridLength(width, GridUnitType.Star);
						columnDefinition.MinWidth = 50;
						GridSplitter newGridSplitter = _makeSplitter("Splitter_" + plotName);
						// The first content column needs no splitter, so only later plots add a
						// 4-pixel splitter column before their content column.
						if (columnCounter != 0)
						{
							ColumnDefinitions.Add(newColumnDefinitionForSplitter);
						}
						ColumnDefinitions.Add(columnDefinition);


						int expanderUIColumn;
						int gridSplitterColumn;
						// Inserting in the middle, e.g. A(0), splitter(1), B(2) with slot 2: two
						// columns are appended (count 5), everything from column 2 rightwards
						// moves two places so B lands in 4, and the new plot takes 2 with its
						// splitter in 3.
						if (columnToUse != columnCounter)
						{
							_ShiftColumnsRight(columnToUse - 1);
							gridSplitterColumn = columnToUse + 1;
							expanderUIColumn = columnToUse;
						}
						else
						{
							// Appending: in an empty grid the plot takes column 0 with no
							// splitter; otherwise the splitter takes the old count and the plot
							// the next column, e.g. a count of 3 gives splitter 3 and plot 4.
							if (columnCounter == 0)
							{
								expanderUIColumn = columnToUse;
								gridSplitterColumn = columnToUse + 1;
							}
							else
							{
								gridSplitterColumn = columnToUse;
								expanderUIColumn = columnToUse + 1;
							}

						}
						if (columnCounter != 0)
						{
							Grid.SetColumn(newGridSplitter, gridSplitterColumn);
							this.Children.Add(newGridSplitter);
						}

						if (expander != null)
						{
							Grid.SetColumn(expander, expanderUIColumn);
							this.Children.Add(expander);
						}
						else
						{
							Grid.SetColumn(grid, expanderUIColumn);
							this.Children.Add(grid);
						}

						// Forces a synchronous layout pass so measured sizes such as ActualWidth
						// reflect the new column at once.
						UpdateLayout();
					}
					else
					{
						throw new Exception("No plot element with name " + plotName + "could be found");
					}
				}
				else
				{
					throw new NotImplementedException();
				}
			}
		}

		public void HidePlotByName(String plotName)
		{
			_HidePlot(plotName);
		}

		private void _HidePlot(String plotName)
		{

			if (AvailablePlots == null)
			{
				return;
			}
			// The method returns silently when the plot is not shown or has no description.
			int plotColumnNumber = _GetColumnNumber(plotName);
			if (plotColumnNumber >= 0)
			{
				GridPanelDescription gpd = AvailablePlots.FirstOrDefault(x => x.Name == plotName);
				if (gpd == null)
				{
					return;
				}
				// Neighbours and width are captured before any column is removed, since both are
				// read from the current layout; _getColumnToUse relies on them at the next show.
				gpd.LastKnownNeighbours = _findNeighbours(gpd.Element);
				gpd.LastKnownWidth = this.ColumnDefinitions[plotColumnNumber].ActualWidth;

				// Removes the content column plus one splitter: the one on its right, or for the
				// rightmost plot the one on its left. With A(0), splitter(1), B(2), hiding B
				// removes column 2 then 1; hiding A removes 1 then 0, which leaves B in column 0.
				int columnCounter = ColumnDefinitions.Count();
				if (plotColumnNumber < columnCounter - 1 && columnCounter != 1)
				{
					RemoveColumn(plotColumnNumber + 1);
				}
				RemoveColumn(plotColumnNumber);
				if (plotColumnNumber == columnCounter - 1 && plotColumnNumber > 0 && columnCounter != 1)
				{
					RemoveColumn(plotColumnNumber - 1);
				}


			}
		}


		private int _GetColumnNumber(String plotName)
		{
			// Expanders are searched before grids, so if both kinds share a name the expander's
			// column wins.
			Expander expander = _GetExpanderByName(plotName);
			if (expander != null)
			{
				return Grid.GetColumn(expander);
			}
			else
			{
				Grid grid = _GetGridByName(plotName);
				if (grid != null)
				{
					return Grid.GetColumn(grid);
				}
				
			}
			return -1;
		}

		private int _getColumnToUse(GridPanelDescription gpd)
		{
			int columnToUse;
			// Three names have fixed places: DeadGrid goes leftmost, LiveGrid two columns right of
			// DeadGrid, and VideoGrid two right of LiveGrid, or of DeadGrid if LiveGrid is hidden.
			// The +2 steps over the anchor's splitter column, and each falls back to the leftmost
			// slot when its anchors are hidden.
			if (gpd.Name.Equals("VideoGrid"))
			{

				columnToUse = _GetColumnNumber("LiveGrid");
				if (columnToUse > -1)
				{
					return columnToUse + 2;
				}
				columnToUse = _GetColumnNumber("DeadGrid");
				if (columnToUse > -1)
				{
					return columnToUse + 2;
				}
				return _leftmostColumn;


			}
			if (gpd.Name.Equals("LiveGrid"))
			{
				columnToUse = _GetColumnNumber("DeadGrid");
				if (columnToUse > -1)
				{
					return columnToUse + 2;
				}
				return _leftmostColumn;
			}

			if (gpd.Name.Equals("DeadGrid")) {
				return _leftmostColumn;
			}


			// Other plots try the neighbours recorded at their last hide, then their neighbours in
			// AvailablePlots order, then the leftmost slot.
			columnToUse = _getColumnToUseFromNeigbours(gpd.LastKnownNeighbours);
			if (columnToUse < 0)
			{
				columnToUse = _getColumnToUseFromNeigbours(_getPreferredNeighbours(gpd));
			}
			if (columnToUse < 0)
			{
				return _leftmostColumn;
			}
			return columnToUse;

		}

		private void _ShiftColumnsRight(int column)
		{
			// Walks from the last column down to column + 1, so each column's width is copied
			// before that column receives a width itself.
			for (int i = ColumnDefinitions.Count - 1; i >= column + 1; i--)
			{
				_ShiftElementsOfColumn(2, i);

			}
		}

		private void _ShiftColumnsLeft(int column)
		{
			for (int i = column + 1; i < ColumnDefinitions.Count; i++)
			{
				_ShiftElementsOfColumn(-1, i);

			}
		}

		private void _ShiftElementsOfColumn(int shift, int i)
		{
			// Widths are copied only to definitions that already exist; the children of column i
			// are then moved in any case.
			if (i + shift < ColumnDefinitions.Count)
			{
				ColumnDefinitions[i + shift].Width = ColumnDefinitions[i].Width;
			}

			foreach (UIElement child in GridExtensions.GetChildren(this, -1, i))
			{
				Grid.SetColumn(child, i + shift);

				Expander expander = child as Expander;
				if (expander != null)
				{
					// A collapsed expander is expanded and collapsed again after each move, which
					// raises both its Expanded and Collapsed events.
					if (!expander.IsExpanded) {
						expander.IsExpanded = true;

						expander.IsExpanded = false;

					}
				}
			}
		}

		private GridSplitter _makeSplitter(String name)
		{

			// FindResource throws if GridSplitterBorderBrush cannot be found through resource
			// lookup; a resource that is not a SolidColorBrush leaves the background null.
			var brush = this.FindResource("GridSplitterBorderBrush");
			var newGridSplitter = new GridSplitter();
			// Width 4 matches the 4-pixel splitter columns that _ShowPlot adds.
			newGridSplitter.Width = 4;
			newGridSplitter.Name = name;

			newGridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
			newGridSplitter.ResizeBehavior = GridResizeBehavior.BasedOnAlignment;
			newGridSplitter.Background = brush as System.Windows.Media.SolidColorBrush;
			return newGridSplitter;
		}

		private String _GetUIName(UIElement element)
		{
			Expander expander = element as Expander;
			if (expander != null)
			{
				return expander.Name;
			}
			else
			{
				Grid grid = element as Grid;
				if (grid != null)
				{
					return grid.Name;
				}
				// Elements that are neither Expander nor Grid map to the empty string, which the
				// neighbour logic reads as no neighbour.
				return "";
			}
		}

		private Boolean _IsUIExpanderOrGrid(UIElement uiElement)
		{
			Expander expander = uiElement as Expander;
			if (expander != null)
			{
				return true;
			}
			else
			{
				Grid grid = uiElement as Grid;
				if (grid != null)
				{
					return true;
				}
				return false;
			}
		}

		private Tuple<String, String> _findNeighbours(UIElement uiElement)
		{
			if (_IsUIExpanderOrGrid(uiElement))
			{
				String nameOfLeft = "";
				String nameOfRight = "";
				// Only Expander and Grid children are listed, so splitters are skipped and the
				// neighbours found are the adjacent plots. Elements are matched by name, and at
				// either end the name on that side stays empty.
				UIElement[] visElements = _getVisibleElements();
				for (int i = 0; i < visElements.Length; i++)
				{
					if (_GetUIName(visElements[i]).Equals(_GetUIName(uiElement)))
					{
						if (i > 0)
						{
							nameOfLeft = _GetUIName(visElements[i - 1]);
						}
						if (i < visElements.Length - 1)
						{
							nameOfRight = _GetUIName(visElements[i + 1]);
						}
						break;
					}
				}

				return new Tuple<String, String>(nameOfLeft, nameOfRight);
			}
			else {
				return null;
			}
		
		}

		private Expander _GetExpanderByName(String plotName)
		{
			foreach (UIElement item in Children)
			{
				Expander exp = item as Expander;
				if (exp != null && exp.Name.ToString() == plotName)
				{
					return exp;
				}
			}
			return null;


		}

		private Grid _GetGridByName(String plotName)
		{
			foreach (UIElement item in Children)
			{
				Grid exp = item as Grid;
				if (exp != null && exp.Name.ToString() == plotName)
				{
					return exp;
				}
			}
			return null;


		}
		private int _getColumnToUseFromNeigbours(Tuple<String, String> Neighbours)
		{

			// A shown left neighbour at column c gives c + 2, the slot after its splitter; failing
			// that, a shown right neighbour gives its own column, which _ShowPlot then shifts
			// right. If neither is shown, an empty left name means leftmost and an empty right
			// name means append at the count. Two named but hidden neighbours, or null neighbours,
			// give -1.
			int x = -1;
			if (Neighbours != null)
			{
				String left = Neighbours.Item1;
				String right = Neighbours.Item2;
				if (x < 0 && left.Length > 0)
				{
					Expander leftExpander = _GetExpanderByName(left);
					Grid leftGrid = _GetGridByName(left);
					if (leftExpander != null)
					{
						x = Grid.GetColumn(leftExpander) + 2;
					}
					else if (leftGrid != null)
					{
						x = Grid.GetColumn(leftGrid) + 2;
					}
				}
				if (x < 0 && right.Length > 0)
				{

					Expander rightExpander = _GetExpanderByName(right);
					Grid rightGrid = _GetGridByName(right);
					if (rightExpander != null)
					{
						x = Grid.GetColumn(rightExpander);
					}
					else if (rightGrid != null)
					{
						x = Grid.GetColumn(rightGrid);
					}
				}
			

				if (x < 0 && left.Length == 0)
				{
					x = _leftmostColumn;
				}
				if (x < 0 && right.Length == 0)
				{
					x = ColumnDefinitions.Count;
				}
			}
			return x;
		}

		private Tuple<String, String> _getPreferredNeighbours(GridPanelDescription gpd)
		{
			// Positions in AvailablePlots follow the column order captured by PopulateList, so
			// this yields the plot's original left and right neighbours, with empty strings at
			// either end.
			String left = "";
			String right = "";
			for (int i = 0; i < AvailablePlots.Count; i++)
			{
				if (AvailablePlots[i].Name == gpd.Name)
				{
					if (i > 0)
					{
						left = AvailablePlots[i - 1].Name;
					}
					if(i < AvailablePlots.Count -1)
					{
						right = AvailablePlots[i + 1].Name;
					}
					break;
				}
			}

			return new Tuple<String, String>(left, right);
		}

		private Expander[] _getVisibleExpanders()
		{
			List<Tuple<int,Expander>> orderedExpanders = new List<Tuple<int,Expander>>();
			foreach (UIElement item in Children)
			{
				Expander exp = item as Expander;
				if (exp != null)
				{
					orderedExpanders.Add(new Tuple<int, Expander>(Grid.GetColumn(exp), exp));
				}
			}

			orderedExpanders.Sort((a, b) => a.Item1.CompareTo(b.Item1));
			List<Expander> visibleExpanders = new List<Expander>();
			foreach(Tuple<int, Expander> exp in orderedExpanders){
				visibleExpanders.Add(exp.Item2);
			}
			return visibleExpanders.ToArray();


		}

		private Grid[] _getVisibleGrids()
		{
			List<Tuple<int, Grid>> orderedGrids = new List<Tuple<int, Grid>>();
			foreach (UIElement item in Children)
			{
				Grid exp = item as Grid;
				if (exp != null)
				{
					orderedGrids.Add(new Tuple<int, Grid>(Grid.GetColumn(item), exp));
				}
			}

			orderedGrids.Sort((a, b) => a.Item1.CompareTo(b.Item1));
			List<Grid> visibleGrids = new List<Grid>();
			foreach (Tuple<int, Grid> grd in orderedGrids){
				visibleGrids.Add(grd.Item2);
			}
			return visibleGrids.ToArray();


		}

		private UIElement[] _getVisibleElements()
		{
			// Collects every Grid or Expander child sorted by column, giving the left-to-right
			// order of the shown plots.
			List<Tuple<int, UIElement>> orderedunits = new List<Tuple<int, UIElement>>();
			foreach (UIElement item in Children)
			{
				Grid exp = item as Grid;
				if (exp != null)
				{
					orderedunits.Add(new Tuple<int, UIElement>(Grid.GetColumn(item), exp));
				}
				Expander expd = item as Expander;
				if (expd != null)
				{
					orderedunits.Add(new Tuple<int, UIElement>(Grid.GetColumn(item), expd));
				}
			}

			orderedunits.Sort((a, b) => a.Item1.CompareTo(b.Item1));
			List<UIElement> visibleUnits = new List<UIElement>();
			foreach (Tuple<int, UIElement> u in orderedunits)
			{
				visibleUnits.Add(u.Item2);
			}
			return visibleUnits.ToArray();


		}



		/// <summary>
		/// Removes the column and shifts all columns and containing elements to the right 
		/// to the left
		/// </summary>
		/// <param name="column"></param>
		public void RemoveColumn(int column)
		{
			// Children are collected first and removed afterwards, because the collection cannot
			// be changed while it is being enumerated.
			List<UIElement> toremove = new List<UIElement>();
			foreach (UIElement element in Children)
			{
				if (Grid.GetColumn(element) == column)
				{
					toremove.Add(element);
				}
			}
			foreach (UIElement element in toremove)
			{
				Children.Remove(element);
			}

			for (int i = column + 1; i < ColumnDefinitions.Count; i++)
			{
				foreach (UIElement child in GridExtensions.GetChildren(this, -1, i))
				{
					Grid.SetColumn(child, i - 1);

					Expander expander = child as Expander;
					if (expander != null)
					{
						if (!expander.IsExpanded)
						{
							expander.IsExpanded = true;

							expander.IsExpanded = false;

						}
					}

				}
			}
			// Drops the last definition rather than the one at column, so widths stay with their
			// indices while elements move left; e.g. removing column 1 of three leaves definitions
			// 0 and 1 with their old widths and moves the element from column 2 into column 1.
			ColumnDefinitions.RemoveAt(ColumnDefinitions.Count - 1);
		}

		/// <summary>
		/// Handles the mouse down event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);


		}

		/// <summary>
		/// Cast the specified object to T
		/// </summary>
		public static T Cast<T>(Object o)
		{
			// A plain cast: it throws InvalidCastException on a mismatched type, and null passes
			// through for reference types.
			return (T)o;
		}



		/// <summary>
		/// Handles the mouse up event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{


			base.OnMouseLeftButtonUp(e);
		}

		/// <summary>
		/// Handles the mouse move event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e)
		{

			base.OnMouseMove(e);
		}





		private UIElement GetChildren(UIElement element)
		{
			if (element == null)
			{
				return null;
			}
			// Walks up the visual tree from element and returns the first Expander found (the
			// element itself if it is one), or null if there is none.
			while (element != null && element as Expander == null)
			{
				element = VisualTreeHelper.GetParent(element) as UIElement;
			}
			return element;
		}


		/// <summary>
		/// Reads the ui column order from a file and sets the element column attribute accroding to
		/// the number specified in the file
		/// </summary>
		/// <param name="path"></param>
		public void LoadSizeAndOrderFromFile(String path)
		{

			// Exceptions from reading the file or deserializing it reach the caller.
			String xmlString = File.ReadAllText(path);
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			XmlSerializer serializer = new XmlSerializer(typeof(UIElementOrderWidth[]));

			UIElementOrderWidth[] tempUIElementOrderWidth = (UIElementOrderWidth[]) serializer.Deserialize(new MemoryStream(encoding.GetBytes(xmlString)));
			
			// Because of this sort, when headers repeat, FindIndex below picks the entry with the
			// lowest column.
			Array.Sort<UIElementOrderWidth>(tempUIElementOrderWidth, (x, y) => x.columnRow.CompareTo(y.columnRow));
			if (tempUIElementOrderWidth.Length == 0) {
				return;
			}
			// The saved layout is applied only when its highest column plus one equals the current
			// column count; e.g. entries in columns 0, 2 and 4 require exactly five definitions,
			// and otherwise nothing changes.
			int maxColumnNumberInLoadFile = tempUIElementOrderWidth.Max(x => x.columnRow) + 1;
			if (maxColumnNumberInLoadFile != ColumnDefinitions.Count) {
				//cant deal with it at the moment
				return;
			}
			UIElementCollection childrenUIElements = this.Children;
			// Three passes over the expanders, each matching entries by Header.ToString(): first
			// columns, then expanded state, then widths. Widths come last because they are set
			// only for expanders the second pass left expanded. Entries with a negative column,
			// and expanders with no entry, are left unchanged.
			foreach (UIElement item in childrenUIElements) {
				Expander expander = item as Expander;
				if (expander != null) {
					int found = Array.FindIndex(tempUIElementOrderWidth, x => x.headerString == expander.Header.ToString());
					UIElementOrderWidth tempUIElementWidthOrder = found >= 0 ? tempUIElementOrderWidth[found] : default(UIElementOrderWidth);
					if (found >= 0 && tempUIElementWidthOrder.columnRow >= 0)
					{
						Grid.SetColumn(expander, tempUIElementWidthOrder.columnRow);
					}
				}
			}

			foreach (UIElement item in childrenUIElements)
			{
				Expander expander = item as Expander;
				if (expander != null)
				{
					int found = Array.FindIndex(tempUIElementOrderWidth, x => x.headerString == expander.Header.ToString());
					UIElementOrderWidth tempUIElementWidthOrder = found >= 0 ? tempUIElementOrderWidth[found] : default(UIElementOrderWidth);
					if (found >= 0 && tempUIElementWidthOrder.columnRow >= 0)
					{
						expander.IsExpanded = !tempUIElementWidthOrder.collapsed;
					}
				}
			}

			foreach (UIElement item in childrenUIElements)
			{
				Expander expander = item as Expander;
				if (expander != null)
				{
					int found = Array.FindIndex(tempUIElementOrderWidth, x => x.headerString == expander.Header.ToString());
					UIElementOrderWidth tempUIElementWidthOrder = found >= 0 ? tempUIElementOrderWidth[found] : default(UIElementOrderWidth);
					if (found >= 0 && tempUIElementWidthOrder.columnRow >= 0)
					{
						if (expander.IsExpanded)
						{
							// The saved pixel width becomes a star weight, so widths are restored
							// as proportions of the available space.
							this.ColumnDefinitions[tempUIElementWidthOrder.columnRow].Width = new GridLength(tempUIElementWidthOrder.width, GridUnitType.Star);
						}

					}
				}
			}
		}

		/// <summary>
		/// Saves the column order and the column width to a file, so that the size does not get lost
		/// when closing/opening the build again
		/// </summary>
		public void SaveSizeAndOrderToFile(String file)
		{
			// Only Expander children are recorded; Grid plots and splitters are not saved.
			List<UIElementOrderWidth> uIElementOrderWidths = new List<UIElementOrderWidth>();
			UIElementCollection childrenUIElements = this.Children;
			foreach(UIElement item in childrenUIElements){
				Expander expander = item as Expander;
				if (expander != null) {
					UIElementOrderWidth uee = new UIElementOrderWidth();
					uee.headerString = expander.Header.ToString();
					uee.columnRow = Grid.GetColumn(item);
					uee.width = expander.ActualWidth;
					uee.collapsed = !expander.IsExpanded;
					
					uIElementOrderWidths.Add(uee);
				}
			}
			// If any expander has not been measured yet or has zero width, nothing is written, so
			// an existing file keeps its earlier layout.
			int zeroWidthCount = uIElementOrderWidths.Count(x => x.width <= 0);
			if (zeroWidthCount > 0)
			{
				return;
			}
			XmlSerializer serializer = new XmlSerializer(typeof(UIElementOrderWidth[]));
			MemoryStream stream = new MemoryStream();

			XmlTextWriter xmlWriter = new XmlTextWriter(stream, Encoding.UTF8);

			serializer.Serialize(xmlWriter, uIElementOrderWidths.ToArray());

			stream = (MemoryStream) xmlWriter.BaseStream;

			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			// GetBuffer returns the whole internal buffer, so only the first Length bytes are
			// decoded.
			String xmlString = encoding.GetString(stream.GetBuffer(), 0, (int)stream.Length);
			File.WriteAllText(file, xmlString);
		}

		
	}
}
