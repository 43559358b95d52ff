/*
 * Turns one trace's filter setting into a runnable filter made of one FIR filter and two IIR
 * filters (high-pass and notch). Setting Filter stores a copy and marks the channel stale. The
 * first FilterSerie call, and any call with a new sampling rate, runs _Initialize. That method
 * converts frequencies to fractions of the sampling rate, downgrades filter types whose edges fall
 * outside 0–Nyquist, recreates the three filter objects and generates only the ones it needs.
 * FilterSerie then runs the FIR, high-pass and notch in that order, skipping any not initialized.
 * Notch style, width and harmonic limit are static, loaded once from the parameter table and
 * shared by every channel until ResetFilterType.
 */
using System;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Toolbox.PellaNix.SignalProc;
using System.Linq;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;


namespace ralvaTra.Signum.Server.Processors
{
    public class FilterSingleChannel : IDisposable
    {
        public enum NotchType : int
        {
            TwoPoleIIR = 0,
            SixthOrederButterworthIIR = 1
        }

        /// <summary>
        /// Relative frequencies (Hz divided by sampling rate). A lower edge above _firMinRelFreq
        /// (about 7.04 Hz at 256 Hz) gets a FIR filter. Below it, an IIR Butterworth high-pass is
        /// used: order 2 above _iir2MinRelFreq (about 0.70 Hz at 256 Hz), otherwise order 1.
        /// </summary>
        protected const double _firMinRelFreq = 0.0275;
        protected double _iir2MinRelFreq = 0.00275;

        protected Filter _traceFilter;
        protected double _samplingRate;
        protected Fir64f _fir;
        protected Iir64f _iirHighPass;
        protected Iir64f _iirNotch;

        protected static ILog _logger = LogManager.GetLogger(typeof(FilterSingleChannel));
        /// <summary>
        /// Set in a finally block, so a failed load is not retried until ResetFilterType; the
        /// defaults then stay two-pole notch, width 3.0 and harmonic 1.
        /// </summary>
        private static volatile bool _hasInitializedNotchType = false;
        private static double _sixthOrderButterworthWidth = 3.0;
        private static NotchType _notchTypeEnum = NotchType.TwoPoleIIR;
        private static int _maxHarmonic = 1;
        // Below this sampling rate no FIR filter is generated
        protected int _minimumFIRFilterSamplingFrequency = 16;    // Samples / s

        public FilterSingleChannel()
        {
            // A zero rate makes the first FilterSerie call with a nonzero sampling rate run
            // _Initialize.
            _samplingRate = 0;
            _fir = new Fir64f();
            _iirHighPass = new Iir64f();
            _iirNotch = new Iir64f();
            InitializeNotchType();
        }

