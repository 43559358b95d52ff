/*
 * A toggle button that hosts a popup, which opens after the pointer rests on the button and grows
 * by animating its width from zero, then closes by shrinking back. IsChecked drives the popup: the
 * hover timer sets it, while leaving, disabling and the popup's Closed event clear it.
 * OnPropertyChanged turns each change into an open or close animation. A private PopupState value,
 * changed under a static lock, records where the popup is in that cycle, so a new open or close
 * starts only from a fitting state. Placement, rotation and content are applied on first Loaded
 * and again when the matching property setter runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ralvaTra.Signum.Controls.CommonControls
{
    public class TogglePopupContainer : ToggleButton
    {
        /// <summary>
        /// With no metadata, Rotation defaults to None, the first member of its enum.
        /// </summary>
        public static readonly DependencyProperty RotationProperty
            = DependencyProperty.Register("Rotation", typeof(Rotations),
           typeof(TogglePopupContainer));

        /// <summary>
        /// With no metadata, PopupLocation defaults to Left, the first member of its enum.
        /// </summary>
        public static readonly DependencyProperty PopupLocationProperty
            = DependencyProperty.Register("PopupLocation", typeof(Location),
            typeof(TogglePopupContainer));

        public static readonly DependencyProperty PopupControlProperty
            = DependencyProperty.Register("PopupControl", typeof(UIElement),
            typeof(TogglePopupContainer));

        public static readonly DependencyProperty PopupWidthProperty
             = DependencyProperty.Register("PopupWidth", typeof(double),
           typeof(TogglePopupContainer));

        public static readonly DependencyProperty PopupHeightProperty
            = DependencyProperty.Register("PopupHeight", typeof(double),
          typeof(TogglePopupContainer));

        /// <summary>
        /// Fade time is in seconds and is the duration of both the opening and the closing width
        /// animation.
        /// </summary>
        public static readonly DependencyProperty PopupFadeTimeProperty
            = DependencyProperty.Register("PopupFadeTime", typeof(double),
          typeof(TogglePopupContainer), new PropertyMetadata(0.5));

        /// <summary>
        /// Hover wait is in milliseconds; the default 1000 makes the popup open after the pointer
        /// has rested on the button for one second.
        /// </summary>
        public static readonly DependencyProperty HoverWaitTimeProperty
            = DependencyProperty.Register("HoverWaitTime", typeof(int),
             typeof(TogglePopupContainer), new PropertyMetadata(1000));

        /// <summary>
        /// When false, the hover timer still runs, but its tick no longer checks the button, so
        /// hovering alone does not open the popup.
        /// </summary>
        public static readonly DependencyProperty CanPopupProperty
           = DependencyProperty.Register("CanPopup", typeof(bool),
         typeof(TogglePopupContainer), new PropertyMetadata(true));

        /// <summary>
        /// Created in the constructor, so the property setters below can touch it at any time; it
        /// is added as a visual child of this button on first load.
        /// </summary>
        private Popup _Popup;
        /// <summary>
        /// Replaced by a new timer on each mouse enter; leaving, disabling and the tick itself stop
        /// it.
        /// </summary>
        private DispatcherTimer _PopupTimer;
        private PopupState State;
        /// <summary>
        /// Static, so every instance of this control takes the same lock.
        /// </summary>
        private static Object _LockPopupState = new object();

        public enum Location
        {
            Left,
            Top,
            Right,
            Bottom
        }

        /// <summary>
        /// Normal cycle: Closed, Pending while the hover timer runs, Opening during the grow
        /// animation, Opened, Closing during the shrink animation, then Closed again.
        /// </summary>
        private enum PopupState
        {
            Closed,
            Pending,
            Opening,
            Opened,
            Closing
        }

        public enum Rotations
        {
            None,
            Right,
            UpsideDown,
            Left
        }
        public Rotations Rotation
        {
            get { return (Rotations)GetValue(RotationProperty); }
            set
            {
                SetValue(RotationProperty, value);
                // Applies the transform at once; the Loaded handler applies the stored value again
                // on first load.
                _SetRotation(Rotation);
            }
        }

        public Location PopupLocation
        {
            get { return (Location)GetValue(PopupLocationProperty); }
            set
            {
                SetValue(PopupLocationProperty, value);
                _SetPopupLocation(PopupLocation);
            }
        }


        public UIElement PopupControl
        {
            get { return (UIElement)GetValue(PopupControlProperty); }
            set
            {
                SetValue(PopupControlProperty, value);
                // Swaps the popup's content immediately.
                _Popup.Child = PopupControl;
            }
        }

        public double PopupWidth
        {
            get { return (double)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }

        public double PopupHeight
        {
            get { return (double)GetValue(PopupHeightProperty); }
            set
            {
                SetValue(PopupHeightProperty, value);
                _Popup.Height = PopupHeight;
            }
        }


        public double PopupFadeTime
        {
            get { return (double)GetValue(PopupFadeTimeProperty); }
            set { SetValue(PopupFadeTimeProperty, value); }
        }

        public int HoverWaitTime
        {
            get { return (int)GetValue(HoverWaitTimeProperty); }
            set { SetValue(HoverWaitTimeProperty, value); }
        }


        public bool CanPopup
        {
            get { return (bool)GetValue(CanPopupProperty); }
            set { SetValue(CanPopupProperty, value); }
        }

        /// <summary>
        /// Only the popup object is built here; placement, content and transforms wait for Loaded,
        /// when values set in markup are available.
        /// </summary>
        public TogglePopupContainer()
        {
            _Popup = new Popup();
            _Popup.Closed += _PopupClosed;
            Loaded += _TogglePopupContainerLoaded;

        }

        /// <summary>
        /// Limits the Loaded setup to one run, since Loaded can be raised again when the control
        /// re-enters the visual tree.
        /// </summary>
        private Boolean _loaded;

        private void _TogglePopupContainerLoaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                _Popup.Child = PopupControl;
                _Popup.PlacementTarget = this;
                // With StaysOpen false, a click outside closes the popup, which raises Closed and
                // resets the state through _PopupClosed.
                _Popup.StaysOpen = false;
                _Popup.Child = PopupControl;
                _Popup.IsOpen = false;
                _Popup.AllowsTransparency = true;

                // PopupHeight defaults to 0, so the popup keeps its own height unless a height was
                // given.
                if (PopupHeight != 0)
                {
                    _Popup.Height = PopupHeight;
                }

                _SetPopupLocation(PopupLocation);
                _SetRotation(Rotation);

                // Adds the popup to this button's visual tree.
                AddVisualChild(_Popup);

                _loaded = true;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _PopupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            _PopupTimer.Interval = TimeSpan.FromMilliseconds(HoverWaitTime);
            // Fires once: it checks the button only if the state is still Pending and the control
            // is enabled and allowed to pop up, then stops itself; checking the button reaches
            // _OpenPopup through OnPropertyChanged.
            _PopupTimer.Tick += (obj, ea) =>
            {
                if (State == PopupState.Pending && IsEnabled && CanPopup)
                {
                    IsChecked = true;
                }
                _PopupTimer.Stop();
            };

            // Only a closed popup moves to Pending; if it is opening, open or closing, the timer
            // still runs, but its tick finds no Pending state and does nothing.
            if (State == PopupState.Closed)
            {
                State = PopupState.Pending;
            }

            _PopupTimer.Start();

            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {

            // Leaving before the wait ends cancels the pending open; once the popup is opening or
            // open, leaving does nothing here.
            if (_PopupTimer != null && State == PopupState.Pending)
            {
                _PopupTimer.Stop();
                IsChecked = false;
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Handles the popup closing on its own; the unchecking that follows finds State Closed, so
        /// OnPropertyChanged starts no close animation.
        /// </summary>
        private void _PopupClosed(object sender, EventArgs e)
        {
            lock (_LockPopupState)
            {
                State = PopupState.Closed;
                if (IsChecked == true)
                {
                    IsChecked = false;
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == IsCheckedProperty)
            {
                lock (_LockPopupState)
                {
                    // Opens only on a false-to-true change, and not while a close animation runs;
                    // any other IsChecked change closes the popup if it is opening or open, so
                    // unchecking an opened popup starts the shrink animation.
                    if ((bool)e.NewValue && !(bool)e.OldValue
                        && State != PopupState.Closing)
                    {
                        _OpenPopup();
                    }
                    else if (State == PopupState.Opened ||
                        State == PopupState.Opening)
                    {
                        _ClosePopup();
                    }
                }
            }
            else if (e.Property == PopupHeightProperty)
            {
                // Keeps the popup height in step when PopupHeight changes through bindings or
                // styles, not only through the setter.
                _Popup.Height = (double)e.NewValue;
            }
            else if (e.Property == IsEnabledProperty)
            {
                // Enabling or disabling cancels a pending hover and unchecks the button, which
                // closes a popup that is opening or open.
                if (_PopupTimer != null && State == PopupState.Pending)
                {
                    _PopupTimer.Stop();
                }

                IsChecked = false;
            }
        }

        private void _OpenPopup()
        {
            lock (_LockPopupState)
            {
                State = PopupState.Opening;
                // The popup is shown at once and then grows; with PopupWidth 200 and the default
                // fade time 0.5, it widens from 0 to 200 over half a second.
                _Popup.IsOpen = true;

                DoubleAnimation da = new DoubleAnimation()
                {
                    From = 0,
                    To = PopupWidth,
                    Duration = TimeSpan.FromSeconds(PopupFadeTime)
                };
                // The animation targets the popup's own Width, through the FrameworkElement width
                // property that this class inherits.
                Storyboard.SetTarget(da, _Popup);
                Storyboard.SetTargetProperty(da,
                    new PropertyPath(WidthProperty));

                Storyboard sb = new Storyboard();
                // Opening and closing share one completion handler, which decides what to do from
                // State at the moment the animation ends.
                sb.Completed += _StoryBoardCompleted;
                sb.Children.Add(da);
                sb.Begin();
            }
        }

        private void _StoryBoardCompleted(object sender, EventArgs e)
        {
            lock (_LockPopupState)
            {
                // A grow animation that ends while State is still Opening marks the popup as fully
                // open.
                if (State == PopupState.Opening)
                {
                    State = PopupState.Opened;
                }
                else if (State == PopupState.Closing)
                {
                    // After a shrink animation the popup is hidden only at this point, so the
                    // narrowing stays visible until it ends.
                    State = PopupState.Closed;
                    _Popup.IsOpen = false;
                }
            }
        }

        private void _ClosePopup()
        {
            lock (_LockPopupState)
            {
                State = PopupState.Closing;
                // Shrinks from PopupWidth to 0 over PopupFadeTime seconds; the popup stays open
                // until the completion handler closes it.
                DoubleAnimation da = new DoubleAnimation()
                {
                    From = PopupWidth,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(PopupFadeTime)
                };
                Storyboard.SetTarget(da, _Popup);
                Storyboard.SetTargetProperty(da,
                    new PropertyPath(WidthProperty));

                Storyboard sb = new Storyboard();
                sb.Completed += _StoryBoardCompleted;
                sb.Children.Add(da);
                sb.Begin();
            }
        }

        /// <summary>
        /// Rotates the button and gives the popup the opposite angle, so the popup content stays
        /// upright; Right, for example, turns the button 90 degrees and the popup -90.
        /// </summary>
        private void _SetRotation(Rotations Rotation)
        {
            // For None, the popup gets this zero-angle transform, and the button's LayoutTransform
            // is left as it was.
            RotateTransform Reverse = new RotateTransform();

            switch (Rotation)
            {
                case TogglePopupContainer.Rotations.Right:
                    LayoutTransform = new RotateTransform(90);
                    Reverse = new RotateTransform(-90);
                    break;
                case TogglePopupContainer.Rotations.UpsideDown:
                    LayoutTransform = new RotateTransform(180);
                    Reverse = new RotateTransform(-180);
                    break;
                case TogglePopupContainer.Rotations.Left:
                    LayoutTransform = new RotateTransform(-90);
                    Reverse = new RotateTransform(90);
                    break;
            }
            _Popup.LayoutTransform = Reverse;
        }

        private void _SetPopupLocation(Location location)
        {
            // The vertical offset uses the control's Height property, not its rendered height.
            _Popup.VerticalOffset = Height;

            switch (location)
            {
                case Location.Bottom:
                    _Popup.Placement = PlacementMode.Bottom;
                    break;
                case Location.Left:
                    _Popup.Placement = PlacementMode.Left;
                    break;
                case Location.Right:
                    _Popup.Placement = PlacementMode.Right;
                    break;
                case Location.Top:
                    _Popup.Placement = PlacementMode.Top;
                    break;
                // Any value outside the enum places the popup below the button.
                default:
                    _Popup.Placement = PlacementMode.Bottom;
                    break;
            }
        }
    }
}
