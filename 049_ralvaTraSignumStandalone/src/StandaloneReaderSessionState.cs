/*
 * A reader session state whose access info and access code are set directly when it is
 * constructed, from values the reader supplies, instead of being requested from a patient service.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Reader;
using System;

namespace ralvaTra.Signum.Standalone
{
    public class StandaloneReaderSessionState : ReaderSessionState
    {
        public StandaloneReaderSessionState(ServiceAccessInfo access, PatientServiceInfoProvider provider, Guid accessCode) : base(provider)
        {
            _SetAccessInfo(access);
            SetAccessCode(accessCode);
        }
    }
}
