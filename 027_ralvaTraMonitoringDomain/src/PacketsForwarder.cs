/*
 * Forwards selected packets to the central monitor in batches. Push keeps only packets whose type
 * is in TeamMonitorPackets.RequiredPacketIds and queues them under a lock. A periodic task started
 * in the constructor runs every 500 ms; each run serializes and clears the queue, then sends the
 * bytes through the IRemoteControlGetBus resolved from the Unity container.
 */
using ralvaTra.Monitoring.Domain.RC;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Unity;
using System;
using System.Collections.Generic;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.Domain
{
    public class PacketsForwarder : IProcessor
    {
        private readonly IRemoteControlGetBus _remoteControlGetBus;

        private ILog _logger = LogManager.GetLogger(typeof(PacketsForwarder));

        private readonly Queue<IPacket> _packetsToForward = new Queue<IPacket>();

        private readonly object _queueLock = new object();

        public PacketsForwarder()
        {
            // IRemoteControlGetBus must be registered in the container before construction, and it
            // is assigned before the timer starts so SendPackets never sees a null bus.
            _remoteControlGetBus = UnityResolver.UnityContainer.Resolve<IRemoteControlGetBus>();
            PeriodicTask.Run(SendPackets, TimeSpan.FromMilliseconds(500), System.Threading.CancellationToken.None);
        }

        private void SendPackets()
        {
            try
            {
                byte[] packets;
                // Snapshot and clear happen under one lock, so a packet pushed concurrently lands
                // in either this batch or the next one. It is never dropped or sent twice.
                lock (_queueLock)
                {
                    packets = PacketSerializer.Serialize(_packetsToForward.ToArray());
                    _packetsToForward.Clear();
                }

                // The send runs outside the lock so Push is not blocked during the pipe call. An
                // empty queue still produces a serialized empty batch that is sent.
                _remoteControlGetBus.PushPackets(packets);
            }
            catch (Exception e)
            {
                // If Serialize throws, Clear was not reached, so the queued packets are retried on
                // the next tick. If PushPackets throws, that batch has already been cleared.
                _logger.Error(e);
            }
        }

        public void Push(IPacket packet)
        {
            // Packets of any other type are silently discarded.
            if (!TeamMonitorPackets.RequiredPacketIds.Contains(packet.PacketType))
            {
                return;
            }

            lock (_queueLock)
            {
                _packetsToForward.Enqueue(packet);
            }
        }

        public void Dispose()
        {
        }

        public IInfoManager InfoManager { get; set; }

        public bool Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            throw new NotImplementedException();
        }

        public IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay)
        {
            throw new NotImplementedException();
        }

        public void Reset()
        {
            throw new NotImplementedException();
        }

        public string PreProcessDefault { get; }

        public void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut)
        {
            throw new NotImplementedException();
        }

        public TimeSpan Delay { get; set; }

        public TimeSpan LeftMargin { get; set; }

        public bool UpdatePacketSize { get; set; }

        public IProcessor PreProcessor { get; set; }

        public byte[] GetData(int dataType, out int originalsize)
        {
            throw new NotImplementedException();
        }
    }
}
