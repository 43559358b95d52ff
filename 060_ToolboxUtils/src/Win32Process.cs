using System.Diagnostics;
using System.Text;

namespace Toolbox.Utils
{
    /// <summary>
    /// Starts a program from a command line, as Win32 CreateProcess does.
    /// </summary>
    public static class Win32Process
    {
        /// <summary>
        /// The command line is the program followed by its arguments (the program may be quoted);
        /// returns the id of the started process.
        /// </summary>
        public static int StartProcess(StringBuilder commandLine)
        {
            string cmd = commandLine.ToString().Trim();
            string file, args;
            if (cmd.StartsWith("\""))
            {
                int end = cmd.IndexOf('"', 1);
                file = cmd.Substring(1, end - 1);
                args = cmd.Substring(end + 1).Trim();
            }
            else
            {
                int space = cmd.IndexOf(' ');
                file = space < 0 ? cmd : cmd.Substring(0, space);
                args = space < 0 ? string.Empty : cmd.Substring(space + 1).Trim();
            }
            using (Process process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                return process.Id;
            }
        }
    }
}
