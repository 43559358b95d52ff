// Members of Iir64f: IPP IIR state setup and filtering.
using System;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class Iir64f
    {
        /// <summary>
        /// (Re)creates the filter state from the current taps with a zeroed delay line.
        /// </summary>
        private unsafe void InitAlloc()
        {
            if (_pState != null)
            {
                Native.ippsIIRFree_64f(_pState);
                _pState = null;
            }
            IIRState_64f* state;
            _ThrowError(Native.ippsIIRInitAlloc_64f(&state, _taps, _order, null));
            _pState = state;
        }

        /// <summary>
        /// Filters len samples of src into dst; the delay line carries over to the next call.
        /// </summary>
        public virtual unsafe void Filter(double[] src, double[] dst, int len)
        {
            fixed (double* pSrc = src, pDst = dst)
                _ThrowError(Native.ippsIIR_64f(pSrc, pDst, len, _pState));
            GC.KeepAlive(this);
        }

        public virtual void Filter(double[] srcdst, int len)
        {
            Filter(srcdst, srcdst, len);
        }

        /// <summary>
        /// Filters one sample and returns the output sample.
        /// </summary>
        public unsafe double Filter(double sample)
        {
            double result;
            _ThrowError(Native.ippsIIR_64f(&sample, &result, 1, _pState));
            GC.KeepAlive(this);
            return result;
        }
    }
}
