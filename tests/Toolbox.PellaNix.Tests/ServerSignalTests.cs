/*
 * Tests the signal-processing calls on synthetic sine data. The calls cover a wavelet packet
 * transform and its inverse, a Chebyshev II band-pass filter, autoregressive peak estimation,
 * downsampling that carries its phase across buffers, and polynomial root finding. Each disposable
 * helper object lives only inside its test's using block.
 */
using System;
using System.Linq;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using Xunit;

namespace Toolbox.PellaNix.Tests
{
    /// <summary>The members ralvaTra.Signum.Server calls (artifact cleaner, resampler, AR features).</summary>
    public class ServerSignalTests
    {
        /// <summary>
        /// Sample i is sin(2π·freq·i/samplingRate), so Sine(3, 256, 256) is exactly three periods
        /// of a unit-amplitude sine.
        /// </summary>
        static double[] Sine(double freq, double samplingRate, int count)
        {
            return Enumerable.Range(0, count).Select(i => Math.Sin(2 * Math.PI * freq * i / samplingRate)).ToArray();
        }

        [Fact]
        public void WaveletPacketInvertRebuildsTheSignal()
        {
            // One second of a 3 Hz sine plus a 40 Hz sine at half amplitude, so there is content
            // in more than one band. Every rebuilt sample must match its input to 9 decimals.
            var data = Sine(3, 256, 256).Zip(Sine(40, 256, 256), (a, b) => a + 0.5 * b).ToArray();
            using (var mwt = new MaWavelets())
            {
                mwt.Transform(data, 4, WaveletType.Daubechies, WaveletStructure.WaveletPacket);
                var rebuilt = mwt.Invert();
                for (int i = 0; i < data.Length; i++)
                    Assert.Equal(data[i], rebuilt[i], 9);
            }
        }

        [Fact]
        public void ChebyIIBandPassKeepsTheCentreAndStopsOutsideTheBand()
        {
            const double rate = 256;
            Func<double, double> gain = freq =>
            {
                using (var iir = new Iir64f())
                {
                    iir.GenChebyIIBandPass(6, rate, 4, 31.5, 80);
                    var input = Sine(freq, rate, 4096);
                    var output = new double[input.Length];
                    iir.Filter(input, output);
                    // The gain is the peak magnitude over the second half of the 4096 output
                    // samples, which leaves the filter's start-up transient out. For a
                    // unit-amplitude input this peak is the amplitude ratio.
                    return output.Skip(2048).Max(Math.Abs);
                }
            };
            Assert.InRange(gain(31.5), 0.9, 1.1);
            Assert.True(gain(2) < 1e-3);
        }

        [Fact]
        public void AutoRegressivePeakSitsAtTheSineFrequency()
        {
            var random = new Random(3);
            // The fixed seed makes the ±0.025 noise the same on every run, so the peak estimates
            // repeat.
            var data = Sine(10, 128, 1024).Select(v => v + 0.05 * (random.NextDouble() - 0.5)).ToArray();
            using (var ar = new AutoRegressive(8, 2, 128))
            {
                ar.Estimate(data);
                var powers = new System.Collections.Generic.List<double>();
                var dampings = new System.Collections.Generic.List<double>();
                var freqs = ar.GetPeaks(powers, dampings);
                int strongest = powers.IndexOf(powers.Max());
                // Precision 0 compares after rounding to whole numbers, so the strongest peak must
                // round to 10 Hz.
                Assert.Equal(10, freqs[strongest], 0);
                double peakPower = 0, peakFrequency = 0;
                Assert.Equal(10, ar.DominantFrequency(0.25, 30, ref peakPower, ref peakFrequency), 0);
                Assert.Equal(10, peakFrequency, 0);
            }
        }

        [Fact]
        public void SampleDownCarriesItsPhaseToTheNextBuffer()
        {
            var data = Enumerable.Range(0, 20).Select(i => (double)i).ToArray();
            int phase = 1;
            // Taking every third sample from phase 1, the first buffer 0..6 yields 1 and 4. The
            // next pick would be index 7, the first sample of the second buffer, so the phase
            // passed on lets that buffer continue with 7, 10 and so on.
            var first = data.Take(7).ToArray().SampleDown(3, ref phase);
            var second = data.Skip(7).ToArray().SampleDown(3, ref phase);
            Assert.Equal(new double[] { 1, 4, 7, 10, 13, 16, 19 }, first.Concat(second).ToArray());
        }

        [Fact]
        public void FindRootsGivesThePolynomialsRoots()
        {
            // (x - 2)(x^2 + 1) = x^3 - 2x^2 + x - 2
            var roots = new double[] { 1, -2, 1, -2 }.FindRoots().OrderBy(r => r.Imaginary).ToArray();
            // Coefficients go highest power first. Ordering by imaginary part puts −i first, then
            // the real root 2, then +i.
            Assert.Equal(3, roots.Length);
            Assert.Equal(-1, roots[0].Imaginary, 9);
            Assert.Equal(2, roots[1].Real, 9);
            Assert.Equal(1, roots[2].Imaginary, 9);
        }
    }
}
