/*
 * Packet types for amplifier, impedance, connection and recording status, disk status, timing and
 * video transfer. The object-carrying packets wrap a payload in AObjectPacket and only expose it
 * under a typed name. The other packets keep their fixed values in a packed sequential header
 * struct held in APacket's _header. The disk and timing headers report zero item count and data
 * size, so those packets are their header alone. VideoPacket keeps its chunk number and file id in
 * the header and serializes file name, checksum and chunk bytes through its Data property.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Data.Packets
{
    [Serializable]
    public class AmplifierStatusPacket : AObjectPacket<AmplifierStatus>
    {
        public AmplifierStatusPacket() : base(PacketTypes.AmplifierStatusPacket) { }

        /// <summary>
        /// The status becomes the payload that the AmplifierStatus property hands back unchanged.
        /// </summary>
        public AmplifierStatusPacket(AmplifierStatus status) : base(PacketTypes.AmplifierStatusPacket, status) { }

        public AmplifierStatus AmplifierStatus
        {
            get { return Payload; }
        }
    }

    [Serializable]
    public class ImpedancePacket : AObjectPacket<ImpedanceResults>
    {
        public ImpedancePacket() : base(PacketTypes.ImpedancePacket) { }

        public ImpedancePacket(ImpedanceResults results) : base(PacketTypes.ImpedancePacket, results) { }

        public ImpedanceResults ImpedanceResults
        {
            get { return Payload; }
        }
    }

    [Serializable]
    public class AmplifierConnectionPacket : AObjectPacket<AmplifierConnection>
    {
        public AmplifierConnectionPacket() : base(PacketTypes.AmplifierConnectionPacket) { }

        public AmplifierConnectionPacket(AmplifierConnection connection) : base(PacketTypes.AmplifierConnectionPacket, connection) { }

        public AmplifierConnection Connection
        {
            get { return Payload; }
        }
    }

    [Serializable]
    public class RecordingStatusPacket : AObjectPacket<RecordingStatus>
    {
        public RecordingStatusPacket() : base(PacketTypes.RecordingStatus) { }

        /// <summary>
        /// isReady defaults to true, so a caller that gives only the recording flag and elapsed
        /// time reports a ready recorder.
        /// </summary>
        public RecordingStatusPacket(bool isRecording, TimeSpan elapsed, bool isReady = true)
            : base(PacketTypes.RecordingStatus, new RecordingStatus { IsRecording = isRecording, RecordingElapsedTime = elapsed, IsReady = isReady }) { }

        public RecordingStatus RecordingStatus
        {
            get { return Payload; }
        }
    }

    /// <summary>
    /// Pack = 1 with sequential layout keeps the fields in declared order with no padding, so field
    /// order is part of the packet's byte layout and reordering or adding fields changes it.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiskStatusPacketHeader : IPacketHeader
    {
        public ulong FreeDiskSpace;
        public bool Warning;
        public bool Critical;
        public ulong EstimatedSecondsLeft;

        /// <summary>
        /// Item count and data size are always zero and SetDataSize ignores its input, so no data
        /// follows this header.
        /// </summary>
        public short GetPacketItemCount() { return 0; }
        public int GetDataSize() { return 0; }
        public void SetDataSize(int size) { }
    }

    /// <summary>
    /// Free space of the recording disk; the disk-status processor marks Warning and Critical.
    /// </summary>
    [Serializable]
    public class DiskStatusPacket : APacket<DiskStatusPacketHeader>
    {
        public DiskStatusPacket() : base(PacketTypes.DiskStatusPacket) { }

        public DiskStatusPacket(ulong freeDiskSpace, bool warning, bool critical, ulong estimatedSecondsLeft) : base(PacketTypes.DiskStatusPacket)
        {
            // The constructor writes the header directly; afterwards FreeDiskSpace and
            // EstimatedSecondsLeft are read-only, while Warning and Critical stay settable.
            _header.FreeDiskSpace = freeDiskSpace;
            _header.Warning = warning;
            _header.Critical = critical;
            _header.EstimatedSecondsLeft = estimatedSecondsLeft;
        }

        public ulong FreeDiskSpace { get { return _header.FreeDiskSpace; } }
        public bool Warning { get { return _header.Warning; } set { _header.Warning = value; } }
        public bool Critical { get { return _header.Critical; } set { _header.Critical = value; } }
        public ulong EstimatedSecondsLeft { get { return _header.EstimatedSecondsLeft; } }
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimingInfoPacketHeader : IPacketHeader
    {
        /// <summary>
        /// Both times are stored as DateTime ticks in a long so the header stays blittable.
        /// </summary>
        public long FENVEZATime;
        public long PCTime;

        public short GetPacketItemCount() { return 0; }
        public int GetDataSize() { return 0; }
        public void SetDataSize(int size) { }
    }

    /// <summary>
    /// Pairs an amplifier (FENVEZA) time with the PC time it was seen at.
    /// </summary>
    [Serializable]
    public class TimingInfoPacket : APacket<TimingInfoPacketHeader>, IEEGAndPCTime
    {
        public TimingInfoPacket() : base(PacketTypes.TimingInfoPacket) { }

        public TimingInfoPacket(DateTime fenvezaTime, DateTime pcTime) : base(PacketTypes.TimingInfoPacket)
        {
            // Only Ticks are kept, so DateTime.Kind is dropped; the properties below rebuild the
            // values with new DateTime(ticks), which gives Kind Unspecified.
            _header.FENVEZATime = fenvezaTime.Ticks;
            _header.PCTime = pcTime.Ticks;
        }

        public DateTime FENVEZATime { get { return new DateTime(_header.FENVEZATime); } }
        public DateTime PCTime { get { return new DateTime(_header.PCTime); } }
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VideoPacketHeader : IPacketHeader
    {
        public int ChunkNo;
        public Guid FileId;
        /// <summary>
        /// Unlike the disk and timing headers, this one keeps the data size set through SetDataSize
        /// and reports it from GetDataSize.
        /// </summary>
        private int _dataSize;

        public short GetPacketItemCount() { return 0; }
        public int GetDataSize() { return _dataSize; }
        public void SetDataSize(int size) { _dataSize = size; }
    }

    /// <summary>
    /// One chunk of a video file on its way to the server. ChunkNo -1 is the closing packet whose
    /// CheckSum holds FileLengthString followed by the file length.
    /// </summary>
    [Serializable]
    public class VideoPacket : APacket<VideoPacketHeader>
    {
        public const string FileLengthString = "FileLength:";

        public VideoPacket() : base(PacketTypes.VideoPacket) { }

        public int ChunkNo { get { return _header.ChunkNo; } set { _header.ChunkNo = value; } }
        public Guid FileId { get { return _header.FileId; } set { _header.FileId = value; } }
        public string FileName { get; set; }
        public string CheckSum { get; set; }
        public byte[] Chunk { get; set; }

        /// <summary>
        /// Data layout is file name, checksum, a 32-bit chunk length, then the chunk bytes;
        /// BinaryWriter prefixes each string with its length. Null values are written as empty, so
        /// after a round trip FileName and CheckSum are empty strings and Chunk an empty array, not
        /// null. Example: empty strings and a 3-byte chunk give 1 + 1 + 4 + 3 = 9 bytes.
        /// </summary>
        protected override byte[] Data
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(FileName ?? string.Empty);
                    writer.Write(CheckSum ?? string.Empty);
                    // The length goes before the bytes so the setter knows how many to read.
                    writer.Write(Chunk == null ? 0 : Chunk.Length);
                    writer.Write(Chunk ?? new byte[0]);
                    writer.Flush();
                    return stream.ToArray();
                }
            }
            set
            {
                // The setter reads in exactly the getter's write order. A null value throws from
                // the MemoryStream constructor, and ReadBytes returns fewer bytes instead of
                // throwing if the data ends early.
                using (BinaryReader reader = new BinaryReader(new MemoryStream(value)))
                {
                    FileName = reader.ReadString();
                    CheckSum = reader.ReadString();
                    Chunk = reader.ReadBytes(reader.ReadInt32());
                }
            }
        }
    }
}
