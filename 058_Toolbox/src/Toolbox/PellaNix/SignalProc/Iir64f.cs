using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class Iir64f : IDisposable
    {
        private int _order;

        private int _noTaps;

        private unsafe double* _taps;

        private unsafe double* _dlyLine;

        private unsafe IIRState_64f* _pState;

        private unsafe byte* _biquadBuffer;

        public unsafe Iir64f()
        {
            _order = 0;
            _noTaps = 0;
            _dlyLine = null;
            _taps = null;
            _pState = null;
            _biquadBuffer = null;
        }

        /// <summary>
        /// When Dispose is never called, the finalizer frees the same unmanaged blocks.
        /// </summary>
        ~Iir64f()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            ReleaseBuffers();
        }

        private unsafe void ReleaseBuffers()
        {
            Native.Free(_taps);
            _taps = null;
            Native.Free(_dlyLine);
            _dlyLine = null;
            // The state is freed with IPP's own release call rather than Native.Free, and is
            // skipped while null.
            IIRState_64f* state = _pState;
            if (state != null)
            {
                Native.ippsIIRFree_64f(state);
                _pState = null;
            }

            byte* biquadBuffer = _biquadBuffer;
            if (biquadBuffer != null)
            {
                Native.Free(biquadBuffer);
                _biquadBuffer = null;
            }
        }

        public unsafe void GenLowPass(double rfreq, double ripple, int order, IIRFilterType filterType)
        {
            IppsIIRFilterType type = IppsIIRFilterType.ippButterworth;
            // The tap count is 2·(order + 1); for example, order 4 gives 10 doubles, or 80 bytes.
            int tapCount = (_noTaps = (order + 1) * 2);
            _order = order;
            // Any earlier tap array is freed first, so regenerating a filter does not leak it.
            Native.Free(_taps);
            // The value 2305843009213693951 is ulong.MaxValue / 8. Larger counts, including a
            // negative tap count cast to ulong, request ulong.MaxValue instead of a size that
            // wraps when multiplied by 8.
            void* pointer =
                Native.Alloc((ulong)tapCount > 2305843009213693951uL ? ulong.MaxValue : ((ulong)tapCount * 8uL));
            _taps = (double*)pointer;
            // Chebyshev1 selects ippChebyshev1, and every other filter type falls back to
            // ippButterworth.
            if (filterType != IIRFilterType.Butterworth)
            {
                type = filterType == IIRFilterType.Chebyshev1
                    ? IppsIIRFilterType.ippChebyshev1
                    : IppsIIRFilterType.ippButterworth;
            }

            _ThrowError(Native.ippsIIRGenLowpass_64f(rfreq, ripple, order, (double*)pointer, type));
            // InitAlloc runs only after the coefficients were generated, because _ThrowError
            // throws first on a bad status.
            this.InitAlloc();
        }

        /// <summary>
        /// Uses the same sizing, allocation and type mapping as GenLowPass, but calls IPP's
        /// high-pass generator.
        /// </summary>
        public unsafe void GenHighPass(double rfreq, double ripple, int order, IIRFilterType filterType)
        {
            IppsIIRFilterType type = IppsIIRFilterType.ippButterworth;
            int tapCount = (_noTaps = (order + 1) * 2);
            _order = order;
            Native.Free(_taps);
            void* pointer =
                Native.Alloc((ulong)tapCount > 2305843009213693951uL ? ulong.MaxValue : ((ulong)tapCount * 8uL));
            _taps = (double*)pointer;
            if (filterType != IIRFilterType.Butterworth)
            {
                type = filterType == IIRFilterType.Chebyshev1
                    ? IppsIIRFilterType.ippChebyshev1
                    : IppsIIRFilterType.ippButterworth;
            }

            _ThrowError(Native.ippsIIRGenHighpass_64f(rfreq, ripple, order, (double*)pointer, type));
            this.InitAlloc();
        }

        public virtual void Filter(double[] src, double[] dst)
        {
            this.Filter(src, dst, src.Length);
        }

        public virtual void Filter(double[] srcdst)
        {
            this.Filter(srcdst, srcdst.Length);
        }

        /// <summary>
        /// Becomes true once a Gen method sets the tap count; any order of 0 or more gives at least
        /// 2.
        /// </summary>
        public bool Initialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return 0 < _noTaps; }
        }

        public unsafe void ClearDelayLine()
        {
            IIRState_64f* pState = _pState;
            if (pState != null)
            {
                // A null delay-line pointer makes IPP reset the delay line to zeros; if no state
                // exists yet, nothing happens.
                _ThrowError(Native.ippsIIRSetDlyLine_64f(pState, null));
            }

            GC.KeepAlive(this);
        }

        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                int code = (int)status;
                throw new Exception("Ipp error: " + code);
            }
        }

        /// <summary>
        /// Uses the same mapping as the Gen methods: Chebyshev1 becomes ippChebyshev1, and
        /// everything else becomes ippButterworth.
        /// </summary>
        private static IppsIIRFilterType _ConvertIIRType(IIRFilterType iirType)
        {
            if (iirType != 0)
            {
                return iirType == IIRFilterType.Chebyshev1
                    ? IppsIIRFilterType.ippChebyshev1
                    : IppsIIRFilterType.ippButterworth;
            }

            return IppsIIRFilterType.ippButterworth;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release the unmanaged buffers, so the flag does not change behaviour.
            if (disposing)
            {
                ReleaseBuffers();
                return;
            }

            ReleaseBuffers();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
