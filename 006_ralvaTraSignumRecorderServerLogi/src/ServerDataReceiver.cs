/*
 * Collects the packets that reach one receiver into a thread-safe queue that callers drain later.
 * Each incoming packet may first be expanded by the pre processor; DataPackets are then turned
 * into FloatDataPackets, and the results are enqueued. When the queue grows past its cap, it is
 * rebuilt without signal data, with the newest connection info packet in front. The receiver is an
 * end point, so attaching post processors throws.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using log4net;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class ServerDataReceiver : AProcessor
    {
        /// <summary>
        /// Threshold above which AddToQueue trims. The check runs after enqueueing, so trimming
        /// starts once the count reaches 1001.
        /// </summary>
        private const int _maxPackets = 1000;
        /// <summary>
        /// Queue that is used to collect results from processing
        /// </summary>
        private ConcurrentQueue<IPacket> _packetQueue;
        private readonly Guid _receiverID;

        public Guid ReceiverId
        {
            get { return _receiverID; }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ServerDataReceiver));
        /// <summary>
        /// Without an explicit id, a fresh random Guid identifies the receiver in its log lines.
        /// </summary>
        public ServerDataReceiver() : this(Guid.NewGuid())
        {
        }

        public ServerDataReceiver(Guid receiverID)
        {
            _logger.Info("Creating: " + receiverID);
            _packetQueue = new ConcurrentQueue<IPacket>();
            _receiverID = receiverID;
        }

        protected override void Dispose(bool disposing)
        {
            _logger.Info("Disposing: " + _receiverID);
            base.Dispose(disposing);
        }
        public void ClearQueue()
        {
            IPacket o;
            while (_packetQueue.TryDequeue(out o))
            {
                
            }
        }
        /// <summary>
        /// Throws for every post processor, so the receiver stays the last step.
        /// </summary>
        protected override void _OnAddPostProcessor(IProcessor processor)
        {
            throw new NotImplementedException("Server data receiver can't have post processors");
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            //If we dont have a preprocessor then just create an array of one packet
            packetsOut = new[]{packetIn};
            //The preprocessor is used to convert packets from the common format into
            //idividual packets for this particular receiver.
            if (PreProcessor!= null)
            {
                // When there is a pre processor, its output array replaces the one-packet default,
                // so one input can yield zero or more queued packets.
                PreProcessor.Process(packetIn, out packetsOut);
            }

            foreach (var packet in packetsOut)
            {
                IPacket packetToProcess = packet;
                if (packet.PacketType == PacketTypes.DataPacket)
                {
                    // Only DataPackets are converted; packets of other types are queued as
                    // received.
                    packetToProcess = FloatDataPacket.FromDataPacket(packet as DataPacket);
                }
                AddToQueue(packetToProcess);
            }
            return true;
        }

        public void AddToQueue(IPacket packetIn)
        {
            _packetQueue.Enqueue(packetIn);
            // Example: with 1001 packets, of which 990 are DataPackets, 3 are connection info and
            // 8 are other types, the new queue holds the last connection info followed by the 8
            // others in their original order, 9 packets in total.
            if (_packetQueue.Count > _maxPackets)
            {
                //If queue is to large then we need to trim out all signal data
                //since we dont need it on server site
                var rc = _packetQueue.LastOrDefault(x => x.PacketType == InfoTypes.RemoteControlServiceServerConnectionInfo);
                var packetList = _packetQueue.Where(x => x.PacketType != PacketTypes.StoragePacket &&
                                                         x.PacketType != PacketTypes.ImpedancePacket &&
                                                         x.PacketType != PacketTypes.DisplayPacket &&
                                                         x.PacketType != PacketTypes.DataPacket &&
                                                         x.PacketType != PacketTypes.FloatPacket &&
                                                         x.PacketType != InfoTypes
                                                             .RemoteControlServiceServerConnectionInfo)
                                                         .ToList();

                // The old queue is kept in a local so it can be emptied after the field points at
                // the rebuilt queue.
                var newQueue = _packetQueue;
                _packetQueue = new ConcurrentQueue<IPacket>();
                if (rc != null)
                {
                    _packetQueue.Enqueue(rc);
                }
                foreach (var packet in packetList)
                {
                    _packetQueue.Enqueue(packet);
                }
                while (newQueue.Count > 0)
                {
                    IPacket p;
                    newQueue.TryDequeue(out p);
                }
            }
        }

        /// <summary>
        /// Removes and returns the queued packets in arrival order, or an empty list when the queue
        /// is empty.
        /// </summary>
        public System.Collections.Generic.List<IPacket> GetPacketsInQueue()
        {
            var packetsList = new System.Collections.Generic.List<IPacket>();

            IPacket o;
            while (_packetQueue.TryDequeue(out o))
            {
                packetsList.Add(o);
            }

            return packetsList;
        }

        public int PacketsInQueue
        {
            get { return _packetQueue.Count; }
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
    }
}
