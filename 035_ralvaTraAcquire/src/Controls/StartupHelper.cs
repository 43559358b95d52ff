using System;
using System.IO;

using log4net;

namespace ralvaTra.Acquire
{
    /// <summary>
    /// Puts a shortcut to the running Acquire program in the user's Startup folder, so Acquire
    /// starts again at the next logon. Both Acquire programs (042, 051) call it when their main
    /// window has loaded.
    /// </summary>
    public class StartupHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(StartupHelper));

        /// <summary>
        /// Writes (or rewrites, so it follows a moved program) "&lt;program name&gt;.lnk" in the
        /// startup folder, pointing at exePath. A failure is logged, never thrown: start-up goes on.
        /// </summary>
        public void CreateAcquireShortcut(string startupFolder, string exePath)
        {
            try
            {
                // The shortcut is written through Windows Script Host; without it (not Windows)
                // there is nothing to do.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null)
                {
                    _logger.Info("No Windows Script Host: the startup shortcut is not created");
                    return;
                }

                string shortcutPath = Path.Combine(startupFolder, Path.GetFileNameWithoutExtension(exePath) + ".lnk");
                dynamic shell = Activator.CreateInstance(shellType);
                dynamic shortcut = shell.CreateShortcut(shortcutPath);
                shortcut.TargetPath = exePath;
                shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
                shortcut.Save();
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to create the startup shortcut", ex);
            }
        }
    }
}
