/*
 * Wraps one device event for listeners: an error (as an exception, text or code), a connection
 * status with mode, recording and headbox flags, a button press, or connected-amplifier details.
 * Each constructor fills only the fields for its case and sets Type, so consumers should check
 * Type or IsStatus before reading case-specific fields. The Is* helpers compare the nullable
 * Status and Mode, which only the status constructor sets, so on every other kind of message they
 * return false.
 */
using System;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace TrackIt
{
   public class DeviceMessage : EventArgs
   {
      public DeviceMessage(DeviceMessageType type, Exception e)
      {
         // Message is read from the exception, so e must not be null.
         Exception = e;
         Message = e.Message;
         Type = type;
         this.Time = TimeTools.Now;
      }

      public DeviceMessage(DeviceMessageType type, String msg)
      {
         Message = msg;
         Type = type;
         this.Time = TimeTools.Now;
      }

      public DeviceMessage(DeviceMessageType type, Int32 error)
      {
         // Message stays null here; only the code is stored.
         Error = error;
         Type = type;
         this.Time = TimeTools.Now;
      }

      /// <summary>
      /// Always typed as Status; Message combines the two enum names, e.g. "Connected: FENVEZA".
      /// </summary>
      public DeviceMessage(DeviceConnectionStatus status, DeviceModes mode, bool recording, bool headboxOn)
      {
           Status = status;
           Mode = mode;
           this.Recording = recording;
           this.HeadboxOn = headboxOn;
           Type = DeviceMessageType.Status;
           this.Message = status.ToString() + ": " + mode.ToString();
           this.Time = TimeTools.Now;
       }

      public DeviceMessage(Boolean patientButtonPressed, bool fwd, bool back)
      {
         // The Message text is the same whatever combination of the three flags is passed.
         Type = DeviceMessageType.Button;
         this.PatientButtonPressed = patientButtonPressed;
         this.IMPThresholdFwButtonPressed = fwd;
         this.IMPThresholdBackButtonPressed = back;
         this.Message = "Patient button pressed";
         this.Time = TimeTools.Now;
      }

     public DeviceMessage(ConnectedAmplifierInfo connectedAmplifierInfo)
     {
         // Unlike the other constructors, this one does not set Time, so it stays
         // default(DateTime).
         this.Type = DeviceMessageType.ConnectedAmpInfo;
         this.SerialNo = connectedAmplifierInfo.SerialNo;
         this.Name = connectedAmplifierInfo.Name;
         this.Id = connectedAmplifierInfo.Id;
         this.LocId = connectedAmplifierInfo.LocId;
         // Message takes the info object's own ToString text.
         this.Message = connectedAmplifierInfo.ToString();
     }
     #region Properties

     public DeviceMessageType Type { get; set; }

      public Exception Exception { get; set; }

      public String Message { get; set; }

      /// <summary>
      /// Null unless the message was built from an error code.
      /// </summary>
      public Int32? Error { get; set; }

      public String Source { get; set; }

      public DateTime Time { get; set; }

      /// <summary>
      /// Null unless set by the status constructor; comparing a null value against an enum member
      /// yields false.
      /// </summary>
      public DeviceConnectionStatus? Status { get; set; }

      public DeviceModes? Mode { get; set; }
      public bool Recording { get; set; }
      public bool PatientButtonPressed { get; set; }
      public bool IMPThresholdFwButtonPressed { get; set; }
      public bool IMPThresholdBackButtonPressed { get; set; }

      public string SerialNo { get; set; }
      public string Name { get; set; }
      public int? Id { get; set; }
      public int? LocId { get; set; }

      public bool HeadboxOn { get; set; }
      #endregion
    
      public bool IsStatus()
      {
         return Type == DeviceMessageType.Status;
      }

      public bool IsConnected()
      {
         // AmplifierConnected does not count as connected here; the two states are tested
         // separately.
         return Status == DeviceConnectionStatus.Connected;
      }

      public bool IsAmplifierConnected()
      {
         return Status == DeviceConnectionStatus.AmplifierConnected;
      }
      
      public bool IsDisconneced()
      {
         return Status == DeviceConnectionStatus.Disconnected;
      }

      public bool IsConnecting()
      {
         return Status == DeviceConnectionStatus.Connecting;
      }

      public bool IsAmplifierConnecting()
      {
         return Status == DeviceConnectionStatus.AmplifierConnecting;
      }

      /// <summary>
      /// True only in FENVEZA mode; impedance and calibration count as not acquiring.
      /// </summary>
      public bool IsAquiring()
      {
         return (Mode == DeviceModes.FENVEZA);
      }

      public bool IsRecording()
      {
        // True only when set through the status constructor or the setter; false otherwise.
        return Recording;
      }
      public bool IsImpedance()
      {
         return Mode == DeviceModes.Impedance;
      }
      
      public bool IsCalibration()
      {
         return Mode == DeviceModes.Calibration;
      }

      public bool IsStop()
      {
         return Mode == DeviceModes.Stop;
      }

      public bool IsConnectedAmpInfo()
      {
         return Type == DeviceMessageType.ConnectedAmpInfo;
      }
   }
}
