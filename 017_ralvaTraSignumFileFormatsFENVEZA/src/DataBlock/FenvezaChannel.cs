/*
 * Describes one recording channel. Data receives its offset-corrected 16-bit samples from
 * FenvezaDataBlock.ReadChannelData, replaced on each read.
 */
using System.Collections.Generic;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    public class FenvezaChannel
    {
        public long ElectrodeCode { get; set; }

        public string Name { get; set; }

        public string Sensitivity { get; set; }

        public int Unit { get; set; }

        public int PhysicalMaximum { get; set; }

        public List<short> Data { get; set; } = new List<short>();
    }
}
