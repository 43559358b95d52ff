/*
 * Code-behind for a view that lays out real-time thumbnails in a Grid. It recomputes the layout
 * when the grid resizes or when the DisplayrealtimeViewModel raises CalculateViewSize. The grid's
 * row and column counts come from two static tables. In common-container mode, pinned thumbnails
 * fill the top row and the single unpinned one spans the row below. Otherwise thumbnails fill a
 * 2×2 grid row by row. Placement is written into each thumbnail's Row, Column and ColumnSpan.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;

namespace ralvaTra.Monitoring.TeamMonitor.Controls.Displays
{
    public partial class DisplayRealTime : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(DisplayRealTime));
        /// <summary>
        /// Both tables are indexed as [thumbnail count − 1, common-container flag as 0 or 1]. They
        /// have four rows, so the lookup expects one to four thumbnails. Example: 4 thumbnails in
        /// common mode give rows[3,1] = 2 and columns[3,1] = 3.
        /// </summary>
        private static int[,] _rows = { { 2, 1 }, { 2, 2 }, { 2, 2 }, { 2, 2 } };
        private static int[,] _columns = { { 2, 1 }, { 2, 2 }, { 2, 2 }, { 2, 3 } };
        private DisplayRealtimeViewModel _viewModel;
        private Grid _thumbnailsContainer;

        public DisplayRealTime()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type leaves _viewModel null, and CalculateSize then
            // returns without changing the layout.
            _viewModel = DataContext as DisplayRealtimeViewModel;

            if (_viewModel != null)
            {
                _viewModel.CalculateViewSize += ViewModelOnCalculateViewSize;
            }
        }

        private void ViewModelOnCalculateViewSize(object sender, EventArgs e)
        {
            CalculateSize();
        }

        private void PART_MainGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateSize();
        }

        private void CalculateSize()
        {
            // The work is queued on the application dispatcher, so the grid lookup and layout run
            // after the triggering handler returns, not inside it. Both triggers queue their own
            // pass.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                  {
                                                                      if (_thumbnailsContainer == null)
                                                                      {
                                                                          // The grid is searched for by name under
                                                                          // PART_Thumbnails and cached; until it is found,
                                                                          // each pass repeats the search.
                                                                          _thumbnailsContainer = UITools.FindChild<Grid>(PART_Thumbnails, "PART_ThumbnailsPanelRealTime");
                                                                      }

                                                                      // With no grid, no view model, or no thumbnails, the
                                                                      // pass does nothing.
                                                                      if (_thumbnailsContainer == null || _viewModel == null || !_viewModel.HasThumbnails)
                                                                          return;

                                                                      var useCommonWorklist = _viewModel.IsCommonAcquireContainerUsed;
                                                                      var thumbnailsAmount = _viewModel.Thumbnails.Count;

                                                                      // The boolean flag becomes the column index: false
                                                                      // gives 0 and true gives 1. For example, 3
                                                                      // thumbnails without common mode read rows[2,0] = 2
                                                                      // and columns[2,0] = 2.
                                                                      var rowsAmount = _rows[thumbnailsAmount - 1, Convert.ToInt32(useCommonWorklist)];
                                                                      var columnsAmount = _columns[thumbnailsAmount - 1, Convert.ToInt32(useCommonWorklist)];

                                                                      try
                                                                      {
                                                                          // These loops add star-sized definitions up to the
                                                                          // target count and remove extras from the front. The
                                                                          // row heights are reset below, and every column gets
                                                                          // the same star width, so which definitions are
                                                                          // removed does not matter.
                                                                          while (_thumbnailsContainer.RowDefinitions.Count < rowsAmount)
                                                                          {
                                                                              _thumbnailsContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });
                                                                          }

                                                                          while (_thumbnailsContainer.RowDefinitions.Count > rowsAmount)
                                                                          {
                                                                              _thumbnailsContainer.RowDefinitions.RemoveAt(0);
                                                                          }

                                                                          while (_thumbnailsContainer.ColumnDefinitions.Count < columnsAmount)
                                                                          {
                                                                              _thumbnailsContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });
                                                                          }

                                                                          while (_thumbnailsContainer.ColumnDefinitions.Count > columnsAmount)
                                                                          {
                                                                              _thumbnailsContainer.ColumnDefinitions.RemoveAt(0);
                                                                          }

                                                                          // In common mode the first row takes 25 star and the
                                                                          // second 75 star, so the top row gets a quarter of
                                                                          // the height. Pinned thumbnails go into row 0 in
                                                                          // collection order, one column each.
                                                                          if (useCommonWorklist)
                                                                          {
                                                                              _thumbnailsContainer.RowDefinitions[0].Height = new GridLength(25, GridUnitType.Star);
                                                                              if (rowsAmount > 1)
                                                                              {
                                                                                  _thumbnailsContainer.RowDefinitions[1].Height = new GridLength(75, GridUnitType.Star);
                                                                              }

                                                                              var i = 0;

                                                                              foreach (var thumbnail in _viewModel.Thumbnails.Where(x => !x.IsUnpinned))
                                                                              {
                                                                                  thumbnail.Row = 0;
                                                                                  thumbnail.Column = i;
                                                                                  thumbnail.ColumnSpan = 1;

                                                                                  i++;
                                                                              }

                                                                              // Single throws unless exactly one thumbnail is
                                                                              // unpinned. The try block catches that, logs it, and
                                                                              // stops this pass. The unpinned thumbnail spans
                                                                              // every column of the second row.
                                                                              var unpinned = _viewModel.Thumbnails.Single(x => x.IsUnpinned);
                                                                              unpinned.Row = 1;
                                                                              unpinned.Column = 0;
                                                                              unpinned.ColumnSpan = columnsAmount;
                                                                          }
                                                                          else
                                                                          {
                                                                              _thumbnailsContainer.RowDefinitions[0].Height = new GridLength(50, GridUnitType.Star);
                                                                              if (rowsAmount > 1)
                                                                              {
                                                                                  _thumbnailsContainer.RowDefinitions[1].Height = new GridLength(50, GridUnitType.Star);
                                                                              }

                                                                              var thumbnails = _viewModel.Thumbnails.GetEnumerator();

                                                                              // Up to four thumbnails fill the fixed 2×2 cells in
                                                                              // row-major order: (0,0), (0,1), (1,0), (1,1). Any
                                                                              // beyond four keep their old placement. Rows split
                                                                              // 50/50.
                                                                              for (var rows = 0; rows < 2; rows++)
                                                                              {
                                                                                  for (var columns = 0; columns < 2; columns++)
                                                                                  {
                                                                                      if (thumbnails.MoveNext())
                                                                                      {
                                                                                          thumbnails.Current.Row = rows;
                                                                                          thumbnails.Current.Column = columns;
                                                                                          thumbnails.Current.ColumnSpan = 1;
                                                                                      }
                                                                                  }
                                                                              }

                                                                              thumbnails.Dispose();
                                                                          }
                                                                      }
                                                                      catch (Exception exc)
                                                                      {
                                                                          _logger.Error(exc);
                                                                      }
                                                                  }), Array.Empty<object>());
        }
    }
}
