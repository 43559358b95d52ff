/*
 * Shows trend values in bpm, with horizontal red grid lines at the tick bar's positions drawn
 * under the data image. OnApplyTemplate finds the tick bar and the canvas under the image, then
 * lowers the image opacity so the lines stay visible. _WriteToMap sets the trace opacity before
 * delegating to the base drawing. _DrawLabelHeader rebuilds the lines only when the canvas height
 * or the pixels-per-unit ratio has changed.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.Transformations
{
    using Brushes = System.Windows.Media.Brushes;
    /// <summary>
    /// Trend display with grid lines at the scale ticks
    /// </summary>
    public class PanTompkinsTrend : GeneralTrend
    {
        /* fields */
        private Canvas _imageUnder;
        /// <summary>
        /// The tick bar supplies the tick values and the minimum and maximum used to place the
        /// lines.
        /// </summary>
        private ralvaTra.Signum.Controls.CommonControls.NumberTickBar _tickBar;
        /// <summary>
        /// Together with _unit2pixels, this records the geometry of the last grid drawing.
        /// </summary>
        private double _lastHeaderHeight;
        private double _unit2pixels;

        public PanTompkinsTrend()
        {
            double[] array = { 50, 100, 150, 200, 250, 300 };
            MaxAmplitudes = new Toolbox.Utils.ValuesWithUnit(array, "bpm", 0, "MaxAmplitudes", "MaxAmplitude");
            // The choices run up to 300 bpm, and 0 to 250 is the preselected range.
            MaxAmplitudes.Select(250);
            array = new double[] { 0, 50, 100, 150, 200, 250 };
            MinAmplitudes = new Toolbox.Utils.ValuesWithUnit(array, "bpm", 0, "MinAmplitudes", "MinAmplitude");
            MinAmplitudes.Select(0);
            _traceOpacity = 1.0;
            Background = Brushes.White;

            _signalUnitText = "bpm";
        }

        /* Function overrides*/
        public override void OnApplyTemplate()
        {
            /* Get the scale values from the template */
            base.OnApplyTemplate();
            _tickBar = (this.GetTemplateChild("PART_Scale") as CommonControls.NumberTickBar);
            _imageUnder = (this.GetTemplateChild("PART_ImageUnder") as Canvas);

            // This relies on the base class having found PART_Image.
            _image.Opacity = 0.9;
        }

        protected override void _SetSignalUnit(TransformationItem item)
        {
            if (item != null) { item.SignalUnit = _signalUnitText; }
        }

        protected override void _WriteToMap(System.Windows.Int32Rect dataRectInt)
        {
            if (this.TransformationData.Count > 0)
            {
                // For one trace this gives about 0.73. With more traces, base._WriteToMap replaces
                // it with its own value.
                _traceOpacity = 1.0 - System.Math.Exp(-1.0 / (this.TransformationData[0].Count)) + 0.1;
            }

            base._WriteToMap(dataRectInt);
        }

        protected override void _DrawLabelHeader(bool force = false)
        {
            // do the base function
            base._DrawLabelHeader(force);

            // draw the tick lines under the image
            if (_imageUnder == null || _tickBar == null)
                return;

            double height = _imageUnder.ActualHeight;
            // For example, a height of 250 over 0..250 gives one pixel per bpm, so tick 100 is
            // drawn at y = 250 - 100 = 150.
            double unit2pixels = height / (_tickBar.Maximum - _tickBar.Minimum);

            // The redraw is skipped only when both the height and the ratio match the last
            // drawing.
            if (System.Math.Abs(height - _lastHeaderHeight) < float.Epsilon)
            {
                // unit2pixels = pixels/unit
                if (System.Math.Abs(unit2pixels - _unit2pixels) < float.Epsilon)
                {
                    return;
                }
            }

            _lastHeaderHeight = height;

            // The old lines are removed before new ones are added so they do not pile up.
            _imageUnder.Children.Clear();

            _unit2pixels = unit2pixels;
            // Each tick becomes a full-width line measured up from the canvas bottom.
            foreach (double tick in _tickBar.Ticks)
            {
                Line line = new Line();
                line.Stroke = Brushes.Red;
                line.StrokeThickness = 1.0;
                line.X1 = 0.0;
                line.X2 = _imageUnder.ActualWidth;
                line.Y1 = _imageUnder.ActualHeight - (tick - _tickBar.Minimum) * unit2pixels;
                line.Y2 = line.Y1;
                _imageUnder.Children.Add(line);
            }
        }
    }
}
