/*
 * Copies structs to and from byte arrays through a temporary unmanaged buffer sized by
 * Marshal.SizeOf, so the byte layout follows the struct's marshalling rules.
 */
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.FileFormats.EDF
{
    internal class BinarySerializer
    {
        /// <summary>
        /// data must hold at least the struct size, and any extra bytes are ignored.
        /// </summary>
        public static T Deserialize<T>(byte[] data) where T : struct
        {
            var dataSize = Marshal.SizeOf(typeof(T));
            var dataPtr = Marshal.AllocHGlobal(dataSize);
            Marshal.Copy(data, 0, dataPtr, dataSize);
            var result = (T)Marshal.PtrToStructure(dataPtr, typeof(T));
            Marshal.FreeHGlobal(dataPtr);
            return result;
        }

        /// <summary>
        /// Reads from offset and advances it by the struct size, so consecutive calls walk a byte
        /// array one struct at a time.
        /// </summary>
        public static T Deserialize<T>(byte[] data, ref int offset) where T : struct
        {
            var dataSize = Marshal.SizeOf(typeof(T));
            var dataPtr = Marshal.AllocHGlobal(dataSize);
            Marshal.Copy(data, offset, dataPtr, dataSize);
            var result = (T)Marshal.PtrToStructure(dataPtr, typeof(T));
            Marshal.FreeHGlobal(dataPtr);
            offset += dataSize;
            return result;
        }

        public static byte[] Serialize<T>(T msg) where T : struct
        {
            var dataSize = Marshal.SizeOf(typeof(T));
            var data = new byte[dataSize];
            var dataPtr = Marshal.AllocHGlobal(dataSize);
            Marshal.StructureToPtr(msg, dataPtr, true);
            Marshal.Copy(dataPtr, data, 0, dataSize);
            Marshal.FreeHGlobal(dataPtr);
            return data;
        }

    }
}
