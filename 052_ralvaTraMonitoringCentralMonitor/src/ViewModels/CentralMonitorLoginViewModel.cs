/*
 * Central-monitor login view model that adds nothing to LoginViewModel and only forwards its
 * constructor arguments.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels
{
	public class CentralMonitorLoginViewModel : LoginViewModel
	{
		public CentralMonitorLoginViewModel(PatientStateManager state, IPatientData data) : base(state, data)
		{
		}
	}
}
