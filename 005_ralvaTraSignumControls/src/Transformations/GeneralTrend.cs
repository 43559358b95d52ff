/*
 * Renders sampled traces into a pixel array and shows the result through a WriteableBitmap placed
 * in the template's image part. _Draw checks that size, data, segments and zoom are present, keeps
 * a bitmap matching the content grid, and calls _WriteToMap. That method captures the zoom window,
 * scale limits and trace colours on the UI thread, runs _DrawToMapArray on a worker task, then
 * copies _map into the bitmap through the dispatcher. _drawLock lets only one worker fill at a
 * time, and _imagemapLock guards _map between the worker fill and the UI-thread copy. Subclasses
 * override the scale choices, the map filling and the label header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using Toolbox.Utils;
using Toolbox.Utils.UITools;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using System.Threading.Tasks;
using System.Windows.Threading;
using ralvaTra.Signum.Controls.CommonControls;

namespace ralvaTra.Signum.Controls.Transformations
{
    public class GeneralTrend : TransformationDisplay
    {
        /* Fields */
        private const string ElementImage = "PART_Image";
        /// <summary>
        /// This stays null if the template has no Image named PART_Image. Once set, it shows
        /// _bitmap.
        /// </summary>
        protected Image _image;
        /// <summary>
        /// Holds Bgra32 pixels, one uint per pixel, row by row at the data rectangle's width.
        /// Access it only under _imagemapLock.
        /// </summary>
        protected uint[] _map;
        protected WriteableBitmap _bitmap;
        protected object _imagemapLock = new object();

        /// <summary>
        /// This DPI is used for the bitmap and by _ScaleX and _ScaleY. At 96, the scale functions
        /// return their input unchanged.
        /// </summary>
        private double _screenXDPI = 96;
        private double _screenYDPI = 96;
        /// <summary>
        /// Only exactly 1.0 selects the unblended polyline in _Bresenham; any other value selects
        /// the blended one.
        /// </summary>
        protected double _traceOpacity = 1.0;

        /// <summary>
        /// Serializes the background drawing tasks so that two workers never run _DrawToMapArray at
        /// the same time.
        /// </summary>
        private object _drawLock = new object();
        

        public GeneralTrend()
        {
            double[] array = new double[] {5, 10, 30, 50, 100, 200, 500, 1000};
            MaxAmplitudes = new ValuesWithUnit(array, "units", 0, "MaxAmplitudes", "MaxAmplitude");
            MaxAmplitudes.Select(100);
            // This base scale allows negative lower limits. Together with the 100 maximum, the
            // preselected range is -100 to 100.
            array = new double[] {-1000, -500, -200, -100, -50, -30, -10, -5, 0, 5, 10, 30, 50, 100, 200, 500};
            MinAmplitudes = new ValuesWithUnit(array, "units", 0, "MinAmplitudes", "MinAmplitude");
            MinAmplitudes.Select(-100);
        }

        static GeneralTrend()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GeneralTrend),
                new FrameworkPropertyMetadata(typeof(GeneralTrend)));
        }

        /*
        * TransformationDisplay function override
        */

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _image = (this.GetTemplateChild(ElementImage) as Image);
        }

        protected override void _Draw()
        {
            // Nothing is drawn until the control has been laid out with at least one unit of
            // height, and that includes the label header.
            if (double.IsNaN(this.ActualHeight) || this.ActualHeight < 1)
            {
                return;
            }

            _DrawLabelHeader();

            if (TransformationData == null) 
            {
                return;
            }

            lock (TransformationData)
            {
                if (TransformationData.Count == 0) 
                {
                    return;
                }

            }

            if (_Segments == null || _currentZoom == null) 
            {
                return;
            }

            // first remember the total size
            int width = (int)_ScaleX(_contentGrid.ActualWidth);
            // At 96 DPI this is the grid size truncated to whole pixels.
            int height = (int)_ScaleY(_contentGrid.ActualHeight);

            Int32Rect dataRectInt = new Int32Rect(0,0, width, height);

            // We don't need to make a new bitmap for every call
            if (_bitmap == null || (_bitmap.Width != dataRectInt.Width || _bitmap.Height != dataRectInt.Height))
            {
                // A new bitmap is created only when the pixel size changes, and it is attached to
                // the image part.
                _bitmap = new WriteableBitmap(dataRectInt.Width, dataRectInt.Height, _screenXDPI, _screenYDPI, PixelFormats.Bgra32, null);
                if (_image == null)
                    return;
                _image.Source = _bitmap;
            }

            // _WriteToMap returns before the drawing finishes, because the pixels arrive later
            // through the dispatcher.
            _WriteToMap(dataRectInt);
        }



        protected virtual void _WriteToMap(Int32Rect dataRectInt)
        {
            // count how many traces are drawn and adjust the opacity
            int numTraces = 0;
            lock (TransformationData)
            {
                if (TransformationData.ContainsKey(0))
                {
                    // numTraces is the entry count of TransformationData[0], and it is also passed
                    // as the trace count for drawing.
                    numTraces = TransformationData[0].Count;
                }
                if (numTraces > 1)
                {
                    // Opacity falls as traces are added. With 2 traces, exp(-0.5) is about 0.61,
                    // which gives 1 - 0.61 + 0.4 = 0.79. With many traces it approaches 0.4, and
                    // with one trace the previous value is kept.
                    _traceOpacity = Math.Min(1.0, 1.0 - Math.Exp(-1.0 / (numTraces)) + 0.4);
                }
            }

            if (_currentZoom == null)
                return;

            // if this trans is not no longer valid return.....
            if (_Segments.Count == 0)
                return;

            Segments segments = _Segments;
            // The zoom window, scale limits, height and colours are read here on the UI thread and
            // passed to the worker as plain values.
            DateTime startTime = segments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime);
            DateTime endTime = segments.RecordedSeconds2DateTime(_currentZoom.ZoomStartTime + _currentZoom.ZoomDuration);
            double maxValue = Overview.MaxValue;
            double minValue = Overview.MinValue;
            double actualHeight = _contentGrid.ActualHeight;

            uint[] colors = Overview.Montage.Traces.Select(x => x.Color).ToArray();

            // draw the data image
            Task.Run(() =>
            {
                lock (_drawLock)
                {
                    // Exceptions from drawing or copying are logged and not rethrown. When that
                    // happens, the bitmap keeps its previous pixels.
                    try
                    {
                        _DrawToMapArray(dataRectInt, numTraces, colors, segments, startTime, endTime,
                        maxValue, minValue, actualHeight);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The size may have changed while this task was waiting to run,
                            // so only write the pixels when the bitmap still has the same size.
                            try
                            {
                                lock (_imagemapLock)
                                {
                                    if (_bitmap.Height == dataRectInt.Height && _bitmap.Width == dataRectInt.Width)
                                    {
                                        // Bgra32 has 32 bits per pixel, so (32+7)/8 gives 4 bytes,
                                        // and a width of 500 pixels gives a stride of 2000 bytes.
                                        int stride = (dataRectInt.Width * ((_bitmap.Format.BitsPerPixel + 7) / 8));
                                        _bitmap.WritePixels(dataRectInt, _map, stride, 0);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e);
                            }
                        }));
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            });
        }

        protected virtual void _DrawToMapArray(Int32Rect dataRectInt, int traceCount, uint[] colors, Segments segments,
            DateTime startTime, DateTime endTime, double maxValue, double minValue, double actualHeight)
        {
            lock (_imagemapLock)
            {
                

                int arraySize = dataRectInt.Width * dataRectInt.Height;
                if (_map == null || _map.Length != arraySize)
                    _map = new uint[arraySize];
                else
                {
                    // Array.Clear is highly optimized machine instructions

                    Array.Clear(_map, 0, _map.Length);
                }

                int startSeg;
                bool segmentFound;
                segments.GetLastSegment(startTime, out startSeg, out segmentFound);
                double startTimeSecCum = segments.DateTime2RecordedSeconds(startTime).TotalSeconds;
                int endSeg;
                segments.GetLastSegment(endTime, out endSeg, out segmentFound);

                double minMaxDiff = maxValue - minValue;
                // For example, with minValue -100, maxValue 100 and height 200, scaleFactor is -1
                // and intZero is 100. So 0 maps to row 100, 100 maps to row 0, and -100 maps to
                // row 200.
                double scaleFactor = -1 * actualHeight / minMaxDiff;

                double areaMax = 1 - ((0.0 - minValue) / minMaxDiff);
                double intZero = (areaMax * actualHeight);

                // Each trace is drawn separately across all segments. lastPlotValue joins
                // consecutive segments within a trace and restarts at the zero line for each new
                // trace.
                for (int t = 0; t < traceCount; t++)
                {
                    double lastPlotValue = intZero;
                    for (int i = startSeg; i <= endSeg; i++)
                    {
                        double areaTime;
                        double secondsToTotal;
                        double fracOfOneSec = 0.0;

                        // fracOfOneSec first receives the fraction returned by _GetSamplesToDraw.
                        // It is then replaced below by the fractional part of the product.
                        List<float> tot2Draw = _GetSamplesToDraw(segments, t, startTime, endTime, i, out areaTime,
                            out secondsToTotal, out fracOfOneSec);

                        int nSegSamples = tot2Draw.Count;
                        int[] xvec = new int[nSegSamples + 1];
                        int[] yvec = new int[nSegSamples + 1];

                        // shift the points with a fraction of one second to make the visualization smoother
                        double tmpCum = startTimeSecCum * secondsToTotal * fracOfOneSec;

                        fracOfOneSec = tmpCum % 1.0;

                        areaTime = areaTime + fracOfOneSec;

                        // Point 0 is the anchor taken from the previous segment's last y, and the
                        // samples follow one secondsToTotal step apart.
                        xvec[0] = (int)areaTime;
                        yvec[0] = (int)lastPlotValue;

                        areaTime += secondsToTotal;
                        for (int j = 0; j < tot2Draw.Count; j++)
                        {
                            xvec[j + 1] = (int)areaTime;
                            lastPlotValue = tot2Draw[j] * scaleFactor + intZero;
                            yvec[j + 1] = (int)lastPlotValue;

                            areaTime += secondsToTotal;

                        }

                        // get the trace color
                        Color lineColor = Colors.DarkBlue;

                        // This dark blue with zero alpha is the fallback when the montage lists
                        // fewer colours than there are traces.
                        uint mycolor = (uint)UITools.ColorToLong(Color.FromArgb(0, lineColor.R, lineColor.G, lineColor.B));
                        if (colors.Length > t)
                        {
                            // we will now revert to no transparency
                            mycolor = colors[t];
                        }
                        _Bresenham(_map, dataRectInt.Width, dataRectInt.Height, xvec, yvec, mycolor, _traceOpacity);

                    }
                }
            } // lock
        }

        protected virtual void _Bresenham(uint[] map, int width, int height, int[] x, int[] y, uint mycolor, double traceOpacity)
        {
            // This is an exact comparison, so only an opacity of precisely 1.0 takes the plain
            // Bresenham path.
            if (traceOpacity == 1.0)
            {
                Bresenham.Polyline(map, width, height, x, y, mycolor);
            }
            else
            {
                // use opacity to show number of traces
                BresenhamDraw.Polyline(map, width, height, x, y, mycolor, traceOpacity);
            }
        }

        /// <summary>
        /// Draws one polyline with an upper and a lower y for each point and a separate colour for
        /// each point. BSNTrend uses it for its band.
        /// </summary>
        protected virtual void _BresenhamWithConfidence(uint[] map, int width, int height, int[] x, int[] y, int[] yUpper, int[] yLower, uint[] mycolor, double traceOpacity)
        {
            Bresenham.PolylineWithConfidence(map, width, height, x, y,
                yUpper, yLower, mycolor, traceOpacity);
        }

        /// <summary>
        /// Clamps the sample to 0..100 and walks a ramp of red to yellow to green to cyan to blue
        /// in steps 25 wide, then dims each channel to 70%. For example, 60 falls in the third step
        /// with tmp 0.4, giving (0,255,102) and, after dimming, (0,178,71) with alpha 0.
        /// </summary>
        protected uint _GetColorForSampleLineLong(float sample)
        {
            // the returned color when an exception occurs
            Color lineColor = Colors.DarkBlue;

            try
            {
                double lightness = (double)Math.Max(0, Math.Min(100, sample));

                // Calculate the color based on the lightness
                byte r = 0; byte g = 0; byte b = 0;

                float dimmFactor = 0.7F;

                double tmp;
                if (lightness <= 25)
                {
                    tmp = lightness / 25;
                    g = (byte)(255 * tmp);
                    r = (255);
                }
                else if (lightness <= 50)
                {
                    tmp = (lightness - 25) / 25;
                    g = (255);
                    r = (byte)(255 * (1 - tmp));
                }
                else if (lightness <= 75)
                {
                    tmp = (lightness - 50) / 25;
                    g = (255);
                    b = (byte)(255 * (tmp));
                }
                else
                {
                    tmp = (lightness - 75) / 25;
                    b = (255);
                    g = (byte)(255 * (1 - tmp));
                }

                // Dimm the color
                r = (byte)(r * dimmFactor);
                g = (byte)(g * dimmFactor);
                b = (byte)(b * dimmFactor);

                lineColor = Color.FromRgb(r, g, b);
                return (uint)UITools.ColorToLong(Color.FromArgb(0, lineColor.R, lineColor.G, lineColor.B));
            }
            catch (Exception)
            {
                _logger.Warn("Could not calculate color from sample, using default color");
            }

            return (uint)UITools.ColorToLong(Color.FromArgb(0, lineColor.R, lineColor.G, lineColor.B));
        }

        /// <summary>
        /// Converts a device-independent size to pixels at _screenXDPI; a negative DPI disables the
        /// scaling. For example, at 120 DPI, 400 becomes 500.
        /// </summary>
        protected double _ScaleX(double screenWidth)
        {
            if (_screenXDPI < 0)
            {
                return screenWidth;
            }
            else
            {
                return screenWidth * _screenXDPI / 96.0;
            }
        }

        /// <summary>
        /// This is the vertical counterpart of _ScaleX, using _screenYDPI.
        /// </summary>
        protected double _ScaleY(double screenHeight)
        {
            if (_screenYDPI < 0)
            {
                return screenHeight;
            }
            else
            {
                return screenHeight * _screenYDPI / 96.0;
            }
        }

        /// <summary>
        /// Rebuilds the title and the channel list only when the montage differs from the last one
        /// written, unless force is set.
        /// </summary>
        protected override void _DrawLabelHeader(bool force = false)
        {
            if (_textBlock == null || this.Overview == null || this.Overview.Montage == null)
            {
                return;
            }

            // optimize to avoid writing to with X and draw -> draw and X spinning is calling this every time
            if (!force && this.Overview.Montage.Equals(_lastOverviewMontage))
            {
                return;
            }

            // remember what last montage we wrote to it
            _lastOverviewMontage = this.Overview.Montage;

            _textBlock.Text = this.Overview.Montage.Name;

            // make label
            if (_channelsLabel == null)
                return;

            // get all the colors
            uint[] colors = Overview.Montage.Traces.Select(x => x.Color).ToArray();

            // skip all tabs now - it is not correctly formatted either in the output window
            _channelsLabel.Text = "";
            // The list is written as plain text first. Once the label has a laid-out height, it is
            // rebuilt as coloured runs, one per trace, where colour i belongs to trace i.
            foreach (var trace in Overview.Montage.Traces)
            {
                _channelsLabel.Text += trace.Name + "\n";
            }

            if (_signalUnitTextBlock != null) 
            {
                _signalUnitTextBlock.Text = _signalUnitText;
            }

            if (_channelsLabel.ActualHeight > 0.0)
            {
                _channelsLabel.Inlines.Clear();
                for (int i = 0; i < Overview.Montage.Traces.Count; i++)
                {
                    _channelsLabel.Inlines.Add(new Run(Overview.Montage.Traces[i].Name + "\n")
                    {
                        Foreground = new SolidColorBrush(UITools.LongToColor((long)colors[i])),
                    });
                }
            }
        }
    } // GeneralTrend
} // Transformations
