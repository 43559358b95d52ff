/*
 * Computes 18 features from one signal: statistics of the amplitudes, periods and slopes of the
 * waves in the detector's second output array, plus the larger band power of 49–51 or 59–61 in an
 * L2-normalized power spectrum. The spectrum comes from one mean-detrended, unwindowed block, and
 * wave detection then runs on the same raw data.
 */
using ralvaTra.Signum.Data;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;
using System;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators;

public class NormalizedWaveStatistics : FeatureCalculatorBase
{
    public NormalizedWaveStatistics()
    {
        // Five amplitude, six period, six slope and one spectral value make up the 18 entries.
        Dimension = 18;
        // version 1
        Version = 1;
    }

    public override Guid FeatureCalculatorId => Data.FeatureCalculators.NormalizedWaveStatistics;

    public override double[] CalculateFeatures(double[] data, double samplingRate)
    {
        var fft = new Fft64f();
        fft.DetrendType = Detrend.Mean;
        fft.Overlap = 0.0;
        fft.Window = WindowType.None;

        // Requests a bin spacing of 1, from which the block length and bin count follow.
        var df = 1.0;
        var nfft = fft.BlockLength(samplingRate, df);
        var bincount = fft.BinCount(nfft);
        var power = new double[bincount];
        fft.PowerSpectrum(data, power, nfft, data.Length);
        fft.Free();

        power.NormalizeL2();
        var spectrum = new Spectrum(power, bincount, fft.GetBinResolution(samplingRate, df));

        var detector = new WaveDetector
        {
            MaxFrequency = 30,
            SamplingRate = samplingRate,
        };

        Tuple<double, double, bool, int, double>[] pwaves = null;
        Tuple<double, double, bool, int, double>[] nwaves = null;
        detector.Detect(data, ref pwaves, ref nwaves);

        var amp = new double[nwaves.Length];
        var period = new double[nwaves.Length];
        var slope = new double[nwaves.Length];
        for (var k = 0; k < nwaves.Length; k++)
        {
            amp[k] = nwaves[k].Item1;
            period[k] = nwaves[k].Item2;
        }

        // normalize amplitude and slope
        var medAmp = amp.Median();
        // Amplitudes become relative to their median, so 2, 4 and 6 turn into 0.5, 1 and 1.5; the
        // median is then 1, which is why it is left out of the features.
        amp.DivC(medAmp);

        // Slope is each normalized amplitude divided by its period.
        slope = amp.Clone() as double[];
        slope.Div(period);

        double[] features = [
            amp.Mean(), amp.Variance(), amp.Skewness(), amp.Kurtosis(), amp.Max(),

            period.Median(), period.Mean(), period.Variance(), period.Skewness(), period.Kurtosis(), period.Max(),

            slope.Median(), slope.Mean(), slope.Variance(), slope.Skewness(), slope.Kurtosis(), slope.Max(),

            Math.Max(spectrum.BandPower(49, 51), spectrum.BandPower(59, 61))
        ];

        return features;
    }
}
