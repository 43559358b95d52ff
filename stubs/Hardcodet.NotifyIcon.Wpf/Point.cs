// Stand-in for Hardcodet.Wpf.TaskbarNotification.Interop.Point of Hardcodet NotifyIcon for WPF (not served here):
// a screen position in pixels.
namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public struct Point
    {
        public int X;
        public int Y;
    }
}
