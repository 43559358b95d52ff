/*
 * Holds one snapshot of an amplifier's reported state: connection, mode, power, storage, timing,
 * catch-up, modules and alarms. UpdateFrom copies another snapshot into this one field by field.
 * Equals compares most of those fields, and ToLogString prints an aligned table that can mark with
 * "*" the rows that differ from a previous snapshot. The timing info is read and written as copies
 * under a lock on the instance.
 */
using System;
using System.Runtime.Serialization;
using MaQC;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
	[DataContract]
	public class AmplifierStatus : RecordingStatus
	{
		/// <summary>
		/// 1024 × 1024 bytes, used to convert the MB count into bytes.
		/// </summary>
		private const UInt64 MEGA_BYTE = 1048576;

		public AmplifierConnectionStatuses ConnectionStatus { get; set; }
		public AmplifierModes Mode { get; set; }
		public Int32 BatteryLevel { get; set; }
		public Boolean HasInternalStorage { get; set; }
		/// <summary>
		/// Total online storage in MB
		/// </summary>
		public Int32 InternalStorageTotalMB { get; set; }
		/// <summary>
		/// Online storage left in MB
		/// </summary>
		public Int32 InternalStorageRemainingMB { get; set; }
		/// <summary>
		/// Online storage left in bytes
		/// </summary>
		public UInt64 InternalStorageRemaining { get { return (UInt64)InternalStorageRemainingMB * MEGA_BYTE; } }
		/// <summary>
		/// General time placeholder.  It is recommended that it contains
		/// the currently active FENVEZA time.
		/// </summary>
		public FENVEZAAndPcTime TimingInfo { get; set; }
		/// <summary>
		/// Data to remember the estimate of the video/FENVEZA storage
		/// time left.
		/// </summary>
		public TimeSpan EstimatedStorageTimeLeft { get; set; }
		public Boolean IsSendingDataToPC { get; set; }
		/// <summary>
		/// The mode in which the amplifier is in preview mode (if preview mode).
		/// </summary>
		public AmplifierModes PreviewMode { get; set; }
		public Boolean IsCalibrationMode { get; set; }
		/// <summary>
		/// True if the amplifier has data stored that is not
		/// sent to any clients.
		/// </summary>
		public Boolean CatchupInProgress { get; set; }
		/// <summary>
		/// Collects the info from the amplifier about how many seconds
		/// the system is missing while the amplifier is sending catchup
		/// data.
		/// </summary>
		public Int32 SecMissingInCatchup { get; set; }
		/// <summary>
		/// True if the amplifier has its data simulated from
		/// the amplifier side.
		/// </summary>
		public Boolean IsDataGenerated { get; set; }
		/// <summary>
		/// CRC value of all amplifiers that are daisy chained.
		/// Value are equal for all affected amplifiers.
		/// </summary>
		public UInt64 DaisyChainCRC { get; set; }
		public Boolean UsingExternalPower { get; set; }
		/// <summary>
		/// ToLogString casts this value to the StatusError type, so the log shows its name, not a
		/// number.
		/// </summary>
		public UInt16 StatusError { get; set; }
		public ImpedanceType ImpedanceType { get; set; }
        public Boolean IsChargingBattery { get; set; }
		public Boolean IsBatteryOverload { get; set; }
		public Boolean IsOnDockingStation { get; set; }
		public Boolean IsDCadapterConnected { get; set; }
		public Boolean IsCoolingFanOn { get; set; }
		public AlarmStatus AlarmStatus { get; set; }
		public ModulesState ModulesConnectedState { get; set; }
		public ModulesConfigError ModulesConfigError { get; set; }
		public bool IsSTANDBYmode { get; set; }
		public AmplifierConnectionType AmplifierConnectionType { get; set; }
		/// <summary>
		/// UpdateFrom copies this field, IsSTANDBYmode and AmplifierConnectionType, but Equals,
		/// ToString and ToLogString do not use any of the three.
		/// </summary>
		public Int16 WiFi_signal_dbm { get; set; }

		/// <summary>
		/// Returns a fresh copy, so callers cannot change the stored timing object; a missing value
		/// stays null.
		/// </summary>
		public FENVEZAAndPcTime GetTimingInfo()
		{
			lock (this)
			{
				return TimingInfo == null ? null : new FENVEZAAndPcTime(TimingInfo);
			}
		}

		/// <summary>
		/// Stores a copy of the argument, so later changes to the caller's object do not reach this
		/// status. Only this method and GetTimingInfo take the lock; the TimingInfo property and
		/// UpdateFrom do not.
		/// </summary>
		public void SetTimingInfo(FENVEZAAndPcTime timingInfo)
		{
			lock (this)
			{
				TimingInfo = new FENVEZAAndPcTime(timingInfo);
			}
		}

		/// <summary>
		/// source must not be null. Every property is overwritten from it, except TimingInfo, which
		/// gets the handling below.
		/// </summary>
		public void UpdateFrom(AmplifierStatus source)
		{
			ConnectionStatus = source.ConnectionStatus;
			Mode = source.Mode;
			BatteryLevel = source.BatteryLevel;
			HasInternalStorage = source.HasInternalStorage;
			InternalStorageTotalMB = source.InternalStorageTotalMB;
			InternalStorageRemainingMB = source.InternalStorageRemainingMB;
			// If this status has no timing info, it gets a copy of the source's. If the source has
			// none, this one is cleared. If both have one, the existing object is updated in
			// place, so code holding that object through the TimingInfo property sees the new
			// values.
			if (TimingInfo == null && source.TimingInfo != null)
			{
				TimingInfo = new FENVEZAAndPcTime(source.TimingInfo);
			}
			else if (TimingInfo != null && source.TimingInfo == null)
			{
				TimingInfo = null;
			}
			else if (TimingInfo != null && source.TimingInfo != null)
			{
				TimingInfo.UpdateFrom(source.TimingInfo);
			}
			EstimatedStorageTimeLeft = source.EstimatedStorageTimeLeft;
			IsSendingDataToPC = source.IsSendingDataToPC;
			PreviewMode = source.PreviewMode;
			IsCalibrationMode = source.IsCalibrationMode;
			CatchupInProgress = source.CatchupInProgress;
			SecMissingInCatchup = source.SecMissingInCatchup;
			IsDataGenerated = source.IsDataGenerated;
			DaisyChainCRC = source.DaisyChainCRC;
			UsingExternalPower = source.UsingExternalPower;
			StatusError = source.StatusError;
			ImpedanceType = source.ImpedanceType;
			IsChargingBattery = source.IsChargingBattery;
			IsBatteryOverload = source.IsBatteryOverload;
			IsOnDockingStation = source.IsOnDockingStation;
			IsDCadapterConnected = source.IsDCadapterConnected;
			IsCoolingFanOn = source.IsCoolingFanOn;
			AlarmStatus = source.AlarmStatus;
			ModulesConnectedState = source.ModulesConnectedState;
			ModulesConfigError = source.ModulesConfigError;
			IsSTANDBYmode = source.IsSTANDBYmode;
			AmplifierConnectionType = source.AmplifierConnectionType;
			WiFi_signal_dbm = source.WiFi_signal_dbm;
		}

		/// <summary>
		/// Two snapshots are equal only if they have the same runtime type and every listed field
		/// matches. TimingInfo is compared through Tools.IsEqualHelper and the TimeSpan through
		/// Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Check if null
			// reference type variable.
			AmplifierStatus objAsAmpStatus = obj as AmplifierStatus;
			if (objAsAmpStatus == null)
			{
				return false;
			}
			// Check if same reference
			if (this == objAsAmpStatus)
			{
				return true;
			}
			// Check if the objects are of same type
			if (GetType() != objAsAmpStatus.GetType())
			{
				return false;
			}
			// Compare the members
			if ((ConnectionStatus != objAsAmpStatus.ConnectionStatus) || 
				(Mode != objAsAmpStatus.Mode) || 
				(BatteryLevel != objAsAmpStatus.BatteryLevel) || 
				(HasInternalStorage != objAsAmpStatus.HasInternalStorage) || 
				(InternalStorageTotalMB != objAsAmpStatus.InternalStorageTotalMB) || 
				(InternalStorageRemainingMB != objAsAmpStatus.InternalStorageRemainingMB) || 
				!Tools.IsEqualHelper(TimingInfo, objAsAmpStatus.TimingInfo) || 
				!EstimatedStorageTimeLeft.Equals(objAsAmpStatus.EstimatedStorageTimeLeft) || 
				(IsSendingDataToPC != objAsAmpStatus.IsSendingDataToPC) || 
				(PreviewMode != objAsAmpStatus.PreviewMode) || 
				(IsCalibrationMode != objAsAmpStatus.IsCalibrationMode) || 
				(CatchupInProgress != objAsAmpStatus.CatchupInProgress) || 
				(SecMissingInCatchup != objAsAmpStatus.SecMissingInCatchup) || 
				(IsDataGenerated != objAsAmpStatus.IsDataGenerated) || 
				(DaisyChainCRC != objAsAmpStatus.DaisyChainCRC) || 
				(UsingExternalPower != objAsAmpStatus.UsingExternalPower) || 
				(StatusError != objAsAmpStatus.StatusError) || 
				(ImpedanceType != objAsAmpStatus.ImpedanceType) || 
				(IsChargingBattery != objAsAmpStatus.IsChargingBattery) || 
				(IsBatteryOverload != objAsAmpStatus.IsBatteryOverload) || 
				(IsOnDockingStation != objAsAmpStatus.IsOnDockingStation) ||
				(IsDCadapterConnected != objAsAmpStatus.IsDCadapterConnected) ||
				(IsCoolingFanOn != objAsAmpStatus.IsCoolingFanOn) ||
				(AlarmStatus != objAsAmpStatus.AlarmStatus) ||
				(ModulesConnectedState != objAsAmpStatus.ModulesConnectedState) ||
				(ModulesConfigError != objAsAmpStatus.ModulesConfigError))
				return false;
			// we consider it equal
			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Gives a short tab-aligned summary of a subset of the fields, one per line, with "\n"
		/// line endings, unlike the "\r\n" used by ToLogString.
		/// </summary>
		public override string ToString()
		{
			return string.Format("ConnectionStatus:\t{0}\nMode\t\t{1}\nBatteryLevel:\t{2}\nHasInternalStorage:\t{3}\nTotalMB\t\t{4}\nRemainingMB\t{5}\nTimeLeft:\t{6}\nDaisyChainCRC:\t{7}\nExternalPower:\t{8}\nStatusError:\t{9}\nImpedanceType:\t{10}",
				ConnectionStatus, 
				Mode, 
				BatteryLevel, 
				HasInternalStorage, 
				InternalStorageTotalMB,
				InternalStorageRemainingMB, 
				EstimatedStorageTimeLeft,
				DaisyChainCRC,
				UsingExternalPower,
				StatusError,
				ImpedanceType);
		}
		/// <summary>
		/// A regular ToString for collecting output to the log file.
		/// </summary>
		public string ToLogString(AmplifierStatus old = null)
		{
			// Any exception thrown while formatting is caught, and the message text is returned
			// instead of being thrown to the logger.
			try
			{
				// Each row starts with a one-character marker. It defaults to a space so the
				// columns line up the same whether or not an older snapshot is given.
				string CONNECTION_STATUS = " ";
				string MODE = " ";
				string STATUS_ERROR = " ";
				string ALARM_STATUS = " ";
				string MODULES = " ";
				string DAISY = " ";
				string BATTERY = " ";
				string EXT_POWER = " ";
				string DOCK = " ";
				string INTERN_STORE = " ";
				string INTERN_STORE_SIZE = " ";
				string IMPED = " ";
				string MODE_ = " ";
				string CATCHUP = " ";

				// With a previous snapshot, a row's marker becomes "*" if any field on that row
				// differs. For example, BatteryLevel 80 → 75 with charging unchanged gives a
				// battery row starting "* BatteryLevel:".
				if (old != null)
				{
					CONNECTION_STATUS = ConnectionStatus != old.ConnectionStatus ? "*" : " ";
					MODE = Mode != old.Mode ? "*" : " ";
					STATUS_ERROR = StatusError != old.StatusError ? "*" : " ";
					ALARM_STATUS = AlarmStatus != old.AlarmStatus ? "*" : " ";
					MODULES = ModulesConnectedState != old.ModulesConnectedState || ModulesConfigError != old.ModulesConfigError ? "*" : " ";
					DAISY = DaisyChainCRC != old.DaisyChainCRC ? "*" : " ";
					BATTERY = (BatteryLevel != old.BatteryLevel || IsChargingBattery != old.IsChargingBattery 
                        || IsBatteryOverload != old.IsBatteryOverload ) ? "*" : " ";
					EXT_POWER = UsingExternalPower != old.UsingExternalPower ? "*" : " ";
					DOCK = (IsOnDockingStation != old.IsOnDockingStation || IsDCadapterConnected != old.IsDCadapterConnected 
                        || IsCoolingFanOn != old.IsCoolingFanOn) ? "*" : " ";
					INTERN_STORE = (HasInternalStorage != old.HasInternalStorage || EstimatedStorageTimeLeft != old.EstimatedStorageTimeLeft) ? "*" : " ";
					INTERN_STORE_SIZE = (InternalStorageTotalMB != old.InternalStorageTotalMB || InternalStorageRemainingMB != old.InternalStorageRemainingMB) ? "*" : " ";
					IMPED = (ImpedanceType != old.ImpedanceType || IsCalibrationMode != old.IsCalibrationMode) ? "*" : " ";
					MODE_ = (PreviewMode != old.PreviewMode || IsDataGenerated != old.IsDataGenerated || IsSendingDataToPC != old.IsSendingDataToPC) ? "*" : " ";
					CATCHUP = (CatchupInProgress != old.CatchupInProgress || SecMissingInCatchup != old.SecMissingInCatchup) ? "*" : " ";
				}

				// Each row is the marker followed by a label padded on the right to 24 characters,
				// then values padded to fixed widths of 11, 22, 12 or 19 characters. The row ends
				// with "\r\n".
				return 
					CONNECTION_STATUS + string.Format("{0,-24}{1}\r\n", " ConnectionStatus:", ConnectionStatus) +
					MODE + string.Format("{0,-24}{1}\r\n", " Mode:", Mode) +
					STATUS_ERROR + string.Format("{0,-24}{1}\r\n", " StatusError:", (StatusError)StatusError) +
					ALARM_STATUS + string.Format("{0,-24}{1}\r\n", " AlarmStatus:", AlarmStatus) +
					MODULES + string.Format("{0,-24}{1,-33}{2}{3}\r\n", " ModulesConnectedState:", ModulesConnectedState, "ModulesConfigError: ", ModulesConfigError) +
					DAISY + string.Format("{0,-24}{1}\r\n", " DaisyChainCRC:", DaisyChainCRC) +
					BATTERY + string.Format("{0,-24}{1,-11}{2,-22}{3,-12}{4,-19}{5}\r\n", " BatteryLevel:", BatteryLevel, "IsChargingBattery:", IsChargingBattery, "IsBatteryOverload:", IsBatteryOverload) +
					EXT_POWER + string.Format("{0,-24}{1}\r\n", " ExternalPower:", UsingExternalPower) +
					DOCK + string.Format("{0,-24}{1,-11}{2,-22}{3,-12}{4,-19}{5}\r\n", " IsOnDockingStation:", IsOnDockingStation, "IsDCadapterConnected:", IsDCadapterConnected, "IsCoolingFanOn:", IsCoolingFanOn) +
					INTERN_STORE + string.Format("{0,-24}{1,-11}{2,-22}{3}\r\n", " HasInternalStorage:", HasInternalStorage, "TimeLeft:", EstimatedStorageTimeLeft) +
					INTERN_STORE_SIZE + string.Format("{0,-24}{1,-11}{2,-22}{3}\r\n", " TotalMB:", InternalStorageTotalMB, "RemainingMB:", InternalStorageRemainingMB) +
					IMPED + string.Format("{0,-24}{1,-11}{2,-22}{3}\r\n", " ImpedanceType:", ImpedanceType, "IsCalibrationMode:", IsCalibrationMode) +
					MODE_ + string.Format("{0,-24}{1,-11}{2,-22}{3,-12}{4,-19}{5}\r\n", " PreviewMode:", PreviewMode, "IsDataGenerated:", IsDataGenerated, "IsSendingDataToPC:", IsSendingDataToPC) +
					CATCHUP + string.Format("{0,-24}{1,-11}{2,-22}{3}\r\n", " CatchupInProgress:", CatchupInProgress, "SecMissingInCatchup:", SecMissingInCatchup);
			}
			catch (Exception ex)
			{
				// The log receives this fallback text with the exception message in place of the
				// table.
				return "Exception in ToLogString.\r\n" + ex.Message;
			}
		}
	}
}
