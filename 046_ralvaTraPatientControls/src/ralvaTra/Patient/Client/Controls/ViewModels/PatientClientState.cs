/*
 * States the patient client moves through, from start-up to shutdown.
 */
namespace ralvaTra.Patient.Client.Controls.ViewModels
{
    public enum PatientClientState
    {
        StartingUp,
        Disconnected,
        Connected,
        TaskRunning,
        ShuttingDown
    }
}
