/*
 * Runs a command line with arguments and returns an int; the second form also takes a handler for
 * process exit.
 */
namespace Toolbox.Utils.Interfaces
{
    public interface IRunProcessService
    {
        int Run(string cmdLine, string arguments);
        int RunWithExitAction(string cmdLine, string arguments, System.EventHandler exitAction);
    }
}
