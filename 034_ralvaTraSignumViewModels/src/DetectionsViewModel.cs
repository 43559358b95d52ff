using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The file menu's detections entry; no caller reads members of it yet.
    /// </summary>
    public class DetectionsViewModel : SignumViewModelBase
    {
        public DetectionsViewModel(SignumStateManager state, PatientStateManager patientState) : base(state, patientState)
        {
        }
    }
}
