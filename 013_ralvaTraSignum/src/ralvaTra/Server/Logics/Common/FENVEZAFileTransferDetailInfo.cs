/*
 * Plain data types that are serialized to XML to record a file transfer: one entry per compressed
 * packet (its time span, size and hash), and, per exam, its id, path, running byte total and
 * packet list.
 */
using System.Collections.Generic;
using System;


namespace ralvaTra.Server.Logics.Common
{
    public class FENVEZAFileTransferPacketInfo
    {
        public DateTime Timestamp { get; set; }
        public Int64 DurationTicks { get; set; }
        public int PacketLengthBytes { get; set; }
        public string PacketHash { get; set; }
    }

    public class FENVEZAFileTransferDetailInfo
    {
        public FENVEZAFileTransferDetailInfo()
        {
            // The list is created here so that packets can be added without a null check, and so
            // that an empty transfer still serializes an empty list.
            HashedPackets = new List<FENVEZAFileTransferPacketInfo>();
        }
        public Guid ExamGuid { get; set; }
        public string ExamPath { get; set; }
        public Int64 TotalBytes { get; set; }
        public List<FENVEZAFileTransferPacketInfo> HashedPackets { get; set; }
    }
}
