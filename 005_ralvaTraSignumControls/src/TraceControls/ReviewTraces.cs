using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using ralvaTra.Patient.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Interaction logic for ReviewTraces.xaml
    /// </summary>
    public partial class ReviewTraces : UserControl
    {
#region Dependency properties

        /// <summary>
        /// The TraceInteraction property represents the interaction that occurs on the trace area. 
        /// </summary>
        public static readonly DependencyProperty TraceInteractionProperty = DependencyProperty.Register("TraceInteraction", typeof(TraceInteraction), typeof(ReviewTraces));

        /// <summary>
        /// The amount of pixels the right side of the tracearea is shifted.
        /// </summary>
        public static readonly DependencyProperty BarWidthProperty = DependencyProperty.Register("BarWidth", typeof(double), typeof(ReviewTraces));

        /// <summary>
        /// The pixel position of the video play ruler.
        /// </summary>
        public static readonly DependencyProperty VideoPlayPixelProperty = DependencyProperty.Register("VideoPlayPixel", typeof(double), typeof(ReviewTraces));

        /// <summary>
        /// The state of reading the file. 
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(SignumStateManager), typeof(ReviewTraces));

        /// <summary>
        /// The IsLockedScreen dependency property. 
        /// </summary>
        public static readonly DependencyProperty IsLockedScreenProperty = DependencyProperty.Register("IsLockedScreen", typeof(bool), typeof(ReviewTraces));

