/*
 * Two outcomes for recording from a file: Cancel (0) or ContinueRecording (1).
 */
namespace ralvaTra.Acquire.ViewModels
{
    public enum RecordFromFileAction
    {
        Cancel,
        ContinueRecording
    }
}
