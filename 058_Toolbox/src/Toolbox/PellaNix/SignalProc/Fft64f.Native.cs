// The spectrum member of Fft64f: IPP window and real FFT calls.
using System;

namespace Toolbox.PellaNix.SignalProc
{
    public unsafe partial class Fft64f
    {
        /// <summary>
        /// Averaged periodogram (Welch) of the first totalLength samples: blocks of blockLength samples,
        /// stepped by (1 - Overlap) * blockLength, each detrended, windowed and zero padded to the next
        /// power of two N. power receives N / 2 bins of |X(k)|^2 / sum(window^2), bin k lying at
        /// k * samplingRate / N.
        /// </summary>
        public void PowerSpectrum(double[] data, double[] power, int blockLength, int totalLength)
        {
            // A blockLength of 300 gives n = 512 and order 9, since 2^9 = 512.
            int n = _NextPowOf2(blockLength);
            int order = 0;
            while ((1 << order) < n) order++;
            // The FFT spec and work buffer are rebuilt only when the FFT order changes or none
            // exists yet; calls with the same order reuse them.
            if (_order != order || _fftSpec == null)
            {
                Free();
                FFTSpec_R_64f* spec;
                _ThrowError(NativeMethods.ippsFFTInitAlloc_R_64f(&spec, order, _flag, _hint));
                _fftSpec = spec;
                _order = order;
                // A real FFT of n points yields n / 2 + 1 complex values in CCS form, which is n +
                // 2 doubles. The work buffer holds two such regions, one for the time block and
                // one for the spectrum.
                _bufferSize = n + 2;
                _workBuffer = (double*)NativeMethods.AllocateArray((ulong)(2 * _bufferSize) * 8UL);
            }
            if (_windowLength != blockLength || _windowCoeffs == null)
            {
                NativeMethods.FreeArray(_windowCoeffs);
                _windowCoeffs = (double*)NativeMethods.AllocateArray((ulong)blockLength * 8UL);
                _windowLength = blockLength;
            }
            // The coefficients are reset to 1 on every call and each IPP window multiplies them in
            // place. Any window type not listed therefore leaves a rectangular window.
            for (int i = 0; i < blockLength; i++) _windowCoeffs[i] = 1;
            switch (_window)
            {
                case WindowType.Bartlett: NativeMethods.ippsWinBartlett_64f_I(_windowCoeffs, blockLength); break;
                case WindowType.BlackmanStd: NativeMethods.ippsWinBlackmanStd_64f_I(_windowCoeffs, blockLength); break;
                case WindowType.BlackmanOpt: NativeMethods.ippsWinBlackmanOpt_64f_I(_windowCoeffs, blockLength); break;
                case WindowType.Hamming: NativeMethods.ippsWinHamming_64f_I(_windowCoeffs, blockLength); break;
                case WindowType.Hann: NativeMethods.ippsWinHann_64f_I(_windowCoeffs, blockLength); break;
            }
            // winEnergy normalises every bin; for a rectangular window of 300 samples it is 300.
            double winEnergy = 0;
            for (int i = 0; i < blockLength; i++) winEnergy += _windowCoeffs[i] * _windowCoeffs[i];

            // Only the first bins entries are filled. The whole power array is zeroed first, so
            // entries from n / 2 on stay 0.
            int bins = Math.Min(power.Length, n / 2);
            for (int k = 0; k < power.Length; k++) power[k] = 0;
            int blocks = Math.Max(1, _CalcBlockCount(blockLength, totalLength));
            // With overlap 0.5 and 300 samples the hop is 150; each block's start is truncated to
            // a whole sample.
            double hop = (1.0 - _overlap) * blockLength;
            double* block = _workBuffer;
            double* spectrum = _workBuffer + _bufferSize;
            for (int b = 0; b < blocks; b++)
            {
                int start = (int)(b * hop);
                // The last blocks may reach past totalLength. They are shortened, and the rest of
                // the n samples is zero padded.
                int len = Math.Max(0, Math.Min(blockLength, totalLength - start));
                for (int i = 0; i < n; i++) block[i] = i < len ? data[start + i] : 0;
                // Detrending and windowing cover only the len real samples, so the padding stays
                // zero.
                _Detrend(block, len);
                for (int i = 0; i < len; i++) block[i] *= _windowCoeffs[i];
                _ThrowError(NativeMethods.ippsFFTFwd_RToCCS_64f(block, spectrum, _fftSpec, null));
                // The CCS layout stores bin k's real part at 2k and its imaginary part at 2k + 1.
                for (int k = 0; k < bins; k++)
                    power[k] += (spectrum[2 * k] * spectrum[2 * k] + spectrum[2 * k + 1] * spectrum[2 * k + 1]) / winEnergy;
            }
            for (int k = 0; k < bins; k++) power[k] /= blocks;
            // Keeps this instance reachable until the native calls using its buffers have
            // finished.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Removes the mean or the least squares line from the first len values.
        /// </summary>
        private void _Detrend(double* x, int len)
        {
            // An empty block is skipped, which also avoids dividing by zero when the mean is
            // taken.
            if (_detrend == Detrend.None || len == 0)
                return;
            double mean = 0, slope = 0, tMean = (len - 1) / 2.0;
            for (int i = 0; i < len; i++) mean += x[i];
            mean /= len;
            // Fitting a line needs at least two samples. With one sample sxx would be 0, so only
            // the mean is removed.
            if (_detrend == Detrend.Linear && len > 1)
            {
                double sxy = 0, sxx = 0;
                for (int i = 0; i < len; i++)
                {
                    sxy += (i - tMean) * (x[i] - mean);
                    sxx += (i - tMean) * (i - tMean);
                }
                slope = sxy / sxx;
            }
            for (int i = 0; i < len; i++) x[i] -= mean + slope * (i - tMean);
        }
    }
}
