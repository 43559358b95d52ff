/*
 * Patient data source for standalone mode: reading DataSource throws
 * NotSupportedInStandaloneException, assignments to it are discarded, the logged-in user is a new
 * User with empty name and login, and Logout does nothing.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Standalone
{
	public class StandaloneDataSource : PatientDataSource, IPatientDataProxy
	{
		public override IPatientData DataSource
		{
			get
			{
				throw new NotSupportedInStandaloneException();
			}
			set
			{
			}
		}

		public override User GetLoggedInUser()
		{
			return new User() { UserName = "", Login = "" };
		}

		public override void Logout()
		{

		}
	}
}
