/*
 * Follows the dispose pattern but holds no native state, so construction, ReleaseResources and
 * Dispose do nothing. Its static helper turns IPP status codes into exceptions.
 */
using System;

namespace Toolbox.PellaNix.Compress
{
    public class Huffman : IDisposable
    {
        public Huffman()
        {
        }

        private void ReleaseResources()
        {
        }

        /// <summary>
        /// Specific IPP codes are checked first so they get readable messages. Any other status
        /// except success falls through to a generic message with its numeric value.
        /// </summary>
        private static void _ThrowError(IppStatus status)
        {
            if (status == IppStatus.ippStsNullPtrErr)
            {
                throw new Exception("One or several pointer(s) is NULL");
            }
            if (status == IppStatus.ippStsFreqTableErr)
            {
                throw new Exception("FreqTable is invalid");
            }
            if (status == IppStatus.ippStsMaxLenHuffCodeErr)
            {
                throw new Exception("Length of the Huffman code is more than expected one.");
            }
            if (status == IppStatus.ippStsSizeErr)
            {
                throw new Exception("Length of the source vector is less or equal zero");
            }
            if (status != IppStatus.ippStsNoErr)
            {
                int code = (int)status;
                throw new Exception("Ipp error: " + code.ToString());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
