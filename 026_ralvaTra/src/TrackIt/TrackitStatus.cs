/*
 * Wraps a four-byte device status snapshot made of three status bytes and one Bluetooth status
 * byte, built either from explicit bytes or from a buffer at an offset. The raw bytes are exposed
 * as flag enums, and the boolean properties test single flags. Most of them require IsValid, which
 * needs the top bit of the first byte to be clear. Mode combines the acquiring, impedance and
 * calibration flags into one device mode, checked in that order.
 */
using System;
using InTheHand.Net.Bluetooth;

namespace TrackIt
{
	public struct TrackitStatus
	{
		#region Private Members
		private Byte _Status1;
		private Byte _Status2;
		private Byte _Status3;
    private Byte _btStatus;
		#endregion

		public Byte[] Data
		{
			get
			{
				return new Byte[] { _Status1, _Status2, _Status3, _btStatus };
			}
		}

    public TrackitStatus(byte status1, byte status2, byte status3, byte btStatus)
    {
      _Status1 = status1;
      _Status2 = status2;
      _Status3 = status3;
      _btStatus = btStatus;
    }

		/// <summary>
		/// The buffer needs at least offset+3 bytes, and the fourth byte is optional. If the fourth
		/// byte is absent or is 64 or more, the Bluetooth status becomes 64. For example, {1,2,3}
		/// and {1,2,3,70} both give 64, while {1,2,3,5} gives 5.
		/// </summary>
		public TrackitStatus(Byte[] buffer, Int32 offset=0)
		{
			_Status1 = buffer[offset];
			_Status2 = buffer[offset+1];
			_Status3 = buffer[offset+2];
			if ((buffer.Length > (offset+3)) && (buffer[offset+3] < 64))
				_btStatus = buffer[offset+3];
			else
				_btStatus = 64;
		}

    public BlueToothStatuses BlueToothStatus
    {
			get
			{
				return (BlueToothStatuses)_btStatus;
			}
			internal set
			{
				_btStatus = (byte)value;
			}
    }

		public Boolean HeadboxOn
		{
			get
			{
				return BlueToothStatus.HasFlag(BlueToothStatuses.Headbox);
			}
		}

		public bool IsValid
		{
			// A set top bit in the first status byte marks the snapshot invalid: 0x81 gives false
			// and 0x01 gives true.
			get { return (_Status1 & 0x80) == 0; }
		}

		/// <summary>
		/// Compares only the three status bytes and ignores the Bluetooth status, whereas the typed
		/// overload below also compares it.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is TrackitStatus)) // null or other type
			{
				return false;
			}

			TrackitStatus other = (TrackitStatus)obj;

			return this.Status1 == other.Status1 &&
						 this.Status2 == other.Status2 &&
						 this.Status3 == other.Status3;

		}

