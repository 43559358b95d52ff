using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    /// <summary>What the reader's page stepping (DataSupplier) and its processors' padding rest on.</summary>
    public class ReadStepTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 10, 0, 0);

        [Fact]
        public void ContinuousStepStopsAtASegmentEndAndJumpsTheGap()
        {
            var segments = new Segments();
            segments.Add(new Segment(T0, T0.AddSeconds(10)));
            segments.Add(new Segment(T0.AddSeconds(20), T0.AddSeconds(30)));

            Assert.Equal(T0.AddSeconds(4), segments.ContinuousStep(T0, TimeSpan.FromSeconds(4), out var step));
            Assert.Equal(TimeSpan.FromSeconds(4), step);

            // 8 s + 4 s would run into the gap: the step ends at 10 s and the next read starts at 20 s
            Assert.Equal(T0.AddSeconds(20), segments.ContinuousStep(T0.AddSeconds(8), TimeSpan.FromSeconds(4), out step));
            Assert.Equal(TimeSpan.FromSeconds(2), step);
            Assert.True(segments.IsGapAt(T0.AddSeconds(10)));
            Assert.False(segments.IsGapAt(T0.AddSeconds(25)));

            // 5 recorded seconds from 8 s take 15 s of wall clock
            Assert.Equal(TimeSpan.FromSeconds(15), segments.RealStep(T0.AddSeconds(8), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void PadAddsZerosInFrontAndCutsANegativeBack()
        {
            var packet = new DataPacket { Timestamp = T0 };
            var serie = new DataSerie { SamplingRate = new SamplingRate(4), Duration = TimeSpan.FromSeconds(2) };
            serie.Set(Enumerable.Range(1, 8).Select(v => (double)v).ToArray());
            packet.Add(serie);

            packet.Pad(TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(-1));

            Assert.Equal(new double[] { 0, 0, 1, 2, 3, 4 }, packet[0].Samples);
            Assert.Equal(T0.AddSeconds(-0.5), packet.Timestamp);
            Assert.Equal(TimeSpan.FromSeconds(1.5), packet[0].Duration);
        }
    }
}
