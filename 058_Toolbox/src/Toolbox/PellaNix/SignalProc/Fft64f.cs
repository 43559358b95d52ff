/*
 * Manages native FFT specs for 64-bit real and complex transforms, together with a window
 * coefficient array, a work buffer, and helpers that size blocks and frequency bins. _Construct
 * nulls every pointer and sets the defaults: zero overlap, a Hamming window and the
 * IppAlgHintAccurate hint. Free releases the real and complex specs through the ipps free calls,
 * then the window and work buffers, and resets the matching fields. Dispose and the finalizer both
 * end in Free. The power-of-two loops in GetBinResolution, BinCount and _NextPowOf2 share one
 * rule: start at 2 and double until reaching the input.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix.SignalProc
{
    public unsafe partial class Fft64f : IDisposable
    {
        #region --------------- Constructors ------------------
        public Fft64f()
        {
	        _Construct();
        }

        /// <summary>
        /// The finalizer calls Free directly, releasing native memory when Dispose was never
        /// called.
        /// </summary>
        ~Fft64f()
        {
            Free();
        }
        #endregion --------------- Constructors ------------------

        #region --------------- Public members ------------------
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
        public unsafe void Free()
        {
            IppStatus sts;
            // Each spec is freed only when its pointer is set, so a second Free skips the ipps
            // calls.
            FFTSpec_R_64f* spec = _fftSpec;
            if (spec != null)
            {
                sts = NativeMethods.ippsFFTFree_R_64f(spec);
                // A failing status throws here, leaving the complex spec, the buffers and the
                // field resets below untouched.
                _ThrowError(sts);
            }
            FFTSpec_C_64f* cSpec = _fftCSpec;
            if (cSpec != null)
            {
                sts = NativeMethods.ippsFFTFree_C_64f(cSpec);
                _ThrowError(sts);
            }
            // Clearing the order and both spec pointers marks the object as holding no transform.
            _order = 0;
            _fftSpec = null;
            _fftCSpec = null;

            NativeMethods.FreeArray(_windowCoeffs);
            _windowCoeffs = null;
            _windowLength = 0;

            NativeMethods.FreeArray(_workBuffer);
            _workBuffer = null;
        }

        /// <summary>
        /// Calls Free whatever the value of disposing.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
	        Free();
        }
        #endregion --------------- Public members ------------------
        #region --------------- Public properties ------------------

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public WindowType Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public double Overlap
        {
            get { return _overlap; }
            set
            {
                // Overlap must lie in [0, 1): 0.5 is accepted and 1.0 throws, since a full overlap
                // would make the hop in _CalcBlockCount zero.
                if (value >= 0.0 && value < 1.0)
                    _overlap = value;
                else
                {
                    throw new NotSupportedException("Overlap must be 0 <= overlap < 1");
                }
            }
        }

        public Detrend DetrendType
        {
            get { return _detrend; }
            set { _detrend = value; }
        }
        #endregion --------------- Public properties ------------------

        #region --------------- Initialization ------------------
        /// <summary>
        /// Rounds the truncated sampling rate up to a power of two of at least 2 and returns rate /
        /// size * wantedResolution; rate 1000 gives size 1024 and, with wantedResolution 1, about
        /// 0.977. Rates below 3 keep size 2.
        /// </summary>
        public double GetBinResolution(double samplingRate, double wantedResolution)
        {
            int tempSize = 2;
            int intrate = (int)samplingRate;

            if (2 < intrate)
            {
                do
                {
                    tempSize <<= 1;
                }
                while (tempSize < intrate);
            }
            GC.KeepAlive(this);
            return samplingRate / tempSize * wantedResolution;
        }

        /// <summary>
        /// Rounds samplingRate / frequencyRes to the nearest int, so 1000 / 3 = 333.33 gives 333; a
        /// zero or negative resolution throws DivideByZeroException before any division.
        /// </summary>
        public int BlockLength(double samplingRate, double frequencyRes)
        {
            if (frequencyRes <= 0)
                throw new DivideByZeroException("Frequency Resolution must be > 0");

            return (int)(samplingRate / frequencyRes + 0.5);
        }

        /// <summary>
        /// Takes the smallest power of two, at least 2, that is not below blockLength, then halves
        /// it: 1000 gives 1024 and returns 512, while any blockLength of 2 or less returns 1.
        /// </summary>
        public int BinCount(int blockLength)
        {
            int tempSize = 2;

            if (2 < blockLength)
            {
                do
                {
                    tempSize <<= 1;
                }
                while (tempSize < blockLength);
            }
            GC.KeepAlive(this);
            return tempSize >> 1;
        }

        /// <summary>
        /// Free later returns the pointer fields, order and window length to these same starting
        /// values.
        /// </summary>
        private unsafe void _Construct()
        {
            _fftSpec = null;
            _fftCSpec = null;
            _order = 0;
            _overlap = 0;
            _window = WindowType.Hamming;
            _flag = 8;
            _hint = IppHintAlgorithm.IppAlgHintAccurate;
            _windowLength = 0;
            _workBuffer = null;
            _windowCoeffs = null;
        }
        /// <summary>
        /// Returns 2 for any num of 2 or less, otherwise the first power of two at or above num: 5
        /// gives 8, and 8 gives 8.
        /// </summary>
        private static int _NextPowOf2(int num)
        {
            int res = 2;

            if (2 < num)
            {
                do
                {
                    res <<= 1;
                }
                while (res < num);
            }
            return res;
        }

        /// <summary>
        /// Counts overlapping blocks in totalLength. The hop is (1 - overlap) * blockLength, and
        /// the rounded estimate total / hop is kept only if one block fewer would leave at least
        /// half a block uncovered. Block 1000, overlap 0.5, total 4200: hop 500, estimate 8,
        /// leftover 4200 - 7 * 500 = 700, and 0.7 &gt;= 0.5, so the result is 8.
        /// </summary>
        private int _CalcBlockCount(int blockLength, int totalLength)
        {
            double blockSize = blockLength;
            double hop = (1.0 - _overlap) * blockSize;
            double total = totalLength;
            int estRes = (int)(total / hop + 0.5);
            int tempRes = estRes - 1;
            double leftover = total - tempRes * hop;

            if (leftover / blockSize >= 0.5)
                return estRes;
            return tempRes;
        }

        #endregion --------------- Initialization ------------------

        #region --------- Private helpers ---------

        /// <summary>
        /// Private alias for the same _detrend field that DetrendType exposes.
        /// </summary>
        private Detrend DetrendMethod
        { get { return _detrend; } set { _detrend = value; } }

        #endregion --------- Private helpers ---------

        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.NoErr)
                throw new Exception("Ipp error: " + (int)status);
        }

        /// <summary>
        /// Native specs owned by this instance and released in Free.
        /// </summary>
        FFTSpec_R_64f* _fftSpec;
        FFTSpec_C_64f* _fftCSpec;
        int _order;
        int _flag;
        IppHintAlgorithm _hint;

        double _overlap;
        WindowType _window;
        Detrend _detrend;
        /// <summary>
        /// Native window coefficients; Free releases them and sets _windowLength back to 0.
        /// </summary>
        double* _windowCoeffs;
        int _windowLength;
        int _bufferSize;
        double* _workBuffer;

#region IDisposable Members

        
        /// <summary>
        /// Dispose(true) runs Free, then SuppressFinalize keeps the finalizer from calling Free
        /// again; KeepAlive holds the instance until those calls return.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

#endregion
    }
}
