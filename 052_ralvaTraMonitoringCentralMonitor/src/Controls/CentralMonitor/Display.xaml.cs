/*
 * Builds the central monitor's square grid of thumbnails for the window that holds this control,
 * and keeps the unpinned area sized to match the view model. When the DataContext becomes a list
 * of display view models, the entry whose MonitorUID equals the parent window's title is chosen.
 * That entry's thumbnails are placed into a grid whose side is the square root of the configured
 * panel count, and the control subscribes to the entry's property changes. A private event relays
 * size changes of the acquire container to the chosen view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Monitoring.CentralMonitor.ViewModels;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor;

namespace ralvaTra.Monitoring.CentralMonitor.Controls.CentralMonitor
{
    public partial class Display
    {
        /// <summary>
        /// Main view model of the matched display entry, kept after the DataContext change that
        /// found it.
        /// </summary>
        private MainViewModel _mainViewModel;

        public Display()
        {
            InitializeComponent();
            // The grid is built only when the DataContext arrives, because that is when the
            // display list can be matched against the owning window.
            DataContextChanged += _OnDataContextChanged;
        }

        private void _OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is List<DisplayViewModel>)
            {
                var displayViewModels = (List<DisplayViewModel>)e.NewValue;
                // The window title serves as the monitor UID; if the control is not yet in a
                // window, nothing is built.
                var parentWindow = Window.GetWindow(this);

                if (parentWindow != null)
                {
                    var monitorUid = parentWindow.Title;
                    var elem = displayViewModels.FirstOrDefault(x => x.MonitorUID == monitorUid);
                    if (elem != null)
                    {
                        _mainViewModel = elem.MainViewModel;
                        var panelsCount = _mainViewModel.OperatorViewModel.SettingsViewModel.LayoutSettingsViewModel.PanelsCount;
                        // The panel count is a cell total, so its square root gives the side: 9
                        // panels become a 3 by 3 grid, and a non-square count such as 8 truncates
                        // to 2.
                        _InitGrid((int)Math.Sqrt(panelsCount), elem);
                        elem.PropertyChanged += _ViewModelOnPropertyChanged;

                        // Hooks the view model's handler to the relay event, so size changes
                        // forwarded by _AcquireContainerSizeChanged reach it.
                        _unpinContainerSizeChanged += elem._OnUnpinContainerSizeChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the two layout rows by HasUnpinned: 9 to 91 stars when something is unpinned,
        /// otherwise all space to the thumbnails and none to the unpinned row.
        /// </summary>
        private void _ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasUnpinned")
            {
                var context = sender as DisplayViewModel;
                if (context != null)
                {
                    if (context.HasUnpinned)
                    {
                        // Dispatcher.Invoke runs the row changes on the UI thread, where WPF
                        // elements must be changed, whatever thread raised the notification.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.PART_RowThumbnail.Height = new GridLength(9, GridUnitType.Star);
                            this.PART_RowUnpinned.Height = new GridLength(91, GridUnitType.Star);
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.PART_RowThumbnail.Height = new GridLength(100, GridUnitType.Star);
                            this.PART_RowUnpinned.Height = new GridLength(0, GridUnitType.Star);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Clears the grid, builds panelsCount columns and rows of equal star size, then adds one
        /// Thumbnail per cell bound to its view model.
        /// </summary>
        private void _InitGrid(int panelsCount, DisplayViewModel view)
        {
            CentralMonitorGrid.Children.Clear();
            CentralMonitorGrid.RowDefinitions.Clear();
            CentralMonitorGrid.ColumnDefinitions.Clear();

            for (var index = 0; index < panelsCount; index++)
            {
                var columnDefinition = new ColumnDefinition();
                // Each column gets 100 / n stars, for example 33.33 for n = 3, so all columns
                // share the width equally.
                double columnWidth = (double)100 / panelsCount;
                columnDefinition.Width = index == panelsCount ? new GridLength(0, GridUnitType.Auto) : new GridLength(columnWidth, GridUnitType.Star);
                CentralMonitorGrid.ColumnDefinitions.Add(columnDefinition);
            }

            for (var index = 0; index < panelsCount; index++)
            {
                var rowDefinition = new RowDefinition();
                double rowHeight = (double)100 / panelsCount;
                rowDefinition.Height = index == panelsCount ? new GridLength(0, GridUnitType.Auto) : new GridLength(rowHeight, GridUnitType.Star);
                CentralMonitorGrid.RowDefinitions.Add(rowDefinition);
            }

            for (long rowIndex = 0; rowIndex < panelsCount; rowIndex++)
            {
                for (long columnIndex = 0; columnIndex < panelsCount; columnIndex++)
                {
                    var thumbnail = new Thumbnail();

                    Grid.SetColumn(thumbnail, (int)columnIndex);
                    Grid.SetRow(thumbnail, (int)rowIndex);

                    CentralMonitorGrid.Children.Add(thumbnail);

                    // ReSharper disable once AccessToModifiedClosure
                    // ReSharper disable once PossibleInvalidOperationException
                    var viewModel = view.Thumbnails.Find(x => x.PositionY == columnIndex + 1 && x.PositionX == rowIndex + 1 && x.MonitorUID == view.MonitorUID);

                    // The lookup just above uses 1-based positions with PositionX as the row and
                    // PositionY as the column, so cell (0, 2) matches PositionX 1, PositionY 3 on
                    // this monitor; the found model gets the unpin acquire container handle and
                    // becomes the thumbnail's DataContext.
                    viewModel.SetUnpinAcquireContainer(PART_AcquireParent.Handle);
                    thumbnail.DataContext = viewModel;

                    if (viewModel.State == ThumbnailViewModel.AcquireState.Assigned)
                    {
                        // Only thumbnails already in the Assigned state are started; the returned
                        // task is not awaited, so building the grid does not wait for acquisition.
                        viewModel.StartAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Relay from the acquire container's size changes to the subscribed display view model;
        /// raising it with no subscriber does nothing.
        /// </summary>
        private event EventHandler<SizeChangedEventArgs> _unpinContainerSizeChanged;

        private void _AcquireContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _unpinContainerSizeChanged?.Invoke(sender, e);
        }
    }
}
