using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock
{
    /// <summary>
    /// Common header for control blocks: the stream, block id, device type and block number, plus
    /// the shared field sizes.
    /// </summary>
    public class ControlBlockBase
    {
        protected const int _blockIdBytes = 1; // バイト fixed 1
        protected const int _deviceTypeBytes = 16; // バイト fixed 16
        protected const int _blockNumberBytes = 1; // バイト fixed 1
        protected const int _blockAddressBytes = 4; // バイト fixed 4
        protected const int _blockNameBytes = 16; // バイト fixed 16
        protected const int _reservedBytes = 18; // バイト fixed 18
        /// <summary>
        /// Reference file name 
        /// </summary>
        protected const int _blockNameNameBytes = 10; // バイト fixed 10
        /// <summary>
        /// Linkage information
        /// </summary>
        protected const int _blockNameLinkageInfoBytes = 6; // バイト fixed 6

        #region Constructors
        public ControlBlockBase() { }

        public ControlBlockBase(FileStream stream)
        {
            FileStream = stream;
        }
        #endregion

        public FileStream FileStream { get; set; }

        /// <summary>
        /// Block identifier
        /// </summary>
        public string BlockId { get; set; }

        /// <summary>
        /// Equipment that collect data
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// Block number
        /// </summary>
        public int BlockNumber { get; set; }

        /// <summary>
        /// Reserved
        /// </summary>
        public string Reserved { get; set; }
    }
}
