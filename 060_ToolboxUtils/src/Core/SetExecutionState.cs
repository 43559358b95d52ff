using System.Runtime.InteropServices;

namespace Toolbox.Utils
{
    /// <summary>
    /// Keeps Windows from sleeping or turning the display off while a recording program runs.
    /// </summary>
    public static class SetExecutionState
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static void KeepDisplayAwake()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }
    }
}
