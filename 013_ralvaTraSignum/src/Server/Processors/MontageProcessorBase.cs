/*
 * Base processor that follows the current montage from info packets. Each montage info is passed
 * to _SetMontage, which stores it and calls the _OnMontageChanged hook that subclasses override.
 * Packet processing defers to the base class and always reports success.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Server.Processors
{
    public class MontageProcessorBase : AInfoPacketProcessor
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MontageProcessorBase));
        protected Montage _montage;
        protected AmplifierSetup _ampSetup;

        public MontageProcessorBase()
            : this(true)
        {
        }

        /// <summary>
        /// The flag is ignored; the base always receives true so montage info is always delivered.
        /// </summary>
        public MontageProcessorBase(bool useInfoPackets)
            : base(true) // Always use Montage
        {
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // The base result is discarded and true is always returned.
            base._Process(packetIn, out packetsOut);
            return true;
        }

        protected override log4net.ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
        }

        protected override void _OnNewInfo(IInfoBase info)
        {
            if (info.InfoType == InfoTypes.MontageInfo)
            {
                _SetMontage(info as Montage);
            }
        }

        /// <summary>
        /// Subclasses can override this to react before or after the montage is stored.
        /// </summary>
        protected virtual void _SetMontage(Montage montage)
        {
            _montage = montage;
            _OnMontageChanged();
        }

        protected virtual void _OnMontageChanged()
        {
        }
    }
}
