using System;
using System.Diagnostics;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils.ViewModelServices
{
    /// <summary>
    /// Starts a program without waiting for it and returns its process id.
    /// </summary>
    public class RunProcessService : IRunProcessService
    {
        public int Run(string cmdLine, string arguments)
        {
            return Process.Start(cmdLine, arguments).Id;
        }

        /// <summary>
        /// As Run, and exitAction is called (on a pool thread) when the program ends.
        /// </summary>
        public int RunWithExitAction(string cmdLine, string arguments, EventHandler exitAction)
        {
            var process = new Process { StartInfo = new ProcessStartInfo(cmdLine, arguments), EnableRaisingEvents = true };
            process.Exited += exitAction;
            process.Start();
            return process.Id;
        }
    }
}
