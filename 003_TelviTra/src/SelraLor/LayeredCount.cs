// Stands in for the part of 003's partial classes StratusPacketHelper and Serialization that is
// missing there: _GetCount, which reads the item count out of each layered header. 003 can take
// it over unchanged.
using SelraLor.Packets;

namespace SelraLor
{
    internal static class LayeredCount
    {
        internal static int Of<THeader>(THeader header)
        {
            switch (header)
            {
                case AmplifierSetupHeader h: return h.input_count;
                case AmplifierSetupResponseHeader h: return h.input_count;
                case DataSegmentInfoHeader h: return h.segment_count;
                case DaisyChainHeader h: return h.module_count;
                case AvailableWifiNetworksHeader h: return h.network_count;
                case DataRequestHeader h: return h.interval_count;
                case ImpedanceLedStateHeader h: return h.channel_count;
                case NetworkStatusInfoHeader h: return h.network_count;
                case FileListInfoHeader h: return h.file_count;
                default: return 0;
            }
        }
    }

    public static partial class StratusPacketHelper
    {
        private static int _GetCount<THeader>(THeader header) { return LayeredCount.Of(header); }
    }

    public static partial class Serialization
    {
        private static int _GetCount<THeader>(THeader header) { return LayeredCount.Of(header); }
    }
}
