/*
 * Checks numeric routines against inputs whose answers are known beforehand. The routines are FFT
 * power spectra, FIR and IIR filters, CompressionLogics, SVM prediction and training, wave and
 * half-wave detection, MaMatrix algebra, an autoregressive spectrum, a scaled integer conversion
 * and a wavelet transform. Test signals come from Sine. The SVM tests share Point and the seeded
 * Clusters, so their training data is the same on every run. Disposable objects are used inside
 * using blocks.
 */
using System;
using System.Linq;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using Toolbox.PellaNix.SVM;
using Toolbox.Utils.Compression;
using Xunit;

namespace Toolbox.PellaNix.Tests
{
    public class PellaNixTests
    {
        /// <summary>
        /// Sample i is amplitude · sin(2π · freq · i / samplingRate). A whole number of samples per
        /// cycle gives an exact periodic pattern.
        /// </summary>
        static double[] Sine(double freq, double samplingRate, int count, double amplitude = 1)
        {
            return Enumerable.Range(0, count).Select(i => amplitude * Math.Sin(2 * Math.PI * freq * i / samplingRate)).ToArray();
        }

        [Fact]
        public void PowerSpectrumOfSinePeaksAtItsFrequency()
        {
            const double rate = 256;
            // 1024 samples at 256 Hz is 4 s of signal, so several overlapping blocks are averaged.
            double[] data = Sine(40, rate, 1024);
            using (Fft64f fft = new Fft64f { Window = WindowType.Hann, DetrendType = Detrend.Mean, Overlap = 0.5 })
            {
                int block = fft.BlockLength(rate, 1.0);
                double[] power = new double[fft.BinCount(block)];
                fft.PowerSpectrum(data, power, block, data.Length);
                int peak = Array.IndexOf(power, power.Max());
                // Precision 0 rounds both values to whole numbers, so the peak bin's frequency
                // must round to 40 Hz.
                Assert.Equal(40.0, peak * fft.GetBinResolution(rate, 1.0), 0);
            }
        }

        [Fact]
        public void LowPassKeepsSlowSineAndRemovesFastOne()
        {
            const double rate = 500;
            double[] slow = Sine(5, rate, 2000);
            double[] fast = Sine(100, rate, 2000);
            double[] mixed = slow.Zip(fast, (a, b) => a + b).ToArray();
            double[] output = new double[mixed.Length];
            using (Fir64f fir = new Fir64f())
            {
                // The cutoff is 30 Hz over 500 Hz, so 0.06 of the sampling rate. 101 taps give a
                // symmetric filter whose delay is (101 − 1) / 2 samples.
                fir.GenLowPass(30 / rate, 101, WindowType.Hamming, true);
                fir.Filter(mixed, output);
            }
            // after the filter's 50-sample delay the output follows the slow sine alone
            double maxError = Enumerable.Range(200, 1800).Max(i => Math.Abs(output[i] - slow[i - 50]));
            Assert.True(maxError < 0.02, "max error " + maxError);
        }

        [Fact]
        public void IirLowPassRemovesFastSine()
        {
            const double rate = 500;
            double[] fast = Sine(100, rate, 2000);
            double[] slow = Sine(2, rate, 2000);
            using (Iir64f iir = new Iir64f())
            {
                // Fourth-order Butterworth with a 20 Hz cutoff. 100 Hz is five times the cutoff,
                // so the gain there is about 1/5⁴ ≈ 0.0016, well under 0.01. 2 Hz passes almost
                // unchanged.
                iir.GenLowPass(20 / rate, 0, 4, IIRFilterType.Butterworth);
                iir.Filter(fast);
                // Clearing the delay line keeps the state left by the fast sine out of the slow
                // sine's output. Both arrays are filtered in place.
                iir.ClearDelayLine();
                iir.Filter(slow);
            }
            // The first 500 samples, 1 s, are skipped while the filter settles.
            Assert.True(fast.Skip(500).Max(Math.Abs) < 0.01);
            Assert.True(slow.Skip(500).Max(Math.Abs) > 0.95);
        }

