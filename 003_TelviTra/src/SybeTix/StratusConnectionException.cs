using SelraLor.Packets;
using System;
using System.Collections.Generic;

namespace SybeTix
{
    /// <summary>
    /// A Stratus connection failed. Carries the packets it still held, so they can be handled
    /// after the next connection.
    /// </summary>
    public class StratusConnectionException : Exception
    {
        public List<IStratusPacket> RemainingPackets { get; }

        public StratusConnectionException(string message, List<IStratusPacket> remainingPackets = null) : base(message)
        {
            RemainingPackets = remainingPackets ?? new List<IStratusPacket>();
        }
    }
}
