using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// Login view model that also hands the password to the recorder after a successful login.
    /// </summary>
    public class AcquireLoginViewModel : LoginViewModel
    {
        public AcquireLoginViewModel(PatientStateManager state, IPatientData data) : base (state, data)
        {
        }

        public RecorderProxy RecorderProxy { get; set; }

        protected override void _Login(IConnection connection, string username, string password, bool bypassMinimumClientVersion = false)
        {
            base._Login(connection, username, password, bypassMinimumClientVersion);
            // Runs only if base._Login did not throw. RecorderProxy must be assigned before login.
            RecorderProxy.SetAccess(password);
        }
    }
}
