using System;

namespace ralvaTra.Signum.Amplifiers
{
    /// <summary>
    /// One Stratus data block as received, with the PC time it arrived and where it may go (live view, file).
    /// </summary>
    public class StratusHeadboxData
    {
        [Flags]
        public enum DataPathThroughProcessEnum
        {
            Default = 0,
            SkipLiveView = 1,
            SkipFile = 2
        }

        public SelraLor.Packets.Data Data { get; set; } = new SelraLor.Packets.Data();

        public DateTime PCTime { get; set; }

        public DataPathThroughProcessEnum PathThroughProcess { get; set; }
    }
}
