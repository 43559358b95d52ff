/*
 * Block table entry: the base address, name and linkage, plus an index and a nested sub-event-log
 * entry.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock
{
    public class BlockInfo : BlockInfoBase
    {
        public int Index { get; set; }
        /// <summary>
        /// Starts as an empty entry, so its Address is 0 until a caller sets it, and LogDataBlock
        /// skips its sub-event pass in that case.
        /// </summary>
        public BlockInfoBase SubEventLogBlock { get; set; } = new BlockInfoBase();
    }
}
