using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// Shows or hides the Windows taskbar (the shell tray window), e.g. in the patient-room kiosk.
	/// </summary>
	public static class Taskbar
	{
		[DllImport("user32.dll")]
		private static extern IntPtr FindWindow(string className, string windowText);

		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hwnd, int command);

		[DllImport("user32.dll")]
		private static extern bool IsWindowVisible(IntPtr hwnd);

		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;

		public static bool Visible
		{
			get { return IsWindowVisible(FindWindow("Shell_TrayWnd", null)); }
			set { ShowWindow(FindWindow("Shell_TrayWnd", null), value ? SW_SHOW : SW_HIDE); }
		}
	}
}
