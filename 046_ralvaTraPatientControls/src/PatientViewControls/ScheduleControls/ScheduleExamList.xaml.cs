/*
 * Exam list grid that starts a drag of the selected schedule item. When the left button moves over
 * a grid cell and SelectedValue is an IScheduleItem, it wraps the item with the view model's
 * UnScheduledItems in a DragDropScheduleItem and starts a move drag. Selection changes scroll the
 * new item into view.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls.ScheduleControls {
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Media;
    using ralvaTra.Patient.CommonUI.ScheduleControls;
    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;
    using Toolbox.Utils.ScheduleControl;

    public partial class ScheduleExamList: UserControl {
        /// <summary>
        /// True for the length of the DoDragDrop call, so mouse moves during the drag don't start a
        /// second one.
        /// </summary>
        private Boolean _isDragging;

        public ScheduleExamList () {
            InitializeComponent();
            _isDragging = false;
        }

        private IScheduleViewModel _Model {
            get { return DataContext as IScheduleViewModel; }
        }

        private void DataGrid_PreviewMouseMove (Object sender, MouseEventArgs e) {
            if (e.LeftButton != MouseButtonState.Pressed || _isDragging){
                return;
            }

            var dataGrid = sender as DataGrid;
            if (dataGrid == null){
                return;
            }

            // Verify that the mouse down originated from a child cell of the grid
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            // Walks up the visual tree from the element under the mouse. Reaching null means the
            // move was outside any cell, such as over a header.
            while ((dep != null) && !(dep is DataGridCell)){
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep is DataGridCell == false){
                return;
            }

            // Verify we actually have an IScheduleItem in that dataGrid
            var exam = dataGrid.SelectedValue as IScheduleItem;
            if (exam == null){
                return;
            }

            // create our drag object
            _isDragging = true;
            var container = new DragDropScheduleItem(_Model.UnScheduledItems, exam);
            DataObject data = new DataObject("DragDropScheduleItem", container);
            // DoDragDrop blocks until the drop completes or is cancelled, and then the flag is
            // cleared.
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
            _isDragging = false;
        }

        private void DataGrid_SelectionChanged (Object sender, SelectionChangedEventArgs e) {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null){
                if (dataGrid.SelectedItem != null){
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
            }
        }
    }
}
