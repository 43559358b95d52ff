/*
 * Computes thirteen wavelet features for one signal after resampling it to 256. It runs a 5-level
 * Daubechies transform and keeps one balance measure of the level-0 detail coefficients, plus the
 * variance and kurtosis of details 0 through 5. The IPacket overload reads the series named
 * "C3-M2" from a DataPacket and feeds it to the array overload.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class NormalizedWavelet : FeatureCalculatorBase
    {
        private bool _normalize;

        public NormalizedWavelet()
        {
            Dimension = 13;
            Version = 1;
        }
        public override Guid FeatureCalculatorId => Data.FeatureCalculators.NormalizedWavelet;

        /// <summary>
        /// Overrides the base, which throws. The packet must be a DataPacket containing a series
        /// named "C3-M2".
        /// </summary>
        public override double[] CalculateFeatures(IPacket packet)
        {
            var serie = (packet as DataPacket).Find("C3-M2") as DataSerie; ;
            return CalculateFeatures(serie.Samples, serie.SamplingRate);
        }

        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            var dim = new double[Dimension];

            var downsampling = 256;
            // Rounds the rate to the nearest integer, so 499.6 becomes (int)500.1, which is 500.
            var resampleFreq = (int)(samplingRate + 0.5);
            var downData = data.Resample(resampleFreq, downsampling);
            if (_normalize)
            {
                var md2 = downData.MeanAbs();
                data.DivC(md2);
            }

            var mwt = new MaWavelets();
            mwt.Transform(downData, 5, WaveletType.Daubechies, WaveletStructure.Full);
            var detail = mwt.GetCoeffs(0);
            // del sums the positive level-0 detail coefficients and dem sums the magnitudes of the
            // negative ones, each divided by the resampled length. For detail [2, -3, 1] and
            // length 4, both are 0.75, so dim[0] is 0.75.
            var del = detail.ToArray().Where(x => x > 0).ToArray().Sum() / downData.Length;
            var dem = -detail.ToArray().Where(x => x < 0).ToArray().Sum() / downData.Length;
            dim[0] = Math.Max(del, dem);


            // Dimension 13 is this one balance value plus six variances and six kurtosis values,
            // for levels 0 through 5.
            dim[1] = mwt.DetailVariance(0);
            dim[2] = mwt.DetailVariance(1);
            dim[3] = mwt.DetailVariance(2);
            dim[4] = mwt.DetailVariance(3);
            dim[5] = mwt.DetailVariance(4);
            dim[6] = mwt.DetailVariance(5);

            dim[7] = mwt.DetailKurtosis(0, false);
            dim[8] = mwt.DetailKurtosis(1, false);
            dim[9] = mwt.DetailKurtosis(2, false);
            dim[10] = mwt.DetailKurtosis(3, false);
            dim[11] = mwt.DetailKurtosis(4, false);
            dim[12] = mwt.DetailKurtosis(5, false);

            return dim;
        }
    }
}
