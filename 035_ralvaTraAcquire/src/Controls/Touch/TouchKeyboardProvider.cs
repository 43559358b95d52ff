/*
 * Opens and closes the Windows on-screen touch keyboard, and does nothing on machines without
 * touch input. The constructor checks for a touch device once and, only then, builds the path to
 * the keyboard executable under the common program files folder; both results go into readonly
 * fields that the show and hide methods read. Showing starts that executable as a process, while
 * hiding finds the keyboard's window by class name and sends it a message. Errors are logged and
 * not rethrown.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;

using log4net;


namespace ralvaTra.Acquire.Controls.Touch
{
  public class TouchKeyboardProvider : ITouchKeyboardProvider
  {
    private static readonly ILog _logger = LogManager.GetLogger (typeof (TouchKeyboardProvider));


    // Find a Window
    [DllImport ("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow (string sClassName, string sAppName);


    // Chiude la finestra trovata
    [DllImport ("user32.dll", SetLastError = true)]
    private static extern IntPtr SendMessage (IntPtr hWnd, UInt32 uMsg, IntPtr wParam, IntPtr lParam);


    /// <summary>
    /// This provide the implementation of a on-screen keyboard for Acquire.
    /// </summary>
    public TouchKeyboardProvider ()
    {
      try
      {
        _hasTouchScreen = HasTouchInput ();

        // Without touch the path stays null, and ShowTouchKeyboard returns before it would use it.
        if ( _hasTouchScreen )
        {
          string sysPath = Environment.GetEnvironmentVariable ("CommonProgramW6432");
          _virtualKeyboardPath = Path.Combine (sysPath, @"Microsoft Shared\ink\TabTip.exe");
        }
      }
      catch ( Exception e )
      {
        _logger.Error (e);
      }
    }


    public void ShowTouchKeyboard ()
    {
      if ( !_hasTouchScreen ) return;

      try
      {
        Process.Start (_virtualKeyboardPath);
      }
      catch ( Exception e )
      {
        _logger.Error (e);
      }
    }


    public void HideTouchKeyboard ()
    {
      try
      {
        if ( !_hasTouchScreen ) return;

        IntPtr zero = new IntPtr (0);
        IntPtr wParam = new IntPtr (0xF060);
        IntPtr touchKeyboardWindow = FindWindow ("IPTip_Main_Window", null);

        // FindWindow gives zero when no keyboard window is open, so nothing is sent then.
        if ( zero != touchKeyboardWindow )
        {
          SendMessage (touchKeyboardWindow, 0x112, wParam, zero);
        }
      }
      catch ( Exception e )
      {
        _logger.Error (e);
      }
    }


    private static bool HasTouchInput ()
    {
      try
      {
        // Any touch-type tablet device counts; a failure while reading devices means no touch
        // screen.
        return Tablet.TabletDevices.Cast<TabletDevice> ().Any (tabletDevice => tabletDevice.Type == TabletDeviceType.Touch);
      }
      catch ( Exception e)
      {
        _logger.Error (e);
        return false;
      }
    }


    private readonly string _virtualKeyboardPath;
    private readonly bool _hasTouchScreen;
  }
}
