/*
 * Carries decoded device replies as EventArgs payloads so each can be raised with a .NET event:
 * version info, an acknowledgement wrapping a status block, a single status byte, paired device
 * and PC clock times, and a raw preference byte array. The caller fills most of them through
 * setters; ACKResponse is the only one that parses a buffer itself.
 */
using System;

namespace TrackIt
{
   public class VersionResponse : EventArgs
   {
      public VersionResponse()
      { 
      }

      /// <summary>
      /// This overload always sets VersionType to 1; the parameterless one leaves it at 0.
      /// </summary>
      public VersionResponse(int pcutype)
      {
         this.VersionType = 1;
         this.PCUType = pcutype;
      }

      #region Properties

      public string Version { get; set; }

      public int VersionType { get; set; }

      public int PCUType;

      #endregion
   }

   public class ACKResponse : EventArgs
   {
      private TrackitStatus _trackitStatus;
      /// <summary>
      /// Defaults to false, so ToString reports "ACK = True" unless a caller sets it.
      /// </summary>
      public bool NACK;
      
      public ACKResponse(byte[] buffer)
      {
         // The status block is read from offset 0 of the buffer.
         _trackitStatus = new TrackitStatus(buffer,0);
      }

      #region Properties

      public TrackitStatus TrackitStatus { get { return _trackitStatus; } }

      #endregion

      public override String ToString()
      {
         return "ACK = " + (!NACK) + "  S1=0x" + ((Byte) TrackitStatus.Status1).ToString("X2") + "  S2=0x" + ((Byte) TrackitStatus.Status2).ToString("X2") + "  S3=0x" + ((Byte) TrackitStatus.Status3).ToString("X2");
      }
   }

   public class BTStatusResponse : EventArgs
   {
      public BTStatusResponse()
      {
      }

      #region Properties

      public bool HeadboxOn
      {
         // Tests bit 2 only; e.g. Status 0x05 gives true and 0x03 gives false.
         get { return (Status & 0x04) == 0x04 ? true : false; }
      }

      public byte Status { get; set; }

      #endregion

      public override string ToString()
      {
         return "BT=0x" + Status.ToString("X2") + "\n";
      }
   }

   public class DateTimeResponse : EventArgs
   {
      public DateTimeResponse()
      { 
      }

      #region Properties

      public DateTime TrackitTime { get; set; }
      public DateTime PCTime { get; set; }

      #endregion
   }

   public class Settings : EventArgs
   {
      public Settings(byte[] preferences)
      {
         this.Preferences = preferences;
      }

      #region Properties

      public byte[] Preferences { get; set; }

      #endregion

      public override String ToString()
      {
         string v = String.Empty;

         // Emits one line per byte, e.g. {0x1A, 0x00} gives "P0=0x1A" and "P1=0x00".
         for (int c = 0; c < Preferences.Length; c++)
            v += "P" + c + "=0x" + Preferences[c].ToString("X2") + "\n";
         

         return v;
      }
   }
}
