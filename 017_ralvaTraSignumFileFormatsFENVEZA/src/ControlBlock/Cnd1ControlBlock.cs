/*
 * Parses a control block at byte 128: a header followed by a fixed table of 43 entries. Each entry
 * is a 4-byte address and a 16-character name, split into a 10-character reference name and 6
 * characters of linkage information. Entries with a non-zero address become BlockInfo records in
 * Cnd2BlockInfos for later readers to follow. Failures are logged, not thrown.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock
{
    public class Cnd1ControlBlock : ControlBlockBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Cnd1ControlBlock));
        #region Fields
        private const int _controlBlockSize = 896;
        private const int _blocksCount = 43;
        private int _offset = 128;
        #endregion

        #region Properties 
        public List<BlockInfo> Cnd2BlockInfos { get; set; } = new List<BlockInfo>();
        #endregion

        #region Constructors
        public Cnd1ControlBlock() { }

        public Cnd1ControlBlock(FileStream fileStream) : base(fileStream) { }
        #endregion

        #region Public methods
        public void ReadBlockData()
        {
            try
            {
                if (FileStream == null || FileStream.Length < _offset + _controlBlockSize) return;

                BlockId = FenvezaHelper.ReadBytes<string>(FileStream, _offset, _blockIdBytes, CharacterType.ASCII);
                DeviceType = FenvezaHelper.ReadBytes<string>(FileStream, 0, _deviceTypeBytes, CharacterType.ASCII);
                BlockNumber = FenvezaHelper.ReadBytes<byte>(FileStream, 0, 0, CharacterType.ASCII);

                // Cleared first, so a repeated call replaces the table instead of appending to it.
                Cnd2BlockInfos.Clear();
                for (int i = 0; i < _blocksCount; i++)
                {
                    uint address = FenvezaHelper.ReadBytes<uint>(FileStream, 0, 0, CharacterType.ASCII);
                    // _blockAddressBytes * 4 is 16, the same width as _blockNameBytes, and the
                    // name is read straight after its address.
                    string blockName = FenvezaHelper.ReadBytes<string>(FileStream, 0, _blockAddressBytes * 4, CharacterType.ASCII);
                    // An address of 0 marks an unused slot; its name is still read, so the next
                    // entry stays aligned.
                    if (address > 0)
                    {
                        // Name keeps characters 0 to 9 with trailing spaces trimmed, and linkage
                        // takes characters 10 to 15. If the returned string is shorter than 16
                        // characters, Substring throws, the catch logs it and the remaining
                        // entries are not read.
                        Cnd2BlockInfos.Add(new BlockInfo
                        {
                            Address = address,
                            Name = blockName.Substring(0, _blockNameNameBytes).TrimEnd(),
                            LinkageInformation = blockName.Substring(_blockNameNameBytes, _blockNameLinkageInfoBytes)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error with reading PatientDataBlock. " + ex.Message);
            }
        }
        #endregion
    }
}
