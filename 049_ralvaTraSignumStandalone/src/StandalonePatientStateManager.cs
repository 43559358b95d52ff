/*
 * Runs the patient state layer in process. It is ready as soon as it is built, and it connects to
 * a local StandalonePatientClient wired to the same patient data. It reports that the server is
 * never older than any version asked about, and its refresh calls do nothing.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Standalone
{
    public class StandalonePatientStateManager : PatientStateManagerProxy
    {
        public bool IsConnectedToPatientClient
        {
            get
            {
                return _PatientClient != null;
            }
        }

        public StandalonePatientStateManager(IPatientData source) : base(source)
        {
            IsReady = true;
        }
        public override bool IsServerVersionLessThan(int major, int minor = 0, int build = 0)
        {
            return false;
        }
        /// <summary>
        /// The timeout is ignored because the client is created locally. The client's DataSource is
        /// set before the "PatientData" change is raised, so listeners find the client already
        /// wired when they react.
        /// </summary>
        protected override bool _ConnectToPatientClient(int? timeoutSecs = null)
        {
            _PatientClient = new StandalonePatientClient();
            (_PatientClient as IPatientDataProxy).DataSource = _PatientData;
            LoginPropertyChanged("PatientData");
            return true;
        }
        public override void RefreshStaticData(RefreshHint hint)
        {
        }
        protected override void _RefreshAll()
        {
        }

        protected override LicenseClient _CreateLicenseClient(IPatientData source)
        {
            return new StandaloneLicenseClient(source);
        }
    }
}
