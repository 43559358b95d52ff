using System;
using System.IO;
using System.Linq;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Free space for the current user on the drive (mount) that holds the monitored path.
    /// </summary>
    public class DiskSpaceProvider : IDiskSpaceProvider
    {
        public DiskSpaceProvider(string pathToMonitor)
        {
            PathToMonitor = pathToMonitor;
        }

        public string PathToMonitor { get; private set; }

        public ulong GetFreeSpace()
        {
            string fullPath = Path.GetFullPath(PathToMonitor);
            // The drive with the longest root that contains the path is the one the path lives on.
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .First();
            return (ulong)drive.AvailableFreeSpace;
        }
    }
}
