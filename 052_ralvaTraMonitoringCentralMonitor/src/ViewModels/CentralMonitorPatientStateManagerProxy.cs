/*
 * Patient state manager that differs from its base only by supplying a
 * CentralMonitorLoginViewModel.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using System.ServiceModel;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels
{
	/// <summary>
	/// WCF callbacks may run concurrently and are not marshalled onto the UI synchronization
	/// context.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class CentralMonitorPatientStateManagerProxy : PatientStateManager
	{
		public CentralMonitorPatientStateManagerProxy(IPatientData source) : base(source)
		{
		}

		protected override LoginViewModel _CreateLoginViewModel()
		{
			return new CentralMonitorLoginViewModel(this, _PatientData);
		}
	}
}
