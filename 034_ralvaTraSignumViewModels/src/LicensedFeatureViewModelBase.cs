/*
 * Keeps a licensed feature's allowed flag in step with the Signum state: RefreshIsAllowed asks the
 * state whether _FeatureName is allowed and hands the answer to the subclass's _SetIsAllowed,
 * right away if the patient state is ready or else on its Ready event.
 */
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;


namespace ralvaTra.Signum.ViewModels
{
	public abstract class LicensedFeatureViewModelBase
		: SignumViewModelBase
	{
		protected abstract string _FeatureName { get; }
		protected abstract void _SetIsAllowed(bool isAllowed);

		protected LicensedFeatureViewModelBase(SignumStateManager state, PatientStateManager patientState) : base(state, patientState)
		{
			if (patientState.IsReady)
			{
				RefreshIsAllowed();
			}
			else
			{
				patientState.Ready += _PatientStateReady;  
			}
		}

		void _PatientStateReady()
		{
			RefreshIsAllowed();
		}

		internal void RefreshIsAllowed()
		{
			var isAllowed = State.IsAllowed(_FeatureName);
			_SetIsAllowed(isAllowed);
		}
	}
}
