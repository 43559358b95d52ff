// Stand-in for TaskbarIcon of Hardcodet NotifyIcon for WPF (package Hardcodet.NotifyIcon.Wpf, not served here).
// No shell tray icon: the tool tip text is only held; a custom balloon or the tray popup is shown in a
// plain Popup at the bottom right of the screen. Only what the callers use.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly Popup _balloonPopup = new Popup { Placement = PlacementMode.AbsolutePoint, AllowsTransparency = true };
        private readonly Popup _trayPopup = new Popup { Placement = PlacementMode.AbsolutePoint, StaysOpen = false };
        private readonly DispatcherTimer _balloonCloseTimer = new DispatcherTimer();

        public TaskbarIcon()
        {
            _balloonCloseTimer.Tick += (s, e) => CloseBalloon();
        }

        public static readonly RoutedEvent BalloonClosingEvent =
            EventManager.RegisterRoutedEvent("BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement)?.AddHandler(BalloonClosingEvent, handler);
        }

        public static void RemoveBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(BalloonClosingEvent, handler);
        }

        public static readonly DependencyProperty ParentTaskbarIconProperty =
            DependencyProperty.RegisterAttached("ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return (TaskbarIcon)element.GetValue(ParentTaskbarIconProperty);
        }

        public static void SetParentTaskbarIcon(DependencyObject element, TaskbarIcon value)
        {
            element.SetValue(ParentTaskbarIconProperty, value);
        }

        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon));

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public static readonly DependencyProperty TrayPopupProperty =
            DependencyProperty.Register("TrayPopup", typeof(UIElement), typeof(TaskbarIcon));

        public UIElement TrayPopup
        {
            get { return (UIElement)GetValue(TrayPopupProperty); }
            set { SetValue(TrayPopupProperty, value); }
        }

        /// <summary>
        /// Shows the balloon; it closes after timeout milliseconds (none: stays until CloseBalloon).
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            _balloonCloseTimer.Stop();
            _balloonPopup.IsOpen = false;
            _balloonPopup.Child = null;
            SetParentTaskbarIcon(balloon, this);
            _balloonPopup.PopupAnimation = animation;
            _balloonPopup.Child = balloon;
            _PlaceBottomRight(_balloonPopup, balloon);
            // No BalloonShowing event is raised on the balloon here, where the library raises one
            // when it shows a custom balloon.
            _balloonPopup.IsOpen = true;
            if (timeout.HasValue)
                ResetBalloonCloseTimer(timeout.Value);
        }

        /// <summary>
        /// Raises BalloonClosing on the balloon; a handler that sets Handled closes the popup itself.
        /// </summary>
        public void CloseBalloon()
        {
            _balloonCloseTimer.Stop();
            var balloon = _balloonPopup.Child;
            if (balloon == null)
                return;
            var args = new RoutedEventArgs(BalloonClosingEvent, this);
            balloon.RaiseEvent(args);
            if (!args.Handled)
            {
                _balloonPopup.IsOpen = false;
                _balloonPopup.Child = null;
            }
        }

        /// <summary>
        /// Restarts the close countdown; a negative value keeps the balloon open.
        /// </summary>
        public void ResetBalloonCloseTimer(int timeoutMilliseconds)
        {
            _balloonCloseTimer.Stop();
            if (timeoutMilliseconds < 0)
                return;
            _balloonCloseTimer.Interval = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            _balloonCloseTimer.Start();
        }

        /// <summary>
        /// cursorPosition is ignored here; the library opens the tray popup at that position.
        /// </summary>
        public void ShowTrayPopup(Interop.Point cursorPosition)
        {
            if (TrayPopup == null)
                return;
            _trayPopup.Child = TrayPopup;
            SetParentTaskbarIcon(TrayPopup, this);
            _PlaceBottomRight(_trayPopup, TrayPopup);
            _trayPopup.IsOpen = true;
        }

        private static void _PlaceBottomRight(Popup popup, UIElement content)
        {
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            popup.HorizontalOffset = SystemParameters.WorkArea.Right - content.DesiredSize.Width;
            popup.VerticalOffset = SystemParameters.WorkArea.Bottom - content.DesiredSize.Height;
        }

        public void Dispose()
        {
            _balloonCloseTimer.Stop();
            _balloonPopup.IsOpen = false;
            _trayPopup.IsOpen = false;
        }
    }
}
