/*
 * A toggle button that, when a mouse button stays pressed for HoldTime seconds, runs
 * ClickAndHoldCommand and then skips the toggle that the release would cause. A press resets the
 * hold flag and starts the timer, and a release stops the timer. If the timer ticks first, the
 * tick stops it, sets the flag and runs the command. OnToggle reads that flag to suppress the
 * toggle once, then clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Input;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.CommonControls
{
    public class ClickAndHoldButton : ToggleButton
    {
        /// <summary>
        /// Stopped on its first tick and on every release, and restarted only by a press, so the
        /// command fires at most once per press.
        /// </summary>
        private DispatcherTimer _clickHoldTimer;
        /// <summary>
        /// Set by the tick and cleared on each press or by OnToggle; it tells OnToggle that the
        /// current press was a hold.
        /// </summary>
        private bool _clickAndHoldExecuted;

        public ClickAndHoldButton()
        {
            _clickHoldTimer = new DispatcherTimer(DispatcherPriority.Input);
            _clickHoldTimer.Tick += new EventHandler(_ClickHoldTimerTick);
        }

        public static readonly DependencyProperty ClickAndHoldCommandProperty = DependencyProperty.Register(
           "ClickAndHoldCommand",
           typeof(Command),
           typeof(ClickAndHoldButton));

        public static readonly DependencyProperty HoldTimeProperty = DependencyProperty.Register(
           "HoldTime",
           typeof(double),
           typeof(ClickAndHoldButton),
           new UIPropertyMetadata(1.0));

        #region PROPERTIES

        public Command ClickAndHoldCommand
        {
            get { return (Command)GetValue(ClickAndHoldCommandProperty); }
            set { SetValue(ClickAndHoldCommandProperty, value); }
        }

        public double HoldTime
        {
            get { return (double)GetValue(HoldTimeProperty); }
            set { SetValue(HoldTimeProperty, value); }
        }

        #endregion

        #region METHODS

        private void _ClickHoldTimerTick(object sender, EventArgs e)
        {
            _clickHoldTimer.Stop();
            _clickAndHoldExecuted = true;

            // The command runs with a null parameter. Even when the command is null or CanExecute
            // is false, the flag is already set, so the toggle is still skipped.
            if (ClickAndHoldCommand != null &&
                ClickAndHoldCommand.CanExecute(null))
                ClickAndHoldCommand.Execute(null);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            _clickAndHoldExecuted = false;
            // The interval is read from HoldTime on each press, so a HoldTime set later in
            // XAML or by binding applies; the default is 1 second.
            _clickHoldTimer.Interval = TimeSpan.FromSeconds(HoldTime);
            _clickHoldTimer.Start();

            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // A release before HoldTime elapses stops the timer before it ticks, so OnToggle
            // toggles normally.
            _clickHoldTimer.Stop();

            base.OnPreviewMouseUp(e);
        }

        protected override void OnToggle()
        {
            // A held press leaves IsChecked unchanged. Clearing the flag here means a toggle that
            // arrives without a new press is not swallowed as well.
            if (!_clickAndHoldExecuted)
                base.OnToggle();

            else
                _clickAndHoldExecuted = false;
        }

        #endregion
    }
}
