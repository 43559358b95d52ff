/*
 * Computes six heart-rate features from the half waves a HalfWaveWrapper finds between 1 and 20.
 * Each half wave yields an energy and an energy-per-duration slope. The features are the 0.25 and
 * 0.75 Median values and the maxima of each list, each divided by that list's median. The
 * DataPacket overload picks a series by label, tries "-Ref" as a fallback, cuts out the requested
 * time window, and hands the samples to the array overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class HeartRateFeatures : FeatureCalculatorBase
    {
        public HeartRateFeatures()
        {
            Version = 1;
            Dimension = 6;
        }
        public override Guid FeatureCalculatorId => Data.FeatureCalculators.HeartRateFeatures;

        /// <summary>
        /// This and the other non-override members below hide the base members of the same
        /// signature; calls made through a FeatureCalculatorBase reference reach the base versions.
        /// </summary>
        public void Initialize(string parameters)
        {

        }

        public double[] CalculateFeatures(DataPacket packet, string label, TimeSpan offset, TimeSpan duration)
        {
            // Looks up the exact label first, then the label with "-Ref" appended. Unlike
            // EyeMovementFeatures, the fallback is tried even when the label already contains a
            // hyphen.
            var serie = packet.Find(label);
            if (serie == null)
                serie = packet.Find(label + "-Ref");
            var samples = (double[])serie.GetSamples(offset, duration);
            return CalculateFeatures(samples, serie.SamplingRate);
        }



        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            // The using block disposes the wrapper on every exit, including when an exception is
            // thrown.
            using (var hw = new HalfWaveWrapper())
            {
                hw.SetSamplingRate(samplingRate);
                hw.SetFrequencyRange(1, 20);
                hw.Add(data);
                var totalEnergy = 0.0;
                var duration = 0.0;
                var halfwaveenergies = new List<double>();
                var halfwaveslopes = new List<double>();
                // Reads half waves until the wrapper reports none are left. Each pass overwrites
                // totalEnergy and duration through ref, so the values are copied into the lists at
                // once.
                while (hw.GetNextHalfWave(ref totalEnergy, ref duration))
                {
                    halfwaveenergies.Add(totalEnergy);
                    halfwaveslopes.Add(totalEnergy / duration);
                }

                var absampmedian = halfwaveenergies.ToArray().Median();
                var slopemedian = halfwaveslopes.ToArray().Median();
                // Both lists are empty when no half wave is found, and Enumerable.Max on an empty
                // sequence then throws InvalidOperationException.
                var slopepeakness = halfwaveslopes.Max() / slopemedian;
                var amppeakness = halfwaveenergies.Max() / absampmedian;
                // Every feature is a ratio to its list's median. For example, energies with median
                // 10 and Median(0.25) equal to 6 give lowdurationmedian = 0.6.
                var lowdurationmedian = halfwaveenergies.ToArray().Median(0.25) / absampmedian;
                var lowAmpMedian = halfwaveslopes.ToArray().Median(0.25) / slopemedian;
                var highdurationmedian = halfwaveenergies.ToArray().Median(0.75) / absampmedian;
                var highAmpMedian = halfwaveslopes.ToArray().Median(0.75) / slopemedian;

                // Returns six values in this order, matching Dimension.
                return new[] {lowdurationmedian, lowAmpMedian, highdurationmedian, highAmpMedian, amppeakness, slopepeakness};
            }
        }


        public List<FeatureVector> CalculateFeatures(DataPacket trainingSample, int classification, int blocksize,
            int maxSeries = Int32.MaxValue, int maxblocksprChannel = Int32.MaxValue)
        {
            throw new NotImplementedException();
        }

        public void SetFilters(double? lowcut, double? highcut)
        {

        }

        public Montage TrainingMontage => null;
    }
}
