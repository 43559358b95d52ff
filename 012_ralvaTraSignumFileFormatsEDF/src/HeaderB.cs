/*
 * Lays out sixteen fixed-width ANSI text fields back to back so a binary header block can be
 * marshalled to or from this struct. Sequential layout with Pack = 1 leaves no padding, so the
 * struct covers exactly 16 × 16 = 256 bytes and each field starts at a multiple of 16 bytes.
 */
namespace ralvaTra.Signum.FileFormats.EDF
{
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
  internal struct HeaderB
  {
    /// <summary>
    /// ByValTStr with SizeConst 16 reserves 16 inline bytes per field, and the text plus its
    /// terminating null must fit in them. When reading from native memory, the string ends at the
    /// first null.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc1;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc2;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc3;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc4;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc5;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc6;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc7;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc8;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc9;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc10;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc11;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc12;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc13;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc14;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc15;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncDesc16;
  }
}
