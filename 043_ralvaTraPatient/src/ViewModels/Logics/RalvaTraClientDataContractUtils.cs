using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.ViewModels.Logics
{
    /// <summary>
    /// Ids a client application passes as the requested access when it asks the patient client
    /// for access to an exam (PatientStateManager.RequestAccessInfo).
    /// </summary>
    public static class RalvaTraClientDataContractUtils
    {
        public static class ExamApplicationTypeIds
        {
            /// <summary>
            /// The reader remote-controlling a recording.
            /// </summary>
            public const uint ReaderRemoteControlId = (uint)AccessLevel.RemoteHardwareControl;
        }
    }
}
