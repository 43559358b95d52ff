/*
 * Holds the figures of one catch-up: how many blocks and samples are missing, where they start,
 * and how long the catch-up takes. ToString joins them into a single log line.
 */
using System;

namespace TelviTra
{
    public class CatchupInfo
    {
        public uint Sampling_rate;          // Samples per second
        public uint SamplesPerPacket;
        public uint Start_blk_no;
        public uint Cur_rec_len_in_blocks;  // Current recording length in blocks
        public uint Missing_blocks;         // Number of missing blocks
        public UInt64 Missing_samples;      // = Num.Samples for catchup
        public double Sec_catchup;
        public uint SecondsForCatchup;

        /// <summary>
        /// Sampling_rate, SamplesPerPacket and SecondsForCatchup are not printed, and Sec_catchup
        /// is shown with two decimals, so 3.456 appears as 3.46.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format("Samples for catchup={0} - num.blk={1}", Missing_samples, Missing_blocks) +
                string.Format(" start.blk={0} - rec.len.blk={1}", Start_blk_no, Cur_rec_len_in_blocks) +
                string.Format(" - seconds for catchup={0:F2}", Sec_catchup);
        }
    }
}
