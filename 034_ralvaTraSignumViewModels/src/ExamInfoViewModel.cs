using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Header of an open exam's tab (IExamContainerService.OpenExam takes it as header data
    /// context).
    /// </summary>
    public class ExamInfoViewModel : SignumViewModelBase
    {
        public ExamInfoViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
            : base(state, data, patientState)
        {
        }
    }

    /// <summary>
    /// Exam toolbar of the reader.
    /// </summary>
    public class ExamToolbarViewModel : SignumViewModelBase
    {
        public ExamToolbarViewModel(ReaderStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
        }
    }

    /// <summary>
    /// Exam toolbar of the reader that scales with the window.
    /// </summary>
    public class ExamToolbarScalableViewModel : SignumViewModelBase
    {
        public ExamToolbarScalableViewModel(ReaderStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
        }
    }

    /// <summary>
    /// Measurement tools of the toolbars.
    /// </summary>
    public class MeasurementToolsViewModel : SignumViewModelBase
    {
        public MeasurementToolsViewModel(SignumStateManager state)
            : base(state)
        {
        }
    }
}
