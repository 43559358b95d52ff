using System;
using System.Runtime.InteropServices;

namespace SelraLor.Packets
{
    public interface IStratusPacket
    {
        ushort GetPacketType();
        object GetHeader();
        void SetHeader(Header header);
        IPayload GetPayload();
        void SetPayload(IPayload payload);
    }

    /// <summary>
    /// Header plus payload. The type comes from the payload when there is one, else from the header
    /// (a parsed packet of a type the parser does not know carries only its header).
    /// </summary>
    public class StratusPacket : IStratusPacket
    {
        private Header _header;
        private IPayload _payload;

        public ushort GetPacketType()
        {
            return _payload != null ? _payload.GetPacketType() : _header.packet_type;
        }

        public object GetHeader()
        {
            return _header;
        }

        public void SetHeader(Header header)
        {
            _header = header;
        }

        public IPayload GetPayload()
        {
            return _payload;
        }

        public void SetPayload(IPayload payload)
        {
            _payload = payload;
        }

        /// <summary>
        /// File and update commands make the amplifier work on its storage before it answers.
        /// </summary>
        public int GetTypicalTimeout_mS()
        {
            switch ((StratusPacketTypes)GetPacketType())
            {
                case StratusPacketTypes.FileListRequest:
                case StratusPacketTypes.FileTransferRequest:
                case StratusPacketTypes.ApplySoftwareUpdate:
                case StratusPacketTypes.DeleteSoftwareUpdateFile:
                case StratusPacketTypes.FormatSDcard:
                    return 10000;
                default:
                    return 2000;
            }
        }
    }

    /// <summary>
    /// 7 bytes on the wire after the start marker and header checksum. The 24-bit packet length
    /// (header + payload, without padding) is split: low 16 bits at offset 2, high byte at offset 5,
    /// so the framing code reads bytes 8, 9 and 11 after the start marker and the padding at 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Header
    {
        public UInt16 packet_type;
        public UInt16 packet_length;
        public Byte sequence_id;
        public Byte packet_length_msb;
        public Byte payload_padding;

        public ushort GetPacketType()
        {
            return packet_type;
        }

        public void SetPacketLength(int length)
        {
            packet_length = (UInt16)(length & 0xFFFF);
            packet_length_msb = (Byte)((length >> 16) & 0xFF);
        }

        public int GetPaddedPacketLength()
        {
            return (packet_length_msb << 16) + packet_length + payload_padding;
        }
    }
}
