/*
 * Exam info view model for standalone use. Its header text falls back to the exam file path held
 * by the standalone reader state, and its exam and patient child view models are built straight
 * from the patient data and patient state.
 */
using System;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Standalone
{
	public class StandaloneExamInfoViewModel : ExamInfoViewModel
	{
		private StandaloneReaderStateManager _state;

		public override String ExamAndPatientInfoText
		{
			get
			{
				// The path is copied only when the text is null or empty. Later reads return that
				// stored value even if ExamFilePath changes.
				if (String.IsNullOrEmpty(_ExamInfoText))
				{
					_ExamInfoText = this._state.ExamFilePath;
				}

				return _ExamInfoText;
			}
		}

		public StandaloneExamInfoViewModel(ReaderStateManager state, IPatientData patientData, PatientStateManager patientState)
			: base(state, patientData, patientState, false)
		{
			// The state must be a StandaloneReaderStateManager. For any other type this stores
			// null, and reading ExamAndPatientInfoText then throws.
			this._state = state as StandaloneReaderStateManager;
		}

		protected override ExamViewModel _CreateExamViewModel()
		{
			return new ExamViewModel(this._PatientData, this._PatientState);
		}

		protected override PatientViewModel _CreatePatientViewModel()
		{
			return new PatientViewModel(this._PatientData, this._PatientState);
		}

		protected override void _SetChildViewModelsReadOnly()
		{

		}

		protected override void _PopulateExam(Exam currentExam)
		{

		}
	}
}
