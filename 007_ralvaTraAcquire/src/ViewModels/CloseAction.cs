/*
 * Choices when closing during recording: cancel, continue, stop, or unknown.
 */
namespace ralvaTra.Acquire.ViewModels
{
    public enum CloseAction
    {
        Cancel,
        ContinueRecording, 
        StopRecording,
        Unknown
    }
}
