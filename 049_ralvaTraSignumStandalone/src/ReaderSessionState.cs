using ralvaTra.Signum.Server;

namespace ralvaTra.Signum.Server.Reader
{
    /// <summary>
    /// Session state of a reader (StandaloneReaderSessionState builds on it); the provider
    /// supplies the patient service info.
    /// </summary>
    public class ReaderSessionState : SessionStateBase
    {
        protected ReaderSessionState(PatientServiceInfoProvider provider) : base(provider)
        {
        }
    }
}
