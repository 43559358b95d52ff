/*
 * Builds a numeric readout serie. It keeps only the samples that fall on the display's update
 * period, aligned to the sample at the first point's position.
 */
using System;
using System.Drawing;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.DisplayTypes;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.Server.Packets
{
	public class NumericalDisplaySerieUnsafe : NumericalDisplaySerie
	{
		public override void FromDataSerie(PointF firstpoint, DataSerie data, MontageTrace trace, MontageDisplayParameter displayParameter, DisplayInfo display)
		{
			_name = data.Name;

			_header.SamplingRate = data.SamplingRate;
			_header.Color = trace.Color;
			_header.DisplayType = (short) displayParameter.DisplayType;
      _header.NumDecPlaces = SeriesDescriptions.GetNumberOfDecimalPlaces(data.SeriesDescriptionId, displayParameter.NumDecPlaces);
			_header.ShowUnits = displayParameter.ShowUnits;
			_header.UpdatePeriod = displayParameter.UpdatePeriod;
			_header.On = trace.On;

			_header.DisplayWidthPixels = display.DisplayWidthPixels;
			_header.Index = data.Index;
			_header.SerieType = DisplaySerieHeader.SerieTypes.NumericDisplay;

			// With no update period or no data, the header count and sample buffer are not set
			// here.
			if (UpdatePeriod > 0 && data.Count > 0)
			{
				_header.SamplesPrPixel = display.SamplesPrPixel(1/UpdatePeriod, true);
				_header.FirstPoint = firstpoint;
				int firstSample = (int) Math.Round(SamplingRate*display.ConvertToDeviceIndependentUnits(firstpoint).X*SamplesPrPixel);
				int samplePeriod = (int) Math.Round(SamplingRate*UpdatePeriod);
				// Example: sampling rate 100 and update period 0.5 give samplePeriod 50. With
				// firstSample 10, the kept indexes are 40, 90, 140 and so on.
				var l = data.Samples.Where((s, i) => (i + firstSample) % samplePeriod == 0).ToList();

				_header.Count = l.Count;
				_Alloc(_header.Count);

				for (int n = 0; n < _header.Count; n++)
				{
					Samples[n] = l[n];
				}
			}
		}
	}
}
