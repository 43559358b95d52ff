/*
 * Labels the running executable "Acquire" when its process name contains that text (case-sensitive
 * match), otherwise "Review".
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Toolbox.SDLWrapper
{
    public class ProcessHelper
    {
        public static string GetCurrentProcessName()
        {
            var procName = "Review";
            var current = Process.GetCurrentProcess().ProcessName;
            if (current.Contains("Acquire"))
                procName = "Acquire";
            return procName;
        }
    }
}
