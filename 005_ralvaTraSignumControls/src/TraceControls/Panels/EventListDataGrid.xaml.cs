/*
 * Wraps the event list DataGrid and republishes its selection as an object array through the
 * SelectedItemsBindable dependency property. CopyToClipboard selects the whole grid, copies it and
 * restores the selection mode, flagging the view model's IsCopying while it runs. During that
 * copy, the row-content handler rewrites the second column with a timestamp converted through the
 * view model's State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using log4net;
using Toolbox.Utils.Interfaces;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Interaction logic for EventList.xaml
    /// </summary>
    public partial class EventListDataGrid : UserControl
    {
        private static log4net.ILog _logger = LogManager.GetLogger(typeof(EventListDataGrid));

#region  Dependency properties
        /// <summary>
        /// Receives a new array on every selection change, so bindings see a changed reference; it
        /// is empty when the removed item has left the list.
        /// </summary>
        public object[] SelectedItemsBindable
        {
            get { return (object[])GetValue(SelectedItemsBindableProperty); }
            set { SetValue(SelectedItemsBindableProperty, value); }
        }
        public static readonly DependencyProperty SelectedItemsBindableProperty =
            DependencyProperty.Register("SelectedItemsBindable", typeof(object[]), typeof(EventListDataGrid));

 #endregion 

        public EventListDataGrid()
        {
            InitializeComponent();            
        }
        private void _SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the first removed item is no longer in Items, it was taken out of the list
            // rather than just deselected, so the published selection is cleared instead of
            // copied.
            if (e.RemovedItems != null && e.RemovedItems.Count > 0 && PART_EventList.Items.IndexOf(e.RemovedItems[0]) < 0)
            {
                SelectedItemsBindable = new object[0];
                return;
            }

            var ieegcEventList = new List<object>();

            foreach (var ieegcEvent in PART_EventList.SelectedItems)
            {
                ieegcEventList.Add(ieegcEvent);
            }

            SelectedItemsBindable = ieegcEventList.ToArray();
        }
        #region member methods
        public void CopyToClipboard()
        {
            try
            {
                ((EventListViewModel)DataContext).IsCopying = true;

                // Saved so the original selection mode is restored after the temporary select-all.
                var m = PART_EventList.SelectionMode;
                // Extended mode lets SelectAllCells select every cell, so the copy covers the
                // whole grid.
                PART_EventList.SelectionMode = DataGridSelectionMode.Extended;
                PART_EventList.SelectAllCells();

                bool copied = false;
                try
                {
                    // Copy raises CopyingRowClipboardContent for each row, where
                    // _EventListCopyingRowClipboardContent adjusts the time column.
                    ApplicationCommands.Copy.Execute(null, PART_EventList);
                    copied = true;
                }
                catch { /* Ignore Exceptions */ }

                // Runs even when the copy failed, so the grid never stays fully selected.
                PART_EventList.UnselectAllCells();
                PART_EventList.SelectionMode = m;

                if (!copied)
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Localization.Strings.MessageBoxErrorCaptionString, Localization.Strings.ErrorCopyingToClipboardString, null);
            }
            finally
            {
                ((EventListViewModel)DataContext).IsCopying = false;
            }
        }

        private void _EventListCopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            // This is for preventing null exception when LoadEvents is running before the ItemsSource binding is established 
            // And a copy from Ctrl + C is called already
            if (e.IsColumnHeadersRow) 
                return;

            try
            {
                EventMarker marker = e.Item as EventMarker;
                // Assumes an EventMarker item and a State that implements IEEGToPCTimeConverter;
                // otherwise the exception is logged and the row keeps its default cell text.
                DateTime pcTime = ((DataContext as SignumViewModelBase).State as IEEGToPCTimeConverter).FENVEZAToPCTime(marker.StartTime);
                // Index 1 must be the second column; the format gives two fractional digits, i.e.
                // hundredths of a second.
                e.ClipboardRowContent[1] = new DataGridClipboardCellContent
                                               (e.Item, (sender as DataGrid).Columns[1], pcTime.ToString("yyyy/MM/dd HH:mm:ss.ff"));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception was thrown while trying to copy EventList to clipboard.", ex);
            }
        }

        #endregion member methods

    }
}
