namespace SelraLor
{
    public partial class TELLERA64_Simulator
    {
        /// <summary>
        /// The host sends no commands on the data link; whatever arrives there is only logged.
        /// </summary>
        private void _ParsePacketFromDataClient(byte[] packet, int pkt_len)
        {
            _logger.Debug($"Data client sent {pkt_len} byte(s) - ignored.");
        }
    }
}
