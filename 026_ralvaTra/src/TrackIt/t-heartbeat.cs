/*
 * Extends the clock reply with battery level, disk space, elapsed recording time and two status
 * objects, and adds a separate reply carrying only battery percentage; the caller sets all fields.
 */
using System;


namespace TrackIt
{
   public class FrontPanelHeartbeatResponse : DateTimeResponse
   {
      public FrontPanelHeartbeatResponse()
      {
      }

      #region Properties

      public int BatteryLevelPercentage { get; set; }
      public int DiskSizeMB { get; set; }
      public int DiskSizeRemainingMB { get; set; }
      public TimeSpan RecordElapsedTime { get; set; }

      public TrackitStatus Status { get; set; }
      public ralvaTra.Signum.Amplifiers.Tools.NoninStatus NoninStatus { get; set; }

      #endregion

      public override string ToString()
      {
         // Battery prints with no decimals and a percent sign, and the time span in short general
         // form; null status objects print as empty lines.
         return string.Format(
            "\nBattery:\t{0:N0}%\nDiskSizeTotal:\t{1}\nDiskSizeRemain:\t{2}\nRecordTime:\t{3:g}\n{4}\n{5}",
            this.BatteryLevelPercentage, this.DiskSizeMB, this.DiskSizeRemainingMB, this.RecordElapsedTime, this.Status, this.NoninStatus);
      }
   }

   public class BatteryStatusResponse : EventArgs
   {
      public BatteryStatusResponse()
      {
      }

      #region Properties

      public int PercentRemaining { get; set; }

      #endregion
   }
}