#endregion

        /// <summary>
        /// The cursor for the prior minute block zone.
        /// </summary>
        private Cursor _halfCursorLeft;

        /// <summary>
        /// The cursor for the prior page zone.
        /// </summary>
        private Cursor _fullCursorLeft;

        /// <summary>
        /// The cursor for the next minute block zone.
        /// </summary>
        private Cursor _halfCursorRight;

        /// <summary>
        /// The cursor for the next page zone.
        /// </summary>
        private Cursor _fullCursorRight;

        /// <summary>
        /// Gets or sets the trace interaction.
        /// </summary>
        /// <value> The trace interaction. </value>
        public TraceInteraction TraceInteraction
        {
            get { return (TraceInteraction) GetValue(TraceInteractionProperty); }
            set { SetValue(TraceInteractionProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the width of the bar.
        /// </summary>
        /// <value> The width of the bar. </value>
        public double BarWidth
        {
            get { return (double) GetValue(BarWidthProperty); }
            set { SetValue(BarWidthProperty, value); }
        }

        /// <summary>
        ///     Gets the display service.
        /// </summary>
        /// <value> The display service. </value>
        private IReviewDisplay _DisplayService
        {
            get
            {
                return DataContext as IReviewDisplay;
            }
        }

        /// <summary>
        /// Gets or sets the video play pixel.
        /// </summary>
        /// <value>The video play pixel.</value>
        public double VideoPlayPixel
        {
            get { return (double)GetValue(VideoPlayPixelProperty); }
            set { SetValue(VideoPlayPixelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the state manager being used to draw.
        /// </summary>
        /// <value>The current state manager.</value>
        public SignumStateManager State
        {
            get { return (SignumStateManager)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is locked screen].
        /// </summary>
        /// <value><c>true</c> if [is locked screen]; otherwise, <c>false</c>.</value>
        public bool IsLockedScreen
        {
            get { return (bool)GetValue(IsLockedScreenProperty); }
            set { SetValue(IsLockedScreenProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReviewTraces"/> class.
        /// </summary>
        public ReviewTraces()
        {
            InitializeComponent();
            // Exposes the overlay declared in the XAML through the TraceInteraction property, so
            // it can be reached by binding from outside this control.
            TraceInteraction = PART_TraceInteraction;
            // The zone cursors are created on Loaded. Until then they are null, and the paging
            // zones show no cursor of their own.
            Loaded += _Loaded;
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only a switch to no view model clears the overlay reference. Swapping one view model
            // for another keeps it.
            if(e.Property == DataContextProperty && e.NewValue == null && e.OldValue != null) // When the view model has been removed
            {
                // Clean up
                TraceInteraction = null;
            }
            else if(e.Property == IsVisibleProperty && IsVisible) // Enfore focus when the view becomes visible
            {
                // UserControl is not focusable by default, and Keyboard.Focus cannot move focus to
                // a non-focusable element, so Focusable must be set first.
                Focusable = true;
                Keyboard.Focus(this); // Force key focus to respond to global key input events
            }
        }

        /// <summary>
        /// Handles the <see cref="E:Loaded"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void _Loaded(object sender, RoutedEventArgs e)
        {
            // The 24 cursors are used for the inner minute-block zones and the 32 cursors for the
            // outer page zones, one of each per side.
            Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA24left.cur")).Stream;
            _halfCursorLeft = new Cursor(stream);
            stream = Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA24right.cur")).Stream;
            _halfCursorRight = new Cursor(stream);
            stream = Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA32left.cur")).Stream;
            _fullCursorLeft = new Cursor(stream);
            stream = Application.GetResourceStream(new Uri("pack://application:,,,/ralvaTra.Signum.Controls;component/Images/iFENVEZA32right.cur")).Stream;
            _fullCursorRight = new Cursor(stream);
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {   
            base.OnApplyTemplate();
        }

        /// <summary>
        /// The event layer.
        /// </summary>
        public EventLayer EventLayer { get { return PART_EventLayer; } }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.MouseMove" /> attached event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> instance containing the event data.</param>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Without a view model the cursor is left as it was and the move is not passed to the
            // base handler.
            if(_DisplayService == null)
            {
                return;
            }
            // A null Cursor drops this control's override, so the cursor of the element being
            // dragged stays in effect.
            if(PART_EventLayer.IsResizingEvent)
            {
                Cursor = null;
                return;
            }
            if(PART_ScaleIndicator.IsModifying)
            {
                Cursor = null;
                return;
            }

            var mousePosition = e.GetPosition(this);
            // The catch-up layer lies above everything else (ZIndex 10). Over it the arrow is
            // shown and the paging zones do not apply.
            if(PART_CatchupLayer.IsMouseOver)
            {
                Cursor = Cursors.Arrow;
                e.Handled = false;
                base.OnPreviewMouseMove(e);
                return;
            }
            // Positions are relative to this control, and the traces start right of the label bar,
            // so the bar width is subtracted before the zone tests.
            var barWidth = PART_LabelBar.ActualWidth;

            if(mousePosition.X < barWidth)
            {
                Cursor = Cursors.Arrow;
                e.Handled = false;
                base.OnPreviewMouseMove(e);
                return;
            }

            if(mousePosition.X > (PART_Traces.ActualWidth + barWidth))
            {
                Cursor = Cursors.Arrow;
                e.Handled = false;
                base.OnPreviewMouseMove(e);
                return;
            }

            // Zones as fractions of the trace width: under 0.25 prior page, under 0.5 prior minute
            // block, over 0.75 next page, over 0.5 next minute block. The quarter tests must run
            // before the half tests, which also cover them. Example: bar 100, traces 800: X 150 is
            // prior page, X 350 prior minute block, X 650 next minute block, X 850 next page. X
            // exactly 500 gets the arrow.
            if(mousePosition.X - barWidth < PART_Traces.ActualWidth * 0.25)
            {
                Cursor = _fullCursorLeft;
            }
            else if(mousePosition.X - barWidth < PART_Traces.ActualWidth * 0.5)
            {
                Cursor = _halfCursorLeft;
            }
            else if(mousePosition.X - barWidth > PART_Traces.ActualWidth * 0.75)
            {
                Cursor = _fullCursorRight;
            }
            else if(mousePosition.X - barWidth > PART_Traces.ActualWidth * 0.5)
            {
                Cursor = _halfCursorRight;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
            // Preview runs in the tunnelling phase, so this cursor is chosen before child elements
            // handle the move.
            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.MouseLeftButtonUp" /> routed event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> routed event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                var mousePosition = e.GetPosition(this);

                // While reconnecting or with no file open, the click is marked handled and no
                // paging happens.
                if(State.IsReconnecting || !State.IsOpen)
                {
                    e.Handled = true;
                    return;
                }

                // Any click that passes the state check stops playback first, including clicks on
                // the label bar or outside the traces.
                if(State.PlayerManager.IsPlaying)
                {
                    State.PlayerManager.CurrentPlayer.StopPlay();
                }

                if(PART_ScaleIndicator.IsModifying)
                {
                    e.Handled = true;
                    return;
                }

                var barWidth = PART_LabelBar.ActualWidth;
                if(mousePosition.X < barWidth)
                {
                    e.Handled = false;
                    base.OnMouseLeftButtonDown(e);
                    return;
                }

                if(mousePosition.X > (PART_Traces.ActualWidth + barWidth))
                {
                    e.Handled = false;
                    base.OnMouseLeftButtonDown(e);
                    return;
                }

                // These are the same zones as in OnPreviewMouseMove. Clicks are turned into Prior
                // (Page Up) and Next (Page Down) keys, with LeftCtrl for minute blocks, so mouse
                // and keyboard paging share one path.
                if(mousePosition.X - barWidth < PART_Traces.ActualWidth * 0.25)
                {
                    //Prior page
                    _DisplayService.OnKeyDown(Key.Prior, Key.None, true);
                    Keyboard.Focus(this);//Regain keyboard focus
                    e.Handled = true;
                    return;
                }
                if(mousePosition.X - barWidth < PART_Traces.ActualWidth * 0.5)
                {
                    //Prior minute block
                    _DisplayService.OnKeyDown(Key.Prior, Key.LeftCtrl, true);
                    Keyboard.Focus(this);//Regain keyboard focus
                    e.Handled = true;
                    return;
                }

                if(mousePosition.X - barWidth > PART_Traces.ActualWidth * 0.75)
                {
                    //Next page
                    _DisplayService.OnKeyDown(Key.Next, Key.None, true);
                    Keyboard.Focus(this);//Regain keyboard focus
                    e.Handled = true;
                    return;
                }
                // A click exactly at the middle of the traces matches no zone and falls through to
                // the base handler.
                if(mousePosition.X - barWidth > PART_Traces.ActualWidth * 0.5)
                {
                    //next minute block
                    _DisplayService.OnKeyDown(Key.Next, Key.LeftCtrl, true);
                    Keyboard.Focus(this);//Regain keyboard focus
                    e.Handled = true;
                    return;
                }
            }
            catch(Exception exception)
            {
                // Failures are reported through State.Error instead of being thrown, and the base
                // handler still runs afterwards.
                State.Error = exception;
            }
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Handles the DragDelta event of the verticalRuler control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="DragDeltaEventArgs"/> instance containing the event data.
        /// </param>
        private void _OnDragVerticalRuler(object sender, DragDeltaEventArgs e)
        {
            var delta = e.HorizontalChange;
            // Keeps the ruler between 1 and the trace width in pixels. Example: width 800, ruler
            // at 790, delta 20 gives 800. Ruler at 5, delta -10 gives 1.
            if(delta + VideoPlayPixel >= PART_Traces.ActualWidth)
            {
                VideoPlayPixel = PART_Traces.ActualWidth;
                return;
            }
            if(delta + VideoPlayPixel < 1.0)
            {
                VideoPlayPixel = 1.0;
                return;
            }
            VideoPlayPixel = VideoPlayPixel + delta;
        }

        private void GridSplitter_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // After a splitter drag, the dragged label width is kept in BarWidth. The column then
            // goes back to Auto, so it sizes to its content rather than keeping the fixed dragged
            // width.
            BarWidth = LabelsTab.ActualWidth;
            LabelsTab.Width = new GridLength(0);
            LabelsTab.Width = GridLength.Auto;
        }
    }
}
