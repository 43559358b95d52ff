/*
 * Owns one native LLSRegression block of 40 bytes. The constructor allocates and constructs it,
 * Width and Height forward to native getters and setters, and Dispose destructs and frees it.
 * GC.KeepAlive after each native call keeps the wrapper reachable until that call has returned.
 */
using System;

namespace Toolbox.PellaNix
{
    public class LeastSquares : IDisposable
    {
        private unsafe LLSRegression* _pRegresser;
        public unsafe LeastSquares()
        {
            LLSRegression* ptr = (LLSRegression*)Module1.@new(40ul);
            bool constructed = false;
            LLSRegression* pRegresser;
            try
            {
                // A null allocation skips construction and leaves the stored pointer null.
                if (ptr != null)
                {
                    pRegresser = Module1.LLSRegressionConstruct(ptr);
                }
                else
                {
                    pRegresser = null;
                }
                constructed = true;
            }
            finally
            {
                // constructed is still false here only when LLSRegressionConstruct threw; the raw
                // block is then released with its allocation size and the exception continues to
                // the caller.
                if (!constructed)
                {
                    Module1.delete((void*)ptr, 40ul);
                }
            }
            _pRegresser = pRegresser;
            GC.KeepAlive(this);
        }

        private void Destroy()
        {
            DestroyRegresser();
        }

        private unsafe void DestroyRegresser()
        {
            LLSRegression* ptr = _pRegresser;
            if (ptr != null)
            {
                Module1.LLSRegressionDestruct(ptr);
                Module1.delete((void*)ptr, 40ul);
            }
            // Clearing the pointer turns a second Dispose into a no-op rather than a second
            // destruct and delete of the same block.
            _pRegresser = null;
        }
        public unsafe int Width
        {
            get
            {
                // After Dispose the pointer is null, so the Width and Height accessors must not be
                // used on a disposed instance.
                int result = Module1.LLSRegressionGetWidth(_pRegresser);
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.LLSRegressionSetWidth(_pRegresser, value);
                GC.KeepAlive(this);
            }
        }
        public unsafe int Height
        {
            get
            {
                int result = Module1.LLSRegressionGetHeight(_pRegresser);
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.LLSRegressionSetHeight(_pRegresser, value);
                GC.KeepAlive(this);
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not consulted, so both paths destroy the native object.
            DestroyRegresser();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
