// A video sync point on its way to the exam file: the video engine's PC sync point, or the
// FENVEZA sync point made from it (one of the two per packet).
using System;


namespace ralvaTra.Signum.Data.Packets
{
    [Serializable]
    public class VideoSyncPacket : AObjectPacket<VideoSyncPacket.SyncPoints>
    {
        public class SyncPoints
        {
            public VideoPCSyncPoint PCSyncPoint { get; set; }
            public VideoFENVEZASyncPoint FENVEZASyncPoint { get; set; }
        }

        public VideoSyncPacket() : base(PacketTypes.VideoSyncPacket, new SyncPoints()) { }

        public VideoPCSyncPoint PCSyncPoint
        {
            get { return Payload?.PCSyncPoint; }
            set { (Payload ?? (Payload = new SyncPoints())).PCSyncPoint = value; }
        }

        public VideoFENVEZASyncPoint FENVEZASyncPoint
        {
            get { return Payload?.FENVEZASyncPoint; }
            set { (Payload ?? (Payload = new SyncPoints())).FENVEZASyncPoint = value; }
        }
    }
}
