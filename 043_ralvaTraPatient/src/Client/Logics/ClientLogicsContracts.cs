/*
 * Declares a three-value message-kind enum, an interface exposing a TaskManager, and an interface
 * with a single Ping method.
 */
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Client.Logics
{
    public enum ClientLogicsMessageType
    { 
        Warning,
        Error,
        Info,
    }
    public interface IClientLogics
    {
        TaskManager TaskManager { get; }

    }

    public interface ILightPatientState
    {
        void Ping();
    }
}
