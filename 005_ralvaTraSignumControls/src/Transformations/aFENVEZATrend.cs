/*
 * A trend control whose maximum amplitude scale is logarithmic. The overview maximum is kept as
 * log10 of a µV value and converted back with 10^x when choosing among 100, 200 and 500 µV, while
 * the minimum stays pinned at 0. Once the template is applied, it labels the PART_Scale tick bar
 * on the same log scale. On each header draw it redraws one red horizontal line per tick on the
 * PART_ImageUnder canvas, but skips that work while the canvas height and the scale are unchanged.
 */
using ralvaTra.Signum.Controls.CommonControls;
using ralvaTra.Signum.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Transformations
{
    using Brushes = System.Windows.Media.Brushes;
    public class aFENVEZATrend : GeneralTrend
    {
        private Canvas _imageUnder;
        private NumberTickBar _tickBar;

        /// <summary>
        /// Height and scale of the last line drawing; _DrawLabelHeader compares against them to
        /// skip redundant redraws.
        /// </summary>
        private double _lastHeaderHeight;
        private double _unit2pixels;

        public aFENVEZATrend()
        {
            MaxAmplitudes = new ValuesWithUnit(new double[] { 100, 200, 500 }, "µV", 0, "MaxAmplitudes", "MaxAmplitude");

            MaxAmplitudes.Select(200);

            MinAmplitudes = new ValuesWithUnit(new double[] { 0 }, "µV", 0, "MinAmplitudes", "MinAmplitude");
            MinAmplitudes.Select(0);
            _traceOpacity = 1;

            this.Background = Brushes.White;
        }

        /// <summary>
        /// The default maximum is given in log10 units: a base default of 200 becomes about 2.301.
        /// </summary>
        public override double GetDefaultOverviewMaxValue()
        {
            return Math.Log10(base.GetDefaultOverviewMaxValue());
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _tickBar = GetTemplateChild("PART_Scale") as NumberTickBar;
            _imageUnder = GetTemplateChild("PART_ImageUnder") as Canvas;

            // Nine tick positions in log10 units are paired by index with nine labels. The first
            // four ticks are unlabeled, and log10(100) = 2 carries "100".
            _tickBar.Ticks = new DoubleCollection(new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, Math.Log10(10), Math.Log10(25), Math.Log10(100), Math.Log10(300) });
            _tickBar.TickStrings = new string[] { "", "", "", "", "5", "10", "25", "100", "300" };

            // The overview minimum starts at 0, and _CheckMaxValues keeps it there.
            Overview.MinValue = 0;

            _image.Opacity = 0.75;
        }

        protected override void _CheckMaxValues()
        {
            Overview.MinValue = 0;
        }

        protected override void _SetSignalUnit(TransformationItem item)
        {
            _signalUnitText = "µV";

            if (item != null)
            {
                item.SignalUnit = _signalUnitText;
            }
        }


        protected override void _WriteToMap(Int32Rect dataRectInt)
        {
            base._WriteToMap(dataRectInt);
        }

        protected override void _DrawLabelHeader(bool force = false)
        {
            base._DrawLabelHeader(force);

            // The lines can only be drawn once the template parts exist.
            if (_imageUnder == null || _tickBar == null)
            {
                return;
            }

            double height = _imageUnder.ActualHeight;
            // Pixels per log unit: a 300-pixel canvas with a tick range of 0 to 3 gives 100.
            double unit2pixels = height / (_tickBar.Maximum - _tickBar.Minimum);


            // Returns early when neither the height nor the scale has moved, so repeated header
            // draws do not rebuild every line.
            if (Math.Abs(height - _lastHeaderHeight) < float.Epsilon
                && Math.Abs(unit2pixels - _unit2pixels) < float.Epsilon)
            {
                return;
            }

            _lastHeaderHeight = height;
            _imageUnder.Children.Clear();
            _unit2pixels = unit2pixels;

            foreach (var t in _tickBar.Ticks)
            {
                Line l = new Line();
                l.Stroke = Brushes.Red;
                l.StrokeThickness = 1;
                l.X1 = 0;
                l.X2 = _imageUnder.ActualWidth;
                // Ticks count up from the bottom of the canvas. With 100 pixels per unit, tick 2
                // on a 300-pixel canvas lands at y = 100; rounding keeps each line on whole
                // pixels.
                l.Y1 = Math.Round(_imageUnder.ActualHeight - t * unit2pixels);
                l.Y2 = l.Y1;
                _imageUnder.Children.Add(l);
            }
        }

        protected override void _SetAmplitudes(TransformationItem item)
        {
            try
            {

                // A maximum of 0 means none has been set yet, so the log default is stored.
                // Otherwise 10^MaxValue, rounded, picks the µV entry: 2.30103 gives 200.
                if (Math.Abs(item.Overview.MaxValue - 0) < float.Epsilon)
                {
                    item.Overview.SetMaxValue(GetDefaultOverviewMaxValue());
                }
                else
                {
                    double v = Math.Round(Math.Pow(10, item.Overview.MaxValue));
                    MaxAmplitudes.Select(v);
                }

                if (MinAmplitudes != null)
                {
                    // The default minimum is applied only when the base check asks for it; the
                    // current minimum is then selected as it stands.
                    if (_ShouldSetOverviewMinValue(item))
                    {
                        item.Overview.SetMinValue(GetDefaultOverviewMinValue());
                    }

                    MinAmplitudes.Select(item.Overview.MinValue);
                }
                item.SetAmplitudes(MaxAmplitudes, MinAmplitudes);
            }
            catch (Exception ex)
            {
                // Any failure is logged, and item.SetAmplitudes is then not reached for this call.
                _logger.Error(ex);
            }
        }
    }
}
