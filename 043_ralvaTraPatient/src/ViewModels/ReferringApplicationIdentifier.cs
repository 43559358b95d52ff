using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The access an application opening an exam asks for (PatientStateManager.RequestAccessInfo).
    /// </summary>
    public enum ReferringApplicationIdentifier : uint
    {
        Review = (uint)AccessLevel.Review,
    }
}
