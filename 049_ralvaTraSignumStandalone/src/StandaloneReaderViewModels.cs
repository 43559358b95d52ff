/*
 * Supplies the panel view models for a standalone reader window. It overrides the ReaderViewModels
 * factory methods so that the exam info, file menu, both exam toolbars and settings use standalone
 * variants, while everything else comes from the base. The constructor requires a
 * StandaloneReaderStateManager, and StandaloneReaderStateManager._CreateViewModels passes itself.
 * The same state, data and patient state manager are forwarded unchanged to each created view
 * model.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Standalone
{
    public class StandaloneReaderViewModels : ReaderViewModels
    {
        public StandaloneReaderViewModels(StandaloneReaderStateManager state, IPatientData data, PatientStateManagerProxy patientState) : base(state, data, patientState)
        {
        }

        protected override ExamInfoViewModel _CreateExamInfoViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            return new StandaloneExamInfoViewModel(state, data, patientState);
        }

        protected override FileMenuViewModel _CreateFileMenuViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            return new StandaloneFileMenuViewModel(state, data, patientState);
        }
        protected override ExamToolbarViewModel _CreateExamToolbarViewModel(ReaderStateManager state, PatientStateManager proxy)
        {
            // The toolbars receive the patient state manager as their proxy and get no patient
            // data.
            return new StandaloneExamToolbarViewModel(state, proxy);
        }
        protected override ExamToolbarScalableViewModel _CreateExamToolbarScalableViewModel(ReaderStateManager state, PatientStateManager proxy)
        {
            return new StandaloneExamToolbarScaleableViewModel(state, proxy);
        }

        protected override SettingsViewModel _CreateSettingsViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            return new StandaloneSettingsViewModel(state, data, patientState);
        }
    }
}
