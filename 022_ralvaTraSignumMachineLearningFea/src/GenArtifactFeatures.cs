/*
 * Computes ten artifact features for one signal. It combines statistics of detected artifact
 * amplitudes, durations and amplitude-to-duration slopes with a low-band power ratio and the
 * kurtosis of one wavelet level. A single call runs three steps in order: a power spectrum, wave
 * detection, and a 5-level Haar wavelet transform. All three read the same cloned copy of the
 * input. Three instance arrays hold the per-artifact values and are reused from one call to the
 * next.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    class GenArtifactFeatures : FeatureCalculatorBase
    {
        /// <summary>
        /// The per-artifact arrays live on the instance. They are reallocated only when the
        /// artifact count changes, and every element is overwritten on each call.
        /// </summary>
        double[] _amplitudes = new double[]{};
        double[] _durations = new double[]{};
        double[] _slopes = new double[]{};

        public GenArtifactFeatures()
        {
            Dimension = 10;
            Version = 1;
        }

        public override Guid FeatureCalculatorId => Data.FeatureCalculators.GenArtifactFeatures;

        public override double[] CalculateFeatures(double[] dataTmp, double samplingRate)
        {
            // Works on a copy, so any in-place change made by the steps below does not reach the
            // caller's array.
            var data = dataTmp.Clone() as double[];

            //Reference to total power
            var fft = new Fft64f { DetrendType = Detrend.Mean, Overlap = 0, Window = WindowType.Hamming };
            var overlap = 0.5;
            var blocklength = fft.BlockLength(samplingRate, overlap);
            var bincount = fft.BinCount(blocklength);
            var power = new double[bincount];
            fft.PowerSpectrum(data, power, blocklength, data.Length);
            fft.Free();
            var binResolution = fft.GetBinResolution(samplingRate, overlap);
            var spectrum = new Spectrum(power, bincount, binResolution);
            // totalPower is the denominator for features[8].
            var totalPower = spectrum.TotalPower(0.0);


            var wd = new WaveDetector();
            wd.MaxFrequency = 30;
            wd.SamplingRate = samplingRate;
            Tuple<double, double, bool, int, double>[] halfwaves = null;
            Tuple<double, double, bool, int, double>[] artifacts = null;
            // The detector fills both arrays through ref arguments. In each artifact tuple, Item1
            // supplies the amplitude and Item2 the duration.
            wd.Detect(data, ref halfwaves, ref artifacts);

            if (_amplitudes.Length != artifacts.Length)
            {
                _amplitudes = new double[artifacts.Length];
                _durations = new double[artifacts.Length];
                _slopes = new double[artifacts.Length];
            }

            for (var i=0; i<artifacts.Length; i++)
            {
                _amplitudes[i] = artifacts[i].Item1;
                _durations[i] = artifacts[i].Item2;
            }

            // With no artifacts, DefaultIfEmpty supplies one zero, so the median is 0 instead of
            // coming from an empty array.
            var median=_amplitudes.DefaultIfEmpty().ToArray().Median();
            _amplitudes.DivC(median);
            
            // Slopes are rebuilt from a clone of the median-scaled amplitudes, then divided by the
            // matching durations.
            _slopes = _amplitudes.Clone() as double[];
            _slopes.Div(_durations);


            var features = new double[Dimension];
            //amplitudes
            features[0] = _amplitudes.Mean();
            features[1] = _amplitudes.Kurtosis();
            // DefaultIfEmpty makes Max return 0 when there are no artifacts, where it would
            // otherwise throw.
            features[2] = _amplitudes.DefaultIfEmpty().Max();

            //durations
            features[3] = _durations.Mean();
            features[4] = _durations.DefaultIfEmpty().Max();

            //slopes
            features[5] = _slopes.DefaultIfEmpty().ToArray().Median();
            features[6] = _slopes.Kurtosis();
            features[7] = _slopes.DefaultIfEmpty().Max();

            //power
            features[8] = spectrum.BandPower(0,2) / totalPower;

            //wavelets
            var mwt = new MaWavelets();
            // The transform runs 5 levels of Haar on the copied samples. Only the coefficients of
            // level 3 go into a feature.
            mwt.Transform(data, 5, WaveletType.Haar, WaveletStructure.Full);
            var lowfreq = mwt.GetCoeffs(3);
            var peakness = lowfreq.Kurtosis();
            var skewness = lowfreq.Skewness();

            features[9] = peakness;

            return features;
        }
    }
}
