using System.Collections.Generic;
using log4net;

namespace TrackIt
{
    /// <summary>
    /// Packets waiting to go to the device. AddPendingPacket only queues; the connection thread writes them in
    /// order with SendPending.
    /// </summary>
    public class OutgoingData
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OutgoingData));
        private readonly IDeviceCommunication _device;
        private readonly Queue<byte[]> _pending = new Queue<byte[]>();

        public OutgoingData(IDeviceCommunication device)
        {
            _device = device;
        }

        public void AddPendingPacket(byte[] packet)
        {
            lock (_pending)
            {
                _pending.Enqueue(packet);
            }
        }

        public void Clear()
        {
            lock (_pending)
            {
                _pending.Clear();
            }
        }

        /// <summary>
        /// Writes every queued packet. A packet the device does not take whole is dropped and false is returned;
        /// the rest stay queued.
        /// </summary>
        public bool SendPending()
        {
            lock (_pending)
            {
                while (_pending.Count > 0)
                {
                    byte[] packet = _pending.Dequeue();
                    if (_device.Write(packet) != packet.Length)
                    {
                        _logger.Warn("Failed to write packet of " + packet.Length + " bytes");
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
