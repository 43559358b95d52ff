using System;
using Microsoft.Win32;

namespace Toolbox.Utils
{
    /// <summary>
    /// Process-wide system events passed on as plain EventHandlers.
    /// </summary>
    public static class CustomEvents
    {
        /// <summary>
        /// Raised when the system is suspended or resumed or its power source changes.
        /// </summary>
        public static event EventHandler PowerModeChanged;

        static CustomEvents()
        {
            SystemEvents.PowerModeChanged += (sender, e) => PowerModeChanged?.Invoke(sender, e);
        }
    }
}
