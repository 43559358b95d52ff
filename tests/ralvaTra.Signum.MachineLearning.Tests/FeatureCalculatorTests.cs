/*
 * Tests the feature calculators built by FeatureCalculatorFactory on synthetic signals whose
 * features can be worked out by hand. Signal samples a function of time at a given rate, and
 * Calculate runs the version-1 calculator for an id over it. Further tests cover the factory's ids
 * and failure cases and HalfWaveSample's power measures on raw training-sample bytes.
 */
using System;
using System.Linq;
using System.ServiceModel;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.MachineLearning.FeatureCalculators;
using ralvaTra.Signum.MachineLearning.Logics;
using Xunit;
using Ids = ralvaTra.Signum.MachineLearning.Data.FeatureCalculators;

namespace ralvaTra.Signum.MachineLearning.Tests
{
    public class FeatureCalculatorTests
    {
        static double[] Signal(double rate, double seconds, Func<double, double> f)
        {
            // Produces rate × seconds samples, truncated to an int, with sample n taken at time n
            // / rate. For example, 256 Hz for 10 s gives 2560 samples.
            return Enumerable.Range(0, (int)(rate * seconds)).Select(n => f(n / rate)).ToArray();
        }

        static double[] Calculate(Guid id, double[] data, double rate)
        {
            var calculator = FeatureCalculatorFactory.CreateFeatureCalculator(id, 1);
            var features = calculator.CalculateFeatures(data, rate);
            return features;
        }

        [Fact]
        public void FactoryGivesEachBuiltInCalculatorItsOwnId()
        {
            var ids = new[]
            {
                Ids.EyeMovementFeatures, Ids.SeizureFeatures, Ids.HeartRateFeatures,
                Ids.NormalizedWaveStatistics, Ids.NormalizedWavelet, Ids.NormalizedWaveLite,
                Ids.NormalizedWaveMedium, Ids.GenArtifactFeatures
            };
            // Each of the eight listed ids must come back as the created calculator's
            // FeatureCalculatorId.
            foreach (var id in ids)
                Assert.Equal(id, FeatureCalculatorFactory.CreateFeatureCalculator(id, 1).FeatureCalculatorId);
        }

        [Fact]
        public void FactoryFaultsOnUnknownIdTooNewVersionAndMissingServerAssembly()
        {
            // Three cases, an unknown id, version 2 of SeizureFeatures and SeizurePow at version
            // 1, each throw FaultException.
            Assert.Throws<FaultException>(() => FeatureCalculatorFactory.CreateFeatureCalculator(Guid.NewGuid(), 1));
            Assert.Throws<FaultException>(() => FeatureCalculatorFactory.CreateFeatureCalculator(Ids.SeizureFeatures, 2));
            Assert.Throws<FaultException>(() => FeatureCalculatorFactory.CreateFeatureCalculator(Ids.SeizurePow, 1));
        }

        [Fact]
        public void EyeMovementFeaturesCountCrossingsOfASlowWave()
        {
            // 0.5 Hz for 10 s: a crossing every second, 256 samples apart, all power below 3 Hz
            var f = Calculate(Ids.EyeMovementFeatures, Signal(256, 10, t => Math.Sin(Math.PI * t + 0.3)), 256);

            Assert.Equal(10, f[0]);
            Assert.Equal(256, f[1]);
            Assert.True(f[2] > 0.99);
        }

        [Fact]
        public void HeartRateFeaturesOfARegularRhythmWithOneDoubleBeat()
        {
            // 75 bpm (1.25 Hz, half-waves of 100 samples at 250 Hz); the beat at 4 s doubled
            var ecg = Signal(250, 10, t => Math.Sin(2 * Math.PI * 1.25 * (t + 0.002)) * (t >= 4 && t < 4.8 ? 2 : 1));
            var f = Calculate(Ids.HeartRateFeatures, ecg, 250);

            // quartiles over median stay 1; the doubled beat has four times the energy
            Assert.Equal(new[] { 1, 1, 1, 1, 4, 4.0 }, f.Select(x => Math.Round(x, 6)));
        }

