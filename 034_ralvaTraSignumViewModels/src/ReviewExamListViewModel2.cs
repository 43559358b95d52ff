using System.Linq;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The reader's exam list; it can be narrowed to the exams that have an offline copy on this
    /// computer.
    /// </summary>
    public class ReviewExamListViewModel2 : ReviewExamListViewModel
    {
        public ReviewExamListViewModel2(IPatientData patientData, PatientStateManagerProxy patientState)
            : base(patientData, patientState)
        {
        }

        public bool ShowOfflineExams { get; set; }

        protected override void _RefreshExamList()
        {
            base._RefreshExamList();
            if (!ShowOfflineExams)
                return;
            foreach (var exam in Exams.Where(e => e.OfflineAvailability == OfflineAvailability.NotAvailable).ToList())
                Exams.Remove(exam);
        }
    }
}