		public bool Equals(TrackitStatus objStatus)
		{
			return this.Status1 == objStatus.Status1 &&
						 this.Status2 == objStatus.Status2 &&
						 this.Status3 == objStatus.Status3 &&
						 this.BlueToothStatus == objStatus.BlueToothStatus;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode()
		{
			// Leaves out the Bluetooth byte, matching Equals(object), and always falls in 0..255.
			// For example, bytes 1, 2, 3 hash to 0.
			return _Status1 ^ _Status2 ^ _Status3;
		}

		#region Interface

		/// <summary>
		/// Both checks pass through IsValid, so an invalid snapshot can never start recording.
		/// </summary>
		public Boolean CanStartRecording
		{
			get
			{
				return !IsRecording && IsCFCardInserted;
			}
		}

		public Boolean IsCFCardInserted
		{
			get
			{
				return IsValid && Status2.HasFlag(Trackit2Statuses.PCCardInserted);
			}
		}

		public Boolean IsAcquiring
		{
			get
			{
				return IsValid && Status1.HasFlag(Trackit1Statuses.Acquiring);
			}
		}

		public Boolean IsRecording
		{
			get
			{
				return IsValid && Status1.HasFlag(Trackit1Statuses.Recording);
			}
		}

		public Boolean IsImpedance
		{
			get
			{
				return IsValid && Status3.HasFlag(Trackit3Statuses.ImpedanceCheckOn);
			}
		}

		/// <summary>
		/// Tests the same flag as IsButton23Pressed.
		/// </summary>
		public Boolean IsRefImpedance
		{
			get
			{
				return IsValid && Status2.HasFlag(Trackit2Statuses.Button2or3Pressed_RefImp);
			}
		}

    /// <summary>
    /// The flag is shared with a battery condition, and this reports it whatever mode the device is
    /// in.
    /// </summary>
    public Boolean ImpFwdPush
    {
      get
      {
        return IsValid && Status3.HasFlag(Trackit3Statuses.BatteryReversedOrIMPFwd);
      }
    }

    public Boolean ImpBackPush
    {
      get
      {
        return IsValid && Status3.HasFlag(Trackit3Statuses.BatteryVeryLowOrIMPBack);
      }
    }

		public Boolean IsCalibration
		{
			get
			{
				return IsValid && Status3.HasFlag(Trackit3Statuses.CalibrationOn);
			}
		}
		public Boolean IsFENVEZAMode
		{
			get
			{
				// Unlike Mode, calibration still counts as FENVEZA mode here; only impedance excludes
				// it.
				return IsAcquiring && !IsImpedance;
			}
		}

		public Boolean IsPatientButton
		{
			get
			{
				return IsValid && Status2.HasFlag(Trackit2Statuses.Button1Pressed);
			}
		}

		public Boolean IsButton23Pressed
		{
			get
			{
				return IsValid && Status2.HasFlag(Trackit2Statuses.Button2or3Pressed_RefImp);
			}
		}

		public Boolean IsExternalPatientButton
		{
			get
			{
				return IsValid && Status2.HasFlag(Trackit2Statuses.ExternalButtonPressed);
			}
		}

		public Boolean IsPatientEvent
		{
			get
			{
				return this.IsPatientButton || this.IsExternalPatientButton;
			}
		}

		/// <summary>
		/// Not gated by IsValid, so it reports the flag even for an invalid snapshot.
		/// </summary>
		public Boolean UsingExternalPower
		{
			get
			{
				return Status1.HasFlag(Trackit1Statuses.ExternalPower);
			}
		}
		#endregion
		#region Status Properties

		public Trackit1Statuses Status1
		{
			get	{ return (Trackit1Statuses)_Status1; }
		}

		public Trackit2Statuses Status2
		{
			get { return (Trackit2Statuses)_Status2; }
		}

		public Trackit3Statuses Status3
		{
			get { return (Trackit3Statuses)_Status3; }
		}

		#endregion
		public override string ToString()
		{
			return
			String.Format("Status1:\t{0}\nStatus2:\t{1}\nStatus3:\t{2}\nBTStatus:\t{3}",
				Status1, Status2, Status3, BlueToothStatus);
		}

    /// <summary>
    /// Not acquiring gives Stop, and impedance takes priority over calibration. Acquiring with both
    /// impedance and calibration set gives Impedance. Validity is enforced through IsAcquiring.
    /// </summary>
    public DeviceModes Mode
    {
      get
      {
        if (IsAcquiring)
        {
          if (IsImpedance)
            return DeviceModes.Impedance;
          else if (IsCalibration)
            return DeviceModes.Calibration;
          else
            return DeviceModes.FENVEZA;
        }
        else
          return DeviceModes.Stop;
      }
    }

    /// <summary>
    /// Clears bit 0x10 of the third status byte with mask 0xEF and always returns true. Because
    /// this is a struct, only the instance it is called on changes, and a call on a copy is lost.
    /// </summary>
    public bool OverrideImpedanceStatus()
    {
      _Status3 = (byte)(_Status3 & 0xEF);

      return true;
    }
	}
}
