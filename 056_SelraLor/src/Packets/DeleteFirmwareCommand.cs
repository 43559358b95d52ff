/*
 * Builds the fixed 512-byte payload that names a software update file to delete: a 64-byte name
 * field followed by 448 reserved bytes, packed sequentially with no gaps for marshalling.
 * SetFileName fills the name field and GetFileName reads it back.
 */
using System;
using System.Text;

using System.Runtime.InteropServices;
using SelraLor.Tools;

namespace SelraLor.Packets
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct DeleteFirmwareCommand : IPayload
    {
        const int sizeof_file_name = 64;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = sizeof_file_name)]
        public byte[] file_name;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 448)]
        public byte[] reserved;

        /// <summary>
        /// Reports the packet type code that tags this payload.
        /// </summary>
        public ushort GetPacketType()
        {
            return (ushort)StratusPacketTypes.DeleteSoftwareUpdateFile;
        }

        public override string ToString()
        {
            return "file_name: " + GetFileName();
        }

        public string SetFileName(string fileName)
        {
            string errorMsg = null;

            // The helper sizes the name to exactly 64 bytes so the marshalled layout keeps its
            // length; its message goes back to the caller.
            file_name = StringHelper.GetBytesRightPad(fileName, sizeof_file_name, out errorMsg);

            return errorMsg;
        }



        public string GetFileName()
        {
            // Decodes all 64 bytes as UTF-8, then trims surrounding whitespace.
            return Encoding.UTF8.GetString(file_name, 0, sizeof_file_name).Trim();
        }

    }


}
