/*
 * Draws a calibration ruler on a canvas: a bordered strip RulerSize long in the chosen direction,
 * with tick marks and a draggable thumb at its far end. Dragging the thumb grows or shrinks
 * RulerSize. Each RulerSize change resizes the canvas and the border, and recomputes PixelWidth or
 * PixelHeight as the millimetres the ruler stands for divided by its length. Setting PixelWidth or
 * PixelHeight from outside runs the same formula the other way to set RulerSize. The border and
 * thumb are created in the constructor but only sized, styled and added once Initialized fires,
 * and none of the property syncing runs while DataContext is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ralvaTra.Localization;
using ralvaTra.Signum.Controls;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Extensions;

namespace ralvaTra.Signum.Controls.Settings.Calibration
{
    using Brushes = System.Windows.Media.Brushes;
    /// <summary>
    /// The canvas has only two children, the border and the thumb; the tick marks are drawn
    /// directly in OnRender.
    /// </summary>
    public class CalibrationRuler : Canvas
    {
        /// <summary>
        /// Count of major divisions; with the default 10 and UnitSizeInMM 10 the ruler stands for
        /// 100 mm.
        /// </summary>
        public static readonly DependencyProperty NumberOfUnitsProperty = DependencyProperty.Register(name: "NumberOfUnits", propertyType: typeof(int),
            ownerType: typeof(CalibrationRuler), typeMetadata: new PropertyMetadata(10));

        /// <summary>
        /// Subdivisions per unit; ticks are drawn for positions 1 to NumberOfSubUnits-1 inside each
        /// unit, so a value of 1 draws none.
        /// </summary>
        public static readonly DependencyProperty NumberOfSubUnitsProperty = DependencyProperty.Register(name: "NumberOfSubUnits", propertyType: typeof(int),
            ownerType: typeof(CalibrationRuler), typeMetadata: new PropertyMetadata(10));

        /// <summary>
        /// Length of the ruler along its direction in device-independent pixels; OnPropertyChanged
        /// sizes the border from its absolute value.
        /// </summary>
        public static readonly DependencyProperty RulerSizeProperty = DependencyProperty.Register(name: "RulerSize", propertyType: typeof(double),
            ownerType: typeof(CalibrationRuler), typeMetadata: new PropertyMetadata(370.0));

        /// <summary>
        /// No default metadata, so Direction starts as Horizontal, the enum's zero value; it is
        /// read when Initialized fires and is not handled in OnPropertyChanged, so changing it
        /// later does not rebuild the border or thumb layout.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(name: "Direction", propertyType: typeof(RulerDirection),
            ownerType: typeof(CalibrationRuler));

        /// <summary>
        /// Millimetres per pixel, kept in step with RulerSize in both directions; the default of
        /// zero is ignored when it changes.
        /// </summary>
        public static readonly DependencyProperty PixelWidthProperty = DependencyProperty.Register(name: "PixelWidth", propertyType: typeof(double),
          ownerType: typeof(CalibrationRuler));

        public static readonly DependencyProperty PixelHeightProperty = DependencyProperty.Register(name: "PixelHeight", propertyType: typeof(double),
         ownerType: typeof(CalibrationRuler));

        /// <summary>
        /// Millimetres per unit; it is multiplied by NumberOfUnits as integers before the division
        /// by a double, so both formulas work with the total length in mm.
        /// </summary>
        public static readonly DependencyProperty UnitSizeInMMProperty = DependencyProperty.Register(name: "UnitSizeInMM", propertyType: typeof(int),
         ownerType: typeof(CalibrationRuler), typeMetadata: new PropertyMetadata(10));

        readonly Border _Border;
        readonly Thumb _Thumb;

        /// <summary>
        /// Tick lengths, measured inward from the bottom edge of a horizontal ruler or the right
        /// edge of a vertical one: unit marks get the big tick, the middle subdivision the medium
        /// one, and all others the small one.
        /// </summary>
        private int _BigTickSize = 20;
        private int _MediumTickSize = 15;
        private int _SmallTickSize = 10;
        private double _BrushWidth = 1.0;
        private Brush _BrushColor = Brushes.Black;
        private double _BorderThickness = 1.0;
        /// <summary>
        /// Thickness of the thumb along the ruler axis; after a RulerSize change the canvas extent
        /// is RulerSize plus this, so the thumb sits just past the end of the border.
        /// </summary>
        private double _ThumbWidth = 10.0;

        public int NumberOfUnits
        {
            get { return (int)GetValue(NumberOfUnitsProperty); }
            set { SetValue(NumberOfUnitsProperty, value); }
        }

        public int NumberOfSubUnits
        {
            get { return (int)GetValue(NumberOfSubUnitsProperty); }
            set { SetValue(NumberOfSubUnitsProperty, value); }
        }

        public double RulerSize
        {
            get { return (double)GetValue(RulerSizeProperty); }
            set { SetValue(RulerSizeProperty, value); }
        }

        public RulerDirection Direction
        {
            get { return (RulerDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        public double PixelWidth
        {
            get { return (double)GetValue(PixelWidthProperty); }
            set { SetValue(PixelWidthProperty, value); }
        }

        public double PixelHeight
        {
            get { return (double)GetValue(PixelHeightProperty); }
            set { SetValue(PixelHeightProperty, value); }
        }

        public int UnitSizeInMM
        {
            get { return (int)GetValue(UnitSizeInMMProperty); }
            set { SetValue(UnitSizeInMMProperty, value); }
        }

        public CalibrationRuler()
        {
            _Border = new Border();
            _Thumb = new Thumb();

            // Layout waits for Initialized so that Direction, RulerSize, Width and Height set in
            // markup are already applied when the children are sized.
            Initialized += _RulerInitialized;
        }

        private void _RulerInitialized(object sender, EventArgs e)
        {
            if (Direction == RulerDirection.Horizontal)
            {
                _Border.Width = RulerSize;
                _Border.Height = Height;
            }
            else
            {
                _Border.Height = RulerSize;
                _Border.Width = Width;
            }

            _Border.BorderBrush = _BrushColor;
            _Border.BorderThickness = new Thickness(_BorderThickness);

            Children.Add(_Border);

            if (Direction == RulerDirection.Horizontal)
            {

                _Thumb.Width = _ThumbWidth;
                _Thumb.Height = Height;

                // The thumb is anchored to the far edge of the canvas, so it follows the canvas as
                // Width or Height grows.
                Canvas.SetRight(_Thumb, 0.0);
            }
            else
            {
                _Thumb.Height = _ThumbWidth;
                _Thumb.Width = Width;

                Canvas.SetBottom(_Thumb, 0.0);
            }

            _Thumb.DragDelta += _ThumbDragDelta;

            Children.Add(_Thumb);

            // A horizontal ruler takes the style keyed RulerThumbStyleVertical and a vertical one
            // RulerThumbStyleHorizontal; FindResource throws if the key cannot be found.
            if (Direction == RulerDirection.Horizontal)
            {
                _Thumb.Style = (Style)this.FindResource(resourceKey: "RulerThumbStyleVertical");
            }
            else
            {
                _Thumb.Style = (Style)this.FindResource(resourceKey: "RulerThumbStyleHorizontal");
            }

            _Thumb.Cursor = Cursors.Hand;
            _Thumb.ToolTip = new TextBlock()
            {
                Text = Strings.CalibrationRulerToolTip
            };
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Without a DataContext every sync below is skipped, so a drag then changes only Width
            // or Height and RulerSize.
            if (DataContext == null)
                return;

            // Example: RulerSize 370 with 10 units of 10 mm gives PixelWidth = 100 / 370 ≈ 0.270
            // mm per pixel. Setting PixelWidth re-enters this method and sets RulerSize = 100 /
            // 0.270… The loop stops once the value equals the current one, because an equal
            // dependency value raises no further change. A negative RulerSize comes back positive
            // this way.
            if (e.Property == RulerSizeProperty)
            {
                if (Direction == RulerDirection.Horizontal)
                {
                    var size = Math.Abs(RulerSize);
                    // The canvas is the border plus the thumb thickness; SetRight is applied again
                    // so the thumb stays at the new right edge.
                    Width = size + _ThumbWidth;

                    _Border.Width = size;
                    Canvas.SetRight(_Thumb, 0.0);
                    PixelWidth = NumberOfUnits * UnitSizeInMM / size;

                }
                else
                {
                    var size = Math.Abs(RulerSize);
                    Height = size + _ThumbWidth;
                    _Border.Height = size;
                    Canvas.SetBottom(_Thumb, 0.0);

                    PixelHeight = NumberOfUnits * UnitSizeInMM / size;
                }
            }
            else if (e.Property == WidthProperty)
            {
                // Only the cross-axis size is copied onto the border and thumb; along the axis
                // their size comes from RulerSize.
                if (Direction == RulerDirection.Vertical)
                {
                    _Border.Width = Width;
                    _Thumb.Width = Width;
                }
            }
            else if (e.Property == HeightProperty)
            {
                if (Direction == RulerDirection.Horizontal)
                {
                    _Border.Height = Height;
                    _Thumb.Height = Height;
                }
            }
            else if (e.Property == PixelHeightProperty)
            {
                // Either pixel property sets RulerSize, whatever the Direction. Zero is skipped,
                // so the unset default leaves RulerSize untouched. Example: PixelHeight 0.25 with
                // 100 mm gives RulerSize 400.
                if (PixelHeight != 0.0)
                    RulerSize = NumberOfUnits * UnitSizeInMM / PixelHeight;
            }
            else if (e.Property == PixelWidthProperty)
            {
                if (PixelWidth != 0.0)
                    RulerSize = NumberOfUnits * UnitSizeInMM / PixelWidth;
            }
        }

        private void _ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The drag delta is added to both the canvas extent and RulerSize. When a DataContext
            // is present, the RulerSize change then resets Width or Height to the absolute size
            // plus the thumb thickness.
            if (Direction == RulerDirection.Horizontal)
            {
                var changedHorizontalStep = e.HorizontalChange;
                // Any exception from either setter is swallowed. If Width throws, as WPF does for
                // a negative value, RulerSize is not changed for this step.
                try
                {
                    Width += changedHorizontalStep;
                    RulerSize += changedHorizontalStep;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                var changedVerticalStep = e.VerticalChange;
                try
                {
                    Height += changedVerticalStep;
                    RulerSize += changedVerticalStep;
                }
                catch (Exception)
                {
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Example: RulerSize 370 and 10 units give 37 px per unit and 3.7 px per subunit; a
            // NumberOfUnits of zero leaves the outer loop empty.
            var unitSize = RulerSize / NumberOfUnits;
            var subUnitSize = unitSize / NumberOfSubUnits;

            var pen = new Pen(_BrushColor, _BrushWidth);
            if (Direction == RulerDirection.Horizontal)
            {

                for (var ctrUnit = 0; ctrUnit < NumberOfUnits; ctrUnit++)
                {
                    var ctrStart = new Point(ctrUnit * unitSize, Height);
                    var ctrFinish = new Point(ctrUnit * unitSize, Height - _BigTickSize);

                    // No big tick is drawn at position 0, and the loop stops before NumberOfUnits,
                    // so both ends of the ruler are marked only by the border.
                    if (ctrUnit > 0)
                    {
                        dc.DrawLine(pen, ctrStart, ctrFinish);
                    }

                    // ctrStart moves forward one subunit on each pass. In unit 2 of the example
                    // the ticks fall at 77.7, 81.4 … 107.3, and the medium tick at
                    // NumberOfSubUnits / 2 = 5 lands at 92.5. Because of integer division, 5
                    // subunits put the medium tick on the second subdivision.
                    for (int ctrSubUnits = 1; ctrSubUnits < NumberOfSubUnits; ctrSubUnits++)
                    {
                        var xPos = ctrStart.X;

                        ctrStart = new Point(xPos + subUnitSize, Height);

                        if (ctrSubUnits != NumberOfSubUnits / 2)
                        {
                            ctrFinish = new Point(xPos + subUnitSize, Height - _SmallTickSize);
                        }
                        else
                        {
                            ctrFinish = new Point(xPos + subUnitSize, Height - _MediumTickSize);
                        }
                        dc.DrawLine(pen, ctrStart, ctrFinish);
                    }
                }
            }
            else
            {
                // Same as the horizontal case with x and y swapped; ticks hang leftward from the
                // right edge.
                for (var ctrUnit = 0; ctrUnit < NumberOfUnits; ctrUnit++)
                {
                    var ctrStart = new Point(Width, ctrUnit * unitSize);
                    var ctrFinish = new Point(Width - _BigTickSize, ctrUnit * unitSize);

                    if (ctrUnit > 0)
                    {
                        dc.DrawLine(pen, ctrStart, ctrFinish);
                    }

                    for (var ctrSubUnits = 1; ctrSubUnits < NumberOfSubUnits; ctrSubUnits++)
                    {
                        var yPos = ctrStart.Y;

                        ctrStart = new Point(Width, yPos + subUnitSize);

                        if (ctrSubUnits != NumberOfSubUnits / 2)
                        {
                            ctrFinish = new Point(Width - _SmallTickSize, yPos + subUnitSize);
                        }
                        else
                        {
                            ctrFinish = new Point(Width - _MediumTickSize, yPos + subUnitSize);
                        }
                        dc.DrawLine(pen, ctrStart, ctrFinish);
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal is the zero value and therefore the default for Direction.
        /// </summary>
        public enum RulerDirection { Horizontal, Vertical };
    }
}
