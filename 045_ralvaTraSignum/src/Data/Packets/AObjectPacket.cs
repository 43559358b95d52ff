/*
 * Turns one status object into packet data and back: AObjectPacket<T> writes its Payload as UTF-8
 * JSON, and APacket's SerializedData places those bytes after the fixed headers.
 * ObjectPacketHeader holds only the data size, which APacket sets while serializing.
 * PacketCompressor separately compresses or expands a byte array with the stream chosen by a
 * PacketCompression value, and passes data through unchanged for NoCompression.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Sequential layout with Pack = 1 makes the marshalled size exactly the one int field, 4
    /// bytes, so the JSON starts 4 bytes after the PacketHeader.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ObjectPacketHeader : IPacketHeader
    {
        private int _dataSize;

        /// <summary>
        /// Always zero, because the payload is one JSON blob whose length GetDataSize gives in
        /// bytes.
        /// </summary>
        public short GetPacketItemCount() { return 0; }
        public int GetDataSize() { return _dataSize; }
        public void SetDataSize(int size) { _dataSize = size; }
    }

    /// <summary>
    /// A packet whose data is one status object, written as JSON of all its public properties
    /// (the status classes carry no data-member marks).
    /// </summary>
    [Serializable]
    public abstract class AObjectPacket<T> : APacket<ObjectPacketHeader> where T : class
    {
        /// <summary>
        /// Static in a generic class, so each closed type AObjectPacket&lt;T&gt; has one resolver
        /// setting shared by all its instances.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { ContractResolver = new AllPropertiesResolver() };

        protected AObjectPacket(Guid packetType) : base(packetType) { }

        protected AObjectPacket(Guid packetType, T payload) : base(packetType)
        {
            Payload = payload;
        }

        protected T Payload { get; set; }

        protected override byte[] Data
        {
            // A null Payload gives zero bytes, and the setter turns zero bytes back into null, so
            // a missing payload survives the round trip.
            get { return Payload == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Payload, _settings)); }
            set { Payload = value.Length == 0 ? null : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(value), _settings); }
        }

        private class AllPropertiesResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Forcing OptOut overrides what Json.NET read from the type's attributes, so every
                // public property is written unless marked to be ignored, even on a [DataContract]
                // type.
                return base.CreateProperties(type, MemberSerialization.OptOut);
            }
        }
    }

    internal static class PacketCompressor
    {
        public static byte[] Compress(byte[] data, PacketCompression compression)
        {
            if (compression == PacketCompression.NoCompression)
                return data;
            using (System.IO.MemoryStream output = new System.IO.MemoryStream())
            {
                // The inner using disposes the compression stream before output.ToArray, which
                // flushes its last block; reading output any earlier would give truncated data.
                using (System.IO.Stream stream = _Open(output, compression, System.IO.Compression.CompressionMode.Compress))
                    stream.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data, PacketCompression compression)
        {
            if (compression == PacketCompression.NoCompression)
                return data;
            using (System.IO.MemoryStream output = new System.IO.MemoryStream())
            {
                using (System.IO.Stream stream = _Open(new System.IO.MemoryStream(data), compression, System.IO.Compression.CompressionMode.Decompress))
                    stream.CopyTo(output);
                return output.ToArray();
            }
        }

        private static System.IO.Stream _Open(System.IO.Stream stream, PacketCompression compression, System.IO.Compression.CompressionMode mode)
        {
            if (compression == PacketCompression.DeflateStream)
                return new System.IO.Compression.DeflateStream(stream, mode);
            if (compression == PacketCompression.Gzip)
                return new System.IO.Compression.GZipStream(stream, mode);
            if (compression == PacketCompression.Snappy)
                return new Snappier.SnappyStream(stream, mode);
            // SharpZipLib's BZip2 has separate output and input stream classes instead of a mode
            // argument, so the mode picks the class.
            if (compression == PacketCompression.BZip2)
                return mode == System.IO.Compression.CompressionMode.Compress
                    ? (System.IO.Stream)new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(stream)
                    : new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(stream);
            throw new NotSupportedException("Packet compression not supported: " + compression);
        }
    }
}
