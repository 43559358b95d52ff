/*
 * A WPF templated control draws an L-shaped scale indicator over a trace: a horizontal time line
 * and a vertical voltage line, each with tick marks and text labels. The time scale comes from
 * DisplayInfo as pixels per second, and the voltage scale comes from Sensitivity and pixel height
 * in millimetres as pixels per microvolt. OnApplyTemplate must run before anything is drawn,
 * because it fetches the template's canvas, button and menu items and adds the lines, handles and
 * hit-test backgrounds that later passes position. Property changes and DisplayInfo notifications
 * recompute both scales and, outside print view, write the control's size and margin back into the
 * shared ScaleIndicatorProperties object, which also holds the rotation Mode and the tick
 * spacings. Each render places every element for the current Mode (0 to 3) and rebuilds the tick
 * children, which are tagged by Uid so the next pass can remove them.
 */
using ralvaTra.Signum.Data;
using Label = System.Windows.Controls.Label;
using ralvaTra.Signum.ViewModels;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.TraceControls
{
    using Brushes = System.Windows.Media.Brushes;
    /// <summary>
    /// Scaleindicator for showing voltage and time frequency
    /// </summary>
    public class ScaleIndicator : Control
    {
        /// <summary>
        /// description of tick mark length at voltage line
        /// </summary>
        private double _tickMarkLengthVoltageLine = 8;
        /// <summary>
        /// description of tick mark weight at voltage line
        /// </summary>
        private double _tickMarkWeightVoltageLine = 1;
        /// <summary>
        /// description of tickmark length at time line
        /// </summary>
        private double _tickMarkLengthTimeline = 8;
        /// <summary>
        /// description of tick mark weight at time line
        /// </summary>
        private double _tickMarkWeightTimeline = 1;
        /// <summary>
        /// Distance between seconds
        /// </summary>
        private double _pixelsPerSecond;
        /// <summary>
        /// Distance between micro volts
        /// </summary>
        private double _pixelsPerMicroVolt;
        /// <summary>
        /// Frequency of time ticks
        /// </summary>
        private double _timeFrequencyInPixels;
        /// <summary>
        /// Frequency of voltage ticks
        /// </summary>
        private double _voltageFrequencyInPixels;
        /// <summary>
        /// Frequency of time tick marks
        /// </summary>
        private double _secTickMarkFrequency;
        /// <summary>
        /// description of Canvas
        /// </summary>
        public Canvas Canvas;
        /// <summary>
        /// Color indicator
        /// </summary>
        private SolidColorBrush _color = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Second brush, used for the minor time ticks and the Hz part of the time summary; both
        /// colour handlers replace it together with _color.
        /// </summary>
        private SolidColorBrush _c2 = new SolidColorBrush(Color.FromRgb(36, 134, 255));
        /// <summary>
        /// description of _timeLine as a Line
        /// </summary>
        private Line _timeLine;
        /// <summary>
        /// description of _voltageLine as a Line
        /// </summary>
        private Line _voltageLine;
        /// <summary>
        /// description of TimelineHandle as Ellipse
        /// </summary>
        public Ellipse TimelineHandle;
        /// <summary>
        /// description of VoltageHandle as Ellipse
        /// </summary>
        public Ellipse VoltageHandle;
        /// <summary>
        /// description of _rotateClockwise as MenuItem
        /// </summary>
        private MenuItem _rotateClockwise;
        /// <summary>
        /// description of _rotateCounterclockwise as MenuItem
        /// </summary>
        private MenuItem _rotateCounterclockwise;
        /// <summary>
        /// description of _transparentBackground as Canvas
        /// </summary>
        private Canvas _transparentBackground;
        /// <summary>
        /// description of _fadingBackground as Canvas
        /// </summary>
        private Canvas _fadingBackground;
        /// <summary>
        /// description of _menuItemBlack as MenuItem
        /// </summary>
        private MenuItem _menuItemBlack;
        /// <summary>
        /// description of _menuItemPink as MenuItem
        /// </summary>
        private MenuItem _menuItemPink;
        /// <summary>
        /// description of ScaleIndicatorMenuButton as Button
        /// </summary>
        public Button ScaleIndicatorMenuButton;
        /// <summary>
        /// description of _timelineBackground as Canvas
        /// </summary>
        private Canvas _timelineBackground;
        /// <summary>
        /// description of _voltageBackground as Canvas
        /// </summary>
        private Canvas _voltageBackground;
        /// <summary>
        /// _logger
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ScaleIndicator));

        /// <summary>
        /// Nothing is built here; the visual parts are created in OnApplyTemplate, after the
        /// default style set by the static constructor has supplied a template.
        /// </summary>
        public ScaleIndicator()
        {
        }

        /// <summary>
        /// description of OnPropertyChanged
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Records whether any branch below changed something that needs a new render pass;
                // several branches can apply to one change.
                bool redraw = false;
                // On becoming visible, size and margin are rebuilt from the stored properties
                // (initStartPosition true), so the indicator reappears at its saved place rather
                // than where it was last laid out.
                if (e.Property == IsVisibleProperty && DisplayInfo != null)
                {
                    _CalculatePositionAndSize(initStartPosition: true);
                }

                // DisplayInfo drives both scales, so its own PropertyChanged notifications are
                // followed in addition to the dependency property itself.
                if (e.Property == DisplayInfoProperty && DisplayInfo != null)
                {
                    // Removing the handler before adding it keeps one subscription on this object
                    // even when the same instance is assigned more than once.
                    DisplayInfo.PropertyChanged -= _DisplayInfoPropertyChanged;
                    DisplayInfo.PropertyChanged += _DisplayInfoPropertyChanged;
                    // In print view, size and margin are never written back from the margin, so
                    // the scales are recomputed here straight away from the new display.
                    if (IsInPrintView)
                    {
                        _CalculatePositionAndSize(initStartPosition: false);
                    }
                    redraw = true;
                }

                // A new sensitivity changes pixels per microvolt, e.g. 70 with 0.25 mm pixels
                // gives 1 / (7 × 0.25) ≈ 0.571 px/µV, so the scales are recomputed.
                if (e.Property == SensitivityProperty && DisplayInfo != null)
                {
                    _CalculatePositionAndSize(initStartPosition: false);
                    redraw = true;
                }
                // A moved indicator stores its offset in the shared properties. This is the
                // inverse of the conversion in _CalculatePositionAndSize, so a round trip gives
                // back the same margin: Left 300 px at 150 px/s stores 2 s, which maps back to 300
                // px.
                if (!IsInPrintView && e.Property == MarginProperty && ScaleIndicatorProperties != null)
                {
                    // Stored as Top times pixels per microvolt; _CalculatePositionAndSize divides
                    // by the same factor to restore Top.
                    ScaleIndicatorProperties.VoltageFromTop = Margin.Top * _pixelsPerMicroVolt;
                    ScaleIndicatorProperties.SecondsFromLeft = Margin.Left / _pixelsPerSecond;
                }
                // A new properties object brings its own size, mode and tick spacing, so the
                // scales are recomputed and a redraw is requested.
                if (e.Property == ScaleIndicatorPropertiesProperty && ScaleIndicatorProperties != null)
                {
                    _CalculatePositionAndSize(initStartPosition: false);
                    redraw = true;
                }

                // The current size is written back after a display or sensitivity change. A newly
                // assigned properties object is left out, so its own lengths are not overwritten
                // at once by the control's current pixel size.
                if (!IsInPrintView && redraw && e.Property != ScaleIndicatorPropertiesProperty)
                {
                    _RefreshScaleIndicatorProperties();
                }

                // Switching print view on or off places the indicator again from the stored
                // properties, because only the live view keeps the margin synchronised.
                if (e.Property == IsInPrintViewProperty)
                {
                    _CalculatePositionAndSize(initStartPosition: true);
                    redraw = true;
                }
                // One InvalidateVisual covers every branch that set the flag; OnRender then
                // rebuilds all lines, ticks and labels.
                if (redraw)
                {
                    this.InvalidateVisual();
                }
                // Runs only if nothing above threw. On an exception the base handler is skipped
                // for this change and the error is only logged.
                base.OnPropertyChanged(e);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failed recalculation leaves the
                // previous size and scales in place.
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// description of OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply PART_Canvas as a Canvas, PART_ScaleIndicatorMenuButton as a
            // Button and the two PART_Rotate items as MenuItems; later methods use them without
            // checking for null, except OnRender's Canvas check.
            Canvas = (Canvas)GetTemplateChild("PART_Canvas");
            Canvas.SnapsToDevicePixels = true;
            ScaleIndicatorMenuButton = (Button)GetTemplateChild("PART_ScaleIndicatorMenuButton");
            _rotateClockwise = (MenuItem)GetTemplateChild("PART_RotateClockwise");
            _rotateCounterclockwise = (MenuItem)GetTemplateChild("PART_RotateCounterclockwise");

            // The lines start with zero length; the _Position methods set their end points and
            // offsets from ActualWidth and ActualHeight on each render.
            _timeLine = new Line() { X1 = 0, X2 = 0, Y1 = 0, Y2 = 0, StrokeThickness = 1.0 };
            TimelineHandle = new Ellipse() { Height = 12, Width = 12, StrokeThickness = 1.0, Fill = Brushes.Transparent };
            // Transparent (not null) backgrounds make these 30 px bands receive mouse input.
            // Centred on each line, they give the mouse wheel a wider target than the 1 px line.
            _timelineBackground = new Canvas() { Height = 30, Background = Brushes.Transparent };
            _voltageLine = new Line() { X1 = 0, X2 = 0, Y1 = 0, Y2 = 0, StrokeThickness = 1.0 };
            VoltageHandle = new Ellipse() { Height = 12, Width = 12, StrokeThickness = 1.0, Fill = Brushes.Transparent };
            _voltageBackground = new Canvas() { Width = 30, Background = Brushes.Transparent };
            // Both background canvases start empty and are sized in OnRenderSizeChanged: one
            // extends 40 px beyond every edge, the other covers exactly the indicator.
            _transparentBackground = new Canvas() { Height = 0, Width = 0 };
            _fadingBackground = new Canvas() { Height = 0, Width = 0 };


            // Children added later are drawn on top when their ZIndex is equal, so the wheel
            // bands, added last, lie above the lines and handles.
            Canvas.Children.Add(_transparentBackground);
            Canvas.Children.Add(_fadingBackground);
            // ZIndex -1 keeps the enlarged transparent area beneath everything else added to the
            // canvas, including tick children added during rendering.
            Panel.SetZIndex(_transparentBackground, -1);
            Canvas.Children.Add(TimelineHandle);
            Canvas.Children.Add(VoltageHandle);
            Canvas.Children.Add(_timeLine);
            Canvas.Children.Add(_voltageLine);
            Canvas.Children.Add(_timelineBackground);
            Canvas.Children.Add(_voltageBackground);

            // Handlers are attached once per template application; the rotate items change Mode,
            // and the button opens its own ContextMenu.
            ScaleIndicatorMenuButton.Click += _OpenContextMenuClick;
            _rotateClockwise.Click += _RotateClockwiseClick;
            _rotateCounterclockwise.Click += _RotateCounterClockwiseClick;

            // Each wheel band changes only its own line's tick spacing; the control's OnMouseWheel
            // then marks the event handled.
            _timelineBackground.MouseWheel += _TimelineChangeTickFrequency;
            _voltageBackground.MouseWheel += _VoltageLineChangeTickFrequency;
        }

        /// <summary>
        /// Converts the control's current pixel size back into physical lengths in the shared
        /// properties. Example: ActualHeight 200 at 0.571 px/µV stores about 350 µV; ActualWidth
        /// 300 at 150 px/s stores 2 s.
        /// </summary>
        private void _RefreshScaleIndicatorProperties()
        {
            // Before the first successful _CalculatePositionAndSize both scales are 0; the guard
            // avoids dividing by zero and storing infinities.
            if (ScaleIndicatorProperties == null ||
                _pixelsPerSecond <= 0 ||
                _pixelsPerMicroVolt <= 0)
                return;

            ScaleIndicatorProperties.HeightInVoltage = ActualHeight / _pixelsPerMicroVolt;
            ScaleIndicatorProperties.LengthInSeconds = ActualWidth / _pixelsPerSecond;
        }

        /// <summary>
        /// description of _CalculatePositionAndSize
        /// </summary>
        private void _CalculatePositionAndSize(bool initStartPosition = false)
        {
            try
            {
                // Without properties or a positive sensitivity the scales keep their previous
                // values. The voltage formula divides by Sensitivity, so a value of 0 would give
                // an infinite scale.
                if (ScaleIndicatorProperties == null || Sensitivity <= 0)
                    return;

                // Example: 1500 px showing 10 s gives 150 px per second.
                _pixelsPerSecond = DisplayInfo.DisplayWidthPixels / DisplayInfo.Duration.TotalSeconds;
                // Sensitivity / 10 times the pixel height in mm gives microvolts per pixel, and
                // the reciprocal is pixels per microvolt. Example: Sensitivity 100 with 0.2 mm
                // pixels gives 1 / (10 × 0.2) = 0.5 px/µV.
                _pixelsPerMicroVolt = (1.0 / ((Sensitivity / 10.0) * DisplayInfo.PixelHeightMM));

                // Only when starting fresh are size and offset taken from the stored physical
                // values; otherwise the current layout is kept and only the scales change.
                if (initStartPosition && ScaleIndicatorProperties != null)
                {
                    this.Height = _pixelsPerMicroVolt * ScaleIndicatorProperties.HeightInVoltage;
                    this.Width = _pixelsPerSecond * ScaleIndicatorProperties.LengthInSeconds;
                    var t = Margin;
                    // Margin is a struct, so a copy is edited and then assigned back as a whole;
                    // changing the property in place would not compile.
                    t.Top = ScaleIndicatorProperties.VoltageFromTop / _pixelsPerMicroVolt;
                    t.Left = ScaleIndicatorProperties.SecondsFromLeft * _pixelsPerSecond;

                    // Assigning Margin raises OnPropertyChanged for MarginProperty, which writes
                    // the same values back to the properties outside print view.
                    Margin = t;
                }

                // An unset Width or Height is NaN in WPF; a 0 or NaN size falls back to 200 × 200
                // so the indicator stays visible and can be grabbed.
                if (Height == 0 || Width == 0 || double.IsNaN(Height) || double.IsNaN(Width))
                {
                    Height = 200;
                    Width = 200;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// description of _DisplayInfoPropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _DisplayInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (DisplayInfo != null)
                {
                    // Any DisplayInfo change recomputes the scales without moving the indicator.
                    // Invisible controls are not redrawn, and the IsVisible branch of
                    // OnPropertyChanged rebuilds them when they are shown.
                    _CalculatePositionAndSize(false);
                    if (IsVisible)
                        InvalidateVisual();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// Marking the wheel event handled keeps it from bubbling to ancestors such as a scrolling
        /// trace view once one of the bands has acted on it.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            e.Handled = true;
        }
        /// <summary>
        /// Change the tick frequency for the voltage line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _VoltageLineChangeTickFrequency(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch changes the voltage tick spacing by 1 µV and never goes below 1. A
            // zero delta, or a downward turn at 1, returns without redrawing.
            if (e.Delta > 0)
                ScaleIndicatorProperties.VoltageTickFrequency += 1;
            else if (e.Delta < 0 && ScaleIndicatorProperties.VoltageTickFrequency > 1)
                ScaleIndicatorProperties.VoltageTickFrequency -= 1;
            else return;
            InvalidateVisual();
        }
        /// <summary>
        /// Change the tick frequency for the time line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _TimelineChangeTickFrequency(object sender, MouseWheelEventArgs e)
        {
            // Time tick spacing moves in 5 ms steps (0.005 s). It is lowered only while above
            // 0.005, so it stays about 5 ms or more.
            if (e.Delta > 0)
                ScaleIndicatorProperties.SecondsTickFrequency += 0.005;
            else if (e.Delta < 0 && ScaleIndicatorProperties.SecondsTickFrequency > 0.005)
                ScaleIndicatorProperties.SecondsTickFrequency -= 0.005;
            else return;
            InvalidateVisual();
        }
        /// <summary>
        /// Rotate the scaleindicator clockwise
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _RotateClockwiseClick(object sender, RoutedEventArgs e)
        {
            // Mode counts 0→1→2→3 and wraps to 0. Each step moves the corner where the lines meet
            // from bottom-left to top-left, top-right and bottom-right.
            if (ScaleIndicatorProperties.Mode == 3) ScaleIndicatorProperties.Mode = 0;
            else ScaleIndicatorProperties.Mode++;
            InvalidateVisual();
        }
        /// <summary>
        /// Rotate the scaleindicator counter-clockwise
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _RotateCounterClockwiseClick(object sender, RoutedEventArgs e)
        {
            // The reverse of the clockwise handler: 0 wraps to 3, and every other value steps down
            // by one.
            if (ScaleIndicatorProperties.Mode == 0) ScaleIndicatorProperties.Mode = 3;
            else ScaleIndicatorProperties.Mode--;
            InvalidateVisual();
        }
        /// <summary>
        /// forwars mouse moves to scale indicator
        /// </summary>
        /// <param name="e"></param>
        public void ForwardMouseMove(MouseEventArgs e)
        {
            // Lets another element pass its mouse moves on, running this control's OnMouseMove
            // with the caller's event args.
            this.OnMouseMove(e);
        }
        /// <summary>
        /// Set the color of the scaleindicator to pink
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _SetColorToPink(object sender, RoutedEventArgs e)
        {
            // Both brushes are replaced at once: _color for the lines, major ticks and labels, and
            // _c2 for the minor ticks and the Hz text.
            _color = new SolidColorBrush(Color.FromRgb(255, 0, 204));
            _c2 = new SolidColorBrush(Color.FromRgb(152, 161, 173));
            InvalidateVisual();
        }
        /// <summary>
        /// Set the color of the scaleindicator to black
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _SetColorToBlack(object sender, RoutedEventArgs e)
        {
            // Restores the same two colours the fields start with.
            _color = new SolidColorBrush(Colors.Black);
            _c2 = new SolidColorBrush(Color.FromRgb(36, 134, 255));
            InvalidateVisual();
        }
        /// <summary>
        /// Open context menu on left mouse button
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _OpenContextMenuClick(object sender, RoutedEventArgs e)
        {
            // Only clicks raised by the menu button open its ContextMenu. The menu must be set on
            // the button, for example by the template.
            if (sender == ScaleIndicatorMenuButton) ScaleIndicatorMenuButton.ContextMenu.IsOpen = true;
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {

            // The inner canvas follows the control's size, so Canvas.Right and Canvas.Bottom
            // offsets used by the drawing code are measured from the indicator's right and bottom
            // edges.
            Canvas.Height = sizeInfo.NewSize.Height;
            Canvas.Width = sizeInfo.NewSize.Width;

            // 40 px extra on each side (80 in total), shifted by -40, gives a hit area reaching 40
            // px beyond every edge of the indicator.
            _transparentBackground.Height = Canvas.Height + 80;
            _transparentBackground.Width = Canvas.Width + 80;

            Canvas.SetTop(_transparentBackground, -40);
            Canvas.SetLeft(_transparentBackground, -40);

            // The fading canvas covers exactly the indicator; _DrawIndicator fills it with the
            // current colour at 30% opacity.
            _fadingBackground.Width = Canvas.Width;
            _fadingBackground.Height = Canvas.Height;

            // In print view the stored physical lengths are never overwritten by layout sizes.
            if (!IsInPrintView)
            {
                _RefreshScaleIndicatorProperties();
            }

            // Ticks depend on ActualWidth and ActualHeight, so a size change always causes a full
            // redraw.
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Canvas == null)
                return;

            // Print view hides the menu button, dims the whole control to 30% and removes its
            // background. These changes are not undone here when print view ends.
            if (IsInPrintView)
            {
                ScaleIndicatorMenuButton.Visibility = Visibility.Hidden;
                Opacity = 0.3;
                Background = null;
            }
            // Drawing adds and removes canvas children on every render pass, not only when values
            // change.
            _DrawIndicator();
        }
        /// <summary>
        /// Draw the scaleindicator
        /// </summary>
        private void _DrawIndicator()
        {
            if (ScaleIndicatorProperties == null)
                return;

            if (Sensitivity == 0)
                return;

            if (DisplayInfo == null) return;

            // Positions come first: the tick loops read the line end points (X1/X2, Y1/Y2) that
            // these methods set.
            _PositionMenuButton();
            _PositionTimeLine();
            _PositionVoltageLine();

            // Brushes are applied on every pass, so a colour change needs only InvalidateVisual.
            _timeLine.Stroke = _color;
            TimelineHandle.Stroke = _color;
            _voltageLine.Stroke = _color;
            VoltageHandle.Stroke = _color;
            _fadingBackground.Background = _color;
            _fadingBackground.Opacity = 0.30;
            _transparentBackground.Background = Brushes.Transparent;
            // Each tick method removes its own previously tagged children first, so repeated
            // renders do not pile up ticks.
            _DrawTimelineTicks();
            _DrawVoltageTicks();
        }
        /// <summary>
        /// Position the voltage line depending on the mode
        /// </summary>
        private void _PositionVoltageLine()
        {
            // The voltage line always spans the full height; Mode decides which vertical edge it
            // sits on and at which end its handle is placed.
            var t = ScaleIndicatorProperties.Mode;
            _voltageLine.Y1 = 0.0;
            _voltageLine.Y2 = ActualHeight;
            _voltageBackground.Height = ActualHeight;
            // Modes 0 and 1 put the line on the left edge, and modes 2 and 3 on the right edge.
            // The handle and the 30 px wheel band are centred on the line by subtracting half
            // their width.
            if (t == 0 || t == 1)
            {
                Canvas.SetLeft(_voltageLine, 0);
                Canvas.SetLeft(VoltageHandle, -1d * (VoltageHandle.Width / 2));
                Canvas.SetLeft(_voltageBackground, -1d * (_voltageBackground.Width / 2));
            }
            else if (t == 2 || t == 3)
            {
                Canvas.SetLeft(_voltageLine, ActualWidth);
                Canvas.SetLeft(VoltageHandle, ActualWidth - (VoltageHandle.Width / 2));
                Canvas.SetLeft(_voltageBackground, ActualWidth - (_voltageBackground.Width / 2));
            }
            // The handle sits at the end away from the corner: above the top edge for modes 0 and
            // 3, whose time line is at the bottom, and below the bottom edge for modes 1 and 2.
            if (t == 0 || t == 3)
            {
                Canvas.SetTop(VoltageHandle, -1d * VoltageHandle.Height);
            }
            else if (t == 1 || t == 2)
            {
                Canvas.SetTop(VoltageHandle, ActualHeight);
            }
        }
        /// <summary>
        /// Position the time line depending on the mode
        /// </summary>
        private void _PositionTimeLine()
        {
            // The time line always spans the full width; only its vertical position and the side
            // of its handle depend on Mode.
            _timeLine.X1 = 0.0;
            _timeLine.X2 = ActualWidth;
            _timelineBackground.Width = ActualWidth;
            Canvas.SetLeft(_timeLine, 0);


            var t = ScaleIndicatorProperties.Mode;

            // Modes 0 and 3 put the time line on the bottom edge, and modes 1 and 2 on the top
            // edge. The handle and the 30 px band are centred vertically on it.
            if (t == 0 || t == 3)
            {
                Canvas.SetTop(_timeLine, ActualHeight);
                Canvas.SetTop(TimelineHandle, ActualHeight - TimelineHandle.Height / 2);
                Canvas.SetTop(_timelineBackground, ActualHeight - _timelineBackground.Height / 2);
            }
            else if (t == 1 || t == 2)
            {
                Canvas.SetTop(_timeLine, 0);
                Canvas.SetTop(TimelineHandle, -1d * TimelineHandle.Height / 2);
                Canvas.SetTop(_timelineBackground, -1d * _timelineBackground.Height / 2);
            }
            // The handle sits just past the far end of the line: beyond the right edge when the
            // corner is on the left (modes 0 and 1), and fully beyond the left edge otherwise.
            if (t == 0 || t == 1)
            {
                Canvas.SetLeft(TimelineHandle, ActualWidth);
            }
            else if (t == 2 || t == 3)
            {
                Canvas.SetLeft(TimelineHandle, -1d * TimelineHandle.Width);
            }
        }
        /// <summary>
        /// Position menu button on indicator according to the mode
        /// </summary>
        private void _PositionMenuButton()
        {
            // The button is placed 20 px outside the time-line edge, below for modes 0 and 3 and
            // above for modes 1 and 2. Its horizontal offset depends on which side the voltage
            // line is on.
            var t = ScaleIndicatorProperties.Mode;
            if (t == 0 || t == 3)
            {
                Canvas.SetTop(ScaleIndicatorMenuButton, ActualHeight + 20);
            }
            if (t == 1 || t == 2)
            {
                Canvas.SetTop(ScaleIndicatorMenuButton, -20 - ScaleIndicatorMenuButton.Height);
            }
            if (t == 0 || t == 1)
            {
                Canvas.SetLeft(ScaleIndicatorMenuButton, -20 - ScaleIndicatorMenuButton.Height);
            }
            if (t == 2 || t == 3)
            {
                Canvas.SetLeft(ScaleIndicatorMenuButton, ActualWidth - 20);
            }
        }
        /// <summary>
        /// Draw time ticks depending on mode
        /// </summary>
        private void _DrawTimelineTicks()
        {
            // Removes every child tagged "timelineTick", which includes the minor and major ticks,
            // their labels and the summary label added at the end of this method.
            _ClearTimelineTicks();
            _SetMillisecondsTimelineFrequency();
            // Minor tick spacing in pixels. Example: 0.02 s at 150 px/s gives 3 px. Values under 1
            // px are raised to 1 so the loop always advances.
            _timeFrequencyInPixels = ScaleIndicatorProperties.SecondsTickFrequency * _pixelsPerSecond;
            if (_timeFrequencyInPixels < 1) _timeFrequencyInPixels = 1;
            if (_timeFrequencyInPixels == 0 || _pixelsPerSecond == 0) return;
            // Major tick spacing in pixels. Example: a 1 s interval at 150 px/s puts a major tick
            // every 150 px.
            double timelineTickMarkFrequencyPixels = _secTickMarkFrequency * _pixelsPerSecond;
            int mode = ScaleIndicatorProperties.Mode;

            // Ticks are centred on the time line: half a tick length above and below the bottom
            // edge (modes 0 and 3) or the top edge (modes 1 and 2).
            double tickMarkY = 0.0;

            if (mode == 0 || mode == 3)
                tickMarkY = ActualHeight - (_tickMarkLengthTimeline / 2);
            else if (mode == 1 || mode == 2)
                tickMarkY = -0.0 - (_tickMarkLengthTimeline / 2);

            // With the corner on the left (modes 0 and 1), ticks run left to right from the
            // corner, so labels count up from 0 at the voltage line.
            if (mode == 0 || mode == 1)
            {
                // Minor ticks use _c2 and the plain tick length. The loop stops before X2, so no
                // minor tick is drawn exactly at the right end.
                for (double x = _timeLine.X1; x < _timeLine.X2; x += _timeFrequencyInPixels)
                {
                    var line = new Line()
                    {
                        Stroke = _c2,
                        StrokeThickness = _tickMarkWeightTimeline,
                        X1 = 0,
                        X2 = 0.0,
                        Y1 = 0.0,
                        Y2 = _tickMarkLengthTimeline,
                        IsHitTestVisible = false,
                        Uid = "timelineTick"
                    };

                    Canvas.Children.Add(line);
                    Canvas.SetLeft(line, x);
                    Canvas.SetTop(line, tickMarkY);
                }
                // Counts seconds from the corner for the major-tick labels.
                double tickCounter2 = 0.0;
                for (double x = _timeLine.X1; x < _timeLine.X2; x += timelineTickMarkFrequencyPixels)
                {
                    var line = new Line()
                    {
                        Stroke = _color,
                        StrokeThickness = _tickMarkWeightTimeline,
                        X1 = 0,
                        X2 = 0.0,
                        Y1 = 0.0,
                        Y2 = _tickMarkLengthTimeline + 2.0,
                        IsHitTestVisible = false,
                        Uid = "timelineTick"
                    };

                    Canvas.Children.Add(line);
                    Canvas.SetLeft(line, x);
                    Canvas.SetTop(line, tickMarkY);

                    // The counter grows only by _secTickMarkFrequency, so the test holds on each
                    // pass and every major tick gets a label. With a 2 s interval the labels read
                    // 0, 2000, 4000 ms.
                    if (tickCounter2 % _secTickMarkFrequency == 0)
                    {
                        // The counter holds seconds; CreateTickLabel turns it into milliseconds,
                        // so 1 s is shown as 1000.
                        var tickLabel = CreateTickLabel(tickCounter2);
                        Canvas.Children.Add(tickLabel);
                        Canvas.SetLeft(tickLabel, x - (tickLabel.Width / 2));

                        // Labels go 20 px outside the time-line edge. Bottom -20 places a label
                        // just below the bottom edge in mode 0, and Top -20 just above the top
                        // edge in mode 1.
                        if (ScaleIndicatorProperties.Mode == 0)
                        {
                            Canvas.SetBottom(tickLabel, -20);
                        }
                        else if (ScaleIndicatorProperties.Mode == 1)
                            Canvas.SetTop(tickLabel, -20);

                        tickCounter2 += _secTickMarkFrequency;
                    }
                }
            }
            else if (mode == 2 || mode == 3)
            {
                // With the corner on the right (modes 2 and 3), ticks march leftwards from X2, so
                // counting again starts at the voltage line. The >= bound includes a tick at X1.
                for (double x = _timeLine.X2; x >= _timeLine.X1; x -= _timeFrequencyInPixels)
                {
                    var line = new Line()
                    {
                        Stroke = _c2,
                        StrokeThickness = _tickMarkWeightTimeline,
                        X1 = 0,
                        X2 = 0.0,
                        Y1 = 0.0,
                        Y2 = _tickMarkLengthTimeline,
                        IsHitTestVisible = false,
                        Uid = "timelineTick"
                    };
                    Canvas.Children.Add(line);
                    Canvas.SetLeft(line, x);
                    Canvas.SetTop(line, tickMarkY);
                }
                double tickCounter2 = 0.0;
                // Same major-tick and label pattern as for modes 0 and 1, mirrored to start from
                // the right edge.
                for (double x = _timeLine.X2; x >= _timeLine.X1; x -= timelineTickMarkFrequencyPixels)
                {
                    var line = new Line()
                    {
                        Stroke = _color,
                        StrokeThickness = _tickMarkWeightTimeline,
                        X1 = 0,
                        X2 = 0.0,
                        Y1 = 0.0,
                        Y2 = _tickMarkLengthTimeline + 2.0,
                        IsHitTestVisible = false,
                        Uid = "timelineTick"
                    };

                    Canvas.Children.Add(line);
                    Canvas.SetLeft(line, x);
                    Canvas.SetTop(line, tickMarkY);

                    // As in the other branch, every major tick gets a label; mode 2 places it
                    // above the top edge and mode 3 below the bottom edge.
                    if (tickCounter2 % _secTickMarkFrequency == 0)
                    {
                        var tickLabel = CreateTickLabel(tickCounter2);
                        Canvas.Children.Add(tickLabel);
                        Canvas.SetLeft(tickLabel, x - (tickLabel.Width / 2));

                        if (ScaleIndicatorProperties.Mode == 2)
                            Canvas.SetTop(tickLabel, -20);
                        else if (ScaleIndicatorProperties.Mode == 3)
                        {
                            Canvas.SetBottom(tickLabel, -20);
                        }

                        tickCounter2 += _secTickMarkFrequency;
                    }
                }
            }
            // The summary shows total length and minor-tick rate in two colours. Example: 0.2 s
            // and 0.02 s give "200 ms / 50Hz", the rate being 1 / 0.02 rounded to one decimal.
            var tt = new TextBlock();
            tt.IsHitTestVisible = false;
            tt.Inlines.Add(new Run(_FromSecondsToMilliseconds(ScaleIndicatorProperties.LengthInSeconds).ToString() + " ms / ")
            {
                Foreground = _color
            });
            tt.Inlines.Add(new Run(Math.Round(1 / ScaleIndicatorProperties.SecondsTickFrequency, 1).ToString() + "Hz")
            {
                Foreground = _c2
            });
            // Setting text
            var label = new Label()
            {
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
                Uid = "timelineTick"
            };
            label.IsHitTestVisible = false;
            label.Content = tt;
            Canvas.Children.Add(label);

            // The summary sits near the time line's far end from the corner: ActualWidth - 50 for
            // modes 0 and 1, or -30 for modes 2 and 3. It is placed 20 px below or 40 px above the
            // indicator.
            if (mode == 0 || mode == 1)
            {
                Canvas.SetLeft(label, ActualWidth - 50);
            }
            else if (mode == 2 || mode == 3)
            {
                Canvas.SetLeft(label, -30);
            }

            if (mode == 0 || mode == 3)
            {
                Canvas.SetTop(label, ActualHeight + 20);
            }
            else if (mode == 1 || mode == 2)
            {
                Canvas.SetTop(label, -40);
            }
        }
        /// <summary>
        /// create time ticks
        /// </summary>
        /// <param name="milliseconds"></param>
        private Label CreateTickLabel(double milliseconds)
        {
            // Fixed 38 × 13 size with centred content, so subtracting half the width in the
            // callers centres the label on its tick.
            var label = new Label
            {
                Content = _FromSecondsToMilliseconds(milliseconds),
                IsHitTestVisible = false,
                Foreground = _color,
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
                Uid = "timelineTick",
                Width = 38,
                Height = 13,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            return label;
        }
        /// <summary>
        /// remove time ticks
        /// </summary>
        private void _ClearTimelineTicks()
        {
            // Matches are collected first and removed afterwards so the child collection is not
            // changed while it is being enumerated.
            var remove = new List<UIElement>();
            foreach (UIElement item in Canvas.Children)
            {
                if (item.Uid == "timelineTick")
                {
                    remove.Add(item);
                }
            }

            foreach (UIElement t in remove)
            {
                Canvas.Children.Remove(t);
            }
        }
        /// <summary>
        /// Draw voltage ticks deppending on mode
        /// </summary>
        private void _DrawVoltageTicks()
        {
            _ClearVoltageTicks();
            // Voltage tick spacing in pixels. Example: 10 µV at 0.5 px/µV gives 5 px, and anything
            // under 1 px is raised to 1.
            _voltageFrequencyInPixels = ScaleIndicatorProperties.VoltageTickFrequency * _pixelsPerMicroVolt;
            if (_voltageFrequencyInPixels < 1) _voltageFrequencyInPixels = 1;
            if (_voltageFrequencyInPixels == 0 || _pixelsPerMicroVolt == 0) return;
            var mode = ScaleIndicatorProperties.Mode;
            // Ticks start at the corner: downwards from the top for modes 1 and 2, upwards from
            // the bottom for modes 0 and 3.
            if (mode == 1 || mode == 2)
            {
                double tickCounter = 0.0;
                for (double y = _voltageLine.Y1; y < _voltageLine.Y2; y += _voltageFrequencyInPixels)
                {

                    var line = new Line()
                    {
                        Stroke = _color,
                        StrokeThickness = _tickMarkWeightVoltageLine,
                        X1 = 0.0,
                        X2 = _tickMarkLengthVoltageLine,
                        Y1 = 0.0,
                        Y2 = 0.0,
                        IsHitTestVisible = false,
                        Uid = "voltageTick"
                    };
                    Canvas.Children.Add(line);

                    if (Sensitivity <= 70)
                    {
                        line.StrokeThickness = 1.0;
                    }
                    Canvas.SetTop(line, y);
                    if (mode == 1)
                    {
                        // Ticks are centred on the voltage line. Left -4 works when the line is at
                        // x = 0. Right -4 measures from the canvas's right edge, where the line
                        // sits in modes 2 and 3.
                        Canvas.SetLeft(line, (0.0 - (_tickMarkLengthVoltageLine / 2)));
                    }
                    else if (mode == 2)
                    {
                        Canvas.SetRight(line, (0.0 - (_tickMarkLengthVoltageLine / 2)));
                    }

                    tickCounter += ScaleIndicatorProperties.VoltageTickFrequency;
                }
            }
            else if (mode == 0 || mode == 3)
            {
                double tickCounter = 0.0;
                // Counting down from ActualHeight with >= includes a tick at the top edge y = 0
                // whenever the height is a whole multiple of the spacing.
                for (double y = _voltageLine.Y2; y >= _voltageLine.Y1; y -= _voltageFrequencyInPixels)
                {
                    //line
                    var line = new Line()
                    {
                        Stroke = _color,
                        StrokeThickness = _tickMarkWeightVoltageLine,
                        X1 = 0,
                        X2 = _tickMarkLengthVoltageLine,
                        Y1 = 0.0,
                        Y2 = 0.0,
                        IsHitTestVisible = false,
                        Uid = "voltageTick"
                    };
                    Canvas.Children.Add(line);
                    Canvas.SetTop(line, y);
                    if (mode == 0)
                    {
                        Canvas.SetLeft(line, (0.0 - (_tickMarkLengthVoltageLine / 2)));
                    }
                    else if (mode == 3)
                    {
                        Canvas.SetRight(line, (0.0 - (_tickMarkLengthVoltageLine / 2)));
                    }

                    tickCounter += ScaleIndicatorProperties.VoltageTickFrequency;
                }
            }
            // Example text: HeightInVoltage 349.6 and spacing 10 give "350 µV / 10 µV". The total
            // is rounded to a whole number and the spacing to one decimal.
            var label = new Label()
            {
                Content = Math.Round(ScaleIndicatorProperties.HeightInVoltage) + " µV / " + Math.Round(ScaleIndicatorProperties.VoltageTickFrequency, 1) + " µV",
                IsHitTestVisible = false,
                Foreground = _color,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
                Uid = "voltageTick"
            };
            label.IsHitTestVisible = false;
            Canvas.Children.Add(label);
            // The label sits 15 px beyond the voltage line's far end from the corner. Modes 0 and
            // 3 use Bottom = ActualHeight + 15, which puts it above the top edge. Modes 1 and 2
            // use Top = ActualHeight + 15, which puts it below the bottom edge.
            if (mode == 0)
            {
                Canvas.SetLeft(label, -20);
                Canvas.SetBottom(label, ActualHeight + 15);
            }
            else if (mode == 1)
            {
                Canvas.SetLeft(label, -20);
                Canvas.SetTop(label, ActualHeight + 15);
            }
            else if (mode == 2)
            {
                Canvas.SetRight(label, -20);
                Canvas.SetTop(label, ActualHeight + 15);
            }
            else if (mode == 3)
            {
                Canvas.SetRight(label, -20);
                Canvas.SetBottom(label, ActualHeight + 15);
            }
        }
        /// <summary>
        /// remove voltage ticks
        /// </summary>
        private void _ClearVoltageTicks()
        {
            // Collects before removing, for the same reason as _ClearTimelineTicks; only children
            // tagged "voltageTick" are affected.
            var remove = new List<UIElement>();
            foreach (UIElement item in Canvas.Children)
            {
                if (item.Uid == "voltageTick")
                {
                    remove.Add(item);
                }
            }

            foreach (UIElement t in remove)
            {
                Canvas.Children.Remove(t);
            }
        }
        #region Dependency properties

        /// <summary>
        /// ScaleIndicatorProperties dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleIndicatorPropertiesProperty =
            DependencyProperty.Register(nameof(ScaleIndicatorProperties), typeof(ScaleIndicatorProperties), typeof(ScaleIndicator));

        /// <summary>
        /// The length in seconds and height in voltage of the scale indicator.
        /// </summary>
        public ScaleIndicatorProperties ScaleIndicatorProperties
        {
            get => (ScaleIndicatorProperties)GetValue(ScaleIndicatorPropertiesProperty);
            set => SetValue(ScaleIndicatorPropertiesProperty, value);
        }

        /// <summary>
        /// DisplayInfo dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayInfoProperty =
            DependencyProperty.Register(nameof(DisplayInfo), typeof(DisplayInfo), typeof(ScaleIndicator), new PropertyMetadata(default(DisplayInfo)));

        /// <summary>
        /// Dependency property for DisplayInfo
        /// </summary>
        public DisplayInfo DisplayInfo
        {
            get => (DisplayInfo)GetValue(DisplayInfoProperty);
            set => SetValue(DisplayInfoProperty, value);
        }
        /// <summary>
        /// Sensitivity dependency property.
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty =
            DependencyProperty.Register(nameof(Sensitivity),
            typeof(double), typeof(ScaleIndicator),
            new PropertyMetadata(default(double)));
        /// <summary>
        /// Dependency property for Sensitivity
        /// </summary>
        public double Sensitivity
        {
            get => (double)GetValue(SensitivityProperty);
            set => SetValue(SensitivityProperty, value);
        }

        /// <summary>
        /// IsInPrintView dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInPrintViewProperty = 
            DependencyProperty.Register(nameof(IsInPrintView), typeof(bool), typeof(ScaleIndicator),
            new PropertyMetadata(default(bool)));
        
        /// <summary>
        /// Boolean for checking if indicator is in print view.
        /// </summary>
        public bool IsInPrintView
        {
            get => (bool)GetValue(IsInPrintViewProperty);   
                       
            set => SetValue(IsInPrintViewProperty, value);
        }

        /// <summary>
        /// Settings for scale-indicator.
        /// </summary>
        static ScaleIndicator()
        {
            // Makes WPF look up this control's default style by its own type; that style's
            // template must supply the PART_ elements OnApplyTemplate reads.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScaleIndicator), 
                new FrameworkPropertyMetadata(typeof(ScaleIndicator)));
        }

        #endregion

        /// <summary>
        /// Convert tick mark from seconds to milliseconds
        /// </summary>
        /// <param name="seconds">Tick mark</param>
        /// <returns>Time in milliseconds</returns>
        private double _FromSecondsToMilliseconds(double seconds)
        {
            // Example: 0.25 s becomes 250 ms. The callers pass both label counters and the total
            // length in seconds.
            return TimeSpan.FromSeconds(seconds).TotalMilliseconds;
        }
        /// <summary>
        /// Set tick mark frequency in milliseconds depending on sweep speed
        /// </summary>
        private void _SetMillisecondsTimelineFrequency()
        {

            // Chooses the seconds between labelled major ticks from the timebase. Example: a value
            // of 25 gives 1 s, 8 to 10 give 2 s, and values below 8 give 4 s.
            if (DisplayInfo.Timebase.Value > 10)
            {
                _secTickMarkFrequency = 1;
            }
            else if (DisplayInfo.Timebase.Value <= 10 && DisplayInfo.Timebase.Value >= 8)
            {
                _secTickMarkFrequency = 2;
            }
            else if (DisplayInfo.Timebase.Value < 8)
            {
                _secTickMarkFrequency = 4;
            }
        }
    }
}