        [Fact]
        public void CompressionLogicsRestoresTheBytes()
        {
            // Every seventh byte carries its index, truncated to a byte, and all others are 3. The
            // repetition should shrink the data below a quarter of its size.
            byte[] data = Enumerable.Range(0, 100000).Select(i => (byte)(i % 7 == 0 ? i : 3)).ToArray();
            CompressionLogics logics = new CompressionLogics();
            byte[] compressed = logics.Compress(data);
            Assert.True(compressed.Length < data.Length / 4);
            Assert.Equal(data, logics.Decompress(compressed));
        }

        [Fact]
        public void DecompressGrowsTheWorkBufferWhenTheEstimateIsTooSmall()
        {
            byte[] data = new byte[50000];
            byte[] compressed = new CompressionLogics().Compress(data);
            // An estimate of 1 byte is far below the 50000 zeros, so SimpleDecompress must grow
            // its work buffer to restore them.
            Assert.Equal(data, CompressionLogics.SimpleDecompress(compressed, 1));
        }

        static SvmNode[] Point(double x, double y)
        {
            // Features use 1-based indices, 1 for x and 2 for y.
            return new[] { new SvmNode { Index = 1, Value = x }, new SvmNode { Index = 2, Value = y } };
        }

        [Fact]
        public void SvmModelPredictsTheClassOfSeparatedPoints()
        {
            // linear model w.x - rho with w = (1, 1), rho = 0: support vectors (1,1) and (-1,-1)
            SvmModel model = new SvmModel
            {
                param = new SvmParameter { svm_type = SvmType.C_SVC, kernel_type = KernelType.LINEAR },
                nr_class = 2,
                l = 2,
                SV = new[] { Point(1, 1), Point(-1, -1) },
                sv_coef = new[] { new[] { 0.5, -0.5 } },
                rho = new[] { 0.0 },
                label = new[] { 1, -1 },
                nSV = new[] { 1, 1 },
            };
            // For (3, 2): 0.5·(3+2) − 0.5·(−3−2) = 5, which is positive, so class 1. For (−2,
            // −0.5) the same sum is −2.5, which gives −1.
            Assert.Equal(1.0, SvmWrapper.Predict(model, Point(3, 2)));
            Assert.Equal(-1.0, SvmWrapper.Predict(model, Point(-2, -0.5)));
        }

        static SvmProblem Clusters(params (double x, double y, double label)[] centres)
        {
            // The fixed seed 3 makes the points repeatable. Each centre gets 20 points jittered by
            // up to ±0.5 in x and y.
            var rnd = new Random(3);
            var points = centres.SelectMany(c => Enumerable.Range(0, 20).Select(i => (x: c.x + rnd.NextDouble() - 0.5, y: c.y + rnd.NextDouble() - 0.5, c.label))).ToArray();
            return new SvmProblem { L = points.Length, Y = points.Select(p => p.label).ToArray(), X = points.Select(p => Point(p.x, p.y)).ToArray() };
        }

        [Fact]
        public void TrainedSvmModelPredictsTheClassOfSeparatedPoints()
        {
            // The centres lie 4 apart and the jitter is ±0.5, so the clusters cannot overlap. Each
            // probe point sits near its own centre.
            SvmProblem problem = Clusters((0, 0, 1), (4, 4, 2), (0, 4, 3));
            SvmModel model = SvmWrapper.Train(problem, new SvmParameter { svm_type = SvmType.C_SVC, kernel_type = KernelType.RBF, gamma = 0.5, C = 10, eps = 0.001 });
            Assert.Equal(3, model.nr_class);
            Assert.Equal(1.0, SvmWrapper.Predict(model, Point(0.2, -0.1)));
            Assert.Equal(2.0, SvmWrapper.Predict(model, Point(3.8, 4.3)));
            Assert.Equal(3.0, SvmWrapper.Predict(model, Point(-0.3, 3.9)));
        }

        [Fact]
        public void ProbabilityModelGivesTheLikelyClassTheHighestProbability()
        {
            SvmProblem problem = Clusters((0, 0, -1), (3, 3, 1));
            SvmModel model = SvmWrapper.Train(problem, new SvmParameter { svm_type = SvmType.C_SVC, kernel_type = KernelType.RBF, gamma = 0.5, C = 1, eps = 0.001, probability = 1 });
            // The array is sized by the model's class count. Its entries follow the order of
            // model.label, hence the IndexOf lookup for label 1.
            double[] probabilities = new double[model.nr_class];
            double label = SvmWrapper.PredictProbability(model, Point(3.1, 2.9), probabilities);
            Assert.Equal(1.0, label);
            // The class probabilities must sum to 1 within six decimal places.
            Assert.Equal(1.0, probabilities.Sum(), 6);
            Assert.True(probabilities[Array.IndexOf(model.label, 1)] > 0.8);
        }

