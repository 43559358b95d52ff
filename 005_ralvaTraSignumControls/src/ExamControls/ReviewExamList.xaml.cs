/*
 * A list of exams that keeps the grid's sort in step with a ReviewExamListViewModel and turns a
 * double-click on the selected row into a review. When the grid raises NeedSortingUpdate with a
 * column name, the sort direction is read from the view model, applied to the grid, and the column
 * is written back as SortedColumn. A double-click on a cell of the selected ExamPatientView runs
 * the view model's offline review command when ShowOfflineExams is set and the command accepts the
 * exam. Otherwise it raises ReviewSelectedExam.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Controls;
using ralvaTra.Signum.Data;
using log4net;
using ralvaTra.Signum.Controls.CommonControls;

using System.ComponentModel;

namespace ralvaTra.Signum.Controls.ExamControls
{
    /// <summary>
    /// Interaction logic for ReviewExamList.xaml
    /// </summary>
    public partial class ReviewExamList : UserControl
    {
        /// <summary>
        /// Defaults to false, so by default double-clicks raise ReviewSelectedExam rather than the
        /// offline command.
        /// </summary>
        public static readonly DependencyProperty ShowOfflineExamsProperty =
            DependencyProperty.Register("ShowOfflineExams", typeof(bool), typeof(ReviewExamList), new PropertyMetadata(false));

        #region PROPERTIES

        public bool ShowOfflineExams
        {
            get { return (bool)GetValue(ShowOfflineExamsProperty); }
            set { SetValue(ShowOfflineExamsProperty, value); }
        }

        #endregion

        public ReviewExamList()
        {
            InitializeComponent();
            PART_ExamList.NeedSortingUpdate += new System.EventHandler<StringEventArgs>(PART_ExamList_NeedSortingUpdate);
        }

        private void PART_ExamList_NeedSortingUpdate(object sender, StringEventArgs e)
        {
            string prop = e.Value;
            // SortAscending true gives Ascending and false gives Descending. The view model's
            // direction is applied first, and then the clicked column is recorded.
            PART_ExamList.SetCurrentSort(prop, (((DataContext as ReviewExamListViewModel).SortAscending) ? ListSortDirection.Ascending : ListSortDirection.Descending));
            (DataContext as ReviewExamListViewModel).SortedColumn = prop;
        }

        #region Events

        /// <summary>
        /// Raised for a double-click on the selected row whenever the offline review command is not
        /// used.
        /// </summary>
        public event Action ReviewSelectedExam;

        #endregion

        private void _PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var clickElement = e.MouseDevice.DirectlyOver;
            // Only an element whose logical parent is a DataGridCell counts, so double-clicks on
            // headers or empty grid space are ignored.
            if (clickElement != null && clickElement is FrameworkElement && (clickElement as FrameworkElement).Parent is DataGridCell)
            {
                var dataGrid = (sender as DataGrid);
                if (dataGrid.SelectedItem == null || !(dataGrid.SelectedItem is ExamPatientView))
                    return;

                var cell = (clickElement as FrameworkElement);
                // The clicked cell's data must be the selected item itself, so a double-click
                // landing on a different row does nothing.
                if (cell.DataContext != null && cell.DataContext == (dataGrid.SelectedItem as ExamPatientView))
                {
                    ReviewExamListViewModel viewMod = this.DataContext as ReviewExamListViewModel;
                    ExamPatientView exam = dataGrid.SelectedItem as ExamPatientView;
                    // Falls back to ReviewSelectedExam when offline mode is off, the DataContext
                    // is not a ReviewExamListViewModel, or the command refuses this exam.
                    if (ShowOfflineExams && viewMod != null && viewMod.ReviewOfflineExamCommand.CanExecute(exam))
                    {
                        viewMod.ReviewOfflineExamCommand.Execute(exam);
                    }
                    else
                    {
                        ReviewSelectedExam();
                    }
                }
            }
        }
    }
}
