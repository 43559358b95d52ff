/*
 * Round-trips packets through PacketSerializer, one at a time without compression and several at
 * once with each compression mode. It also checks that a packet of unknown type is skipped while
 * the packets after it are still read. StoragePacketBuffer is checked to cut storage packets into
 * frames of a set duration and to split across a time gap. _Storage fills a storage-type packet
 * with a short and an int channel at 4 Hz, and Packets supplies one packet of each type for the
 * theory.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class PacketTests
    {
        /// <summary>
        /// AddTicks(3) puts a part below one millisecond into the time, so timestamp checks need
        /// full tick precision to pass.
        /// </summary>
        private static readonly DateTime _start = new DateTime(2021, 3, 4, 5, 6, 7, 891).AddTicks(3);

        /// <summary>
        /// Gives the packet 4 × seconds samples per channel at 4 Hz. The short channel counts up
        /// from -3 (one second gives -3, -2, -1, 0) and the int channel steps by 1000. A negative
        /// seconds makes Enumerable.Range throw.
        /// </summary>
        private static StoragePacket _Storage(StoragePacket packet, int seconds = 1)
        {
            packet.Timestamp = _start;
            packet.Duration = TimeSpan.FromSeconds(seconds);
            packet.BaseSamplingRate = new SamplingRate(4);
            var shorts = new StorageSerieShort("Fp1", 0, new SamplingRate(4), 0.5, 0.25, Guid.NewGuid());
            shorts.Add(Enumerable.Range(0, 4 * seconds).Select(i => (short)(i - 3)).ToArray());
            var ints = new StorageSerieInt("ECG", 1, new SamplingRate(4), 0, 1, Guid.NewGuid());
            ints.Add(Enumerable.Range(0, 4 * seconds).Select(i => i * 1000).ToArray());
            packet.Add(shorts);
            packet.Add(ints);
            return packet;
        }

        public static TheoryData<IPacket> Packets()
        {
            var data = new DataPacket { Timestamp = _start, Duration = TimeSpan.FromSeconds(1), BaseSamplingRate = new SamplingRate(2) };
            data[0].Name = "Cz";
            data[0].SamplingRate = new SamplingRate(2);
            data[0].Add(new[] { 1.5, -2.25 });
            var trend = new TrendDataPacket { Timestamp = _start, Duration = TimeSpan.FromMinutes(1) };
            trend[0].Name = "aEEG";
            trend[0].Add(new[] { 1f, 2.5f, 3f });
            var label = new Label("Fp1", new SeriesDescription(SeriesDescriptions.FENVEZA), null, 10, 20, 0xFF0000, 1, 0);
            var display = new DisplayPacket { Timestamp = _start, Duration = TimeSpan.FromSeconds(1) };
            display[0].Name = "Fp1-F3";
            display[0].Add(new short[] { 5, -7, 12, 300 });
            display[0].FirstPoint = new System.Drawing.PointF(3, 5);
            var readouts = new NumericalDisplaySerie { Name = "SpO2", Index = 1 };
            readouts.Add(new[] { 97.5, 98.0 });
            display.Add(readouts);
            var spectrum = new SpectrumPacket { Timestamp = _start };
            spectrum.Add(new SpectrumSerie { Name = "Cz", FrequencyResolution = 0.5, Spectrum = new[] { 1.0, 4.0, 2.0 } });
            // One packet of each type, with some in two forms: a plain and a compressed
            // InfoPacket, and the skip-live and impedance storage variants.
            return new TheoryData<IPacket>
            {
                _Storage(new StoragePacket()),
                _Storage(new StoragePacketSkipLive()),
                _Storage(new ContinuousImpedancePacket()),
                data,
                FloatDataPacket.FromDataPacket(data),
                trend,
                display,
                spectrum,
                new InfoPacket(label),
                new InfoPacket(label, PacketCompression.DeflateStream),
                new NotifyInfoPacket(InfoTypes.NotifyRecordingFinished),
                new IssuePacket(new IssuePacketHeader(IssueStatus.Warning, "WarningString", "No Asio Driver Installed")),
                new AmplifierStatusPacket(new AmplifierStatus { BatteryLevel = 80, IsRecording = true, RecordingElapsedTime = TimeSpan.FromMinutes(3) }),
                new RecordingStatusPacket(true, TimeSpan.FromSeconds(42)),
                new DiskStatusPacket(123456789, true, false, 3600),
                new TimingInfoPacket(_start, _start.AddMilliseconds(12)),
                new VideoPacket { ChunkNo = 2, FileId = Guid.NewGuid(), FileName = "cam1.mp4", Chunk = new byte[] { 1, 2, 3 } },
            };
        }

        [Theory]
        [MemberData(nameof(Packets))]
        public void EachPacketTypeRoundTripsThroughPacketSerializer(IPacket packet)
        {
            // Serialize then Deserialize with the same mode must yield exactly one packet of the
            // same runtime type whose SerializedData matches byte for byte.
            byte[] bytes = PacketSerializer.Serialize(packet, PacketCompression.NoCompression);

            IPacket back = PacketSerializer.Deserialize(bytes, PacketCompression.NoCompression).Single();

            Assert.IsType(packet.GetType(), back);
            Assert.Equal(packet.SerializedData, back.SerializedData);
        }

        [Theory]
        [InlineData(PacketCompression.DeflateStream)]
        [InlineData(PacketCompression.Snappy)]
        [InlineData(PacketCompression.BZip2)]
        public void SeveralPacketsRoundTripCompressedAndKeepTheirContent(PacketCompression compression)
        {
            var storage = _Storage(new StoragePacket());
            var label = new Label("O1", new SeriesDescription(SeriesDescriptions.FENVEZA), null);

            // The array overload writes both packets into one buffer, and Deserialize must be
            // given the same compression to split them back in order.
            IPacket[] back = PacketSerializer.Deserialize(PacketSerializer.Serialize(new IPacket[] { storage, new InfoPacket(label) }, compression), compression);

            var storageBack = (StoragePacket)back[0];
            Assert.Equal(_start, storageBack.Timestamp);
            // The second serie comes back as StorageSerieInt, so the serie class is restored and
            // not only its samples.
            Assert.IsType<StorageSerieInt>(storageBack[1]);
            Assert.Equal(((short[])storage[0].Samples), (short[])storageBack[0].Samples);
            // The resolution of 0.25 set in _Storage survives the trip, as does the short sample
            // array.
            Assert.Equal(0.25, storageBack[0].Resolution);
            Assert.Equal(label, ((InfoPacket)back[1]).Info);
        }

        [Fact]
        public void APacketOfUnknownTypeIsSkippedAndThoseAfterItAreStillRead()
        {
            // The test relies on the first 16 bytes holding the packet's type Guid, so a fresh
            // Guid copied there turns the copy into a packet of unknown type while the other bytes
            // stay the same.
            byte[] known = new TimingInfoPacket(_start, _start).SerializedData;
            byte[] unknown = (byte[])known.Clone();
            Guid.NewGuid().ToByteArray().CopyTo(unknown, 0);

            // The unknown packet comes first, so reading must step over it and still return the
            // known one after it.
            IPacket[] back = PacketSerializer.Deserialize(unknown.Concat(known).ToArray());

            Assert.IsType<TimingInfoPacket>(back.Single());
        }

        [Fact]
        public void StoragePacketBufferCutsFramesAndDoesNotJoinAcrossAGap()
        {
            // The constructor's packet sets up the buffer but adds nothing to the frames, as the 4
            // s total below shows; each frame is 2 s long.
            var buffer = new StoragePacketBuffer(_Storage(new StoragePacket())) { Duration = TimeSpan.FromSeconds(2) };
            buffer.Enqueue(_Storage(new StoragePacket(), 3));
            var later = _Storage(new StoragePacket());
            later.Timestamp = _start.AddSeconds(10);
            buffer.Enqueue(later);
            // FlushLastPacket releases the remainder that is shorter than a frame, so it can be
            // dequeued.
            buffer.FlushLastPacket();

            var frames = new System.Collections.Generic.List<StoragePacket>();
            StoragePacket frame;
            while (buffer.Dequeue(out frame))
                frames.Add(frame);

            // Traced: the 3 s packet gives a 2 s frame and a 1 s remainder at +2 s; the gap before
            // +10 s closes that remainder on its own, and the flushed 1 s packet makes the third
            // frame.
            Assert.Equal(new[] { 2.0, 1.0, 1.0 }, frames.Select(f => f.Duration.TotalSeconds));
            Assert.Equal(_start.AddSeconds(2), frames[1].Timestamp);
            // 2 s at 4 Hz is 8 samples in the first serie of the first frame.
            Assert.Equal(8, frames[0][0].Count);
        }
    }
}
