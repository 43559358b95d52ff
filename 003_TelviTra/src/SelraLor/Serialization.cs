/*
 * Converts Stratus packets to and from byte arrays whose first two bytes hold the packet type as a
 * marshalled ushort. PacketToArray chooses the layout by type. Fixed structs are marshalled as one
 * block, while handshake and data segment info packets are a header struct followed by an array of
 * item structs. Parse reverses this: it reads a layered packet's item count from its header
 * through _GetCount and slices the items at fixed offsets. Marshalling goes through unmanaged
 * memory, and Deserialize passes the work to StratusPacketHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SelraLor.Packets;

namespace SelraLor
{
    public static partial class Serialization
    {
        #region Generics for packets
        /// <summary>
        /// For a packet type not listed in the switch, only the two type bytes are returned.
        /// </summary>
        internal static byte[] PacketToArray<T>(IPayload packet)
        {
            List<byte> bytes = new List<byte>();

            var packettype = packet.GetPacketType();

            // add packet type at the beginning
            byte[] pt = Serialize<ushort>(packettype);

            bytes.AddRange(pt);

            byte[] payload = null;

            switch (packettype)
            {
                case (ushort)StratusPacketTypes.Handshake:
                    {
                        var p = (AmplifierSetup)packet;
                        // A null input list gives a header-only payload, because SerializeLayered
                        // treats a null array as empty.
                        payload = SerializeLayered<AmplifierSetupHeader, InputDescription>(p.header, p.inputs?.ToArray());
                        bytes.AddRange(payload);
                        break;
                    }

                case (ushort)StratusPacketTypes.DataSegmentInfo:
                    {
                        var p = (DataSegmentInfo)packet;
                        payload = SerializeLayered<DataSegmentInfoHeader, DataSegment>(p.header, p.segments?.ToArray());
                        bytes.AddRange(payload);
                        break;
                    }

                case (ushort)StratusPacketTypes.AmplifierStatus:
                    {
                        payload = Serialize<AmplifierStatus>(packet);
                        bytes.AddRange(payload);
                        break;
                    }

                case (ushort)StratusPacketTypes.ExamInfo:
                    {
                        payload = Serialize<ExamInfo>(packet);
                        bytes.AddRange(payload);
                        break;
                    }

                case (ushort)StratusPacketTypes.RecordingCommand:
                    {
                        payload = Serialize<RecordingCommand>(packet);
                        bytes.AddRange(payload);
                        break;
                    }

                default: break;
            }

            var arr = bytes.ToArray();

            return arr;

        }

        /// <summary>
        /// Output is the header bytes followed by each item's bytes back to back, with no count or
        /// separator, so the reader must take the count from the header.
        /// </summary>
        private static byte[] SerializeLayered<THeader, TItem>(THeader header, TItem[] items)
            where THeader : struct
            where TItem : struct
        {
            var bytes = new List<byte>();

            bytes.AddRange(Serialize<THeader>(header));

            foreach (var item in items ?? new TItem[0])
                bytes.AddRange(Serialize<TItem>(item));

            return bytes.ToArray();
        }

        public static byte[] Serialize<T>(object structure)
            where T : struct
        {
            // The size comes from T, not from the object's runtime type, so the passed object is
            // expected to be a boxed T.
            int bytesize = Marshal.SizeOf<T>();
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(bytesize);
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(structure, unmanagedPointer, false);
            byte[] managedArray = new byte[bytesize];
            Marshal.Copy(unmanagedPointer, managedArray, 0, bytesize);
            Marshal.FreeHGlobal(unmanagedPointer);
            return managedArray;
        }

        /// <summary>
        /// Serializes a struct by its own runtime type.
        /// </summary>
        public static byte[] Serialize(object structure)
        {
            // Same steps as Serialize<T>, but the size and layout come from the runtime type of
            // the passed object.
            int bytesize = Marshal.SizeOf(structure.GetType());
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(bytesize);
            Marshal.StructureToPtr(structure, unmanagedPointer, false);
            byte[] managedArray = new byte[bytesize];
            Marshal.Copy(unmanagedPointer, managedArray, 0, bytesize);
            Marshal.FreeHGlobal(unmanagedPointer);
            return managedArray;
        }

        #endregion
        #region Parsing
        internal static IPayload Parse(byte[] array)
        {
            // Bytes 0 and 1 are the type and the rest is the payload, so a 10-byte array gives an
            // 8-byte payload.
            var type = array.Take(2).ToArray();
            var payload = array.Skip(2).Take(array.Length - 2).ToArray();

            var packettype = Deserialize<ushort>(type);

            IPayload result;

            switch (packettype)
            {
                case (ushort)StratusPacketTypes.Handshake:
                    {
                        List<InputDescription> inputs = new List<InputDescription>();
                        var header = _ParseLayeredPacket<AmplifierSetupHeader, AmplifierSetup, InputDescription>(payload, inputs);

                        result = new AmplifierSetup() { header = header, inputs = inputs };
                        break;
                    }

                case (ushort)StratusPacketTypes.DataSegmentInfo:
                    {
                        List<DataSegment> segments = new List<DataSegment>();
                        var header = _ParseLayeredPacket<DataSegmentInfoHeader, DataSegmentInfo, DataSegment>(payload, segments);

                        result = new DataSegmentInfo() { header = header, segments = segments };
                        break;
                    }

                // Fixed-layout packets come from one struct deserialization and are returned
                // directly.
                case (ushort)StratusPacketTypes.AmplifierStatus: return Deserialize<AmplifierStatus>(payload);
                case (ushort)StratusPacketTypes.ExamInfo: return Deserialize<ExamInfo>(payload);
                case (ushort)StratusPacketTypes.RecordingCommand: return Deserialize<RecordingCommand>(payload);

                default: return null; // Ignore other packets from the Stratus, as they are not currently required          
            }

            return result;
        }

        private static THeader _ParseLayeredPacket<THeader, TMain, TSub>(byte[] payload, List<TSub> subs)
            where THeader : struct
            where TSub : struct
        {
            var headerSize = Marshal.SizeOf<THeader>();
            var subSize = Marshal.SizeOf<TSub>();

            var header = Deserialize<THeader>(payload.Take(headerSize).ToArray());

            // The header alone decides how many item slices are taken.
            int count = _GetCount<THeader>(header);

            for (int i = 0; i < count; i++)
            {
                // Item i starts at headerSize + i × subSize, so with a 12-byte header and 4-byte
                // items, item 2 starts at byte 20.
                var sub = Deserialize<TSub>(payload.Skip(headerSize + (i * subSize)).Take(subSize).ToArray());
                subs.Add(sub);
            }

            return header;
        }

        public static T Deserialize<T>(byte[] buffer)
            where T : struct
        {
            // All deserialization is delegated to StratusPacketHelper.Deserialize.
            return StratusPacketHelper.Deserialize<T>(buffer);
        }
        #endregion

    }
}
