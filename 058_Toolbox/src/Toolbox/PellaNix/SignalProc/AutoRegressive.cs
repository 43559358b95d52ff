/*
 * Keeps a model's order + 1 coefficients in native double arrays and computes power at a frequency
 * from those coefficients, the error variance and the order. The constructor allocates two arrays
 * of that length, stores method and sampling rate, and sets detrending to linear. AVSpectrum shows
 * the call order on one instance: construct it, run Estimate on the input, read Spectrum over a
 * frequency range, then Dispose. Dispose(true) releases both arrays through FreeBuffers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix.SignalProc
{
    public unsafe partial class AutoRegressive : IDisposable
    {
        #region --------------- Constructors ------------------
        /// <summary>
        /// Both native arrays hold order + 1 doubles, so order 10 gives 11 doubles, or 88 bytes,
        /// per array; method and samplingrate are stored without checks.
        /// </summary>
        public AutoRegressive(int order, int method, double samplingrate)
        {
        	this._order = order;
        	this._method = method;
        	ulong coeffCount = (ulong)(order + 1);
        	// The byte size is the count times sizeof(double) unless that product would overflow
        	// ulong, in which case ulong.MaxValue is requested instead of a wrapped, too-small
        	// size.
        	this._coeffs = (double*)NativeMethods.AllocateArray((coeffCount <= ulong.MaxValue / sizeof(double)) ? (coeffCount * sizeof(double)) : ulong.MaxValue);
        	ulong reverseCount = (ulong)(this._order + 1);
        	this._reverseCoeffs = (double*)NativeMethods.AllocateArray((reverseCount <= ulong.MaxValue / sizeof(double)) ? (reverseCount * sizeof(double)) : ulong.MaxValue);
        	this._detrend = Detrend.Linear;
        	this._samplingrate = samplingrate;
        }

        /// <summary>
        /// Pointers are nulled after freeing, so a second Dispose frees nothing again.
        /// </summary>
        private void FreeBuffers()
        {
            if (_coeffs != null)
            {
                NativeMethods.FreeArray(_coeffs);
                _coeffs = null;
            }
            if (_reverseCoeffs != null)
            {
                NativeMethods.FreeArray(_reverseCoeffs);
                _reverseCoeffs = null;
            }
            // KeepAlive keeps the instance reachable until both native frees have finished, so the
            // GC cannot treat it as dead partway through the call.
            GC.KeepAlive(this);
        }

        #endregion --------------- Constructors ------------------

        #region --------------- Public members ------------------
        /// <summary>
        /// Builds a temporary instance, estimates from input, and passes lowerFreq, upperFreq and
        /// freqStep to Spectrum, disposing the instance whether or not a step throws.
        /// </summary>
        public static double[] AVSpectrum(double[] input, double lowerFreq,
            double upperFreq, double freqStep, int order,
            int method, double samplingrate)
        {
            AutoRegressive ar = null;
            try
            {
                ar = new AutoRegressive(order, method, samplingrate);
                ar.Estimate(input);
                // The spectrum array is produced before the finally block runs, so the returned
                // result does not depend on the native buffers freed there.
                return ar.Spectrum(lowerFreq, upperFreq, freqStep);
            }
            finally
            {
                // ar stays null if the constructor throws, so this check skips Dispose and lets
                // the constructor's exception propagate.
                if (ar != null)
                    ar.Dispose();
            }
        }
        #endregion --------------- Public members ------------------

        #region --------------- Public properties ------------------
        public int Order
        { get { return _order; } }

        public double ErrorVariance
        { get { return _variance; } }

        /// <summary>
        /// Returns the stored array reference itself, not a copy.
        /// </summary>
        public double[] Input
        { get { return _input; } }

        public Detrend DetrendType
        { get { return _detrend; } set { _detrend = value; } }
        #endregion --------------- Public properties ------------------

        #region --------- Private helpers ---------
        /// <summary>
        /// Forwards this instance's coefficients, error variance and order to the static overload
        /// to get the power at one frequency.
        /// </summary>
        double _Power(double freq)
        {
            return _Power(_coeffs, _variance, _order, freq);
        }

        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.NoErr)
                throw new Exception("Ipp error: " + (int)status);
        }
        #endregion --------- Private helpers ---------

        double* _coeffs;
        double* _reverseCoeffs;
        double* _autocorr;
        int _order;
        int _method;
        double _variance;
        double _samplingrate;
        Detrend _detrend;

        double[] _input;
        #region IDisposable Members
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Native buffers are released only when disposing is true; with disposing false
            // nothing is freed.
            if (disposing)
                FreeBuffers();
        }

        #endregion
        public void Dispose()
        {
            // SuppressFinalize follows the release so finalization is not requested again;
            // KeepAlive holds the object until both calls return.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
