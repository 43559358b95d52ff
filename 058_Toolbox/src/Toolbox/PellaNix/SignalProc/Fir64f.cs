/*
 * Wraps an IPP double-precision FIR filter that keeps its coefficients, delay line and filter
 * state in native memory. Each Gen* method records the tap count and replaces the coefficient
 * array with a fresh native one. It maps the wrapper's WindowType to an IppWinType, has IPP
 * generate the taps, and calls InitAlloc last. A Gen* call must come before filtering, and
 * Initialized reports whether taps exist. ClearDelayLine resets the filter history through the
 * state, and FreeNative releases all three native blocks for both Dispose paths.
 */
using System;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class Fir64f : IDisposable
    {   
        /// <summary>
        /// Native coefficient array sized for _noTaps doubles. Each Gen* call replaces it.
        /// </summary>
        unsafe double* _taps;
        int _noTaps;
        unsafe double* _dlyLine;
        /// <summary>
        /// Native FIR state, released with ippsFIRFree_64f. ClearDelayLine does nothing while this
        /// is null.
        /// </summary>
        unsafe FIRState_64f* _pState; 

        /// <summary>
        /// Starts with no native memory, so Initialized stays false until a Gen* call.
        /// </summary>
        public unsafe Fir64f()
        {
            _noTaps = 0;
            _pState = null; 
            _dlyLine = null; 
            _taps = null; 
        }

        void Destroy()
        {
            FreeNative();
        }

        unsafe void FreeNative()
        {

            // Sets each pointer to null after freeing it, so a repeated call does not free the
            // same block twice.
            MemAlloc.ippFree(_taps);
            _taps = null;
            MemAlloc.ippFree(_dlyLine);
            _dlyLine = null;
            FIRState_64f* state;
            state = _pState;
            if (state != null)
            {
                IppStatus status;
                status = Signalproc.ippsFIRFree_64f(state);
                // Clears the state pointer before the status is checked, so a later Dispose will
                // not free it again even if freeing reported an error.
                _pState = null;
                _ThrowError(status);
            }
            // Keeps this instance reachable until the native frees have finished.
            GC.KeepAlive(this);
        }

        public unsafe bool Initialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Reports false without taps or with a tap count of zero or below.
                if (_taps == null) return false;
                return (_noTaps > 0);
            }
        }

        public unsafe void GenHighPass(double rfreq, int noTaps, WindowType winType, [MarshalAs(UnmanagedType.U1)] bool doNormal)
        {
            // Records the tap count, frees the old coefficients and allocates a new native array
            // of noTaps doubles.
            _noTaps = noTaps;
            MemAlloc.ippFree(_taps);
            ulong count = (ulong)noTaps;
            // Above this bound, multiplying by 8 would wrap around, so the size saturates at
            // ulong.MaxValue instead.
            ulong size = (count <= 2305843009213693951UL) ? count * 8UL : ulong.MaxValue;
            double* taps = (double*)MemAlloc.ippMalloc(size);
            _taps = taps;
            IppWinType ippWin = default(IppWinType);
            IppBool normalize = doNormal ? IppBool.ippTrue : IppBool.ippFalse;
            switch (winType)
            {
                case WindowType.None: ippWin = IppWinType.ippWinRect; break;
                case WindowType.Bartlett: ippWin = IppWinType.ippWinBartlett; break;
                case WindowType.BlackmanStd: ippWin = IppWinType.ippWinBlackman; break;
                // Both Blackman variants map to the same IPP window.
                case WindowType.BlackmanOpt: ippWin = IppWinType.ippWinBlackman; break;
                case WindowType.Hamming: ippWin = IppWinType.ippWinHamming; break;
                case WindowType.Hann: ippWin = IppWinType.ippWinHann; break;
                case WindowType.Kaiser: ippWin = IppWinType.ippWinKaiser; break;
                // Any unlisted window value falls back to a rectangular window.
                default: ippWin = IppWinType.ippWinRect; break;
            }
            // If generation reports an error, the exception is thrown before InitAlloc runs.
            _ThrowError(Signalproc.ippsFIRGenHighpass_64f(rfreq, taps, noTaps, ippWin, normalize));
            // Called only after the taps have been generated, so it sees the new coefficients and
            // tap count.
            InitAlloc();
        }

        public unsafe void GenLowPass(double rfreq, int noTaps, WindowType winType, [MarshalAs(UnmanagedType.U1)] bool doNormal)
        {
            // Same sequence as GenHighPass: record the count, free the old taps, allocate and fill
            // new ones.
            _noTaps = noTaps;
            MemAlloc.ippFree(_taps);
            ulong count = (ulong)noTaps;
            ulong size = (count <= 2305843009213693951UL) ? count * 8UL : ulong.MaxValue;
            double* taps = (double*)MemAlloc.ippMalloc(size);
            _taps = taps;
            IppWinType ippWin = default(IppWinType);
            IppBool normalize = doNormal ? IppBool.ippTrue : IppBool.ippFalse;
            switch (winType)
            {
                case WindowType.None: ippWin = IppWinType.ippWinRect; break;
                case WindowType.Bartlett: ippWin = IppWinType.ippWinBartlett; break;
                case WindowType.BlackmanStd: ippWin = IppWinType.ippWinBlackman; break;
                case WindowType.BlackmanOpt: ippWin = IppWinType.ippWinBlackman; break;
                case WindowType.Hamming: ippWin = IppWinType.ippWinHamming; break;
                case WindowType.Hann: ippWin = IppWinType.ippWinHann; break;
                default: ippWin = IppWinType.ippWinRect; break;
            }
            _ThrowError(Signalproc.ippsFIRGenLowpass_64f(rfreq, taps, noTaps, ippWin, normalize));
            InitAlloc();
        }

        /// <summary>
        /// Takes a lower and an upper frequency and passes both to the IPP band-pass generator.
        /// </summary>
        public unsafe void GenBandPass(double rlowFreq, double rhighFreq, int noTaps, WindowType winType, [MarshalAs(UnmanagedType.U1)] bool doNormal)
        {
            _noTaps = noTaps;
            MemAlloc.ippFree(_taps);
            ulong count = (ulong)noTaps;
            ulong size = (count <= 2305843009213693951UL) ? count * 8UL : ulong.MaxValue;
            double* taps = (double*)MemAlloc.ippMalloc(size);
            _taps = taps;
            IppWinType ippWin = default(IppWinType);
            IppBool normalize = doNormal ? IppBool.ippTrue : IppBool.ippFalse;
            switch (winType)
            {
                case WindowType.None: ippWin = IppWinType.ippWinRect; break;
                case WindowType.Bartlett: ippWin = IppWinType.ippWinBartlett; break;
                case WindowType.BlackmanStd: ippWin = IppWinType.ippWinBlackman; break;
                case WindowType.BlackmanOpt: ippWin = IppWinType.ippWinBlackman; break;
                case WindowType.Hamming: ippWin = IppWinType.ippWinHamming; break;
                case WindowType.Hann: ippWin = IppWinType.ippWinHann; break;
                default: ippWin = IppWinType.ippWinRect; break;
            }
            _ThrowError(Signalproc.ippsFIRGenBandpass_64f(rlowFreq, rhighFreq, taps, noTaps, ippWin, normalize));
            InitAlloc();
        }

        /// <summary>
        /// Same sequence as GenBandPass, but calls the band-stop generator.
        /// </summary>
        public unsafe void GenBandStop(double rlowFreq, double rhighFreq, int noTaps, WindowType winType, [MarshalAs(UnmanagedType.U1)] bool doNormal)
        {
            _noTaps = noTaps;
            MemAlloc.ippFree(_taps);
            ulong count = (ulong)noTaps;
            ulong size = (count <= 2305843009213693951UL) ? count * 8UL : ulong.MaxValue;
            double* taps = (double*)MemAlloc.ippMalloc(size);
            _taps = taps;
            IppWinType ippWin = default(IppWinType);
            IppBool normalize = doNormal ? IppBool.ippTrue : IppBool.ippFalse;
            switch (winType)
            {
                case WindowType.None: ippWin = IppWinType.ippWinRect; break;
                case WindowType.Bartlett: ippWin = IppWinType.ippWinBartlett; break;
                case WindowType.BlackmanStd: ippWin = IppWinType.ippWinBlackman; break;
                case WindowType.BlackmanOpt: ippWin = IppWinType.ippWinBlackman; break;
                case WindowType.Hamming: ippWin = IppWinType.ippWinHamming; break;
                case WindowType.Hann: ippWin = IppWinType.ippWinHann; break;
                default: ippWin = IppWinType.ippWinRect; break;
            }
            _ThrowError(Signalproc.ippsFIRGenBandstop_64f(rlowFreq, rhighFreq, taps, noTaps, ippWin, normalize));
            InitAlloc();
        }

        public void Filter(double[] src, double[] dst)
        {
            // Filters the whole source array into dst, using the source length as the sample
            // count.
            this.Filter(src, dst, src.Length);
        }

        public void Filter(double[] srcdst)
        {
            // Filters the single array in place over its full length.
            this.Filter(srcdst, srcdst.Length);
        }

        public unsafe void ClearDelayLine()
        {

            // Works only when a filter state exists. It builds a temporary buffer of _noTaps zeros
            // and installs it as the delay line.
            if (_pState != null)
            {
                ulong count = (ulong)_noTaps;
                ulong size = (count <= 2305843009213693951UL) ? count * 8UL : ulong.MaxValue;
                double* buffer = (double*)MemAlloc.ippMalloc(size);
                Signalproc.ippsZero_64f(buffer, _noTaps);
                IppStatus status = Signalproc.ippsFIRSetDlyLine_64f(_pState, buffer);
                // Frees the temporary buffer before the status is checked, so an IPP error does
                // not leak it.
                MemAlloc.ippFree(buffer);
                _ThrowError(status);
            }
            GC.KeepAlive(this);
        }

        static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                throw new Exception(
                    String.Format("Ipp error: {0}",
                        (int)status)
                    );
            }
        }

        static IppWinType _ConvertWindow(WindowType win)
        {
            // Maps the wrapper's window enum to IPP's. Both Blackman variants share
            // ippWinBlackman, and any unlisted value gives a rectangular window.
            switch (win)
            {
                case WindowType.None: return IppWinType.ippWinRect;
                case WindowType.Bartlett: return IppWinType.ippWinBartlett;
                case WindowType.BlackmanStd: return IppWinType.ippWinBlackman;
                case WindowType.BlackmanOpt: return IppWinType.ippWinBlackman;
                case WindowType.Hamming: return IppWinType.ippWinHamming;
                case WindowType.Hann: return IppWinType.ippWinHann;


                default: return IppWinType.ippWinRect;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only native memory is owned, so both branches release it the same way.
            if (disposing)
            {
                FreeNative();
                return;
            }
            FreeNative();
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization once the native memory has been freed.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
