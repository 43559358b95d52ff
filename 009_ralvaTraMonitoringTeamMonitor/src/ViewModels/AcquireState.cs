/*
 * Five states: Idle is fixed at zero, and the rest are numbered one through four in declaration
 * order.
 */
namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
    public enum AcquireState
    {
        Idle =0,
        Starting,
        Started,
        Stopping,
        Stopped
    }
}
