/*
 * Holds one block table entry: its file address, its trimmed name and its linkage text.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock
{
    public class BlockInfoBase
    {
        public long Address { get; set; }
        public string Name { get; set; }
        public string LinkageInformation { get; set; }
    }
}
