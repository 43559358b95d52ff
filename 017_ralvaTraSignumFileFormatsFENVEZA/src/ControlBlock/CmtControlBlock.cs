/*
 * Reads the header of a control block that starts 128 bytes into the file, then leaves the stream
 * just past the block's 896-byte extent. Only the block identifier, device type and block number
 * are taken. Errors are logged through log4net rather than thrown.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock
{
    public class CmtControlBlock : ControlBlockBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PatientControlBlock));
        #region Fields
        private const int _controlBlockSize = 896;
        private int _offset = 128;
        #endregion

        #region Properties
        public List<BlockInfo> PatientInfoBlocks = new List<BlockInfo>();
        #endregion

        #region Constructors
        public CmtControlBlock() { }

        public CmtControlBlock(FileStream fileStream) : base(fileStream) { }
        #endregion

        #region Public methods
        public void ReadBlockData()
        {
            try
            {
                // A missing stream, or a file shorter than 128 + 896 = 1024 bytes, leaves every
                // property unset.
                if (FileStream == null || FileStream.Length < _offset + _controlBlockSize) return;

                BlockId = FenvezaHelper.ReadBytes<string>(FileStream, _offset, _blockIdBytes, CharacterType.ASCII);
                DeviceType = FenvezaHelper.ReadBytes<string>(FileStream, 0, _deviceTypeBytes, CharacterType.ASCII);
                BlockNumber = FenvezaHelper.ReadBytes<byte>(FileStream, 0, 0, CharacterType.ASCII);

                // Skips the rest of the block, so the next reader starts at byte 1024 however far
                // the header reads advanced.
                FileStream.Position = _offset + _controlBlockSize;
            }
            catch (Exception ex)
            {
                _logger.Error("Error with reading CmtControlBlock. " + ex.Message);
            }
        }
        #endregion
    }
}