        [Fact]
        public void OneClassModelRejectsFarPoints()
        {
            SvmProblem problem = Clusters((0, 0, 1));
            // nu = 0.1 lets about a tenth of the training points fall outside the learned region.
            // (5, 5) lies far from the only cluster at the origin.
            SvmModel model = SvmWrapper.Train(problem, new SvmParameter { svm_type = SvmType.ONE_CLASS, kernel_type = KernelType.RBF, gamma = 0.5, nu = 0.1, eps = 0.001 });
            Assert.Equal(1.0, SvmWrapper.PredictOneClass(model, Point(0, 0.1)));
            Assert.Equal(-1.0, SvmWrapper.PredictOneClass(model, Point(5, 5)));
        }

        [Fact]
        public void WaveDetectorFindsHalfWavesOfASine()
        {
            // A 5 Hz sine at 200 Hz with amplitude 2 over 400 samples, which is 2 s.
            double[] data = Sine(5, 200, 400, 2);
            var detector = new WaveDetector { SamplingRate = 200, MaxFrequency = 20 };
            Tuple<double, double, bool, int, double>[] halfWaves = null, waves = null;
            detector.Detect(data, ref halfWaves, ref waves);
            // 2 s of 5 Hz: 20 half-waves between 21 extrema, the first extremum being a maximum
            Assert.Equal(19, halfWaves.Length);
            // 4.0 is the peak-to-peak swing 2·2, and 0.1 s is half of the 0.2 s period. Item3
            // alternates from half-wave to half-wave.
            Assert.All(halfWaves, w => { Assert.Equal(4.0, w.Item1, 3); Assert.Equal(0.1, w.Item2, 3); });
            Assert.True(halfWaves[0].Item3);
            Assert.False(halfWaves[1].Item3);
        }

        [Fact]
        public void PostProcessKeepsAMergeOfTheLastEntriesAndTheEntryAfterIt()
        {
            // (10,2), (2,1) and (8,2) merge into (16,5), as in PostProcess's own example; (5,1) follows.
            var w = new[] { Tuple.Create(10.0, 2.0), Tuple.Create(2.0, 1.0), Tuple.Create(8.0, 2.0), Tuple.Create(5.0, 1.0) }
                .Select(t => new Tuple<double, double, bool, int, double>(t.Item1, t.Item2, true, 0, 0)).ToList();

            var waves = new WaveDetector().PostProcess(w);
            Assert.Equal(new[] { 16.0, 5.0 }, waves.Select(x => x.Item1));
            Assert.Equal(new[] { 5.0, 1.0 }, waves.Select(x => x.Item2));
            // With only the first three entries, just the merged (16, 5) entry remains.
            Assert.Equal(new[] { 16.0 }, new WaveDetector().PostProcess(w.Take(3).ToList()).Select(x => x.Item1));
        }

        [Fact]
        public void HalfWaveWrapperGivesTheHalfWavesInTheFrequencyRange()
        {
            // 4 Hz then 40 Hz; only the slow half-waves lie within 2..15 Hz
            double[] data = Sine(4, 400, 400).Concat(Sine(40, 400, 400)).ToArray();
            // Each sine is 400 samples at 400 Hz, so 1 s of 4 Hz followed by 1 s of 40 Hz.
            using (var hw = new HalfWaveWrapper())
            {
                hw.SetSamplingRate(400);
                hw.SetFrequencyRange(2, 15);
                hw.Add(data);
                double energy = 0, duration = 0;
                int count = 0;
                while (hw.GetNextHalfWave(ref energy, ref duration))
                {
                    count++;
                    Assert.Equal(0.125, duration, 2);
                    // A 4 Hz half-wave lasts 0.125 s. 0.0625 matches the integral of sin² over
                    // that half-wave, 0.125/2.
                    Assert.Equal(0.0625, energy, 2);
                }
                // Of the eight half-waves in the 4 Hz second, seven are reported, and none come
                // from the 40 Hz part.
                Assert.Equal(7, count);
            }
        }

