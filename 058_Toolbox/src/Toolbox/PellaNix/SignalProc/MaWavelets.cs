/*
 * Reads bands out of one flat coefficient array, _details, where band i starts at the summed
 * lengths of bands 0 to i-1. GetCoeffs copies a band out, and the power, variance and kurtosis
 * methods pass its start and length to DoubleExtensions. The constructor sets nothing, so
 * _details, _detailCount and _structure must be filled before any query. Dispose and Destroy do no
 * work.
 */
using System;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class MaWavelets : IDisposable
    {
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Destroy()
        {

        }

        protected double[] _details;
        protected int _detailCount;
        protected WaveletStructure _structure;
        protected WaveletType _type;
        protected int _levels;

        public MaWavelets()
        { }

        public int GetCount()
        {
            return _detailCount;
        }

        public double[] GetCoeffs(int iDetail)
        {
            int start = 0;
            for (int i = 0; i < iDetail; i++)
            {
                start += GetCoeffLength(i);
            }
            double[] coeffs;
            int length = GetCoeffLength(iDetail);
            coeffs = new double[length];
            // BlockCopy counts bytes, so the element offset and length are multiplied by 8.
            Buffer.BlockCopy(_details, (int)(start * 8L), coeffs, 0, (int)(length * 8L));
            return coeffs;
        }

        public double DetailPower(int detail)
        {
            int start = 0;
            for (int i = 0; i < detail; i++)
            {
                start += GetCoeffLength(i);
            }
            int coeffLength = GetCoeffLength(detail);
            return DoubleExtensions.Power(_details, start, coeffLength);
        }

        public double DetailVariance(int detail)
        {
            int start = 0;
            for (int i = 0; i < detail; i++)
            {
                start += GetCoeffLength(i);
            }
            int coeffLength = GetCoeffLength(detail);
            return DoubleExtensions.Variance(_details, start, coeffLength);
        }

        public double DetailKurtosis(int detail, bool normalizedVariance)
        {
            int start = 0;
            for (int i = 0; i < detail; i++)
            {
                start += GetCoeffLength(i);
            }
            int coeffLength = GetCoeffLength(detail);
            return DoubleExtensions.Kurtosis(_details, start, coeffLength, normalizedVariance);
        }

        protected int GetCoeffLength(int iDetail)
        {
            if (_structure == WaveletStructure.WaveletPacket)
            {
                // The packet structure splits evenly: 16 coefficients in 4 bands gives 4 each, and
                // a zero _detailCount throws DivideByZeroException.
                return _details.Length / _detailCount;
            }
            int level;
            // Bands 0 and 1 share the coarsest length, and each later band doubles; 16
            // coefficients in 4 bands gives 2, 2, 4 and 8, which sum to 16.
            level = ((iDetail == 0) ? 1 : iDetail);
            return (int)(_details.Length / Math.Pow(2.0, _detailCount - level));
        }

        protected int GetCoeffStart(int iDetail)
        {
            int start = 0;
            for (int i = 0; i < iDetail; i++)
            {
                start += GetCoeffLength(i);
            }
            return start;
        }
    }
}