        /// <summary>
        /// A missing or unparsable NotchType is logged and the current value is kept. Harmonic
        /// limit and width are read only for the sixth-order type. Any exception is logged, not
        /// thrown.
        /// </summary>
        private void InitializeNotchType()
        {
            if (_hasInitializedNotchType) return;
            try
            {
                using (var pc = new PatientEntities(ConnectionStringHelper.ConnectionString))
                {
                    int res;
                    var notchType = pc.Parameters.SingleOrDefault(p => p.ParameterId == Parameters.NotchType);
                    if (notchType != null && int.TryParse(notchType.Value, out res))
                    {
                        _notchTypeEnum = (NotchType)res;
                    }
                    else
                    {
                        _logger.Error(
                            "Unable to obtain the Notch type from the parameter table. Notch filter set to the default 2 pole Notch iir.");
                    }

                    if (_notchTypeEnum == NotchType.SixthOrederButterworthIIR)
                    {
                        var maxHarmonicParameter = pc.Parameters.SingleOrDefault(p => p.ParameterId == Parameters.NotchHarmonicMax);
                        // On failure TryParse writes 0 into the static field, so the fallback of
                        // 30 has to be assigned again; the width fallback of 3.0 works the same
                        // way.
                        if (maxHarmonicParameter == null || !int.TryParse(maxHarmonicParameter.Value, out _maxHarmonic))
                        {
                            _maxHarmonic = 30;
                            _logger.Error(
                                "Unable to obtain the max hormonic from the parameter table. Max harmonic set to" +
                                _maxHarmonic);
                        }

                        var widthParameter = pc.Parameters.SingleOrDefault(p => p.ParameterId == Parameters.SixthOrderButterworthIIRWidth);
                        if (widthParameter == null || !double.TryParse(widthParameter.Value, out _sixthOrderButterworthWidth))
                        {
                            _sixthOrderButterworthWidth = 3.0;
                            _logger.Info(
                                "Using the default value of Notch Width for SixthOrederButterworthIIR = " +
                                _sixthOrderButterworthWidth);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Not able to obtain Notch filter type from parameter table", ex);
            }
            finally
            {
                _hasInitializedNotchType = true;
            }
        }

        public Guid TraceId { get; set; }
        /// <summary>
        /// Stores a clone because _Initialize rewrites FilterTypeId, which leaves the caller's
        /// object unchanged. Zeroing the rate forces re-initialization on the next FilterSerie. A
        /// null value throws.
        /// </summary>
        public Filter Filter
        {
            get { return _traceFilter; }
            set
            {
                _traceFilter = value.Clone() as Filter;
                _samplingRate = 0; // Reset
            }
        }

        /// <summary>
        /// False for SingleNotch channels and for band-pass channels sampled below
        /// _minimumFIRFilterSamplingFrequency, both of which run on IIR only.
        /// </summary>
        public bool IsFirFilter
        {
            get { return _fir.Initialized; }
        }

        public virtual void FilterSerie(DataSerie serieIn, DataSerie serieOut)
        {
            try
            {
                // Allow for dynamic adjustment
                if (_samplingRate != serieIn.SamplingRate || _fir == null)
                {
                    _samplingRate = serieIn.SamplingRate;
                    _Initialize();
                }

                // The FIR reads serieIn and writes serieOut; the high-pass and notch then work in
                // place on serieOut. If no filter is initialized, serieOut is left untouched.
                if (_fir.Initialized)
                {
                    _fir.Filter(serieIn.Samples, serieOut.Samples, serieIn.Count);		// Filter serie
                    if (_iirHighPass.Initialized)
                    {
                        _IIRHighPassSamples(serieOut);
                    }

                    if (_iirNotch.Initialized)
                    {
                        _iirNotch.Filter(serieOut.Samples, serieOut.Count);
                    }
                }
                else if (_iirHighPass.Initialized)
                {
                    // Filter needed
                    _IIRHighPassSamples(serieIn, serieOut);
                }
                else if (_iirNotch.Initialized)
                {
                    // Filter needed
                    _iirNotch.Filter(serieIn.Samples, serieOut.Samples, serieIn.Count);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;    
            }
        }
        protected virtual void _IIRHighPassSamples(DataSerie serieIn,DataSerie serieOut)
        {
            // Filter in place
            _iirHighPass.Filter(serieIn.Samples, serieOut.Samples, serieIn.Count);
        }
        protected virtual void _IIRHighPassSamples( DataSerie serieOut)
        {
            // Filter in place
            _iirHighPass.Filter(serieOut.Samples, serieOut.Count);
        }
        /// <summary>
        /// Clears history only; coefficients and filter type stay as they are.
        /// </summary>
        public void Reset()
        {
            if (_iirHighPass != null) _iirHighPass.ClearDelayLine();
            if (_iirNotch != null) _iirNotch.ClearDelayLine();
            if (_fir != null) _fir.ClearDelayLine();
        }

        /// <summary>
        /// Odd tap count near a quarter of the sampling rate, at least 1: 256 Hz gives 64, raised
        /// to 65; 250 Hz gives 62, raised to 63; 500 Hz gives 125, kept; 0 gives 1.
        /// </summary>
        public int FirTapsLen
        {
            get
            {
                var len = (int)(_samplingRate / 4);
                return Math.Max(len + (len + 1) % 2, 1);
            }
        }

        /// <summary>
        /// Relative edges, for example a 70 Hz upper edge at 256 Hz gives 0.273. FilterTypeId may
        /// be downgraded here, and the downgrade persists in the stored clone.
        /// </summary>
        protected virtual void _Initialize()
        {
            // Preps. may change filter type too.
            var lower = _traceFilter.Lower / _samplingRate;
            var upper = _traceFilter.Upper / _samplingRate;

            // Take care of DC case
            if (upper >= 0.5 || upper <= 0)
            {
                if (_traceFilter.FilterTypeId == FilterTypes.BandPass)
                {
                    _traceFilter.FilterTypeId = FilterTypes.HighPass;            // Low damaged -> High
                }
                else if (_traceFilter.FilterTypeId == FilterTypes.LowPass)
                {
                    _traceFilter.FilterTypeId = FilterTypes.Identity;            // Low damaged -> Identity
                }
                else if (_traceFilter.FilterTypeId == FilterTypes.SingleNotch)
                {
                    _traceFilter.FilterTypeId = FilterTypes.Identity;
                }

                upper = 0.5;        // Correct relative frequency to below Nyquist now 
            }

            // Take care of Nyqvist case
            if (lower <= 0 || lower >= 0.5)
            {
                if (_traceFilter.FilterTypeId == FilterTypes.BandPass)
                {
                    _traceFilter.FilterTypeId = FilterTypes.LowPass;
                }
                else if (_traceFilter.FilterTypeId == FilterTypes.HighPass)
                {
                    _traceFilter.FilterTypeId = FilterTypes.Identity;
                }
                else if (_traceFilter.FilterTypeId == FilterTypes.SingleNotch)
                {
                    _traceFilter.FilterTypeId = FilterTypes.Identity;
                }
                lower = 0;
            }

            // Take care of weired low < high case
            if (lower >= upper && _traceFilter.FilterTypeId == FilterTypes.BandPass)
            {
                _traceFilter.FilterTypeId = FilterTypes.Identity;
            }

            int firtaps = FirTapsLen;

            // Init filter objects. If needed.
            _ConstructFilterObjects();

            switch (_traceFilter.FilterTypeId)
            {
                case FilterTypes.LowPass:
                    _GenerateLowPass(upper, firtaps);
                    break;
                case FilterTypes.HighPass:
                    _GenerateHighPass(lower, firtaps);
                    break;
                case FilterTypes.BandPass:
                    _GenerateBandPass(lower, upper, firtaps);
                    break;
                case FilterTypes.Notch:
                    _fir.GenBandStop(lower, upper, firtaps, WindowType.Hamming, true);
                    break;
                case FilterTypes.SingleNotch:
                    // Set to the Notch Frequency
                    _InitializeNotch();
                    break;
                case FilterTypes.Identity:
                    _fir.GenIdentity(firtaps);
                    break;
            }
        }

        /// <summary>
        /// The sixth-order type also passes the order argument 3, the harmonic limit and the width;
        /// the default type passes only frequency and sampling rate.
        /// </summary>
        private void _InitializeNotch()
        {
            switch (_notchTypeEnum)
            {
                case NotchType.SixthOrederButterworthIIR:
                    const int sixthOrder = 3;
                    _iirNotch.GenNotch(
                        _traceFilter.Lower,
                        _samplingRate,
                        sixthOrder, _maxHarmonic, _sixthOrderButterworthWidth);
                    break;
                case NotchType.TwoPoleIIR:
                default:
                    _iirNotch.GenNotch(
                        _traceFilter.Lower, 
                        _samplingRate);
                    break;
            }
        }

        protected virtual void _GenerateLowPass(double upper, int firtaps)
        {
                // Identity first, so a FIR still exists and passes the signal through when the
                // sampling rate is below the FIR minimum.
                _fir.GenIdentity(firtaps);
                if (_samplingRate >= _minimumFIRFilterSamplingFrequency)
                {
                    _fir.GenLowPass(upper, firtaps, WindowType.Hamming, true);
                }
        }


        protected virtual void _ConstructFilterObjects()
        {
            if (_fir != null)
            {
                _fir.Dispose();
                _fir = null;
            }

            _fir = new Fir64f();

            if (_iirHighPass != null)
            {
                _iirHighPass.Dispose();
                _iirHighPass = null;
            }

            _iirHighPass = new Iir64f();

            if (_iirNotch != null)
            {
                _iirNotch.Dispose();
                _iirNotch = null;
            }

            _iirNotch = new Iir64f();
        }

        /// <summary>
        /// For example, 0.5–70 Hz at 256 Hz gives lower 0.00195, below both thresholds, so the
        /// result is a FIR low-pass at 0.273 plus a first-order IIR high-pass. Below the FIR
        /// minimum sampling rate only the IIR high-pass is built.
        /// </summary>
        protected virtual void _GenerateBandPass(double lower, double upper, int firtaps)
        {
            // Avoid unstable filter types
            if (lower > _firMinRelFreq && _samplingRate >= _minimumFIRFilterSamplingFrequency)
                _fir.GenBandPass(lower, upper, firtaps, WindowType.Hamming, true);
            else
            {
                if (_samplingRate >= _minimumFIRFilterSamplingFrequency)
                    _fir.GenLowPass(upper, firtaps, WindowType.Hamming, true);

                if (lower > _iir2MinRelFreq)	// Below this we are on the unstable filter area
                    _iirHighPass.GenHighPass(lower, 0, 2, IIRFilterType.Butterworth);
                else
                    _iirHighPass.GenHighPass(lower, 0, 1, IIRFilterType.Butterworth);
            }
        }

        /// <summary>
        /// The identity FIR always exists here, so an IIR high-pass runs in place after it on
        /// serieOut.
        /// </summary>
        protected virtual void _GenerateHighPass(double lower, int firtaps)
        {
            _fir.GenIdentity(firtaps);
                // Avoid unstable filter types
                if (lower > _firMinRelFreq && _samplingRate >= _minimumFIRFilterSamplingFrequency)
                    _fir.GenHighPass(lower, firtaps, WindowType.Hamming, true);
                else
                {
                    if (lower > _iir2MinRelFreq)	// Below this we are on the unstable filter area
                        _iirHighPass.GenHighPass(lower, 0, 2, IIRFilterType.Butterworth);
                    else
                        _iirHighPass.GenHighPass(lower, 0, 1, IIRFilterType.Butterworth);

                }
        }
        /// <summary>
        /// The next constructed channel reloads the parameters; existing channels use the new
        /// static values at their next re-initialization.
        /// </summary>
        public static void ResetFilterType()
        {
            _hasInitializedNotchType = false;
            
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes all three filter objects and nulls them; calling it again does nothing, because
        /// each object is nulled after it is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_fir != null)
                {
                    _fir.Dispose();
                    _fir = null;
                }

                if (_iirHighPass != null)
                {
                    _iirHighPass.Dispose();
                    _iirHighPass = null;
                }
                if (_iirNotch != null)
                {
                    _iirNotch.Dispose();
                    _iirNotch = null;
                }
            }
        }
        #endregion IDisposable Members
    }
}
