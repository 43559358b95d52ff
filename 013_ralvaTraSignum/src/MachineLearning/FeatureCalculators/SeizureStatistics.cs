/*
 * Turns a block of samples into ten statistics of the waves that a WaveDetector finds in it, and
 * prepares packets for that calculation. CalculateFeatures(double[], double) runs the detector
 * with a maximum frequency of 20 and keeps only the amplitude and duration of the negative-slope
 * waves. Each of those two sets is summarised by its mean, three Median calls and the ratio of its
 * spread to its mean. The packet overload resets the shared helper, rereferences the packet
 * through the 18-trace bipolar training montage, and lets the helper cut it into blocks that it
 * scores with this calculator. SetFilters hands the same montage and the cut-off frequencies to
 * that helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using Toolbox.PellaNix;
using Toolbox.Utils;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class SeizureStatistics : FeatureCalculatorBase
    {
        /// <summary>
        /// Shared by SetFilters, which configures it, and by the packet overload of
        /// CalculateFeatures, which resets it before each packet.
        /// </summary>
        private FeatureCalculatorHelper _featureCalcHelper;

        public override Guid FeatureCalculatorId
        {
            get { return ralvaTra.Signum.MachineLearning.Data.FeatureCalculators.SeizureStatistics; }
        }

        public void Initialize(string parameters)
        {
        }

        public SeizureStatistics()
        {
            _featureCalcHelper = new FeatureCalculatorHelper();

            // Must match the number of values CalculateFeatures returns: four for amplitudes, four
            // for durations and two spread ratios.
            Dimension = 10;
            Version = 1;
        }

        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            var features = new List<double>();

            double[] amplitudes;
            double[] durations;
            _WaveDetect(data, 20, samplingRate, out amplitudes, out durations);

            var am_median = amplitudes.Median();
            var ratios = amplitudes.Clone() as double[];
            ratios.Div(durations);
            // LINQ Average throws on an empty sequence, so when no wave is found the mean becomes
            // NaN instead.
            features.Add(amplitudes.Length > 0 ? amplitudes.Average() : double.NaN);
            features.Add(amplitudes.Median(0.1));
            features.Add(am_median);
            features.Add(amplitudes.Median(0.9));
            
            var d_median = durations.Median();
            features.Add(durations.Length > 0 ? durations.Average() : double.NaN);
            features.Add(durations.Median(0.1));
            features.Add(d_median);
            features.Add(durations.Median(0.9));

            // Square root of the variance divided by the mean; because this is double arithmetic,
            // a zero mean yields infinity or NaN rather than an exception.
            var cov1 = Math.Sqrt(amplitudes.Variance()) / amplitudes.Mean();
            features.Add(cov1);
            var cov2 = Math.Sqrt(durations.Variance()) / durations.Mean();
            features.Add(cov2);

            return features.ToArray();
        }

        /// <summary>
        /// Copies Item1 and Item2 of each negative-slope tuple into amplitudes and durations. Both
        /// arrays therefore have the same length, and index i in each describes the same wave. The
        /// positive-slope results are discarded.
        /// </summary>
        private static void _WaveDetect(double[] data, double maxfreq, double samplingRate, out double[] amplitudes, out double[] durations)
        {
            var wd = new WaveDetector();

            wd.MaxFrequency = maxfreq;
            wd.SamplingRate = samplingRate;

            // only interested in negative slopes
            var pos = default(Tuple<double, double, bool, int, double>[]);
            var neg = default(Tuple<double, double, bool, int, double>[]);
            wd.Detect(data, ref pos, ref neg);

            amplitudes = new double[neg.Length];
            durations = new double[neg.Length];
            for (int i = 0; i < neg.Length; i++)
            {
                amplitudes[i] = neg[i].Item1;
                durations[i] = neg[i].Item2;
            }
        }

        public List<FeatureVector> CalculateFeatures(DataPacket packet, int classification, int blocksize, int maxSeries = int.MaxValue, int maxblocksprChannel = int.MaxValue)
        {
            _featureCalcHelper.Reset();
            var preprocessedPacket = _featureCalcHelper.ApplyTrainingMontage(packet); // we filter here instead of in CalculateFeatures so we can see the preprocessed data!
            return FeatureCalculatorHelper.GetFeatureVectorFromDataPacket(this, classification, preprocessedPacket, blocksize, maxSeries, maxblocksprChannel);
        }

        public void SetFilters(double? lowcut, double? highcut)
        {
            _featureCalcHelper.Initialize(TrainingMontage, lowcut, highcut);
        }

        /// <summary>
        /// Builds 18 bipolar traces arranged as chains in which each trace's reference is the next
        /// trace's active electrode, for example Fp1-F7 followed by F7-T3. There are five chains:
        /// four of four traces and one of two.
        /// </summary>
        private static Montage _CreateTrainingMontage()
        {
            var tm = new Montage();

            _AddTrace(tm, "Fp1", "F7");
            _AddTrace(tm, "F7", "T3");
            _AddTrace(tm, "T3", "T5");
            _AddTrace(tm, "T5", "O1");

            _AddTrace(tm, "Fp1", "F3");
            _AddTrace(tm, "F3", "C3");
            _AddTrace(tm, "C3", "P3");
            _AddTrace(tm, "P3", "O1");

            _AddTrace(tm, "Fz", "Cz");
            _AddTrace(tm, "Cz", "Pz");

            _AddTrace(tm, "Fp2", "F4");
            _AddTrace(tm, "F4", "C4");
            _AddTrace(tm, "C4", "P4");
            _AddTrace(tm, "P4", "O2");

            _AddTrace(tm, "Fp2", "F8");
            _AddTrace(tm, "F8", "T4");
            _AddTrace(tm, "T4", "T6");
            _AddTrace(tm, "T6", "O2");

            return tm;
        }

        /// <summary>
        /// Each trace is active minus reference, with weight +1.0 on the active electrode and -1.0
        /// on the reference. Its position is the trace count before adding, so the first trace gets
        /// 0 and the order of _AddTrace calls fixes every position. It is named like "F7-T3" and
        /// gets a new Guid.
        /// </summary>
        private static void _AddTrace(Montage montage, string active, string reference)
        {
            var trace = new MontageTrace();
            var pos = montage.Traces.Count;
            var active_combination = new TraceCombination(active, 1.0);
            var ref_combination = new TraceCombination(reference, -1.0);
            trace = new MontageTrace(Guid.NewGuid(), pos, active + "-" + reference, false, 0, true, true, true, new MontageDisplayParameter(30, double.MaxValue), new Filter[0], new[] { active_combination, ref_combination });
            montage.Traces.Add(trace);
        }

        /// <summary>
        /// Builds a new montage, with new trace Guids, on every read, so two reads never return the
        /// same instance.
        /// </summary>
        public Montage TrainingMontage
        {
            get { return _CreateTrainingMontage(); }
        }
    }
}
