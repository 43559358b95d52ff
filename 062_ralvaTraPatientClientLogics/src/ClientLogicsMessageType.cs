/*
 * Lists two message kinds, Warning and Error, with underlying values 0 and 1.
 */
namespace ralvaTra.Patient.Client.Logics
{
    public enum ClientLogicsMessageType
    {
        Warning,
        Error
    }
}
