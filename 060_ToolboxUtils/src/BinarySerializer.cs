using System;
using System.Runtime.InteropServices;

namespace Toolbox.Utils
{
    /// <summary>
    /// Marshals a struct to and from its unmanaged byte form.
    /// </summary>
    public static class BinarySerializer
    {
        public static byte[] Serialize<T>(T value) where T : struct
        {
            byte[] data = new byte[Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        /// <summary>
        /// Reads T from the first bytes of data; fewer bytes than T needs throw.
        /// </summary>
        public static T Deserialize<T>(byte[] data) where T : struct
        {
            if (data.Length < Marshal.SizeOf(typeof(T)))
                throw new ArgumentException("Too few bytes for " + typeof(T).Name, nameof(data));
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
