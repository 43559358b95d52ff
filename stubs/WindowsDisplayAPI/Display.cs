// Stand-in for WindowsDisplayAPI's Display (the WindowsDisplayAPI NuGet package is not served here):
// one Display per screen that System.Windows.Forms.Screen reports.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WindowsDisplayAPI
{
    public class Display
    {
        /// <summary>The monitor's device string; Screen gives no monitor name, so this is Windows' name for a plain monitor.</summary>
        public string DeviceName { get; private set; }

        /// <summary>The GDI display name, for example \\.\DISPLAY1, as Screen.DeviceName gives it.</summary>
        public string DisplayName { get; private set; }

        public static IEnumerable<Display> GetDisplays()
        {
            return Screen.AllScreens.Select(x => new Display { DeviceName = "Generic PnP Monitor", DisplayName = x.DeviceName }).ToList();
        }
    }
}