        [Fact]
        public void MatrixInverseTimesMatrixIsIdentity()
        {
            MaMatrix m = new MaMatrix();
            // Its determinant is 0·(0−3) − 2·(0−12) + 1·(1−0) = 25, so the matrix is invertible.
            // Each entry of the product must match the identity to 10 decimals.
            m.Wrap(new double[] { 0, 2, 1, 1, 0, 3, 4, 1, 0 }, 3, 3);
            MaMatrix product = m.Inverse() * m;
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    Assert.Equal(r == c ? 1.0 : 0.0, product[r, c], 10);
        }

        [Fact]
        public void InvertingASingularMatrixThrows()
        {
            MaMatrix m = new MaMatrix();
            // The second row is twice the first, so the determinant is 0 and inversion must throw.
            m.Wrap(new double[] { 1, 2, 2, 4 }, 2, 2);
            Assert.Throws<InvalidOperationException>(() => m.Inverse());
        }

        [Fact]
        public void DeterminantAndDiagonalizeOfSymmetricMatrix()
        {
            MaMatrix m = new MaMatrix();
            // [[2,1],[1,2]] has determinant 4 − 1 = 3 and eigenvalues 1 and 3. They are sorted
            // first because the test does not rely on the order Diagonalize returns.
            m.Wrap(new double[] { 2, 1, 1, 2 }, 2, 2);
            Assert.Equal(3.0, m.Determinant, 10);
            double[] eig = m.Diagonalize(new MaMatrix());
            Array.Sort(eig);
            Assert.Equal(1.0, eig[0], 10);
            Assert.Equal(3.0, eig[1], 10);
        }

        [Fact]
        public void AutoRegressiveSpectrumPeaksAtSineFrequency()
        {
            var rnd = new Random(1);
            // Small uniform noise of ±0.05 on a 10 Hz sine sampled at 100 Hz. The seed makes the
            // noise repeatable.
            double[] data = Sine(10, 100, 2000).Select(v => v + 0.1 * (rnd.NextDouble() - 0.5)).ToArray();
            double[] spectrum = AutoRegressive.AVSpectrum(data, 1, 40, 1, 8, 2, 100);
            // Index 9 is the peak position expected for the 10 Hz sine.
            Assert.Equal(9, Array.IndexOf(spectrum, spectrum.Max()));
        }

        [Fact]
        public void ConvertScalesRoundsAndClamps()
        {
            int[] dst = new int[3];
            unsafe
            {
                // fixed pins both arrays so their addresses can be passed to the pointer-based
                // conversion.
                fixed (int* pDst = dst)
                fixed (double* pSrc = new[] { 3.5, -100.0, 100.0 })
                    IntExtensions._Convert(pDst, pSrc, 3, 2, 1, IppRoundMode.ippRndNear, true, -50, 50);
            }
            // 3.5·2 + 1 = 8. −100·2 + 1 = −199 is clamped to −50, and 100·2 + 1 = 201 is clamped
            // to 50.
            Assert.Equal(new[] { 8, -50, 50 }, dst);
        }

        [Fact]
        public void WaveletTransformKeepsEnergyAndPutsSlowSignalInTheApproximation()
        {
            double[] data = Sine(1, 256, 256);
            using (MaWavelets mwt = new MaWavelets())
            {
                // A 1 Hz sine over 256 samples at 256 Hz is exactly one period. Four levels give
                // five coefficient sets.
                mwt.Transform(data, 4, WaveletType.Daubechies, WaveletStructure.Full);
                Assert.Equal(5, mwt.GetCount());
                double energy = Enumerable.Range(0, 5).Sum(i => mwt.GetCoeffs(i).Sum(v => v * v));
                // Daubechies wavelets are orthogonal, so the total coefficient energy must equal
                // the signal energy to six decimals.
                Assert.Equal(data.Sum(v => v * v), energy, 6);
                // The slow sine puts its power at index 0 and almost none at index 4.
                Assert.True(mwt.DetailPower(4) < 1e-6 && mwt.DetailPower(0) > 1);
            }
        }
    }
}
