namespace ralvaTra.Signum.FileFormats.EDF
{
  using System;
  using System.Globalization;
  using System.Runtime.InteropServices;

  /// <summary>
  /// First 256 bytes of a .tvs sync file, before HeaderB: sixteen 16-byte ANSI fields, of which
  /// the video start date ("yyyy-MM-dd") and time ("HH:mm:ss.fff"), the number of sync records
  /// and the video length in ms are read.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
  internal struct HeaderA
  {
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string version;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string startDate;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string startTime;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string totalSyncEvents;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string vidSyncLengthms;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 176)]
    public string reserved;

    /// <summary>Video start; DateTime.MinValue when the fields can't be read.</summary>
    public DateTime StartTime
    {
      get
      {
        DateTime.TryParseExact((startDate + " " + startTime).Trim(), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start);
        return start;
      }
    }

    public int TotalSyncEvents => int.TryParse(totalSyncEvents?.Trim(), out var count) ? count : 0;

    public TimeSpan VideoDurationFromMS => TimeSpan.FromMilliseconds(double.TryParse(vidSyncLengthms?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var ms) ? ms : 0);
  }
}
