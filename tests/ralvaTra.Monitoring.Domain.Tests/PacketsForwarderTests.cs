/*
 * Checks that PacketsForwarder passes on only the packet types it forwards. A recording bus is
 * registered in the Unity container under IRemoteControlGetBus and then captures each batch
 * through PushPackets. The test pushes a disk status packet and a timing packet, then waits for
 * the first non-empty batch.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using ralvaTra.Monitoring.Domain.RC;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using Unity;
using Xunit;

namespace ralvaTra.Monitoring.Domain.Tests
{
    public class PacketsForwarderTests
    {
        private class RecordingGetBus : DummyRemoteControlGetBus, IRemoteControlGetBus
        {
            public readonly ConcurrentQueue<byte[]> Batches = new ConcurrentQueue<byte[]>();

            /// <summary>
            /// Explicit re-implementation replaces only PushPackets, and the other members come
            /// from DummyRemoteControlGetBus.
            /// </summary>
            void IRemoteControlGetBus.PushPackets(byte[] packets) => Batches.Enqueue(packets);
        }

        [Fact]
        public void Forwarder_SendsOnlyRequiredPacketsInItsBatch()
        {
            var bus = new RecordingGetBus();
            // Registered before the forwarder is built, so the registration is in place when
            // PacketsForwarder starts.
            UnityResolver.UnityContainer.RegisterInstance<IRemoteControlGetBus>(bus);
            var forwarder = new PacketsForwarder();

            var fenvezaTime = new DateTime(2026, 1, 2, 3, 4, 5);
            forwarder.Push(new DiskStatusPacket(1000, false, false, 60));
            forwarder.Push(new TimingInfoPacket(fenvezaTime, fenvezaTime.AddSeconds(1)));

            IPacket[] sent = null;
            var deadline = DateTime.UtcNow.AddSeconds(5);
            // Waits up to 5 seconds, checking every 50 ms, and skips batches that hold no packets.
            while (sent == null && DateTime.UtcNow < deadline)
            {
                if (bus.Batches.TryDequeue(out var batch))
                {
                    var packets = PacketSerializer.Deserialize(batch);
                    if (packets.Length > 0) sent = packets;
                }
                else Thread.Sleep(50);
            }

            // Exactly one packet, the timing packet, is expected, so the disk status packet must
            // have been left out.
            var timing = Assert.IsType<TimingInfoPacket>(Assert.Single(sent));
            Assert.Equal(fenvezaTime, timing.FENVEZATime);
        }
    }
}
