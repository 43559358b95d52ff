/*
 * Reads a control block at BlockInfoHeader.Address and its 43-entry table of address and name
 * pairs. For each non-zero address it creates a CndDataBlock that shares this block's stream. Only
 * after the whole table is scanned is each data block read, in table order. Unlike
 * Cnd1ControlBlock there is no try/catch here, so read errors from the header and table reach the
 * caller.
 */
using ralvaTra.Signum.FileFormats.FENVEZA.DataBlock;
using System.Collections.Generic;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock
{
    public class Cnd2ControlBlock : ControlBlockBase
    {
        #region Fields
        private const int _controlBlockSize = 896;
        private const int _blocksCount = 43;
        private int _offset = 128;
        #endregion

        #region Properties
        public List<CndDataBlock> CndDataBlocks { get; } = new List<CndDataBlock>();

        public Cnd2ControlBlock(FileStream fileStream) : base(fileStream) { }
        #endregion

        /// <summary>
        /// Must be set before ReadBlockData, since its Address is where the header read begins; a
        /// null value throws.
        /// </summary>
        public BlockInfo BlockInfoHeader { get; set; }

        public void ReadBlockData()
        {
            if (FileStream == null || FileStream.Length < _offset + _controlBlockSize) return;

            BlockId = FenvezaHelper.ReadBytes<string>(FileStream, BlockInfoHeader.Address, _blockIdBytes, CharacterType.ASCII);
            DeviceType = FenvezaHelper.ReadBytes<string>(FileStream, 0, _deviceTypeBytes, CharacterType.ASCII);
            BlockNumber = FenvezaHelper.ReadBytes<byte>(FileStream, 0, 0, CharacterType.ASCII);

            // Cleared first, so a repeated call rebuilds the list rather than appending to it.
            CndDataBlocks.Clear();
            for (int i = 0; i < _blocksCount; i++)
            {
                uint address = FenvezaHelper.ReadBytes<uint>(FileStream, 0, 0, CharacterType.ASCII);
                string blockName = FenvezaHelper.ReadBytes<string>(FileStream, 0, _blockAddressBytes * 4, CharacterType.ASCII);
                // Zero addresses are skipped, but their address and name are still read, which
                // keeps later entries aligned.
                if (address > 0)
                {
                    CndDataBlocks.Add(new CndDataBlock(FileStream)
                    {
                        BlockInfoHeader = new BlockInfo
                        {
                            Address = address,
                            Name = blockName.Substring(0, _blockNameNameBytes).TrimEnd(),
                            LinkageInformation = blockName.Substring(_blockNameNameBytes, _blockNameLinkageInfoBytes)
                        }
                    });
                }
            }

            // Runs only once the full table is parsed, so the table scan is never interleaved with
            // data block reads on the shared stream.
            foreach (var cndDataBlock in CndDataBlocks)
            {
                cndDataBlock.ReadBlockData();
            }
        }
    }
}
