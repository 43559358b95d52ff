using System.Collections.Generic;
using SelraLor.Packets;

namespace SelraLor
{
    /// <summary>
    /// A link to one amplifier. SendPacket with timeout 0 queues the reply for Flush; a positive
    /// timeout waits for the reply and returns it.
    /// </summary>
    public interface IStratusConnection
    {
        bool Connect();
        void Dispose();
        List<IStratusPacket> Flush();
        IStratusPacket SendPacket(IStratusPacket packet, int timeout = 0);
    }
}
