using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
	/// <summary>
	/// Win32 calls that embed the Acquire window in a tile or show it as a popup on another screen.
	/// </summary>
	public static class WindowBehavior
	{
		private const int GWL_STYLE = -16;
		private const uint WS_CHILD = 0x40000000;
		private const uint WS_POPUP = 0x80000000;

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("user32.dll")]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

		[DllImport("user32.dll")]
		private static extern uint GetWindowLongPtr(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		private static extern uint SetWindowLongPtr(IntPtr hwnd, int index, uint value);

		/// <summary>
		/// Embedding needs WS_CHILD set and WS_POPUP cleared; SetWindowStylesPopup is the reverse.
		/// </summary>
		public static void SetWindowStylesChild(IntPtr handle)
		{
			var style = GetWindowLongPtr(handle, GWL_STYLE);
			SetWindowLongPtr(handle, GWL_STYLE, (style & ~WS_POPUP) | WS_CHILD);
		}

		public static void SetWindowStylesPopup(IntPtr handle)
		{
			var style = GetWindowLongPtr(handle, GWL_STYLE);
			SetWindowLongPtr(handle, GWL_STYLE, (style | WS_POPUP) & ~WS_CHILD);
		}
	}
}
