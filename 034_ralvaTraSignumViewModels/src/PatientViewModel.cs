using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The patient of the exam shown in the reader's exam info (ExamInfoViewModel); the patient
    /// counterpart of 043's ExamViewModel.
    /// </summary>
    public class PatientViewModel : PatientViewModelBase
    {
        public PatientViewModel(IPatientData source, PatientStateManager state) : base(source, state)
        {
        }
    }
}
