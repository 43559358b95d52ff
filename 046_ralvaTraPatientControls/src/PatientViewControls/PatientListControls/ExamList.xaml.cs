/*
 * Supplies an exam grid control that copies the grid's selected rows into the VisitViewModel's
 * SelectedExams each time the selection changes. It also exposes a ReviewSelectedExam event, which
 * a private helper raises.
 */
using ralvaTra.Patient.ViewModels;
using System;
using System.Linq;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class ExamList : UserControl
    {
        public event Action ReviewSelectedExam;

        public ExamList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The grid's selected rows are the exams that Delete and Move act on.
        /// </summary>
        private void _SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any DataContext that is not a VisitViewModel is ignored. The rows are copied into a
            // new array, which stays fixed until the next selection change.
            var visit = DataContext as VisitViewModel;
            if (visit != null)
                visit.SelectedExams = ((DataGrid)sender).SelectedItems.Cast<object>().ToArray();
        }

        private void _ReviewSelectedExam()
        {
            ReviewSelectedExam.Invoke();
        }
    }
}
