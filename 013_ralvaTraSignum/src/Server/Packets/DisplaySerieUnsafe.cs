/*
 * Converts one DataSerie into screen pixel values for a signal trace. Samples[0] carries the first
 * point's Y, and the data samples follow from index 1. They are scaled by sensitivity, polarity
 * and pixel height, shifted by the baseline and bounded to plus or minus the deflection in pixels.
 * _DiffSamples produces a difference form of the result.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.DisplayTypes;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.Server.Packets
{
  public class DisplaySerieUnsafe : DisplaySerie
  {
    public override void FromDataSerie(System.Drawing.PointF firstpoint, DataSerie data, MontageTrace trace, MontageDisplayParameter displayParameter, DisplayInfo display)
    {
      _name = data.Name;

      _header.SamplingRate = data.SamplingRate;
      _header.DisplayType = (short)displayParameter.DisplayType;
      _header.NumDecPlaces = displayParameter.NumDecPlaces;
      _header.ShowUnits = displayParameter.ShowUnits;
      _header.UpdatePeriod = displayParameter.UpdatePeriod;
      if (trace != null)
      {
        _header.Color = trace.Color;
        _header.On = trace.On;
      }
      _header.Count = data.Count;
      _header.DisplayWidthPixels = (int)display.ScaledDisplaySize.Width;
      _header.FirstPoint = firstpoint;
      _header.SamplesPrPixel = display.SamplesPrPixel(data.SamplingRate, false);
      _header.Index = data.Index;
      _header.SerieType = DisplaySerieHeader.SerieTypes.Display;
      int numsamples = data.Count;

      // One extra slot holds the first point ahead of the data. With no samples, only that slot is
      // allocated and nothing is written.
      _Alloc(numsamples + 1);

      if (numsamples <= 0)
      {
        return;
      }

      // Rounds half away from zero: 3.5 becomes 4 and -3.5 becomes -4.
      if (FirstPoint.Y > 0)
      {
        Samples[0] = (short)(FirstPoint.Y + 0.5);
      }
      else
      {
        Samples[0] = (short)(FirstPoint.Y - .5);
      }
      double coef;
      // A non-positive sensitivity gives a zero factor instead of being divided by.
      if (displayParameter.Sensitivity > 0)
      {
        coef = 10 / (double)displayParameter.Sensitivity;
        coef *= (int)displayParameter.Polarity;
      }
      else
      {
        coef = 0;
      }
      // Example: sensitivity 50, polarity 1 and pixel height 0.25 give coef 0.2 and pixelFactor
      // 0.8. Deflection 10 then gives a bound of 40 pixels.
      double pixelFactor = coef / display.ActualPixelHeightMM;
      // Math.Min keeps the rounded pixel count within short range before the cast.
      short deflection = (short)Math.Min(short.MaxValue, Math.Round(displayParameter.Deflection / display.ActualPixelHeightMM));

      //convert data to displaypixels
      Samples.Convert(1, data.Samples, 0, data.Samples.Length, pixelFactor, -displayParameter.BaseLine, RoundMode.AwayFromZero, (short)-deflection, deflection);

      // A non-zero FirstY replaces Samples[0] with that value put through the same baseline, scale
      // and bounds.
      if (data.FirstY != 0)
      {
        var firstVal = (data.FirstY - displayParameter.BaseLine) * pixelFactor;
        firstVal = _Clamp(firstVal, -deflection, deflection);
        Samples[0] = (short)(firstVal + 0.5);
      }
    }
  
    /// <summary>
    /// Works on a copy, so _samples itself is not changed. sample_buf is that copy shifted one
    /// element later, since the 2-byte offset is one short, with a zero in front. That shifted
    /// array is what Sub receives.
    /// </summary>
    protected override Array _DiffSamples()
    {
      if (_samples.Length == 0)
      {
        return new short[0];
      }

      var sample = (_samples as short[]).ToArray();

      var sample_buf = new short[sample.Length];
      Buffer.BlockCopy(sample, 0, sample_buf, 2, 2 * sample.Length - 2);
      sample.Sub(sample_buf);
      return sample;
    }

    private double _Clamp(double value, double min, double max)
    {
      if (value < min)
        return min;

      if (value > max)
        return max;

      return value;
    }
  }
}
