/*
 * Storage packet subtype tagged with the skip-live type Guid; its Clone override keeps that
 * subtype on copies.
 */
namespace ralvaTra.Signum.Data.Packets
{
    public class StoragePacketSkipLive : StoragePacket
    {
        public StoragePacketSkipLive() : base(PacketTypes.StoragePacketSkipLive) { }

        public override object Clone()
        {
            StoragePacketSkipLive sp = new StoragePacketSkipLive();

            return _Clone(sp);
        }
    }
}
