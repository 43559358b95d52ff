using ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    /// <summary>
    /// Condition data block listed by a second-level ".CND" control block: block id and data name.
    /// </summary>
    public class CndDataBlock
    {
        private const int _dataNameBytes = 16;
        private readonly FileStream _fileStream;

        public CndDataBlock(FileStream fileStream)
        {
            _fileStream = fileStream;
        }

        public BlockInfo BlockInfoHeader { get; set; }
        public int BlockId { get; set; }
        public string DataName { get; set; }

        public void ReadBlockData()
        {
            BlockId = FenvezaHelper.ReadBytes<byte>(_fileStream, BlockInfoHeader.Address, 0, CharacterType.ASCII);
            DataName = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _dataNameBytes, CharacterType.ASCII);
        }
    }
}
