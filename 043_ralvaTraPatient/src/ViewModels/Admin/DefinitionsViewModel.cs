/*
 * Groups the five admin definition screens into one view model. Each child is built with the same
 * data source and state object, so they all read the same shared static data. The
 * ExamTypeViewModel property holds an ExamTypeViewModel2 instance, and this class's own
 * _StaticDataRefreshed does nothing.
 */
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Admin
{
	//======================================================================
	public class DefinitionsViewModel : PatientViewModelBase
	{
		//======================================================================
		public ApplicationViewModel ApplicationViewModel { get; private set; }
		public ExamSpaceViewModel ExamSpaceViewModel { get; private set; }
		public ExamTypeViewModel ExamTypeViewModel { get; private set; }
        public WorkflowStatesViewModel WorkflowStatesViewModel { get; private set; }
        public ModalityViewModel ModalityViewModel { get; private set; }
		
		//---------------------------------------------------------------------------
		public DefinitionsViewModel(IPatientData source,
                                    PatientStateManager state)
            : base(source, state, true)
        {
			ApplicationViewModel = new ApplicationViewModel(source, state);
            ExamSpaceViewModel = new ExamSpaceViewModel(source, state);
            ExamTypeViewModel = new ExamTypeViewModel2(source, state);
			WorkflowStatesViewModel = new WorkflowStatesViewModel(source, state);
			ModalityViewModel = new ModalityViewModel(source, state);
		}

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
		}
	}
}
