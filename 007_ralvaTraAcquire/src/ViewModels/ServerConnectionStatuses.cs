/*
 * Server connection states with explicit values 0, 1 and 2.
 */
namespace ralvaTra.Acquire.ViewModels
{
    public enum ServerConnectionStatuses
    {
        NotConnected = 0,
        LocalButShouldBeRemote = 1,
        ProperlyConnected = 2,
    }
}
