using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Joins incoming storage packets and hands them out again cut to frames of Duration. A gap
    /// in time or a new segment ends the current frame early, so no frame spans a gap. The packet
    /// given at construction only sets the frame length; its samples are not buffered.
    /// </summary>
    public class StoragePacketBuffer
    {
        private readonly Queue<StoragePacket> _ready = new Queue<StoragePacket>();
        private StoragePacket _pending;

        public StoragePacketBuffer(StoragePacket initialPacket)
        {
            Duration = initialPacket.Duration;
        }

        /// <summary>
        /// Length of the frames handed out.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Seconds of data held, ready or pending.
        /// </summary>
        public double Length
        {
            get
            {
                double seconds = _pending == null ? 0 : _pending.Duration.TotalSeconds;
                foreach (StoragePacket packet in _ready)
                    seconds += packet.Duration.TotalSeconds;
                return seconds;
            }
        }

        public void Enqueue(StoragePacket packet)
        {
            if (packet == null)
                return;
            if (_pending != null && (packet.NewSegment || packet.Timestamp != _pending.Timestamp + _pending.Duration))
                FlushLastPacket();
            if (_pending == null)
            {
                _pending = (StoragePacket)packet.Clone();
            }
            else
            {
                _pending.Append(packet);
                _pending.Duration += packet.Duration;
            }
            while (Duration > TimeSpan.Zero && _pending != null && _pending.Duration >= Duration)
            {
                StoragePacket tail;
                _ready.Enqueue(_pending.Split(Duration, out tail));
                _pending = tail != null && tail.Duration > TimeSpan.Zero ? tail : null;
            }
        }

        public bool Dequeue(out StoragePacket packet)
        {
            packet = _ready.Count > 0 ? _ready.Dequeue() : null;
            return packet != null;
        }

        /// <summary>
        /// Makes the partial last frame available to Dequeue.
        /// </summary>
        public void FlushLastPacket()
        {
            if (_pending != null && _pending.Duration > TimeSpan.Zero)
                _ready.Enqueue(_pending);
            _pending = null;
        }

        public void Clear()
        {
            _ready.Clear();
            _pending = null;
        }
    }
}
