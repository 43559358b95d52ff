namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using log4net;

  using Toolbox.PellaNix.SignalProc;

  using ralvaTra.Patient.Extensions;

  using Math = System.Math;

  /// <summary>
  /// For each channel this tracks the highest and lowest sample over each square-wave period. The
  /// swing divided by the test current, less the output resistance and divided by 1000, feeds a
  /// moving average that GetResults reads. Configure must run before Add.
  /// </summary>
  public class ImpedanceCalculator
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(ImpedanceCalculator));

    /// <summary>maximum and minimum values within a periode (cycle) of a square wave</summary>
    private List<double> _highValues;

    private List<double> _lowValues;

    private List<MovingAverage> _movingAverageSignalFilters;

    protected List<MovingAverage> _movingAverageValueFilters;

    private List<Iir64f> _notch_F_DR_d_4_Filters;

    private bool _isOneFourthOfSamplingFreq;

    protected int _minNumberOfValuesForReady;

    protected int _index;

    protected double _µApp;

    private double _outputResistance;

    protected double _signalFreq;

    private NotchFrequency _notchFrequency;

    /// <summary>
    /// Output resistance should only be subtracted from the first impedance calculation on a device.
    /// Like in IS 2.0. and IS 2.5., which is "serial connected".
    /// Or in Ishne devices, which are not only configured with __NOT__ output resistance.
    /// </summary>
    private bool _outputResistanceOnlyOnFirst;

    protected int _fenvezaSampleCountPerImpedanceValue;

    /// <summary>
    /// This should be set to the <b>MOST __USED__</b> sampling rate.
    /// All other channels will automatically be "up sampled" to this sampling rate based 
    /// on the samples in __first__ sample rate divided by TotalLength of 2. 
    /// <example>
    /// Channels with sampling rates: 256,512 and 1024. 
    /// The <see cref="_maxSamplingRate"/> should (in this instance) be 1024, which is the most used sampling rate. 
    /// And then the lower sampling rates will "up sampling" to this rate.
    /// </example>
    /// </summary>
    protected int _maxSamplingRate;

    protected int _N_pointsPerSquareWave;

    /// <summary>
    /// The test current divides every impedance value. The output resistance is in the units of
    /// that quotient, before the division by 1000.
    /// </summary>
    public ImpedanceCalculator(double impedanceTestSignalCurrentµApp, double outputResistance = 0, double signalFreq = 10, bool isOneFourthOfSamplingFreq = false, bool outputResistanceOnlyOnFirst = false)
    {
      _µApp = impedanceTestSignalCurrentµApp;
      _outputResistance = outputResistance;
      _signalFreq = signalFreq;
      _isOneFourthOfSamplingFreq = isOneFourthOfSamplingFreq;
      _outputResistanceOnlyOnFirst = outputResistanceOnlyOnFirst;
    }

    public int TotalMemory_Samples
    {
      get
      {
        // At 1024 Hz with a 10 Hz test signal this is 2048 + 103 = 2151 samples.
        return this.MemoryInValueAveraging + this._N_pointsPerSquareWave;
      }
    }

    public int MemoryInValueAveraging => 2 * this._fenvezaSampleCountPerImpedanceValue;

    /// <summary>
    /// A zero sampling rate or signal frequency is only logged, not rejected. The points per wave
    /// must be set before _InitializeFilters, because the length of the value averages is derived
    /// from it. Calling this again rebuilds every filter and min/max list.
    /// </summary>
    public void Configure(int channelCount, int maxSamplingRate, double? impedanceTestSignalCurrentµApp = null, double? signalFreq = null, NotchFrequency notchFrequency = NotchFrequency.NotSpecified)
    {
      _logger.Info("Configuring ImpedanceCalculator");
      if (signalFreq.HasValue)
      {
        this._signalFreq = signalFreq.Value;
      }

      if (impedanceTestSignalCurrentµApp.HasValue)
      {
        this._µApp = impedanceTestSignalCurrentµApp.Value;
      }

      this._maxSamplingRate = maxSamplingRate;
      // fenvezaSampleCountPerImpedanceValue will always be maxSamplingRate. not sure why
      this._fenvezaSampleCountPerImpedanceValue = maxSamplingRate;
      // Readiness comes every maxSamplingRate calls to Add, e.g. every 1024 packets at 1024 Hz.
      _minNumberOfValuesForReady = this.FENVEZASampleCountPerImpedanceValue();
      if (this._maxSamplingRate == 0)
      {
        string msg = "_maxSamplingRate cannot be zero when ImpedanceCalculator is configured.";
        _logger.Error(msg);
      }

      if (this._signalFreq == 0)
      {
        string msg = "_signalFreq cannot be zero when ImpedanceCalculator is configured";
        _logger.Error(msg);
      }

      _notchFrequency = notchFrequency;

      // initialize memory queues and lists
      this._InitializeDataQueue(channelCount);

      // fenvezaSampleCountPerSignalFreq
      this._N_pointsPerSquareWave = (int)Math.Ceiling(this._maxSamplingRate / this._signalFreq);
      this._InitializeFilters(channelCount);
    }

    /// <summary>
    /// Adds samples - each value for a channel in the device.
    /// </summary>
    /// <param name="samples"></param>
    /// <returns>true if impedance is ready - <see cref="IsReady"/></returns>
    public bool Add(double[] samples)
    {
      // A size mismatch rejects the whole packet and leaves the sample count unchanged.
      if (this._GetChannelcount() != samples.Length)
      {
        _logger.Error("Adding impedance sample packet of size that does not match the configured impedance calculator");
        return false;
      }

      for (int i = 0; i < this._GetChannelcount(); i++)
      {
        this._Add(i, samples[i]);
      }

      // count added samples
      this._index++;
      // add calculated impedance value and add to filters
      if (this._N_pointsPerSquareWave == 0)
      {
        return false;
      }

      // Each window is Ceiling(rate / frequency) samples, e.g. 103 at 1024 Hz and 10 Hz, and is
      // not locked to the wave's phase. Each channel yields one value per window, and then min/max
      // restart.
      if (this._index % this._N_pointsPerSquareWave == 0)
      {
        for (int i = this._GetChannelcount(), j = 0; j < i; ++j)
        {
          double impedance = this._CalculateImpedance(j);
          this._movingAverageValueFilters[j].Add(impedance);
        }

        this._ResetMinMaxValues();
      }

      return this.IsReady();
    }

    protected virtual double _CalculateImpedance(int index)
    {
      // A zero test current gives infinity or NaN, not an exception. Subtracting the output
      // resistance can make the result negative.
      var impedance = Math.Abs(this._highValues[index] - this._lowValues[index]) / this._µApp;

      if (!this._outputResistanceOnlyOnFirst || index == 0)
      {
        // Ref Est-Can-IT-RT-0015-08.doc 10.5:
        // To get pure impedance Zx, 
        // the 100 kOhm output resistance should be subtracted from the minimum and maximum value.
        // 3/7-2019 changed from only initial to all:
        // To get pure impedance Zx, the 100 kOhm output resistance for all the channels 
        // should be subtracted from the minimum and maximum value.
        impedance -= this._outputResistance;
      }

      // Convert from Ohm to kOhm
      impedance /= 1000;
      return impedance;
    }

    /// <summary>
    /// Adds a value and converts signal so RMS can detect deviance between samples.
    /// </summary>
    /// <param name="channelIndex"></param>
    /// <param name="sample"></param>
    protected virtual void _Add(int channelIndex, double sample)
    {
      double filteredValue;
      // The comparison is exact, so only a frequency of exactly 7.8 selects the moving-average
      // path. Subtracting the notch output from the sample leaves mainly the component near a
      // quarter of the sampling rate.
      if (this._signalFreq == 7.8)
      {
        filteredValue = this._movingAverageSignalFilters[channelIndex].Add(sample);
      }
      else if (this._isOneFourthOfSamplingFreq)
      {
        // Control frequencies: F(+) and F(-)
        // to remove the control frequencies on the resistance value, it is needed to filter-out them.
        double notch = this._notch_F_DR_d_4_Filters[channelIndex].Filter(sample);
        // Remove the bandstop filtered signal from the pick signal
        filteredValue = sample - notch;
      }
      else
      {
        filteredValue = sample;
      }

      // find top and bottom in wave cycle
      this._highValues[channelIndex] = Math.Max(filteredValue, this._highValues[channelIndex]);
      this._lowValues[channelIndex] = Math.Min(filteredValue, this._lowValues[channelIndex]);
    }

    public bool IsReady()
    {
      // Zero means Configure has not run. Readiness is true only on the call that makes the count
      // a positive multiple, and false on the calls in between.
      if (this._minNumberOfValuesForReady == 0)
      {
        return false;
      }

      // impedance is ready if an even result-count is reached
      if (this._index > 0 && this._index % this._minNumberOfValuesForReady == 0)
      {
        return true;
      }

      return false;
    }

    public ImpedanceData GetResults()
    {
      int channelCount = this._GetChannelcount();
      ImpedanceData d = new ImpedanceData();
      for (int i = 0; i < channelCount; ++i)
      {
        // see _CalculateImpedance
        double dblVal = this._movingAverageValueFilters[i].Value;
        d.Add(dblVal);
      }

      return d;
    }

    /// <summary>
    /// Initialize filters etc.
    /// </summary>
    /// <param name="inputCount"></param>
    protected virtual void _InitializeFilters(int inputCount)
    {
      if (this._isOneFourthOfSamplingFreq)
      {
        this._InitializeNotchFiltersForF_DR_d_4(inputCount);
      }
      else
      {
        this._InitializeSignalFilters(inputCount);
      }

      this._InitializeMovingAverageFilters(inputCount);
      this._ResetMinMaxValues(inputCount);
    }

    /// <summary>
    /// Without a count the current list size is reused, so the lists must already exist.
    /// </summary>
    protected virtual void _ResetMinMaxValues(int? inputCount = null)
    {
      // high valued are set to the smallest possible value.

      // low values are set to the higest possible value.

      this._highValues = Enumerable.Range(0, inputCount ?? this._highValues.Count).Select(p => double.MinValue).ToList();
      this._lowValues = Enumerable.Range(0, inputCount ?? this._lowValues.Count).Select(p => double.MaxValue).ToList();
    }

    private void _InitializeNotchFiltersForF_DR_d_4(int inputCount)
    {
      this._notch_F_DR_d_4_Filters = new List<Iir64f>();
      for (int i = 0; i < inputCount; i++)
      {
        Iir64f bs_F_dr_d_4 = new Iir64f();

        // The notch is centred at a quarter of the max sampling rate, e.g. 256 Hz at 1024 Hz.
        bs_F_dr_d_4.GenNotch(this._maxSamplingRate / 4.0, this._maxSamplingRate, 3, 10, 3);
        this._notch_F_DR_d_4_Filters.Add(bs_F_dr_d_4);
      }
    }

    protected void _InitializeMovingAverageFilters(int inputCount)
    {
      if (this._N_pointsPerSquareWave == 0)
      {
        string msg = "_N_pointsPerSquaerWave cannot be zero when initializing moving average filter";
        _logger.Error(msg);
      }

      // This averages about two seconds of impedance values: 2048 / 103 = 19 at 1024 Hz and 10 Hz.
      int N_pointsAverage = this.MemoryInValueAveraging / this._N_pointsPerSquareWave;
      this._InitializeFilters(ref this._movingAverageValueFilters, inputCount, N_pointsAverage);
    }

    private void _InitializeSignalFilters(int inputCount)
    {
      // 600 uses 7.8 Hz at 1024Hz sample-rate

      // Control frequency = Fc
      // FDR = sampling frequency in kHz (ex) FDR= 1.024 when sampling frequency is 1024Hz.
      // Fc is a half of the sampling frequency.
      // And then, the packet consists of 128 data, integer.

      // Ex) 600 
      // FDR = 1.024
      // Fc = (FDR * 1000 / 2) = 512 Hz.

      // The impedance test signals are generated by only TC from the first.
      // The half-wavelength of the test signal is 64 data(0.0625 sec).
      // In the condition of case 1 in the Invention to be patented, 
      // the values with a noise in 128 data were acquired and averaged.
      // The helf wave(64 data) have to be discriminated from other 4 different waves.
      // If we select 1/(0.0625+ 0.25)=12.8sec as a control frequency,
      // those solved problem can be accomplished.
      // Fc=1/( half-wavelength/FDR + T + half-wavelength/FDR + T)=7.8Hz. 

      double fC = this._maxSamplingRate / this._signalFreq / 2.0;
      // fC is the number of samples per half test-wave: 1024 / 7.8 / 2 = 65.6, floored to 65
      // without a notch. With a notch the window is rounded down to whole notch periods. For an
      // enum value of 50 that is 20.48 samples per period times 3 periods, which gives 61.
      int N_pointsAverage;
      if (this._notchFrequency == NotchFrequency.NotSpecified)
      {
        N_pointsAverage = (int)Math.Floor(fC);
      }
      else
      {
        double fNotch = (double)this._maxSamplingRate / (int)this._notchFrequency;
        double notchSegment = fC / fNotch;
        N_pointsAverage = (int)Math.Floor(fNotch * (int)Math.Floor(notchSegment));
      }

      this._InitializeFilters(ref this._movingAverageSignalFilters, inputCount, N_pointsAverage);
    }

    /// <summary>
    /// Initialize n filters up until inputCount.
    /// </summary>
    /// <param name="filters"><see cref="_movingAverageSignalFilters"/> or <see cref="_movingAverageValueFilters"/></param>
    /// <param name="inputCount">The number of Moving Average filters in the calculator</param>
    /// <param name="N_pointsAverage">
    /// The number of samples in the moving average filters. The larger the N_pointsAverage
    /// the slower the signal will move.
    /// </param>
    private void _InitializeFilters(ref List<MovingAverage> filters, int inputCount, int N_pointsAverage)
    {
      filters = new List<MovingAverage>(inputCount);
      for (int i = 0; i < inputCount; i++)
      {
        filters.Add(new MovingAverage(N_pointsAverage));
      }
    }

    /// <summary>
    /// Return the configured number of samples per FENVEZA sample per seconds.
    /// This value is fixed and remains the same for one calibration
    /// </summary>
    /// <returns></returns>
    internal int FENVEZASampleCountPerImpedanceValue()
    {
      return this._fenvezaSampleCountPerImpedanceValue;
    }

    public void SetOutputResistance(double restistance)
    {
      _outputResistance = restistance;
    }

    public double GetOutputResistanceInKOhm()
    {
      return _outputResistance / 1000;
    }

    #region protected, private and abstract - to de child implementations to care about

    /// <summary>
    /// The channel count follows the min/max lists, so it is 0 before Configure.
    /// </summary>
    protected virtual int _GetChannelcount()
    {
      if (this._highValues == null)
      {
        return 0;
      }

      return this._highValues.Count;
    }

    /// <summary>
    /// This is a hook for subclasses and runs before the points per wave are known.
    /// </summary>
    protected virtual void _InitializeDataQueue(int channelCount)
    {
    }
    #endregion
  }
}
