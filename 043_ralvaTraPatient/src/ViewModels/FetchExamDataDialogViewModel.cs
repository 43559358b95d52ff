using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The fetch dialog of an import: hands the import to the patient server when it opens; on
    /// close the dialog refreshes the visit (VisitId).
    /// </summary>
    public class FetchExamDataDialogViewModel : PatientViewModelBase
    {
        public FetchExamDataDialogViewModel(IPatientData source, PatientStateManager state, ExamDataImportInfo importInfo, Guid visitId)
            : base(source, state, true)
        {
            VisitId = visitId;
            State.ImportExamData(importInfo);
        }

        public Guid VisitId { get; private set; }
    }
}
