using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using log4net;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Base for steps that react to configuration. It receives each new info from exactly one
    /// source: either info packets in the stream or the InfoChanged event, never both.
    /// </summary>
    public abstract class AInfoPacketProcessor : AProcessor
    {
        public AInfoPacketProcessor() : this(false) { }
        /// <summary>
        /// Inform the iAcceptLib that it is acceptable to use Infopacket - processing.
        /// </summary>
        /// <param name="useInfoPackets">True if data contain info packets and the Process should rely on this instead of an existing InfoChangedEvent</param>
        public AInfoPacketProcessor(bool useInfoPackets)
        {
            UseInfoPacketsInsteadOfInfoChanged = useInfoPackets;

        }
        /// <summary>
        /// true if the inFo is sent in infopackets insted of InfoChanged. Default = false - thus InfoChanged will be used.
        /// </summary>
        public bool UseInfoPacketsInsteadOfInfoChanged { get; protected set; }
        protected abstract void _OnNewInfo(IInfoBase info);

        /// <summary>
        /// Every packet passes through unchanged, info packets included, so downstream steps see
        /// the same stream.
        /// </summary>
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            if (packetIn is InfoPacket && UseInfoPacketsInsteadOfInfoChanged)
            {
                _OnNewInfo((packetIn as InfoPacket).Info);
            }
            packetsOut = new IPacket[] { packetIn };
            return true;
        }

        public override void Reset()
        {
        }

        /// <summary>
        /// Sealed so subclasses cannot bypass the choice of source; they handle updates only
        /// through _OnNewInfo.
        /// </summary>
        protected sealed override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (!UseInfoPacketsInsteadOfInfoChanged)
            {
                _OnNewInfo(e.Info);

            }

        }
    }
}
