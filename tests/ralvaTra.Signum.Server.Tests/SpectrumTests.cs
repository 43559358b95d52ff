/*
 * Runs the power spectrum processor on a sine signal, with its settings given through an
 * InfoManager. Checks that each block's spectrum peaks near 10 Hz and falls off sharply away from
 * the peak.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class SpectrumTests
    {
        [Fact]
        public void PowerSpectrumOfA10HzSinePeaksAt10HzOncePerBlock()
        {
            var infos = new InfoManager(ContextTypes.MontageTypeId.ReviewMontage);
            var processor = new PowerSpectrumProcessor();
            processor.InfoManager = infos;
            // The test expects four output packets, one spectrum for each block of BlockSize.
            infos.SetInfo(new Transformation { BlockSize = 2, FrequencyResolution = 0.5 });

            IPacket[] output;
            Assert.True(processor.Process(SignalTests.Sine(10, 50, 256, 8), out output));

            Assert.Equal(4, output.Length);
            foreach (DataPacket block in output)
            {
                var spectrum = block[0];
                var samples = spectrum.Samples.Take(spectrum.Count).ToArray();
                int peak = Array.IndexOf(samples, samples.Max());
                // FirstX serves as the width of one bin; the peak passes if it lies within one bin
                // of 10 Hz.
                double binWidth = spectrum.FirstX;
                Assert.InRange(peak * binWidth, 10 - binWidth, 10 + binWidth);
                // one bin further than the window's main lobe, the power is far below the peak
                Assert.True(samples.Where((v, i) => Math.Abs(i - peak) > 3).Max() < 0.01 * samples[peak]);
            }
        }
    }
}