        [Fact]
        public void SeizureFeaturesGiveMedianHalfWaveEnergyAndSlope()
        {
            // 5 Hz, amplitude 2: half-waves of 0.1 s with energy A^2/2 * 0.1 = 0.2
            var f = Calculate(Ids.SeizureFeatures, Signal(250, 4, t => 2 * Math.Sin(2 * Math.PI * 5 * (t + 0.002))), 250);

            Assert.Equal(0.2, f[0], 9);
            Assert.Equal(2.0, f[1], 9);
        }

        [Fact]
        public void WaveCalculatorsNormaliseTheEqualWavesOfASine()
        {
            // 5 Hz cosine at 250 Hz: every wave from crest to trough lasts 0.1 s with equal amplitude
            var data = Signal(250, 8, t => 3 * Math.Cos(2 * Math.PI * 5 * t));

            var lite = Calculate(Ids.NormalizedWaveLite, data, 250);
            Assert.Equal(3, lite.Length);
            Assert.Equal(1, lite[0], 6);
            Assert.Equal(1, lite[2], 6);

            var medium = Calculate(Ids.NormalizedWaveMedium, data, 250);
            Assert.Equal(new[] { 1, 1, 0.1, 0.1, 10, 10 }, new[] { 0, 2, 3, 4, 5, 7 }.Select(i => Math.Round(medium[i], 6)));

            var statistics = Calculate(Ids.NormalizedWaveStatistics, data, 250);
            Assert.Equal(18, statistics.Length);
            Assert.Equal(new[] { 1, 1, 0.1, 0.1, 0.1, 10, 10, 10 }, new[] { 0, 4, 5, 6, 10, 11, 12, 16 }.Select(i => Math.Round(statistics[i], 6)));
            Assert.True(statistics[17] < 0.01);

            var artifact = Calculate(Ids.GenArtifactFeatures, data, 250);
            Assert.Equal(new[] { 1, 1, 0.1, 0.1, 10, 10 }, new[] { 0, 2, 3, 4, 5, 7 }.Select(i => Math.Round(artifact[i], 6)));
            Assert.True(artifact[8] < 0.01);
        }

        [Fact]
        public void NormalizedWaveletPutsA6HzSineInThe4To8HzBand()
        {
            // 512 Hz is resampled to 256 Hz; bands: approximation 0-4, then details 4-8, 8-16, ... Hz
            var f = Calculate(Ids.NormalizedWavelet, Signal(512, 8, t => Math.Sin(2 * Math.PI * 6 * t)), 512);

            Assert.Equal(13, f.Length);
            var variances = f.Skip(1).Take(6).ToList();
            Assert.Equal(1, variances.IndexOf(variances.Max()));
        }

        [Fact]
        public void HalfWaveSampleMeasuresMainsAndSlowWavePowerOfItsTrainingSample()
        {
            var data = Signal(256, 10, t => Math.Sin(2 * Math.PI * 10 * t) + Math.Sin(2 * Math.PI * 50 * t));
            var bytes = new byte[data.Length * 8];
            // Copies the raw 8-byte doubles into the byte array in machine byte order, giving the
            // training sample its one channel of 2560 values.
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            var sample = new HalfWaveSample(new TrainingSample { SampleData = bytes, SampleRate = 256, Channels = 1, Duration = 10 });

            Assert.NotNull(sample.Amplitudes);
            // Expected to be 0.5, which equals A² / 2 for the unit-amplitude 50 Hz component; the
            // only other component is at 10 Hz, so slow-wave power stays below 0.01.
            Assert.Equal(0.5, sample.InterferencePower, 2);
            Assert.True(sample.SlowWavePower < 0.01);
        }
    }
}
