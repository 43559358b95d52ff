/*
 * Hyperventilation states in order: not running, running, post-hyperventilation, stopped (0–3).
 */
namespace ralvaTra.Acquire.ViewModels
{
    public enum HyperventilationState
    {
        NotRunning, 
        Running,
        PostHyperventilation,
        Stopped
    }
}
