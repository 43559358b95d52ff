/*
 * Code-behind for the visit data grid. When the grid asks for a sort update, the direction comes
 * from VisitsViewModel and the chosen column is written back to it. A left click on the control
 * clears the selection. Mouse-wheel scrolling is replaced with direct offset changes. Focus is
 * pushed into clicked row details so that their buttons respond to the first click.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;
using log4net;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class VisitList
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(VisitList));

        public VisitList()
        {
            InitializeComponent();

            // Subscription is skipped if the named grid was not created by InitializeComponent.
            if (PART_VisitList != null)
                PART_VisitList.NeedSortingUpdate += PART_VisitList_NeedSortingUpdate;
        }

        private void PART_VisitList_NeedSortingUpdate(object sender, StringEventArgs e)
        {
            var prop = e.Value;
            // The direction is taken from the view model, for example SortAscending false gives
            // Descending for the column named in e.Value.
            PART_VisitList.SetCurrentSort(prop,
                (DataContext as VisitsViewModel).SortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending);
            (DataContext as VisitsViewModel).SortedColumn = prop;
        }

        private void _ReviewSelectedExam()
        {
            // This does nothing when no WorkflowStateControl is registered in the service
            // container.
            if (ServiceContainer.Current.GetService<WorkflowStateControl>() != null)
                ServiceContainer.Current.GetService<WorkflowStateControl>().ReviewSelectedExam();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The grid selection is cleared before base handling, for any left-button press
            // reaching this control.
            PART_VisitList.UnselectAll();
            base.OnMouseLeftButtonDown(e);
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // A forward wheel notch usually gives Delta 120, so the offset drops by 120 and the
            // view scrolls up.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            // Marking the event handled stops the default wheel scrolling from moving the view a
            // second time.
            e.Handled = true;
        }

        private void SelectRowDetails(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var row = sender as DataGridRow;
                var detailsPresenter = e.Source as DataGridDetailsPresenter;
                // Only clicks whose source is a row's details presenter are handled.
                if (row == null || detailsPresenter == null)
                    return;
                // The row is made focusable and focused, then focus moves to the next element.
                // This way the first click inside the details reaches its buttons.
                row.Focusable = true;
                row.Focus();
                var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                var keyboardFocus = Keyboard.FocusedElement as UIElement;
                keyboardFocus?.MoveFocus(tRequest);
            }
            catch (Exception ex)
            {
                _logger.Error("Problem with patch to make buttons in DataGRidDetailsPresenter responsive on first click ", ex);
            }
        }
    }
}
