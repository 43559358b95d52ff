/*
 * Checks that typing a last name into a new EditPatientViewModel raises PatientChanged. It also
 * checks that the search command passes the edited Patient as the filter to
 * IPatientData.GetPatients and shows the returned array unchanged in Patients.
 */
using ralvaTra.Patient.Data;
using Xunit;

namespace ralvaTra.Patient.ViewModels.Tests
{
    using Patient = ralvaTra.Patient.Data.Patient;

    /// <summary>
    /// Membership in this collection makes the ViewModelsFirst orderer run these tests before every
    /// other collection.
    /// </summary>
    [Collection(ViewModelsFirst.Collection)]
    public class PatientSearchTests
    {
        [Fact]
        public void ALastNameTypedIntoANewFormIsSearchedFor()
        {
            Patient filter = null;
            var found = new[] { new Patient { LastName = "Smith" } };
            // Captures the first call argument as the filter so its LastName can be checked after
            // the command runs.
            var data = new Fake<IPatientData>().Answer("GetPatients", a => { filter = (Patient)a[0]; return found; });
            var search = new EditPatientViewModel(data.Instance, AdminViewModelTests.AdminState.Create());
            var changed = false;
            search.PatientChanged += (s, e) => changed = true;

            search.Patient.LastName = "Smith";
            Assert.True(changed);
            search.SearchPatientCommand.Execute(null);

            Assert.Equal("Smith", filter.LastName);
            Assert.Same(found, search.Patients);
        }
    }
}
