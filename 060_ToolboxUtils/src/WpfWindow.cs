using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;

namespace Toolbox.Utils
{
    /// <summary>
    /// Keeps a window's position, size and state between runs, in one file per window name under
    /// the user's local application data folder of this program. The name defaults to the
    /// window's type name.
    /// </summary>
    public static class WpfWindow
    {
        [DataContract]
        private class Placement
        {
            [DataMember] public double Left;
            [DataMember] public double Top;
            [DataMember] public double Width;
            [DataMember] public double Height;
            [DataMember] public WindowState State;
        }

        public static void Backup(Window window, string name = null)
        {
            var bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            var placement = new Placement { Left = bounds.Left, Top = bounds.Top, Width = bounds.Width, Height = bounds.Height, State = window.WindowState };
            string path = _GetSettingsFile(name ?? window.GetType().Name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Tools.DataContractSerialize(placement));
        }

        /// <summary>
        /// Puts the window back where Backup left it; without a saved file nothing changes. A
        /// minimized window comes back in its normal state.
        /// </summary>
        public static void Restore(Window window, string name = null)
        {
            string path = _GetSettingsFile(name ?? window.GetType().Name);
            if (!File.Exists(path))
                return;
            var placement = Tools.DataContractDeserialize<Placement>(File.ReadAllBytes(path));
            window.Left = placement.Left;
            window.Top = placement.Top;
            window.Width = placement.Width;
            window.Height = placement.Height;
            window.WindowState = placement.State == WindowState.Minimized ? WindowState.Normal : placement.State;
        }

        public static bool IsSettingsFileExists(string name)
        {
            return File.Exists(_GetSettingsFile(name));
        }

        private static string _GetSettingsFile(string name)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), System.Diagnostics.Process.GetCurrentProcess().ProcessName, "Windows");
            return Path.Combine(folder, Tools.MakeValidFileName(name) + ".xml");
        }
    }
}
