/*
 * Computes three eye-movement features from one signal: the number of sign changes around the
 * mean, the longest run between two sign changes, and the share of spectral power in the lowest
 * band. CalculateFeatures(DataPacket, ...) looks up a series by label and passes its samples and
 * sampling rate to the array overload, which does all the work. The array overload makes a
 * zero-mean copy for the crossing count and runs the power spectrum on the original samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.PellaNix;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.PellaNix.SignalProc;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class EyeMovementFeatures : FeatureCalculatorBase
    {
        public EyeMovementFeatures()
        {
            // Dimension 3 matches the three values the array overload returns.
            this.Dimension = 3;
            this.Version = 1;
        }

        /// <summary>
        /// This method has no override keyword, so it hides the base method; calls made through a
        /// FeatureCalculatorBase reference reach the base version instead.
        /// </summary>
        public void Initialize(string parameters)
        {

        }

        public double[] CalculateFeatures(DataPacket packet, string label, TimeSpan offset, TimeSpan duration)
        {
            // Series names are compared case-insensitively, so "eog" and "EOG" find the same
            // series.
            var serie = packet.FirstOrDefault(s => s.Name.Equals(label, StringComparison.OrdinalIgnoreCase));
            // A label with no hyphen gets a second try with "-Ref" appended. A label that already
            // contains a hyphen is tried only once.
            if (serie == null && !label.Contains("-") )
            {
                label = label + "-Ref";
                serie = packet.FirstOrDefault(s => s.Name.Equals(label, StringComparison.OrdinalIgnoreCase));
            }

            if (serie == null)
                throw new NullReferenceException("Serie not found!");

            return CalculateFeatures(serie.Samples, serie.SamplingRate);
        }

        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            var eyedata = new double[data.Length];
            // Copies every sample (8 bytes per double) so that the mean subtraction below changes
            // only the private copy.
            Buffer.BlockCopy(data, 0, eyedata, 0, data.Length * 8);

            if (eyedata == null || eyedata.Length == 0)
                return new double[0];

            //get signal patter
            var mean = eyedata.Mean();
            eyedata.SubC(mean);
            var crossings = 0;
            var maxDuration = 0;
            var durationCounter = 0;
            // Counts sign changes and tracks the widest gap in samples since the previous change,
            // or since index 0 for the first one. For the zero-mean values [1, -1, -1, 1],
            // crossings happen at i=1 (gap 1) and at i=3 (gap 3-1=2), giving crossings=2 and
            // maxDuration=2. The samples after the last crossing are never measured.
            for(var i=1; i<eyedata.Length; i++)
            {
                // A product is negative only when the two samples have strictly opposite signs, so
                // a sample exactly at zero does not count as a crossing.
                if(eyedata[i] * eyedata[i-1] < 0)
                {
                    maxDuration = Math.Max(maxDuration, i - durationCounter);
                    durationCounter = i;
                    crossings++;
                }
            }


            //get freqfeature
            var fft = new Fft64f();
            var overlap = 0.5;
            var blocklength = fft.BlockLength(samplingRate,overlap);
            fft.Overlap = 0.5;
            fft.DetrendType = Detrend.Mean;
            var bincount = fft.BinCount(blocklength);
            var power1 = new double[bincount];

            // The transform reads the caller's original samples, not the mean-removed copy; the
            // Detrend.Mean setting removes the mean inside the transform.
            fft.PowerSpectrum(data, power1, blocklength, data.Length);
            fft.Free();
            var powerSpectrum = new Spectrum(power1, bincount, fft.GetBinResolution(samplingRate, overlap));

            var total = powerSpectrum.TotalPower(0.0);
            // The third feature is the power between 0 and 3 divided by the total power, so it
            // lies between 0 and 1 when both are positive.
            var lowpower = powerSpectrum.BandPower(0, 3);

            return new double[] { crossings, maxDuration, lowpower / total };
        }

        public override Guid FeatureCalculatorId => Data.FeatureCalculators.EyeMovementFeatures;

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
