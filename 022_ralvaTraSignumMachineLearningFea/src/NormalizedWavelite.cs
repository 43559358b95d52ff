/*
 * Computes three features for one signal: the mean, kurtosis and maximum of the amplitudes of
 * artifacts found by WaveDetector. The amplitudes are scaled by their median before the statistics
 * are taken. The training overload produces one FeatureVector per series, labeled with the given
 * classification, in the same way as FeatureCalculatorBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class NormalizedWaveLite : FeatureCalculatorBase
    {
        public NormalizedWaveLite()
        {
            // Dimension 3 matches the three amplitude statistics returned.
            Version = 1;
            Dimension = 3;
        }
        public override Guid FeatureCalculatorId => Data.FeatureCalculators.NormalizedWaveLite;

        /// <summary>
        /// This and the other members without override hide base members; calls made through a
        /// FeatureCalculatorBase reference reach the base versions.
        /// </summary>
        public void Initialize(string parameters)
        {

        }

        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            //Reference to total power
            var fft = new Fft64f { DetrendType = Detrend.Linear, Overlap = 0, Window = WindowType.Hamming };
            var overlap = 1.0;
            var blocklength = fft.BlockLength(samplingRate, overlap);
            var bincount = fft.BinCount(blocklength);
            var power = new double[bincount];
            fft.PowerSpectrum(data, power, blocklength, data.Length);
            fft.Free();

            var wd = new WaveDetector();
            wd.MaxFrequency = 30;
            wd.SamplingRate = samplingRate;
            Tuple<double, double, bool, int, double>[] halfwaves = null;
            Tuple<double, double, bool, int, double>[] artifacts = null;
            // In each artifact tuple, Item1 supplies the amplitude and Item2 the duration.
            wd.Detect(data, ref halfwaves, ref artifacts);

            var amplitudes = new double[artifacts.Length];
            var durations = new double[artifacts.Length];
            var slopes = new double[artifacts.Length];


            for (var i=0; i<artifacts.Length; i++)
            {
                amplitudes[i] = artifacts[i].Item1;
                durations[i] = artifacts[i].Item2;
            }

            // There is no empty-input guard. With no artifacts, Max on the empty array throws
            // InvalidOperationException.
            var median=amplitudes.Median();
            amplitudes.DivC(median);
            
            slopes = amplitudes.Clone() as double[];
            slopes.Div(durations);


            // Only the first three entries are filled, one for each statistic, matching Dimension.
            var features = new double[Dimension];
            //amplitudes
            features[0] = amplitudes.Mean();
            features[1] = amplitudes.Kurtosis();
            features[2] = amplitudes.Max();
            return features;
        }

        /// <summary>
        /// Each series in the packet becomes one vector computed from all of its samples through
        /// the array overload above. All vectors share the given classification.
        /// </summary>
        public List<FeatureVector> CalculateFeatures(DataPacket trainingSample, int classification, int blocksize,
            int maxSeries = Int32.MaxValue, int maxblocksprChannel = Int32.MaxValue)
        {
            var result = new List<FeatureVector>();
            foreach (var serie in trainingSample)
            {
                var features = CalculateFeatures(serie.Samples, serie.SamplingRate);
                var fv = new FeatureVector(classification, features);
                result.Add(fv);
            }
            return result;
        }

        /// <summary>
        /// This single-argument overload exists only on this class and has no body.
        /// </summary>
        public void SetFilters(double? highcut)
        {

        }

        public void SetFilters(double? lowcut, double? highcut)
        {

        }

        public Montage TrainingMontage => null;
    }
}
