/*
 * Passes every incoming packet through unchanged and reacts to two packet types along the way.
 * Impedance packets push their results into the impedance view model given at construction.
 * Amplifier status packets are remembered, so AmplifierStatusChanged fires only for the first
 * status or for one that differs from the last. The labels supplied at construction are reset on
 * the impedance view model once, when the first impedance packet arrives.
 */
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using log4net;
using System;

namespace ralvaTra.Signum.ViewModels.Logics
{
    public class RemoteControlClientProcessor : AProcessor
    {
        private ImpedanceViewModel _impedance;

        private IEnumerable<Label> _labels;
        public event EventHandler<AmplifierStatusEventArgs> AmplifierStatusChanged;

        private AmplifierStatusPacket _lastKnownAmplifierStatus;

        /// <summary>
        /// Set after the first impedance packet, so ResetLabels runs only once per processor
        /// instance; Reset leaves it unchanged.
        /// </summary>
        private bool _hasResetLabels;

        public RemoteControlClientProcessor(ImpedanceViewModel impedance, IEnumerable<Label> labels)
        : base()
        {
            _labels = labels;
            _impedance = impedance;
            _hasResetLabels = false;
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            if (packetIn.PacketType == PacketTypes.ImpedancePacket)
            {
                _impedance.ImpedanceResults = (packetIn as ImpedancePacket).ImpedanceResults;
                if (!_hasResetLabels)
                {
                    _impedance.ResetLabels(_labels);
                    _hasResetLabels = true;
                }
            }
            else if (packetIn.PacketType == PacketTypes.AmplifierStatusPacket)
            {
                bool raiseEvent = false;

                // With no earlier status there is nothing to compare against, so the first status
                // packet always raises the event.
                if (_lastKnownAmplifierStatus == null)
                    raiseEvent = true;
                var asp = packetIn as AmplifierStatusPacket;
                // The statuses are compared by value, so only a status with different content
                // counts as a change.
                if (!raiseEvent && !object.Equals(_lastKnownAmplifierStatus.AmplifierStatus, asp.AmplifierStatus))
                    raiseEvent = true;

                // Stored even when nothing changed, so the next comparison is against the latest
                // packet.
                _lastKnownAmplifierStatus = asp;
                // With no subscribers the status is still recorded but nothing is raised.
                if (AmplifierStatusChanged != null)
                    if (raiseEvent)
                        AmplifierStatusChanged(this, new AmplifierStatusEventArgs(asp));
            }
            // The output is the single input packet itself, so whatever follows this processor
            // sees the same packet.
            packetsOut = new IPacket[] { packetIn };

            return true;
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(RemoteControlClientProcessor));
    }
}
