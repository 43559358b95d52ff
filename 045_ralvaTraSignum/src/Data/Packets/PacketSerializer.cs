/*
 * Turns packets into one byte buffer and back. Serialize appends each packet's SerializedData in
 * order and compresses the joined bytes as a whole. Deserialize decompresses the buffer and walks
 * it block by block. Each block starts with a 16-byte type Guid and a 64-bit size for the whole
 * block. The Guid selects the class to create from _packetClasses, that object gets exactly its
 * own bytes, and the size moves the read position to the next block. Blocks of an unknown type are
 * logged and stepped over by their size, so the blocks after them are still read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using log4net;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Writes packets one after another (each begins with its PacketHeader: type and total size),
    /// compresses the whole buffer, and reads it back by creating the class named by each type.
    /// </summary>
    public static class PacketSerializer
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PacketSerializer));
        /// <summary>
        /// Marshalled byte size of one PacketHeader. Deserialize reads only while this many bytes
        /// remain, so a shorter tail is ignored. It is also the offset at which an InfoPacket's own
        /// header begins.
        /// </summary>
        private static readonly int _packetHeaderSize = Marshal.SizeOf(typeof(PacketHeader));

        /// <summary>
        /// Maps each header type Guid to the class Deserialize creates.
        /// Activator.CreateInstance(Type) needs a public parameterless constructor on each of these
        /// classes.
        /// </summary>
        private static readonly Dictionary<Guid, Type> _packetClasses = new Dictionary<Guid, Type>
        {
            { PacketTypes.StoragePacket, typeof(StoragePacket) },
            { PacketTypes.StoragePacketSkipLive, typeof(StoragePacketSkipLive) },
            { PacketTypes.StoragePacketSkipFile, typeof(StoragePacketSkipFile) },
            { PacketTypes.ContinuousImpedancePacket, typeof(ContinuousImpedancePacket) },
            { PacketTypes.DataPacket, typeof(DataPacket) },
            { PacketTypes.FloatPacket, typeof(FloatDataPacket) },
            { PacketTypes.TrendPacket, typeof(TrendDataPacket) },
            { PacketTypes.DisplayPacket, typeof(DisplayPacket) },
            { PacketTypes.SpectrumPacket, typeof(SpectrumPacket) },
            { PacketTypes.SerializedPacket, typeof(InfoPacket) },
            { PacketTypes.NotifyPacket, typeof(NotifyInfoPacket) },
            { PacketTypes.IssuePacket, typeof(IssuePacket) },
            { PacketTypes.AmplifierStatusPacket, typeof(AmplifierStatusPacket) },
            { PacketTypes.ImpedancePacket, typeof(ImpedancePacket) },
            { PacketTypes.AmplifierConnectionPacket, typeof(AmplifierConnectionPacket) },
            { PacketTypes.RecordingStatus, typeof(RecordingStatusPacket) },
            { PacketTypes.DiskStatusPacket, typeof(DiskStatusPacket) },
            { PacketTypes.TimingInfoPacket, typeof(TimingInfoPacket) },
            { PacketTypes.VideoPacket, typeof(VideoPacket) },
            { PacketTypes.HalfwavePacket, typeof(HalfwavePacket) },
            { PacketTypes.VideoSyncPacket, typeof(VideoSyncPacket) },
        };

        public static byte[] Serialize(IPacket packet, PacketCompression compression = PacketCompression.NoCompression)
        {
            return Serialize(new[] { packet }, compression);
        }

        public static byte[] Serialize(IPacket[] packets, PacketCompression compression = PacketCompression.NoCompression)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (IPacket packet in packets)
                {
                    // Deserialize reads the type and size from the first bytes of each block, so
                    // these bytes must begin with the packet's header.
                    byte[] data = packet.SerializedData;
                    stream.Write(data, 0, data.Length);
                }
                // Compression applies to the whole joined buffer, not to each packet, so
                // Deserialize must be given the same PacketCompression.
                return PacketCompressor.Compress(stream.ToArray(), compression);
            }
        }

        public static IPacket[] Deserialize(byte[] serialized, PacketCompression compression = PacketCompression.NoCompression)
        {
            byte[] buffer = PacketCompressor.Decompress(serialized, compression);
            List<IPacket> packets = new List<IPacket>();
            int pos = 0;
            while (pos + _packetHeaderSize <= buffer.Length)
            {
                Guid type = new Guid(_Slice(buffer, pos, 16));
                // The 8 bytes after the Guid hold the size, which is cast to int. It counts the
                // whole block, header included. Example: blocks of 120 and 80 bytes have headers
                // at 0 and 120, and the loop stops at pos 200.
                int size = (int)BitConverter.ToInt64(buffer, pos + 16);
                Type packetClass;
                if (!_packetClasses.TryGetValue(type, out packetClass))
                {
                    _logger.Warn("Skipping packet of unknown type " + type);
                }
                else
                {
                    // An InfoPacket's header starts right after the PacketHeader with its
                    // InfoTypeId Guid. Reading those 16 bytes lets event infos be created as
                    // EventInfoPacket.
                    if (packetClass == typeof(InfoPacket) && new Guid(_Slice(buffer, pos + _packetHeaderSize, 16)) == InfoTypes.EventInfo)
                        packetClass = typeof(EventInfoPacket);
                    IPacket packet = (IPacket)Activator.CreateInstance(packetClass);
                    // The packet receives its whole block, header included, and parses the block
                    // itself.
                    packet.SerializedData = _Slice(buffer, pos, size);
                    packets.Add(packet);
                }
                // pos also advances for skipped unknown types, which keeps the packets after them
                // in step.
                pos += size;
            }
            return packets.ToArray();
        }

        /// <summary>
        /// Copies length bytes starting at start into a new array. Buffer.BlockCopy throws
        /// ArgumentException if that range runs past the end of buffer.
        /// </summary>
        private static byte[] _Slice(byte[] buffer, int start, int length)
        {
            byte[] slice = new byte[length];
            Buffer.BlockCopy(buffer, start, slice, 0, length);
            return slice;
        }
    }
}
