/*
 * Declares one parameterless Ping operation that implementers must provide.
 */
namespace ralvaTra.Patient.Client.Logics
{
    public interface ILightPatientState 
    {
        void Ping();
    }
}
