/*
 * Code-behind for a schedule grid that builds its DataGrid columns from the IScheduleViewModel in
 * its DataContext. When the DataContext changes it subscribes to the model and builds the header,
 * and later ViewType or SelectedDate changes rebuild it. Day view gets a time column plus one
 * column per remaining header, and week view gets a time column plus seven day columns. In week
 * view, clicking a day header switches the model to day view for that day, and the buttons set
 * ViewType or jump to today. Each layout pass raises PropertyChanged for Columns so bindings can
 * re-read the column array.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Toolbox.Utils.ScheduleControl;

namespace ralvaTra.Patient.CommonUI.ScheduleControls
{
	/// <summary>
	/// Interaction logic for ScheduleControl.xaml
	/// </summary>
	public partial class ScheduleControl : INotifyPropertyChanged
	{
		public ScheduleControl()
		{
			InitializeComponent();
			PART_ScheduleGrid.LayoutUpdated += _ScheduleGridLayoutUpdated;
		}

		public ScheduleViewType ViewType { get; set; }

		IScheduleViewModel _Model
		{
			get
			{
				return DataContext as IScheduleViewModel;
			}
		}

		/// <summary>
		/// Returns early when the DataContext is not an IScheduleViewModel, leaving the current
		/// columns in place.
		/// </summary>
		void _DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_Model == null)
			{
				return;
			}

			_Model.PropertyChanged += _ModelPropertyChanged;
			_CreateHeader();

		}

		void _ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ViewType" || e.PropertyName == "SelectedDate")
			{
				_CreateHeader();
			}
		}

		void _CreateHeader()
		{
			// Columns are cleared first so each rebuild starts empty; a view type other than Day
			// or Week leaves the grid with no columns.
			PART_ScheduleGrid.Columns.Clear();

			var headers = _Model.Headers;

			if (_Model.ViewType == ScheduleViewType.Day)
			{
				var timeColumn = new DataGridTextColumn();
				timeColumn.HeaderStyle = FindResource("ScheduleDataGridColumnHeaderStyle") as Style;
				timeColumn.CellStyle = FindResource("FirstScheduleDataGridCellStyle") as Style;
				timeColumn.Binding = new Binding("TimeOfDay");
				// headers[0] describes the time column, so Headers must hold at least one entry
				// here.
				timeColumn.Header = headers[0].SelectedDay;
				PART_ScheduleGrid.Columns.Add(timeColumn);

				// Starts at 1 because headers[0] went to the time column; e.g. with 4 headers this
				// adds 3 item columns.
				for (int i = 1; i < headers.Length; ++i)
				{
					var gridColumn = new DataGridTemplateColumn();
					gridColumn.HeaderStyle = FindResource("ScheduleDataGridColumnHeaderStyle") as Style;
					gridColumn.CellTemplate = FindResource("ScheduleItemsContainerTemplate") as DataTemplate;
					gridColumn.Header = headers[i].DayViewColumnHeader;
					PART_ScheduleGrid.Columns.Add(gridColumn);
				}
			}
			else if (_Model.ViewType == ScheduleViewType.Week)
			{
				var timeColumn = new DataGridTextColumn();
				timeColumn.HeaderStyle = FindResource("ScheduleDataGridColumnHeaderStyle") as Style;
				timeColumn.CellStyle = FindResource("FirstScheduleDataGridCellStyle") as Style;
				timeColumn.Binding = new Binding("TimeOfDay");
				timeColumn.Header = headers[0].WeekOfYear;
				PART_ScheduleGrid.Columns.Add(timeColumn);

				// Week view reads headers[1] through headers[7], so Headers must hold at least
				// eight entries.
				for (int i = 0; i < 7; ++i)
				{
					var gridColumn = new DataGridTemplateColumn();
					gridColumn.HeaderStyle = FindResource("ScheduleDataGridColumnHeaderStyle") as Style;
					gridColumn.CellTemplate = FindResource("ScheduleItemsContainerTemplate") as DataTemplate;

					var dayLetterBlock = new TextBlock();
					dayLetterBlock.HorizontalAlignment = HorizontalAlignment.Left;

					var dayNumberBlock = new TextBlock();
					dayNumberBlock.HorizontalAlignment = HorizontalAlignment.Center;

					var columnHeader = headers[i + 1];

					dayLetterBlock.Text = columnHeader.WeekDayLetter;
					dayNumberBlock.Text = columnHeader.MonthDayNumber;

					// Both TextBlocks share the grid's single column and overlap, with the letter
					// left-aligned and the number centred.
					var grid = new Grid();
					var columnDef = new ColumnDefinition();
					grid.ColumnDefinitions.Add(columnDef);
					grid.Children.Add(dayLetterBlock);
					grid.Children.Add(dayNumberBlock);

					gridColumn.Header = grid;
					PART_ScheduleGrid.Columns.Add(gridColumn);
				}
			}
		}

		/// <summary>
		/// Runs on every layout pass, not only after _CreateHeader, so listeners to Columns are
		/// notified often.
		/// </summary>
		void _ScheduleGridLayoutUpdated(object sender, EventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("Columns"));
			}
		}

		public DataGridColumn[] Columns
		{
			get
			{
				if (PART_ScheduleGrid == null || PART_ScheduleGrid.Columns == null)
				{
					return null;
				}
				// ToArray returns a snapshot, so callers see later column changes only when they
				// read Columns again.
				return PART_ScheduleGrid.Columns.ToArray();
			}
		}

		private void PART_ScheduleGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}
		}

		/// <summary>
		/// Only week view reacts to clicks here; in day view a header click does nothing.
		/// </summary>
		private void PART_ScheduleGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_Model.ViewType == ScheduleViewType.Day)
			{
				return;
			}


			var dependentObject = (DependencyObject)e.OriginalSource;

			// Walks up the visual tree from the clicked element to the nearest cell or column
			// header, or to null.
			while (dependentObject != null && !(dependentObject is DataGridCell || dependentObject is DataGridColumnHeader))
			{
				dependentObject = VisualTreeHelper.GetParent(dependentObject);
			}

			if (dependentObject == null)
			{
				return;
			}

			// A cell click is found but ignored; only column headers switch the view.
			if (dependentObject is DataGridColumnHeader)
			{
				var header = dependentObject as DataGridColumnHeader;
				// DisplayIndex 0 is the time column, and indexes past the last header are ignored;
				// e.g. clicking DisplayIndex 3 reads Headers[3].ColumnDay.
				if (header.Column == null || header.Column.DisplayIndex == 0)
				{
					return;
				}
				if (header.Column.DisplayIndex > (_Model.Headers.Length - 1))
				{
					return;
				}

				var day = _Model.Headers[header.Column.DisplayIndex].ColumnDay;
				// ViewType is set before SelectedDate, and each change can trigger its own header
				// rebuild through _ModelPropertyChanged.
				_Model.ViewType = ScheduleViewType.Day;
				_Model.SelectedDate = day;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void PART_DayViewButton_Click(object sender, RoutedEventArgs e)
		{
			_Model.ViewType = ScheduleViewType.Day;
		}

		private void PART_WeekViewButton_Click(object sender, RoutedEventArgs e)
		{
			_Model.ViewType = ScheduleViewType.Week;
		}

		private void PART_TodayButton_Click(object sender, RoutedEventArgs e)
		{
			// Sets SelectedDate to today at midnight, then asks the model to update its layout.
			_Model.SelectedDate = DateTime.Now.Date;
			_Model.UpdateLayout();
		}
	}
}
