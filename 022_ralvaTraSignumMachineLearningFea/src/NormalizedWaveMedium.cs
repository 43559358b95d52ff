/*
 * Computes nine features for one signal. Eight come from the amplitudes, durations and slopes of
 * detected artifacts. The ninth is the larger power of two narrow spectral bands, read from an
 * L2-normalized power spectrum. The spectrum is built first and stays independent of the artifact
 * statistics.
 */
using System;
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
    public class NormalizedWaveMedium : FeatureCalculatorBase
    {
        public NormalizedWaveMedium()
        {
            Dimension = 9;
            Version = 1;
        }
        public override Guid FeatureCalculatorId => Data.FeatureCalculators.NormalizedWaveMedium;

        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            //Reference to total power
            var fft = new Fft64f { DetrendType = Detrend.None, Overlap = 0, Window = WindowType.Hamming };
            var overlap = 1.0;
            var blocklength = fft.BlockLength(samplingRate, overlap);
            var bincount = fft.BinCount(blocklength);
            var power = new double[bincount];
            fft.PowerSpectrum(data, power, blocklength, data.Length);
            fft.Free();
            var binResolution = fft.GetBinResolution(samplingRate, overlap);
            // Normalizing the power vector before building the spectrum makes features[8]
            // independent of the signal's overall scale.
            power.NormalizeL2();
            var spectrum = new Spectrum(power, bincount, binResolution);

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

            // There is no DefaultIfEmpty guard here. With zero artifacts the arrays are empty and,
            // for example, Max on an empty double array throws InvalidOperationException.
            var median=amplitudes.Median();
            amplitudes.DivC(median);
            
            // Slopes are the median-scaled amplitudes divided by the matching durations.
            slopes = amplitudes.Clone() as double[];
            slopes.Div(durations);


            var features = new double[Dimension];
            //amplitudes
            features[0] = amplitudes.Mean();
            features[1] = amplitudes.Kurtosis();
            features[2] = amplitudes.Max();

            //durations
            features[3] = durations.Mean();
            features[4] = durations.Max();

            //slopes
            features[5] = slopes.Mean();
            features[6] = slopes.Kurtosis();
            features[7] = slopes.Max();
            // Takes the larger power of the 49–51 band and the 59–61 band on the normalized
            // spectrum.
            features[8] = Math.Max(spectrum.BandPower(49, 51), spectrum.BandPower(59, 61));
            return features;
        }
    }
}
