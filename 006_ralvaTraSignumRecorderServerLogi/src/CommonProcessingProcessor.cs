/*
 * Drops storage packets marked to skip live handling, turns the other storage packets into
 * DataPackets, and forwards all other packets unchanged. The constructor builds a fixed chain of
 * combination, derivation and live-filter processors and attaches it as this object's own post
 * processor. After that, processors added or removed here are attached to or detached from the
 * chain's tail, so they sit behind the fixed chain.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Server.Packets;
using ralvaTra.Signum.Server.Processors;
using log4net;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    internal class CommonProcessingProcessor : AProcessor
    {
        private AProcessor _processorChainTail;
        private IProcessor _processorChainHead;
        private bool _addToHead;
        private static ILog _logger = LogManager.GetLogger(typeof(CommonProcessingProcessor));

        public CommonProcessingProcessor()
        {
            var chain = _CreateProcessorChain();
            //Keep of track of last processor in post processing chain
            _processorChainTail = chain.Tail;
            //Add processing chain
            _addToHead = true;
            AddPostProcessor(chain, false);
            _addToHead = false;
        }
        
        /// <summary>
        /// Links CombinationProcessor to DerivationProcessor to LiveFilterProcessor and returns the
        /// first one; the constructor reaches the end of the chain through its Tail.
        /// </summary>
        private AProcessor _CreateProcessorChain()
        {
            AProcessor head = new CombinationProcessor(true, true);
            AProcessor tail = new DerivationProcessor(true);
            head.AddPostProcessor(tail, false);
            var liveFilter = new LiveFilterProcessor(true, false);
            tail.AddPostProcessor(liveFilter, false);
            return head;
        }
        protected override void _OnAddPostProcessor(IProcessor processor)
        {
            if (_addToHead)
            {
                base._OnAddPostProcessor(processor);
                _processorChainHead = processor;
            }
            else
            {
                _processorChainTail.AddPostProcessor(processor, false);
            }
        }

        /// <summary>
        /// Removal looks only at the tail, which is where additions made after construction were
        /// placed.
        /// </summary>
        protected override void _OnRemovePostProcessor(IProcessor processor)
        {
            _processorChainTail.RemovePostProcessor(processor);
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {

            // Example: a StoragePacketSkipLive yields an empty array, so nothing is forwarded.
            // StoragePacket and StoragePacketSkipFile each become a new DataPacket, and any other
            // type is passed on as is.
            if (packetIn.PacketType == PacketTypes.StoragePacketSkipLive)
            {
                packetsOut = new IPacket[0];
            }
            else
            {
                packetsOut = new[] { packetIn };
                //Convert store packets to DataPackets and pass them through the processing pipeline
                if (packetIn.PacketType == PacketTypes.StoragePacket || packetIn.PacketType == PacketTypes.StoragePacketSkipFile)
                {
                    var dataPacket = new DataPacket();
                    DataPacketUnsafe.FromStoragePacket(dataPacket, packetIn as StoragePacket);
                    packetsOut[0] = dataPacket;
                }

            }
            // Reports success for every packet, including dropped ones.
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
    }
}
