/*
 * License client for standalone mode that adds nothing, passing its patient data source on to the
 * base.
 */
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Standalone
{
	public class StandaloneLicenseClient : LicenseClient
	{
		public StandaloneLicenseClient(IPatientData source) : base(source)
		{ }
	}
}
