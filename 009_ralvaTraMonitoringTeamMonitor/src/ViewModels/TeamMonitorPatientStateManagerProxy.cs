using System.ServiceModel;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
	/// <summary>
	/// Patient state of the Team Monitor. WCF callbacks may run concurrently and off the UI thread.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class TeamMonitorPatientStateManagerProxy : PatientStateManager
	{
		public TeamMonitorPatientStateManagerProxy(IPatientData source) : base(source)
		{
		}
	}
}
