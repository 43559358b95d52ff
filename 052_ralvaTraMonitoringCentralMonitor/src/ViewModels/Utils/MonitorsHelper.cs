using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WindowsDisplayAPI;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.Utils
{
	/// <summary>
	/// Each property access enumerates the displays again, so results follow the hardware attached
	/// at the moment of the call.
	/// </summary>
	public static class MonitorsHelper
	{
		/// <summary>
		/// Gets all the screens name.
		/// </summary>
		public static List<string> Names
		{
			get
			{
				var names = new List<string>();
				foreach (var display in Display.GetDisplays())
				{
					var monitorName = GetMonitorName(display);
					names.Add(monitorName);
				}

				return names;
			}
		}

		/// <summary>
		/// Gets all the screens UIDs.
		/// </summary>
		public static List<string> UIDs
		{
			get { return Names.Select(GetUIDName).ToList(); }
		}

		/// <summary>
		/// Two displays that give the same UID make Add throw.
		/// </summary>
		public static Dictionary<string, string> DisplayNames
		{
			get
			{
				var displayNames = new Dictionary<string, string>();
				foreach (var display in Display.GetDisplays())
				{
					var monitorName = GetUIDName(GetMonitorName(display));
					displayNames.Add(monitorName, display.DisplayName);
				}

				return displayNames;
			}
		}

		/// <summary>
		/// Gets the active monitor Name.
		/// </summary>
		public static string ActiveMonitorUID
		{
			// The active window's Title is the UID set by App.CreateWindows. SingleOrDefault
			// throws if more than one window is active, and First throws when there is no active
			// window and no display.
			get
			{
				var activeWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
				if (activeWindow != null)
				{
					return activeWindow.Title;
				}
				return UIDs.First();
			}
		}

		/// <summary>
		/// Get the monitor name from the display.
		/// </summary>
		/// <param name="display"></param>
		/// <returns></returns>
		private static string GetMonitorName(Display display)
		{
			// With DeviceName "DEV" and DisplayName "\\.\DISPLAY1", the result is "DEV -
			// DISPLAY1". With no backslash after index 0, or a trailing one, DeviceName is used
			// alone.
			var deviceName = display.DeviceName;
			// Attach last part of friendly name, if available
			var i = display.DisplayName.LastIndexOf("\\", StringComparison.Ordinal);
			if ((i > 0) && (display.DisplayName.Length > (i + 1)))
			{
				deviceName = $"{deviceName} - {display.DisplayName.Substring(i + 1)}";
			}

			return deviceName;
		}


		/// <summary>
		/// Get Monitor UID from the monitor name.
		/// </summary>
		/// <param name="monitorName"></param>
		/// <returns></returns>
		private static string GetUIDName(string monitorName)
		{
			// Removes spaces only, so "DEV - DISPLAY1" becomes "DEV-DISPLAY1".
			return monitorName.Replace(" ", string.Empty);
		}
	}
}
