/*
 * Turns status packets from the recorder into the bindable state, colors and tooltips of a
 * team-monitor status bar. Push is the entry point. It sorts each packet by type and writes
 * through private setters, and each setter raises change notifications for every derived brush,
 * tooltip and flag that reads it. A one-second periodic task started in the constructor compares
 * the time of the last packet with a configured timeout and raises NoConnection on each tick. The
 * _OnSendPropertyChanged override fans that out to the connection-dependent names. Recording state
 * is held as two RecordingModes bit sets, current and desired, whose comparison drives the
 * not-recording overlay; Dispose cancels the periodic task.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using System.Windows.Media;
using ralvaTra.Localization;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Parameters;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.RecorderServer.Logics;
using log4net;
using PeriodicTask = Toolbox.Utils.PeriodicTask;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
	public class StatusIndicatorViewModel : TeamMonitorViewModelBase, IProcessor
	{
		[Flags]
		private enum DisplayNotRecordingOverlayRequiredPackets
		{
			AmplifierStatus = 1 << 0,
			RecordingCommandInfo = 1 << 1,
			RecordingStatus = 1 << 2
		}

		/// <summary>
		/// How long without any pushed packet before NoConnection turns true; read in seconds from
		/// StatusIndicatorTimeout, and 30 when that setting is missing or not an integer.
		/// </summary>
		private readonly TimeSpan _noConnectionTimeout;

		/// <summary>
		/// Thresholds below which the PVC and storage brushes turn orange; the defaults are 80
		/// (percent) and 500 (MB) when their settings do not parse.
		/// </summary>
		private readonly int _pvcPercentageLimit;
		private readonly int _storageLimit;

		/// <summary>
		/// Starts at MinValue while the timeout flag starts true, so the view shows no connection
		/// until the first packet arrives.
		/// </summary>
		private DateTime _lastPacketsTime = System.DateTime.MinValue;
		private bool _noConnectionDueToPacketsTimeout = true;

		/// <summary>
		/// Token for the periodic timeout check; cancelled in Dispose.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();

		private bool? _isLaptopPluggedIn;
		private int? _pvcPercentage;
		private double _batteryLevel = 0;
		private bool _usingExternalPower;
		private bool _onlineTransferEnabled = true;
		private ImportBehavior _onlineTransferBehavior;
		private bool? _amplifierConnected;
		private int _amplifierInternalStorageRemainingMB;
		private bool _hasStartedRecording;
		private RecordingStatus _recordingStatus;

		/// <summary>
		/// Current holds what status packets report as actually recording, desired holds what the
		/// last RecordingCommandInfo asked for; IsProperlyRecording and the overlay compare the
		/// two.
		/// </summary>
		private RecordingModes _currentRecordingMode;
		private RecordingModes _desiredRecordingMode;


		public StatusIndicatorViewModel(MainViewModel mainViewModel) : base(mainViewModel)
		{
			int noConnectionTimeoutS;
			if (!Int32.TryParse(ConfigurationManager.AppSettings["StatusIndicatorTimeout"], out noConnectionTimeoutS))
				noConnectionTimeoutS = 30;
			_noConnectionTimeout = TimeSpan.FromSeconds(noConnectionTimeoutS);
			
			// Checks for timeout ensures there was no error on the connection, not on events being triggered. Therefore the task can be started now
			PeriodicTask.Run(() =>
			{
				// Example with the 30 s default: after a packet at 10:00:00, NoConnection stays
				// false until the first tick after 10:00:30. Before any packet, the MinValue start
				// gives a huge difference and true.
				if (DateTime.Now - _lastPacketsTime > _noConnectionTimeout)
					_noConnectionDueToPacketsTimeout = true;
				else
					_noConnectionDueToPacketsTimeout = false;
				// Raised on every tick, whether or not the value changed, so the fan-out in
				// _OnSendPropertyChanged refreshes the dependent brushes and tooltips each second.
				_SendPropertyChanged("NoConnection");
			}, TimeSpan.FromSeconds(1), _cts.Token);
			
			if (!Int32.TryParse(ConfigurationManager.AppSettings["PVCPercentageLimit"], out _pvcPercentageLimit))
				_pvcPercentageLimit = 80;
			if (!Int32.TryParse(ConfigurationManager.AppSettings["AmplifierStorageLimitMB"], out _storageLimit))
				_storageLimit = 500;
		}

		public bool NoConnection
		{
			get { return _noConnectionDueToPacketsTimeout; }
		}
		
		public bool? IsLaptopPluggedIn
		{
			get { return _isLaptopPluggedIn; }
			set
			{
				_isLaptopPluggedIn = value; _SendPropertyChanged("IsLaptopPluggedIn");
			}
		}
		
		public int? PVCPercentage
		{
			get { return _pvcPercentage; }
			// Fed only from Push; it also raises the formatted text, brush and tooltip names
			// because their getters all read this value.
			private set
			{
				_pvcPercentage = value;
				_SendPropertyChanged("PVCPercentage");
				_SendPropertyChanged("PVCPercentageFormatted");
				_SendPropertyChanged("IsPVCPercentageOKBrush");
				_SendPropertyChanged("PVCPercentageTooltip");
			}
		}

		public string PVCPercentageFormatted
		{
			get
			{
				// Null means no coverage value was reported and shows N/A; otherwise, for example,
				// 83 shows as 83%.
				if (!PVCPercentage.HasValue)
					return "N/A";

				return $"{PVCPercentage}%";
			}
		}
		
		public double BatteryLevel
		{
			get { return _batteryLevel; }
			private set
			{
				_batteryLevel = value;
				_SendPropertyChanged("BatteryLevel");
				_SendPropertyChanged("BatteryIconTooltip");
			}
		}

		public bool UsingExternalPower
		{
			get { return _usingExternalPower; }
			private set { _usingExternalPower = value; _SendPropertyChanged("UsingExternalPower"); }
		}

		public ImportBehavior OnlineTransferBehavior
		{
			get { return _onlineTransferBehavior; }
			set
			{
				// The early return means repeated GlobalParameters packets with the same behavior
				// raise nothing.
				if (value == _onlineTransferBehavior) return;
				_onlineTransferBehavior = value; _SendPropertyChanged("OnlineTransferBehavior");

				// Update UI on, based on information received
				_SendPropertyChanged("UploadIconBrush");
				_SendPropertyChanged("UploadIconTooltip");
			}
		}

		public bool? AmplifierConnected
		{
			get { return _amplifierConnected; }
			private set
			{
				// The early return means repeated AmplifierStatus packets with the same state
				// raise nothing.
				if (_amplifierConnected == value) return;
				_amplifierConnected = value; _SendPropertyChanged("AmplifierConnected");

				// Update UI on, based on information received
				_SendPropertyChanged("AmplififerIconBrush");
				_SendPropertyChanged("AmplifierIconTooltip");
			}
		}
		
		public int AmplifierInternalStorageRemainingMB
		{
			get { return _amplifierInternalStorageRemainingMB; }
			private set
			{
				// Only a changed value raises the storage brush, text and tooltip names.
				if (_amplifierInternalStorageRemainingMB != value)
				{
					_amplifierInternalStorageRemainingMB = value;
					_SendPropertyChanged("IsStorageOKBrush");
					_SendPropertyChanged("AmplifierStorageFormatted");
					_SendPropertyChanged("AmplifierStorageTooltip");
				}
			}
		}

		public string AmplifierStorageFormatted
		{
			get
			{
				// Shows text only while the amplifier bit of the current mode is set and the
				// remaining space is positive. Up to 999 it reads in MB; above that it is divided
				// by 1024 and rounded with Math.Round's default round-to-even rule, so 1500 gives
				// 1GB, 2560 (2.5) gives 2GB and 3584 (3.5) gives 4GB.
				if (_currentRecordingMode.HasFlag(RecordingModes.RecordingToAmplifier) && AmplifierInternalStorageRemainingMB > 0)
					return (AmplifierInternalStorageRemainingMB <= 999) ? string.Format("{0}MB", AmplifierInternalStorageRemainingMB) : string.Format("{0}GB", (int)Math.Round(AmplifierInternalStorageRemainingMB / 1024.0));

				return "";
			}
		}
		
		public bool HasStartedRecording
		{
			get { return _hasStartedRecording; }
			// This class only ever sets it to true, either from the RecordingStatus setter or when
			// either IsRecordingTo setter turns on.
			private set
			{
				_hasStartedRecording = value;
				_SendPropertyChanged("HasStartedRecording");
				_SendPropertyChanged("OnlineTransferEnabled");
			}
		}

		public bool OnlineTransferEnabled
		{
			get { return _onlineTransferEnabled; }
			set { _onlineTransferEnabled = value; _SendPropertyChanged("OnlineTransferEnabled"); }
		}
		
		public RecordingStatus RecordingStatus
		{
			get { return _recordingStatus; }
			private set
			{
				_recordingStatus = value;
				_SendPropertyChanged("RecordingStatus");

				// A RecordingStatus packet drives the PC half of the current mode through this
				// line, while AmplifierStatus packets drive the amplifier half.
				IsRecordingToFile = value.IsRecording;

				// Cannot just use the IsRecordingToXX fields, since the amp might do its own recording
				if (value.RecordingElapsedTime > TimeSpan.Zero && _desiredRecordingMode != RecordingModes.None && !HasStartedRecording)
					HasStartedRecording = true;
			}
		}
		
		public bool IsRecordingToFile
		{
			// Tests the RecordToPC bit of the current mode: with both bits set it is true, and
			// with only RecordingToAmplifier set it is false.
			get { return ((int)_currentRecordingMode & (int)RecordingModes.RecordToPC) == (int)RecordingModes.RecordToPC; }
			private set
			{
				// Returning on an unchanged value keeps repeated identical packets from raising
				// notifications.
				if (value == IsRecordingToFile) return;

				if (value)
				{
					_currentRecordingMode |= RecordingModes.RecordToPC;
					HasStartedRecording = true;
				}
				else
					_currentRecordingMode &= ~RecordingModes.RecordToPC;

				_SendPropertyChanged("IsRecordingToFile");
				_SendPropertyChanged("IsProperlyRecording");
				_SendPropertyChanged("DisplayNotRecordingOverlay");
				_SendPropertyChanged("ConnectionIconTooltip");
			}
		}

		public bool IsProperlyRecording
		{
			// True only when some mode is desired and every desired target is active; active
			// targets that were not asked for do not matter. For example, desired RecordToPC with
			// only the amplifier recording gives false.
			get { return ShouldBeRecording && (!ShouldBeRecordingToAmp || IsRecordingToAmplifier) && (!ShouldBeRecordingToFile || IsRecordingToFile); }
		}

		public bool IsRecordingToAmplifier
		{
			get { return ((int)_currentRecordingMode & (int)RecordingModes.RecordingToAmplifier) == (int)RecordingModes.RecordingToAmplifier; }
			private set
			{
				if (value == IsRecordingToAmplifier) return;

				if (value)
				{
					_currentRecordingMode |= RecordingModes.RecordingToAmplifier;
					HasStartedRecording = true;
				}
				else
					_currentRecordingMode &= ~RecordingModes.RecordingToAmplifier;

				_SendPropertyChanged("IsRecordingToAmplifier");
				_SendPropertyChanged("IsProperlyRecording");
				_SendPropertyChanged("DisplayNotRecordingOverlay");
				_SendPropertyChanged("ConnectionIconTooltip");
			}
		}


		public RecordingModes DesiredRecordingMode
		{
			get { return _desiredRecordingMode; }
			private set
			{
				// Set from RecordingCommandInfo in Push; a change raises every name derived from
				// the desired mode.
				if (_desiredRecordingMode == value) return;
				_desiredRecordingMode = value;

				_SendPropertyChanged("ShouldBeRecordingToAmp");
				_SendPropertyChanged("ShouldBeRecordingToFile");
				_SendPropertyChanged("ShouldBeRecording");
				_SendPropertyChanged("IsProperlyRecording");
				_SendPropertyChanged("DisplayNotRecordingOverlay");
				_SendPropertyChanged("ConnectionIconTooltip");
			}
		}

		public bool ShouldBeRecordingToFile
		{
			get { return DesiredRecordingMode.HasFlag(RecordingModes.RecordToPC); }
		}

		public bool ShouldBeRecordingToAmp
		{
			get { return DesiredRecordingMode.HasFlag(RecordingModes.RecordingToAmplifier); }
		}

		public bool ShouldBeRecording
		{
			get { return DesiredRecordingMode != RecordingModes.None; }
		}

		public bool DisplayNotRecordingOverlay
		{
			get
			{
				// When both targets are desired, only PC recording decides, so desired both with
				// current RecordToPC only gives false. For any other desired mode it is the
				// negation of IsProperlyRecording, so desired None always gives true.
				if (DesiredRecordingMode == (RecordingModes.RecordToPC | RecordingModes.RecordingToAmplifier))
					return ShouldBeRecordingToFile && !IsRecordingToFile;
				return !IsProperlyRecording;
			}
		}

		private DisplayNotRecordingOverlayRequiredPackets _displayNotRecordingReceivedPackets;
		private DisplayNotRecordingOverlayRequiredPackets DisplayNotRecordingReceivedPackets
		{
			get { return _displayNotRecordingReceivedPackets; }
			set
			{
				_displayNotRecordingReceivedPackets = value;
				_SendPropertyChanged("DisplayNotRecordingReceivedPackets");
				_SendPropertyChanged("DisplayNotRecordingOverlayAvailable");
			}
		}

		public bool DisplayNotRecordingOverlayAvailable
		{
			get
			{
				// Needs all three bits and a live connection. Push only ORs bits in, so once all
				// three packet kinds have arrived, only NoConnection can change the result.
				return DisplayNotRecordingReceivedPackets.HasFlag(DisplayNotRecordingOverlayRequiredPackets.AmplifierStatus)
					&& DisplayNotRecordingReceivedPackets.HasFlag(DisplayNotRecordingOverlayRequiredPackets.RecordingCommandInfo)
					&& DisplayNotRecordingReceivedPackets.HasFlag(DisplayNotRecordingOverlayRequiredPackets.RecordingStatus)
					&& !NoConnection;
			}
		}

		#region IProcessor

		public IInfoManager InfoManager { get; set; }

		/// <summary>
		/// Every packet, including types not handled below, refreshes the time the timeout check
		/// compares against. Each branch casts to the concrete type its PacketType implies and
		/// writes through the private setters so that notifications follow.
		/// </summary>
		public void Push(IPacket packet)
		{
			_lastPacketsTime = DateTime.Now;
			if (packet.PacketType == PacketTypes.AmplifierStatusPacket)
			{
				var amplifierStatus = ((AmplifierStatusPacket)packet).AmplifierStatus;
				BatteryLevel = amplifierStatus.BatteryLevel;
				UsingExternalPower = amplifierStatus.UsingExternalPower;
				// NotConnected and DisplayWaiting both count as disconnected; every other status
				// counts as connected.
				AmplifierConnected = amplifierStatus.ConnectionStatus != AmplifierConnectionStatuses.NotConnected && amplifierStatus.ConnectionStatus != AmplifierConnectionStatuses.DisplayWaiting;
				// The status is converted to a RecordingStatus to read IsRecording, which sets or
				// clears the amplifier bit of the current mode.
				IsRecordingToAmplifier = ((RecordingStatus)amplifierStatus).IsRecording;
				DisplayNotRecordingReceivedPackets |= DisplayNotRecordingOverlayRequiredPackets.AmplifierStatus;
				AmplifierInternalStorageRemainingMB = amplifierStatus.InternalStorageRemainingMB;
			}
			else if (packet.PacketType == InfoTypes.GlobalParameters)
			{
				var info = ((InfoPacket)packet).Info;
				var globalParameters = info as GlobalParameters;
				OnlineTransferBehavior = globalParameters.OnlineImportBehaviour;
			}
			else if (packet.PacketType == ralvaTra.Signum.Data.InfoTypes.RecorderCommandInfo)
			{
				// The command's RecordingMode is cast directly to RecordingModes, so its bits are
				// read as that enum's flags.
				DesiredRecordingMode = (RecordingModes)((RecordingCommandInfo)((InfoPacket)packet).Info).RecordingCommand.RecordingMode;
				DisplayNotRecordingReceivedPackets |= DisplayNotRecordingOverlayRequiredPackets.RecordingCommandInfo;
			}
			else if (packet.PacketType == PacketTypes.RecordingStatus)
			{
				RecordingStatus = ((RecordingStatusPacket)packet).RecordingStatus;
				DisplayNotRecordingReceivedPackets |= DisplayNotRecordingOverlayRequiredPackets.RecordingStatus;
			}
			else if (packet.PacketType == InfoTypes.LaptopPluggedInInfo)
			{
				IsLaptopPluggedIn = ((LaptopPluggedInInfo)((InfoPacket)packet).Info).IsPluggedIn;
			}
			else if (packet.PacketType == InfoTypes.PatientVideoCoverageInfo)
			{
				var pvcPercentage = ((PatientVideoCoverageInfo)((InfoPacket)packet).Info).PVCPercentage;
				// Adding 0.5 before the int cast rounds non-negative values to nearest: 79.5
				// becomes 80 and 79.4 becomes 79. Null stays null and shows as N/A.
				PVCPercentage = pvcPercentage == null ? null : (int?)(pvcPercentage + 0.5);
			}
		}

		#endregion
		
		// Colors for the status indicator icons in the TM GrayOut
		public SolidColorBrush AmplififerIconBrush
		{
			get
			{
				// Gray when the connection timed out or no AmplifierStatus has arrived yet,
				// otherwise lime or red by connection state; each read builds a new brush.
				if (NoConnection || !AmplifierConnected.HasValue)
					return new SolidColorBrush(Colors.Gray);

				if (AmplifierConnected.Value)
					return new SolidColorBrush(Colors.Lime);

				return new SolidColorBrush(Colors.Red);
			}
		}

		public SolidColorBrush UploadIconBrush
		{
			get
			{
				// Lime only for OnlineTransfer with a live connection; every other behavior shows
				// gray.
				if (OnlineTransferBehavior == ImportBehavior.OnlineTransfer && !NoConnection)
					return new SolidColorBrush(Colors.Lime);
				return new SolidColorBrush(Colors.Gray);
			}
		}

		public SolidColorBrush IsLaptopPluggedInBrush 
		{ 
			get 
			{
				if (NoConnection || !IsLaptopPluggedIn.HasValue)
					return new SolidColorBrush(Colors.Gray);

				if (IsLaptopPluggedIn.Value)
					return new SolidColorBrush(Colors.Lime);
					
				return new SolidColorBrush(Colors.Red);
			} 
		}
		
		public SolidColorBrush IsStorageOKBrush
		{
			get
			{
				// Orange below the configured limit, so the initial 0, before any status arrives,
				// also shows orange.
				if (AmplifierInternalStorageRemainingMB < _storageLimit)
					return new SolidColorBrush(Colors.Orange);
				return new SolidColorBrush(Colors.Lime);
			}
		}
		
		public SolidColorBrush IsPVCPercentageOKBrush
		{
			get
			{
				if (PVCPercentage == null)
					return new SolidColorBrush(Colors.Gray);
				// With the default limit of 80, a coverage of 79 shows orange and 80 shows lime.
				if (PVCPercentage < _pvcPercentageLimit)
					return new SolidColorBrush(Colors.Orange);
				return new SolidColorBrush(Colors.Lime);
			}
		}

		// Tooltips for the Status Indicators icons in the TM GrayOut
		public string IsLaptopPluggedInTooltip
		{
			get 
			{ 
				if (NoConnection || !IsLaptopPluggedIn.HasValue)
					return Strings.TeamMonitorConnectionFailureString;

				return IsLaptopPluggedIn.Value ? Strings.SystemConnectedToPowerString : Strings.SystemNotConnectedToPowerString; 
			}
		}
		
		public string PVCPercentageTooltip
		{
			get 
			{ 
				if (PVCPercentage == null)
					return Strings.PatientVideoCoverageNA;
					
				return string.Format(Strings.PatientVideoCoverageString, PVCPercentage.ToString()); 
			}
		}
		
		public string ConnectionIconTooltip
		{
			get 
			{ 
				if (NoConnection)
					return Strings.TeamMonitorConnectionFailureString;
					
				// Reports not recording whenever the overlay condition holds, even before
				// DisplayNotRecordingOverlayAvailable is true.
				return DisplayNotRecordingOverlay ? Strings.TeamMonitorNotRecordingString : Strings.TeamMonitorRecordingString; 
			}
		}
		
		public string AmplifierIconTooltip
		{
			get 
			{ 
				if (NoConnection || !AmplifierConnected.HasValue)
					return Strings.TeamMonitorConnectionFailureString;
					
				return AmplifierConnected.Value ? Strings.AmplifierConnectedString : Strings.AmplifierNotConnectedString; 
			}
		}
		
		public string UploadIconTooltip
		{
			get 
			{ 
				if (NoConnection)
					return Strings.TeamMonitorConnectionFailureString;
					
				return OnlineTransferBehavior == ImportBehavior.OnlineTransfer ? Strings.OnlineUploadString : Strings.ManualUploadString; 
			}
		}
		
		public string BatteryIconTooltip
		{
			get 
			{ 
				if (NoConnection)
					return Strings.TeamMonitorConnectionFailureString;
				return string.Format(Strings.BatteryStatusTooltipString, BatteryLevel.ToString());
			}
		}
		
		public string AmplifierStorageTooltip
		{
			// Empty when no positive storage value is known.
			get { return (AmplifierInternalStorageRemainingMB > 0) ? Strings.EstimatedDiskSpaceLeftString + "\nAmplifier: " + AmplifierInternalStorageRemainingMB + " MB" : ""; }
		}

		/// <summary>
		/// Runs for every raised name, but only NoConnection fans out, and only to the names whose
		/// getters read it; the storage and PVC names are left out because their getters do not
		/// check the connection.
		/// </summary>
		protected override void _OnSendPropertyChanged(string name)
		{
			base._OnSendPropertyChanged(name);

			// When connection is lost, we need to update all labels/tooltips/colors etc to reflect this
			if (name == "NoConnection")
			{
				_SendPropertyChanged("AmplififerIconBrush");
				_SendPropertyChanged("UploadIconBrush");
				_SendPropertyChanged("IsLaptopPluggedInBrush");
				_SendPropertyChanged("ConnectionIconTooltip");
				_SendPropertyChanged("AmplifierIconTooltip");
				_SendPropertyChanged("UploadIconTooltip");
				_SendPropertyChanged("BatteryIconTooltip");
				_SendPropertyChanged("IsLaptopPluggedInTooltip");
				_SendPropertyChanged("DisplayNotRecordingOverlayAvailable");
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			// Stops the one-second timeout check started in the constructor.
			_cts.Cancel();
		}
#region not used

		public bool Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			throw new NotSupportedException();
		}

		public IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay)
		{
			throw new NotSupportedException();
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public string PreProcessDefault { get; }

		public void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut)
		{
			throw new NotSupportedException();
		}

		public TimeSpan Delay { get; set; }

		public TimeSpan LeftMargin { get; set; }
		
		public bool UpdatePacketSize { get; set; }

		public IProcessor PreProcessor { get; set; }

		public byte[] GetData(int dataType, out int originalsize)
		{
			throw new NotSupportedException();
		}
#endregion
}
}
