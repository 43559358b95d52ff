namespace ralvaTra.Signum.FileFormats.EDF
{
  using System.Runtime.InteropServices;

  /// <summary>
  /// Three packed 32-bit integers make 12 bytes, and the field order is the record layout in the
  /// file.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
  internal struct TrackitVideoSync
  {
    /// <summary>
    /// Time in EDF in ms
    /// </summary>
    public int Edfms;

    /// <summary>
    /// Time in PC since recording start in ARSClient in ms
    /// </summary>
    public int PCTimems;

    /// <summary>
    /// Offset since recording start (start of this data set packet) in ms
    /// </summary>
    public int Videoms;
  }
}
