/*
 * Draws one halfwave series as a pixel polyline into the trace bitmap, then overlays the detected
 * halfwaves as WPF lines on the template's canvas. Each halfwave becomes a horizontal segment
 * along the top edge, in alternating red and blue, and a red vertical step that shows its
 * amplitude. A change of TraceViewsizeProperty redraws everything through `_DrawTraces(Packets)`,
 * and any exception there is logged rather than thrown. The overlay needs `OnApplyTemplate` to
 * have found `PART_Canvas`; without it only the polyline is drawn.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ralvaTra.Localization;
using Toolbox.Utils;
using System.Windows.Media;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
    using Brushes = System.Windows.Media.Brushes;
    [TemplatePart(Name = ElementCanvas, Type = typeof(Canvas))]
    public class MeasureTraceView : TraceView
    {
        private static ILog _logger = LogManager.GetLogger(typeof(HalfwaveTraceView));

        #region Attaced Property Montage Trace

        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty MontageTraceProperty =
            DependencyProperty.Register("MontageTrace", typeof(MontageTrace), typeof(MeasureTraceView));

        #endregion

        static MeasureTraceView()
        {
            // Points the default style key at this type so the theme style, which supplies
            // `PART_Canvas`, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MeasureTraceView),
                new FrameworkPropertyMetadata(typeof(MeasureTraceView)));
        }

        public MeasureTraceView()
        {
        }

        public MontageTrace MontageTrace
        {
            get { return (MontageTrace)GetValue(MontageTraceProperty); }
            set { SetValue(MontageTraceProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Stays null if the template has no Canvas named `PART_Canvas`; `_WriteToMap` then
            // skips the overlay.
            _canvas = GetTemplateChild(ElementCanvas) as Canvas;
        }

        private const string ElementCanvas = "PART_Canvas";

        protected Canvas _canvas;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // A size change invalidates pixel positions, so the whole trace is redrawn before the
            // base handler runs.
            if (e.Property == TraceViewsizeProperty)
            {
                try
                {
                    _DrawTraces(Packets);
                }
                catch (Exception exc)
                {
                    _logger.Error(exc);
                }
            }

            base.OnPropertyChanged(e);
        }

        protected override void _WriteToMap(System.Windows.Int32Rect dataRectInt, IPacket[] packets)
        {
            // No packets?
            if (packets == null || packets.Length != 1 || !(packets[0] is HalfwavePacket))
            {
                return;
            }

            // Only the first series of the first packet is drawn.
            HalfwaveSerie serie = (Packets.First() as HalfwavePacket).First();

            // Calculate range of potential
            double maxValue = serie.Samples.Max();
            double minValue = serie.Samples.Min();

            // This is data units per pixel. If all samples are equal it is zero, and one is used
            // instead so that the divisions below stay finite.
            double yfactor = (maxValue - minValue) / (double)dataRectInt.Height;
            if (yfactor == 0)
            {
                yfactor = 1;
            }

            // data to pixel-array
            int[] vx = new int[serie.SampleCount];
            int[] vy = new int[serie.SampleCount];

            for (int i = 0; i < serie.SampleCount; i++)
            {
                // Spreads the samples evenly over the width. With 200 samples and width 400,
                // sample 50 lands at x = 100. The last sample lands at 398, never at the width
                // itself.
                vx[i] = (int)(1.0 * i / serie.SampleCount * dataRectInt.Width);
                // Y is inverted, so the minimum maps to Height and the maximum to 0. With min -50,
                // max 50 and height 100, yfactor is 1 and a sample of 0 lands at y = 50.
                vy[i] = dataRectInt.Height - (int)((serie.Samples[i] - minValue) / yfactor);
            }

            // polyline in Bresenham
            Bresenham.Polyline(_map, dataRectInt.Width, dataRectInt.Height, vx, vy, 0u);

            if (serie.HalfwaveCount == 0)
            {
                return;
            }

            if (_canvas != null)
            {
                // Cleared first so that repeated redraws do not stack old lines.
                _canvas.Children.Clear();

                // Draw the detected halfwaves
                int lastX = 0, lastY = 0;
                // The trace length in the sampling rate's time unit; halfwave durations are scaled
                // against it. With 1000 samples at rate 100 this is 10, so a running duration of
                // 2.5 ends a quarter of the way across.
                double sampIx = serie.SampleCount / (double)serie.SamplesSamplingRate;
                double runningLongx = 0;
                bool flip = false;

                // Pixel height of the value zero above the bottom edge. With min -50 and yfactor 1
                // this is 50.
                double halfHeight = -minValue / yfactor;

                // Each pass draws item t-1, so items 0 through HalfwaveCount-2 are drawn.
                for (int t = 1; t < serie.HalfwaveCount; t++)
                {
                    HalfwaveItem lastHalfwave = serie.Halfwaves.HalfwaveItems[t - 1];

                    Line lineLong = new Line();
                    lineLong.StrokeThickness = 1;

                    // Alternating colours keep neighbouring halfwaves apart on the shared top
                    // line.
                    if (flip)
                    {
                        lineLong.Stroke = Brushes.Blue;
                    }
                    else
                    {
                        lineLong.Stroke = Brushes.Red;
                    }
                    flip = !flip;

                    lineLong.X1 = lastX;
                    // Duration segments all lie on the canvas's top edge, y = 0.
                    lineLong.Y1 = 0;
                    lineLong.X2 = (int)((runningLongx + lastHalfwave.Duration) / sampIx * dataRectInt.Width);
                    lineLong.Y2 = 0;

                    Line lineAmpl = new Line();
                    lineAmpl.StrokeThickness = 1;
                    lineAmpl.Stroke = Brushes.Red;
                    lineAmpl.X1 = lastX;
                    // The amplitude line starts at the level reached by the previous halfwave,
                    // measured from the zero line and flipped because canvas y grows downward.
                    lineAmpl.Y1 = _canvas.ActualHeight - (int)(halfHeight + lastY + 0.5);
                    lineAmpl.X2 = lastX;
                    // A falling halfwave adds its amplitude and a rising one subtracts it,
                    // converted to pixels with the same yfactor as the polyline.
                    double step = (lastHalfwave.Amplitude * (lastHalfwave.Falling ? +1 : -1)) / yfactor;
                    lineAmpl.Y2 = _canvas.ActualHeight - (int)(halfHeight + lastY + step + 0.5);

                    runningLongx += lastHalfwave.Duration;

                    // The end x and the level of this halfwave become the start of the next one;
                    // rounding keeps them whole pixels.
                    lastX = (int)(lineLong.X2 + 0.5);
                    lastY = (int)Math.Round(lastY + step);

                    _canvas.Children.Add(lineLong);
                    _canvas.Children.Add(lineAmpl);
                }
            }
        }
    }
}
