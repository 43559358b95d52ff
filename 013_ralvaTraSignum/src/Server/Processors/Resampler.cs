/*
 * Lowers a signal's sampling rate by optional IIR filtering followed by decimation. Initialize
 * sets factor = original rate / new rate and builds a Butterworth low-pass or a fixed Chebyshev II
 * band-pass, but only when anti-aliasing was requested. SampleDown then takes integer factors
 * through a phase-tracking SampleDown extension and fractional factors by linear interpolation.
 * FindSamplingRate picks a target rate that divides the original one.
 */
using System;
using System.Linq;
using Toolbox.PellaNix.SignalProc;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.Server.Processors
{
  public class Resampler : IDisposable
  {
    public Boolean Initialized
    {
      set;
      get;
    }
    private Iir64f _iirFilter;

    private double _factor;

    /// <summary>
    /// Offset for integer decimation, starting at factor − 1 and passed by ref so it carries over
    /// between SampleDown calls.
    /// </summary>
    private int _phase;

    private double _orgsamplingrate;

    private Boolean _antialiase;
    private double _ripple = 0.5;

    private double[] _tmpBuffer;

    public Resampler(bool antialiasefiltering = false, double ripple = 0.5)
    {
      _antialiase = antialiasefiltering;
      _tmpBuffer = new double[0];
      _ripple = ripple;
    }

    public double Factor
    {
      get { return _factor; }
    }

    public double OutSamplingRate
    {
      get { return _orgsamplingrate / _factor; }
    }

    public void Initialize(double orgSamplingRate, double newSamplingRate, FilterType filterType = FilterType.Butterworth)
    {
      Dispose();
      _factor = 1.0;
      _phase = 0;
      _orgsamplingrate = orgSamplingRate;
      _factor = orgSamplingRate / newSamplingRate;
      // For example, 1000 Hz to 250 Hz gives factor 4 and phase 3.
      _phase = (int)(_factor) - 1;

      switch (filterType)
      {  
        case FilterType.Butterworth:
          _SetupButterworthFilter(orgSamplingRate, newSamplingRate);
          break;
        case FilterType.ChebyshevII:
          _SetupChebyIIFilter(orgSamplingRate, newSamplingRate);
          break;
      }
    }

    private void _SetupButterworthFilter(double orgSamplingRate, double newSamplingRate)
    {
      if (_factor <= 1)
        return;

      if (!_antialiase)
        return;

      if (_iirFilter != null)
        _iirFilter.Dispose();

      // Order 8 by default, 4 above a factor of 37, and 2 above a factor of 2048. A Butterworth
      // filter is built only when the factor exceeds 1.
      int iOrder = 8;
      if (orgSamplingRate / newSamplingRate > 2048)
        iOrder = 2;
      else if (orgSamplingRate / newSamplingRate > 37)
        iOrder = 4;

      // For example, 1000 Hz to 250 Hz gives w0 = 0.3 × 0.25 = 0.075.
      double w0 = 0.3 * newSamplingRate / orgSamplingRate;
      _iirFilter = new Iir64f();
      _iirFilter.GenLowPass(w0, _ripple, iOrder, IIRFilterType.Butterworth);
    }

    private void _SetupChebyIIFilter(double orgSamplingRate, double newSamplingRate)
    {
      if (!_antialiase)
        return;

      if (_iirFilter != null)
        _iirFilter.Dispose();
      double dOrder = System.Math.Sqrt(16);
      double dCenterFreq = 31.5;
      _iirFilter = new Iir64f();
      // These parameters do not depend on newSamplingRate, so the band-pass is the same for every
      // target rate.
      _iirFilter.GenChebyIIBandPass(6, orgSamplingRate, dOrder, dCenterFreq, 80);
    }

    public int GetSamplesOut(int samplesIn)
    {
      if (samplesIn == 0 || _factor==0)
        return 0;
      // For example, factor 4, phase 3 and 10 inputs give (10 + 0) / 4 = 2 outputs. Factor 2.5
      // with phase 1 gives 10 / 2.5 = 4.
      return (int)((samplesIn + ((int)_factor - _phase - 1)) / _factor);
    }

    public void SampleDown(double[] samplesIn, double[] samplesOut)
    {
      int iInCount = samplesIn.Length;
      if (iInCount == 0)
        return;
      Int32 iOutCount = samplesOut.Length;

      if (_factor == 1)
      {
        // At factor 1 the input is copied directly, so samplesOut must be at least as long as
        // samplesIn.
        System.Buffer.BlockCopy(samplesIn,0,samplesOut,0,samplesIn.Length * sizeof(double));
        return;
      }

      _tmpBuffer = new double[iInCount];
      // Filter first
      if (_iirFilter != null)
        _iirFilter.Filter(samplesIn, _tmpBuffer);
      else
        System.Buffer.BlockCopy(samplesIn, 0, _tmpBuffer, 0, samplesIn.Length * sizeof(double));

      if (_factor % 1 == 0)
      {
        _tmpBuffer.SampleDown(samplesOut, (int)_factor, ref _phase);
      }
      else
      {
        // Support for floating point sample factor
        for (int ii = 0; ii < iOutCount; ii++)
        {
          // Output ii lies at input position ii × factor and blends its two neighbours. For
          // example, factor 2.5 and ii = 1 give half of [2] plus half of [3]. The upper neighbour
          // is clamped to the last sample, and this path neither uses nor updates _phase.
          double dIndex = ii * _factor;
          int iIndex1 = (int)(System.Math.Floor(dIndex));
          int iIndex2 = System.Math.Min(iIndex1 + 1, _tmpBuffer.Length - 1);
          double dws = dIndex - iIndex1;
          samplesOut[ii] = (1.0 - dws) * _tmpBuffer[iIndex1] + dws * _tmpBuffer[iIndex2];
        }
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      try
      {
        if (disposing && _iirFilter != null)
          _iirFilter.Dispose();
      }
      catch { }
    }

    /// <summary>
    /// Returns the smallest rate that is at least the minimum and divides the original, or 0 for
    /// non-positive inputs. An original below twice the minimum is returned unchanged. For example,
    /// 1000 with a minimum of 300 gives 500.
    /// </summary>
    public static int FindSamplingRate(int lOrgSamplingRate, int lMinSamplingRate)
    {
      if (lOrgSamplingRate <= 0 || lMinSamplingRate <= 0)
        return 0;

      if (lOrgSamplingRate < 2 * lMinSamplingRate)
        return lOrgSamplingRate;

      for (int index = lMinSamplingRate; index <= lOrgSamplingRate; index++)
      {
        if (lOrgSamplingRate % index == 0)
          return index;
      }

      return -1;
    }
  }
}
