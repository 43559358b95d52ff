/*
 * Builds the fixed 512-byte payload that names a firmware file to apply: a 64-byte name field
 * followed by 448 reserved bytes, packed sequentially with no gaps. SetFileName fills the name
 * field and GetFileName reads it back.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using SelraLor.Tools;

namespace SelraLor
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct UpdateFirmwareCommand : IPayload
    {
        const int sizeof_file_name = 64;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_file_name)]
        public byte[] file_name;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 448)]
        public byte[] reserved;

        /// <summary>
        /// Reports the packet type code for a firmware update.
        /// </summary>
        public ushort GetPacketType()
        {
            return (ushort)Packets.StratusPacketTypes.UpdateFirmware;
        }

        public override string ToString()
        {
            return "file_name: " + GetFileName();
        }

        public string SetFileName(string fileName)
        {
            string errorMsg = null;

            // The name is sized to exactly 64 bytes so the marshalled struct keeps its length; any
            // helper message is returned.
            file_name = StringHelper.GetBytesRightPad(fileName, sizeof_file_name, out errorMsg);

            return errorMsg;
        }



        public string GetFileName()
        {
            // Reads the whole 64-byte field as UTF-8 and trims surrounding whitespace.
            return Encoding.UTF8.GetString(file_name, 0, sizeof_file_name).Trim();
        }

    }


}
