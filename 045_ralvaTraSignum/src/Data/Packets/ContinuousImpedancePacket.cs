/*
 * Storage packet subtype tagged with the continuous-impedance type Guid; its Clone override keeps
 * that subtype on copies.
 */
namespace ralvaTra.Signum.Data.Packets
{
    public class ContinuousImpedancePacket : StoragePacket
    {
        public ContinuousImpedancePacket() : base(PacketTypes.ContinuousImpedancePacket) { }

        public override object Clone()
        {
            ContinuousImpedancePacket sp = new ContinuousImpedancePacket();

            return _Clone(sp);
        }
    }
}
