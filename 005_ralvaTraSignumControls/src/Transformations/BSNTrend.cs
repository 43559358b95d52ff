/*
 * Draws a central trend line with a band around it, replacing GeneralTrend's per-trace drawing.
 * Trace 0 supplies the central value, and traces 1 and 2 supply the lower and upper bounds for
 * each segment inside the zoom window. Every point is coloured by _GetColorForSampleLineLong, and
 * the collected vectors go to _BresenhamWithConfidence. The constructor sets unit-labelled scales
 * of 10 to 100, with 0 to 100 preselected. The whole fill runs under _imagemapLock, which is the
 * same lock the base class takes before copying _map into the bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Toolbox.Utils;
using Toolbox.Utils.UITools;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using System.Windows.Threading;
using ralvaTra.Signum.Controls.CommonControls;

namespace ralvaTra.Signum.Controls.Transformations
{
	using Brushes = System.Windows.Media.Brushes;
    public class BSNTrend : GeneralTrend
	{
        /* Fields */
		/// <summary>
		/// Unique id for the GUI library. Used for assigning different Synchronizers for each type of TransformationDisplay
		/// </summary>
		public static Guid UniqueTypeId;

		static BSNTrend()
		{
			UniqueTypeId = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E87");
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BSNTrend), 
			new FrameworkPropertyMetadata(typeof(BSNTrend)));
            _ = new double[] { 10, 30, 50, 100 };
		}

		public BSNTrend()
        {
			double[] array = new double[] {10, 30, 50, 100};
			MaxAmplitudes = new ValuesWithUnit(array, "units", 0, "MaxAmplitudes", "MaxAmplitude");
			MaxAmplitudes.Select(100);
			array = new double[] {0, 10, 30, 50, 100};
			MinAmplitudes = new ValuesWithUnit(array, "units", 0, "MinAmplitudes", "MinAmplitude");
			MinAmplitudes.Select(0);
			this.Background = Brushes.White;
        }

		public override void OnApplyTemplate()
		{
            base.OnApplyTemplate();
        }

        protected override void _DrawToMapArray(Int32Rect dataRectInt, int traceCount, uint[] colors, Segments segments, DateTime startTime, DateTime endTime, double maxValue, double minValue, double actualHeight)
        {
            
            // Holding the lock for the whole fill keeps the dispatcher-side WritePixels in
            // GeneralTrend._WriteToMap from copying a half-drawn map.
            lock (_imagemapLock)
            {
				int startSeg, endSeg;
				double startTimeSecCum, scaleFactor, intZero, lastValue, lastLower, lastUpper;
				double otherAreaTime, otherSecondsToTotal, otherFraction;
				bool segmentFound;
                int arraySize = dataRectInt.Width * dataRectInt.Height;
                // The buffer is reallocated only when the pixel count changes. Otherwise it is
                // cleared so that lines from the previous frame do not remain.
                if (_map == null || _map.Length != arraySize)
                    _map = new uint[arraySize];
                else
                {
                    // Array.Clear is highly optimized machine instructions
                    Array.Clear(_map, 0, _map.Length);
                }

                // startSeg and endSeg bound the segment loop below. The segmentFound flags are not
                // consulted.
                segments.GetLastSegment(startTime, out startSeg, out segmentFound);
                startTimeSecCum = segments.DateTime2RecordedSeconds(startTime).TotalSeconds;
                segments.GetLastSegment(endTime, out endSeg, out segmentFound);
                // These map a value to a pixel row with y growing downwards. For example, with
                // minValue 0, maxValue 100 and height 200, scaleFactor is -2 and intZero is 200,
                // so the value 50 lands on row 100.
                scaleFactor = (-1.0 * actualHeight) / (maxValue - minValue);
                intZero = (1.0 - (0.0 - minValue) / (maxValue - minValue)) * actualHeight;
                // The check comes after the map has been cleared, so a wrong trace count produces
                // an empty image rather than leftovers from the last frame.
                if (traceCount != 3) /* we expect three traces for this display */
                {
                    _logger.Error(string.Format("Should be three traces but got {0}", traceCount));
                    return;
                }

				// Each segment's polyline starts where the previous segment ended, which joins
				// consecutive segments. Before the first segment, this anchor is the zero line.
				lastValue = intZero;
				lastLower = intZero;
				lastUpper = intZero;
				for (int i = startSeg; i <= endSeg; i++)
                {
                    double areaTime;
                    double secondsToTotal;
                    double fraction = 0.0;
                    List<float> tot2Draw = _GetSamplesToDraw(segments, 0, startTime, endTime, i, out areaTime, out secondsToTotal, out fraction);
                    // The bound traces use the same segment and time window, and their time
                    // outputs are ignored. They are indexed with the central trace's j, so each
                    // must return at least as many samples as trace 0.
                    List<float> tot2DrawLower = _GetSamplesToDraw(segments, 1, startTime, endTime, i, out otherAreaTime, out otherSecondsToTotal, out otherFraction);
                    List<float> tot2DrawUpper = _GetSamplesToDraw(segments, 2, startTime, endTime, i, out otherAreaTime, out otherSecondsToTotal, out otherFraction);


                    // shift the points with a fraction of one second to make the visualization smoother
                    double fracOfOneSec;
                    // This keeps only the fractional part of the product; for example, 12.37
                    // becomes 0.37. Every x in this segment is shifted by less than one unit.
                    fracOfOneSec = (((startTimeSecCum * secondsToTotal * fraction) % 1.0));

                    areaTime = areaTime + fracOfOneSec;

                    int nSegSamples = tot2Draw.Count;
					int[] xvec = new int[nSegSamples + 1];
					int[] yvec = new int[nSegSamples + 1];
					int[] yuppervec = new int[nSegSamples + 1];
					int[] ylowervec = new int[nSegSamples + 1];
					uint[] colorvec = new uint[nSegSamples + 1];

					// Index 0 repeats the previous segment's last y values at this segment's start
					// x, drawn in black.
					xvec[0] = (int)areaTime;
					yvec[0] = (int)lastValue;
					ylowervec[0] = (int)lastLower;
					yuppervec[0] = (int)lastUpper;
					colorvec[0] = (uint)UITools.ColorToLong(Colors.Black);
					// The first real sample is placed one secondsToTotal step to the right of the
					// anchor point.
					areaTime += secondsToTotal;

					for (int j = 0; j < nSegSamples; j++)
                    {
                        float plotValue = tot2Draw[j];

						colorvec[j + 1] = _GetColorForSampleLineLong(plotValue);
                        xvec[j + 1] = (int)areaTime;
                        lastValue = plotValue * scaleFactor + intZero;
                        yvec[j + 1] = (int)lastValue;
                        lastLower = tot2DrawLower[j] * scaleFactor + intZero;
                        ylowervec[j + 1] = (int)lastLower; 
                        lastUpper = tot2DrawUpper[j] * scaleFactor + intZero;
                        yuppervec[j + 1] = (int)lastUpper;
                        areaTime += secondsToTotal;
                    }

                    // 0.3 is the opacity handed to the band drawing.
                    _BresenhamWithConfidence(_map, dataRectInt.Width, dataRectInt.Height, xvec, yvec, yuppervec, ylowervec, colorvec, 0.3);
                } // end : for (int i = startSeg; i <= endSeg; i++)
            } // lock
        }
    }
}
