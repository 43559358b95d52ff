/*
 * One-method callback through which an IPacket is handed on to a receiver.
 */
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data;

public interface IPhoticPacketCallBack
{
    void SendPacket(IPacket packet);
}
