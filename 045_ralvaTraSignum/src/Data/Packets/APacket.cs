/*
 * Builds the byte form that packets share. The SerializedData getter first lets a subclass refresh
 * its header, then takes Data, stores its length in the typed header and the total length in
 * PacketHeader, and writes both structs and the data into one buffer. The setter reverses this,
 * reading both headers before handing the data to the Data setter. Clone runs through this round
 * trip, so a copy holds only the state that the headers and Data carry.
 */
using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Base of every packet. Serialized form: the 24-byte PacketHeader (type and total size), the
    /// marshalled packet header of type THeader, then the packet's Data bytes.
    /// </summary>
    [Serializable]
    public abstract class APacket<THeader> : IPacket where THeader : struct, IPacketHeader
    {
        /// <summary>
        /// Marshalled sizes, computed once per closed generic type; they fix where the typed header
        /// and the data start in the buffer.
        /// </summary>
        protected static readonly int PacketHeaderSize = Marshal.SizeOf(typeof(PacketHeader));
        protected static readonly int HeaderSize = Marshal.SizeOf(typeof(THeader));

        protected PacketHeader _packetHeader;
        protected THeader _header;

        /// <summary>
        /// Only the type is set here; PacketSize is filled in each time SerializedData is read.
        /// </summary>
        protected APacket(Guid packetType)
        {
            _packetHeader.PacketType = packetType;
        }

        public Guid PacketType
        {
            get { return _packetHeader.PacketType; }
        }

        public PacketHeader PacketHeader
        {
            get { return _packetHeader; }
        }

        public THeader Header
        {
            get { return _header; }
            set { _header = value; }
        }

        /// <summary>
        /// The default Data getter returns a zeroed array of this length; subclasses that override
        /// Data supply their own bytes instead.
        /// </summary>
        protected virtual int DataSize
        {
            get { return 0; }
        }

        /// <summary>
        /// The payload after the header; the setter runs after the header has been read.
        /// </summary>
        protected virtual byte[] Data
        {
            get { return new byte[DataSize]; }
            set { }
        }

        /// <summary>
        /// Called first in the getter, so any header fields derived from the packet's state are
        /// current before being marshalled.
        /// </summary>
        protected virtual void _UpdateHeader() { }

        public byte[] SerializedData
        {
            get
            {
                _UpdateHeader();
                byte[] data = Data ?? new byte[0];
                _header.SetDataSize(data.Length);
                // Example with ObjectPacketHeader and 10 bytes of JSON: 24 + 4 + 10 gives a
                // 38-byte packet.
                _packetHeader.PacketSize = PacketHeaderSize + HeaderSize + data.Length;
                byte[] buffer = new byte[_packetHeader.PacketSize];
                _Write(_packetHeader, buffer, 0);
                _Write(_header, buffer, PacketHeaderSize);
                Buffer.BlockCopy(data, 0, buffer, PacketHeaderSize + HeaderSize, data.Length);
                return buffer;
            }
            set
            {
                _packetHeader = _Read<PacketHeader>(value, 0);
                _header = _Read<THeader>(value, PacketHeaderSize);
                // The data length comes from PacketSize, not from value.Length, so bytes past the
                // packet in the array are ignored.
                byte[] data = new byte[_packetHeader.PacketSize - PacketHeaderSize - HeaderSize];
                Buffer.BlockCopy(value, PacketHeaderSize + HeaderSize, data, 0, data.Length);
                // Assigned last, so a subclass's Data setter can read both headers that were just
                // loaded.
                Data = data;
            }
        }

        private static void _Write<T>(T structure, byte[] buffer, int offset)
        {
            // Pinning stops the garbage collector from moving the array while its raw address is
            // in use; the handle is freed in finally even when marshalling throws.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                // false: there is no earlier structure at that address whose contents would need
                // releasing first.
                Marshal.StructureToPtr(structure, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), false);
            }
            finally
            {
                handle.Free();
            }
        }

        private static T _Read<T>(byte[] buffer, int offset)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Copies through the serialized form into a new instance of the runtime type.
        /// </summary>
        public virtual object Clone()
        {
            // The runtime type needs a public parameterless constructor; the packet type and all
            // data then come from the serialized bytes.
            IPacket clone = (IPacket)Activator.CreateInstance(GetType());
            clone.SerializedData = SerializedData;
            return clone;
        }

        public void Dispose()
        {
            // Standard dispose pattern: subclasses release resources in Dispose(bool), and
            // finalization is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
