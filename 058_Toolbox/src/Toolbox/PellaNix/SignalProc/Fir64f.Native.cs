// Members of Fir64f: IPP FIR state setup and filtering.
using System;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class Fir64f
    {
        /// <summary>
        /// Taps with a single 1 in the middle, so the output is the input delayed by (noTaps - 1) / 2.
        /// </summary>
        public unsafe void GenIdentity(int noTaps)
        {
            _noTaps = noTaps;
            MemAlloc.ippFree(_taps);
            ulong count = (ulong)noTaps;
            ulong size = (count <= 2305843009213693951UL) ? count * 8UL : ulong.MaxValue;
            _taps = (double*)MemAlloc.ippMalloc(size);
            Signalproc.ippsZero_64f(_taps, noTaps);
            // the same delay as the linear-phase designs, which the filter chains take back
            _taps[noTaps / 2] = 1;
            InitAlloc();
        }

        /// <summary>
        /// (Re)creates the filter state from the current taps with a zeroed delay line.
        /// </summary>
        unsafe void InitAlloc()
        {
            if (_pState != null)
            {
                Signalproc.ippsFIRFree_64f(_pState);
                _pState = null;
            }
            MemAlloc.ippFree(_dlyLine);
            ulong count = (ulong)_noTaps;
            ulong size = (count <= 2305843009213693951UL) ? count * 8UL : ulong.MaxValue;
            _dlyLine = (double*)MemAlloc.ippMalloc(size);
            Signalproc.ippsZero_64f(_dlyLine, _noTaps);
            FIRState_64f* state;
            _ThrowError(Signalproc.ippsFIRInitAlloc_64f(&state, _taps, _noTaps, _dlyLine));
            _pState = state;
        }

        /// <summary>
        /// Filters len samples of src into dst; the delay line carries over to the next call.
        /// </summary>
        public unsafe void Filter(double[] src, double[] dst, int len)
        {
            fixed (double* pSrc = src, pDst = dst)
                _ThrowError(Signalproc.ippsFIR_64f(pSrc, pDst, len, _pState));
            GC.KeepAlive(this);
        }

        public void Filter(double[] srcdst, int len)
        {
            Filter(srcdst, srcdst, len);
        }
    }
}
