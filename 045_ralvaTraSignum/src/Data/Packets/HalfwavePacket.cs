/*
 * Holds a packet's half-wave series, timestamp and duration together in one Content object, which
 * is handed to the AObjectPacket base as the payload. Every property, Add, Count, the indexer and
 * enumeration read or write that single object, so changes through any of them show up in the
 * others.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// The half-wave decomposition of one data packet: per channel a half-wave serie and an
    /// amplitude serie, over the time span of the source packet.
    /// </summary>
    [Serializable]
    public class HalfwavePacket : AObjectPacket<HalfwavePacket.Content>, IEnumerable<HalfwaveSerie>
    {
        public class Content
        {
            public DateTime Timestamp { get; set; }
            public TimeSpan Duration { get; set; }
            /// <summary>
            /// Starts as an empty list, so Add, Count and enumeration work on a newly built packet
            /// without further setup.
            /// </summary>
            public List<HalfwaveSerie> Series { get; set; } = new List<HalfwaveSerie>();
        }

        /// <summary>
        /// The payload is a new Content, so Timestamp is DateTime.MinValue and Duration is zero
        /// until they are set.
        /// </summary>
        public HalfwavePacket() : base(PacketTypes.HalfwavePacket, new Content()) { }

        public DateTime Timestamp { get { return Payload.Timestamp; } set { Payload.Timestamp = value; } }
        public TimeSpan Duration { get { return Payload.Duration; } set { Payload.Duration = value; } }

        public void Add(HalfwaveSerie serie)
        {
            Payload.Series.Add(serie);
        }

        public int Count
        {
            get { return Payload.Series.Count; }
        }

        /// <summary>
        /// Read-only. An index outside 0..Count-1 throws the List's ArgumentOutOfRangeException.
        /// </summary>
        public HalfwaveSerie this[int index]
        {
            get { return Payload.Series[index]; }
        }

        public IEnumerator<HalfwaveSerie> GetEnumerator()
        {
            return Payload.Series.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
