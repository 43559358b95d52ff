/*
 * Declares entry points of the native WinLockDll.dll that show or hide parts of the desktop
 * (desktop, Start button, taskbar, clock) and enable or disable key handling, Alt+Tab, task
 * switching, Task Manager and Ctrl+Alt+Del. Each takes an Int32 that selects the state and returns
 * an Int32, whose meanings are set by the native library.
 */
using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Acquire.ViewModels
{
    public class WinLock
    {
        [DllImport("WinLockDll.dll")]
        public static extern Int32 Desktop_Show_Hide(Int32 showHide);

        [DllImport("WinLockDll.dll")]
        public static extern Int32 StartButton_Show_Hide(Int32 showHide);
        
        [DllImport("WinLockDll.dll")]
        public static extern Int32 Taskbar_Show_Hide(Int32 showHide);

        [DllImport("WinLockDll.dll")]
        public static extern Int32 Clock_Show_Hide(Int32 showHide);

        [DllImport("WinLockDll.dll")]
        public static extern Int32 Keys_Enable_Disable(Int32 showHide);

        [DllImport("WinLockDll.dll")]
        public static extern Int32 AltTab1_Enable_Disable(Int32 showHide);

        /// <summary>
        /// Unlike the first Alt+Tab entry point, this one also takes a window handle.
        /// </summary>
        [DllImport("WinLockDll.dll")]
        public static extern Int32 AltTab2_Enable_Disable(IntPtr hwnd, Int32 showHide);

        [DllImport("WinLockDll.dll")]
        public static extern Int32 TaskSwitching_Enable_Disable(Int32 showHide);

        [DllImport("WinLockDll.dll")]
        public static extern Int32 TaskManager_Enable_Disable(Int32 showHide);

        [DllImport("WinLockDll.dll")]
        public static extern Int32 CtrlAltDel_Enable_Disable(Int32 showHide);
    }
}
