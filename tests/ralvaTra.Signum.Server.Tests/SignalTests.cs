/*
 * Feeds synthetic signals through the server's signal processors and calculation classes, then
 * checks the rate, shape and per-channel layout of what comes out. Sine builds a DataPacket of
 * identical sine channels named C0, C1, …; most tests use it, and some overwrite its samples with
 * a rising sawtooth trend. Processors that take a block size from a Transformation first get an
 * InfoManager, and the transformation is set through that manager before Process is called.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class SignalTests
    {
        /// <summary>
        /// Gives rate * seconds samples per channel, truncated, e.g. 256 * 20 = 5120, each
        /// amplitude * sin(2π f i / rate); a frequency of 0 gives all zeros, which the envelope
        /// tests fill in themselves.
        /// </summary>
        internal static DataPacket Sine(double frequency, double amplitude, int rate, double seconds, int channels = 1)
        {
            var start = new DateTime(2026, 1, 1, 8, 0, 0);
            var packet = new DataPacket { Timestamp = start, BaseSamplingRate = new SamplingRate(rate), Duration = TimeSpan.FromSeconds(seconds) };
            for (int c = 0; c < channels; c++)
            {
                var serie = new DataSerie { Name = "C" + c, Index = (short)c, SamplingRate = new SamplingRate(rate), Duration = TimeSpan.FromSeconds(seconds) };
                int n = (int)(rate * seconds);
                serie.Alloc(n);
                for (int i = 0; i < n; i++)
                    serie.Samples[i] = amplitude * Math.Sin(2 * Math.PI * frequency * i / rate);
                packet.Add(serie);
            }
            return packet;
        }

        /// <summary>
        /// Runs 20 s of a sine with amplitude 50 at 256 Hz through the aEEG processor and returns
        /// only the first Count samples of the 8 Hz trend.
        /// </summary>
        private static double[] Aeeg(double frequency)
        {
            using (var processor = new aFENVEZAProcessor())
            {
                IPacket[] output;
                Assert.True(processor.Process(Sine(frequency, 50, 256, 20), out output));
                var serie = ((DataPacket)output[0])[0];
                Assert.Equal(8.0, (double)serie.SamplingRate);
                return serie.Samples.Take(serie.Count).ToArray();
            }
        }

        [Fact]
        public void AeegOfA10HzSineIsItsRectifiedMeanAtEightHertz()
        {
            var trend = Aeeg(10);

            // 20 s at 8 Hz gives 160 trend values.
            Assert.Equal(20 * 8, trend.Length);
            // after the filters settle (2 s), the mean rectified amplitude of 50 sin: 2*50/pi = 31.8
            Assert.All(trend.Skip(16), v => Assert.InRange(v, 0.8 * 31.8, 1.05 * 31.8));
        }

        [Fact]
        public void AeegRejectsActivityBelowTheTwoHertzBand()
        {
            // Skip(40) drops the first 5 s at 8 Hz; the mean must stay below 3.18.
            var slow = Aeeg(0.3).Skip(40).Average();

            Assert.True(slow < 0.1 * 31.8, "0.3 Hz gave " + slow);
        }

        [Fact]
        public void AeegOfTwoChannelsComesAsOnePacket()
        {
            using (var processor = new aFENVEZAProcessor())
            {
                IPacket[] output;
                Assert.True(processor.Process(Sine(10, 50, 256, 20, 2), out output));
                // Two channels in must give a single packet holding both series.
                Assert.Equal(2, ((DataPacket)Assert.Single(output)).Count);
            }
        }

        [Fact]
        public void HeartRateFollowsAPacketWithMoreChannels()
        {
            using (var processor = new PanTompkinsProcessor())
            {
                IPacket[] output;
                // The first packet has one channel and the second has two, so the output must
                // follow the channel count of the latest packet.
                Assert.True(processor.Process(Sine(1, 500, 256, 4), out output));
                Assert.True(processor.Process(Sine(1, 500, 256, 4, 2), out output));
                Assert.Equal(2, ((DataPacket)Assert.Single(output)).Count);
            }
        }

        [Fact]
        public void EnvelopeRisesBetweenRisingPeaks()
        {
            // a 4 Hz trend whose peaks come every 2 s, each 10 higher than the one before
            var packet = Sine(0, 0, 4, 60);
            // At 4 Hz, 8 samples make 2 s; inside block k = i / 8 the value climbs linearly to 10
            // * k, e.g. i = 15 gives 10 and i = 23 gives 20.
            for (int i = 0; i < 240; i++)
                packet[0].Samples[i] = 10 * (i / 8) * (i % 8) / 7.0;
            using (var processor = new EnvelopeProcessor())
            {
                IPacket[] output;
                Assert.True(processor.Process(packet, out output));
                var envelope = ((DataPacket)Assert.Single(output))[0].Samples;
                // once settled, a straight line from peak to peak: 5 higher each second
                for (int second = 10; second < 50; second++)
                    Assert.InRange(envelope[second + 1] - envelope[second], 4.5, 5.5);
            }
        }

        [Fact]
        public void EnvelopeOfEachSeriesFollowsItsOwnPeaks()
        {
            // the rising trend above in C0 and twice it in C1: C1's envelope is twice C0's
            var packet = Sine(0, 0, 4, 60, 2);
            for (int i = 0; i < 240; i++)
            {
                packet[0].Samples[i] = 10 * (i / 8) * (i % 8) / 7.0;
                packet[1].Samples[i] = 2 * packet[0].Samples[i];
            }
            using (var processor = new EnvelopeProcessor())
            {
                IPacket[] output;
                Assert.True(processor.Process(packet, out output));
                // Unlike aEEG, each series comes back in its own packet, in input order.
                Assert.Equal(2, output.Length);
                var first = ((DataPacket)output[0])[0].Samples;
                var second = ((DataPacket)output[1])[0].Samples;
                Assert.Equal("C1", ((DataPacket)output[1])[0].Name);
                for (int n = 0; n < first.Length; n++)
                    Assert.Equal(2 * first[n], second[n], 6);
            }
        }

        [Fact]
        public void BurstSuppressionRatioOfTwoSecondBlocksComesAtHalfAHertz()
        {
            var infos = new InfoManager(ContextTypes.MontageTypeId.ReviewMontage);
            var parameters = new System.IO.StringWriter();
            // The XML-serialized parameters become the Transformation's Parameters string.
            new System.Xml.Serialization.XmlSerializer(typeof(ralvaTra.Signum.Data.TransformationParams.BurstSuppressionParameters))
                .Serialize(parameters, new ralvaTra.Signum.Data.TransformationParams.BurstSuppressionParameters { CalculateFlags = 1 });
            using (var processor = new BurstSuppressionProcessor())
            {
                processor.InfoManager = infos;
                // A block size of 2 on 4 s of input gives two ratio values at 0.5 Hz.
                infos.SetInfo(new Transformation { BlockSize = 2, Parameters = parameters.ToString() });

                IPacket[] output;
                Assert.True(processor.Process(Sine(10, 50, 256, 4, 2), out output));
                var ratio = ((DataPacket)Assert.Single(output))[0];
                Assert.Equal(0.5, (double)ratio.SamplingRate);
                Assert.Equal(2, ratio.Count);
            }
        }

        [Fact]
        public void MedianAmplitudeOfHalfSecondBlocksComesAtTwoHertz()
        {
            var infos = new InfoManager(ContextTypes.MontageTypeId.ReviewMontage);
            using (var processor = new MedianAmplitudeProcessor())
            {
                processor.InfoManager = infos;
                // Half-second blocks over 2 s give four packets, each at 2 Hz.
                infos.SetInfo(new Transformation { BlockSize = 0.5 });

                IPacket[] output;
                Assert.True(processor.Process(Sine(10, 50, 256, 2), out output));
                Assert.Equal(4, output.Length);
                Assert.All(output, block => Assert.Equal(2.0, (double)((DataPacket)block)[0].SamplingRate));
            }
        }

        [Fact]
        public void TransientCleaningLeavesAFlatSegmentUnchanged()
        {
            // 512 zero samples at 256 Hz; the cleaner must return the same array instance.
            var flat = new double[512];
            using (var cleaner = new ralvaTra.Signum.Server.Calc.ArtifactCleaner())
                Assert.Same(flat, cleaner.ProcessTransient(flat, 256));
        }

        [Fact]
        public void PeakDetectionFedOneSecondPacketsReportsTheRRInterval()
        {
            // a spike of 500 every 200 samples at 250 Hz: an RR of 800 ms, fed in 1 s packets
            var param = new PanTompkinsParam { BinLength = 200, UpperThreshold = 0.5, LowerThreshold = 0.15, MedianCount = 30, ArtifactFactor = 10, RRCount = 8 };
            var detection = new ralvaTra.Signum.Server.Calc.PeakDetection(250, param);
            var output = new System.Collections.Generic.List<double>();
            for (int packet = 0; packet < 15; packet++)
            {
                // Sample numbers carry on across packets, e.g. packet 1 covers 250 to 499 and
                // spikes at 400, so the spacing holds at the borders.
                var samples = Enumerable.Range(packet * 250, 250).Select(n => n % 200 == 0 ? 500.0 : 0.0).ToArray();
                // The first argument is a copy of the input; the results land in the second array,
                // which is why 800 can appear in output.
                detection.Process((double[])samples.Clone(), samples);
                output.AddRange(samples);
            }
            Assert.Contains(800.0, output);
        }

        [Fact]
        public void HalfWavesKeepTheirDurationAcrossBlockBorders()
        {
            // a 4 Hz triangle at 256 Hz, lows at 16 + 64k and highs at 48 + 64k, fed in blocks
            // that end at a low, mid-rise, at a high and at the end
            var data = Enumerable.Range(0, 512).Select(n => Math.Abs((n + 16) % 64 - 32) - 16.0).ToArray();
            var decompose = new ralvaTra.Signum.Server.Calc.HwDecompose();
            int start = 0;
            // The lengths 17, 14, 18 and 463 add up to 512, so the blocks end at samples 16, 30,
            // 48 and 511.
            foreach (var length in new[] { 17, 14, 18, 463 })
            {
                decompose.Add(data.Skip(start).Take(length).ToArray(), length);
                start += length;
            }
            double amplitude, duration;
            // The first half wave starts mid-fall at sample 0, so it is taken out before the
            // checked ones.
            Assert.True(decompose.GetNextHalfWave(out amplitude, out duration));
            int count = 0;
            while (decompose.GetNextHalfWave(out amplitude, out duration))
            {
                Assert.Equal(32, amplitude);
                Assert.Equal(0.125, duration, 9);
                count++;
            }
            Assert.True(count >= 10);
        }
    }
}
