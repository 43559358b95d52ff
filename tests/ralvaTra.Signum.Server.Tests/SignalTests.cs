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

            Assert.Equal(20 * 8, trend.Length);
            // after the filters settle (2 s), the mean rectified amplitude of 50 sin: 2*50/pi = 31.8
            Assert.All(trend.Skip(16), v => Assert.InRange(v, 0.8 * 31.8, 1.05 * 31.8));
        }

        [Fact]
        public void AeegRejectsActivityBelowTheTwoHertzBand()
        {
            var slow = Aeeg(0.3).Skip(40).Average();

            Assert.True(slow < 0.1 * 31.8, "0.3 Hz gave " + slow);
        }
    }
}
