/*
 * Storage packet subtype tagged with the skip-file type Guid; its Clone override keeps that
 * subtype on copies.
 */
namespace ralvaTra.Signum.Data.Packets
{
    public class StoragePacketSkipFile : StoragePacket
    {
        public StoragePacketSkipFile() : base(PacketTypes.StoragePacketSkipFile) { }

        public override object Clone()
        {
            StoragePacketSkipFile sp = new StoragePacketSkipFile();

            return _Clone(sp);
        }
    }
}
