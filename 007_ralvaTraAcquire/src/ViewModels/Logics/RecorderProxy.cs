/*
 * Mirrors the recorder service's state on the client and relays commands to it. The constructor
 * picks the server (one given, a local resilient proxy, or a remote one with an access code),
 * pings it and pulls once. After StartRefresh, a timer repeats _Pull. _Pull deserializes the
 * queued packets, updates the cached state through _Handle and _SetLocal, then forwards each
 * packet to the post-processors. Infos are cached by info type. Each update raises PropertyChanged
 * for every property derived from it. Timer ticks run on thread-pool threads, so the shared
 * collections are locked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using log4net;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils.SelraLor;
using VitalSignsCommon;
using Timer = System.Timers.Timer;

namespace ralvaTra.Acquire.ViewModels.Logics
{
	/// <summary>
	/// Client side of the recorder service (IRecorderServer): a timer pulls the server's packet queue,
	/// keeps the last info of each kind as a property (raising PropertyChanged under the property name)
	/// and forwards every packet to the post-processors. Commands go to the server as info packets.
	/// </summary>
	public class RecorderProxy : AProcessor, INotifyPropertyChanged
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(RecorderProxy));

		private readonly IRecorderServer _recorderServer;
		private readonly ReaderStateManager _state;
		/// <summary>
		/// Lowest timer period in milliseconds, read from RecorderProxyReadIntervalMs and 30 when
		/// that setting is missing or not an integer. StartRefresh raises smaller requests to it.
		/// </summary>
		private readonly int _minRefreshInterval;
		private readonly VitalSignsAmpSetupSlots _vsSlots = new VitalSignsAmpSetupSlots();
		/// <summary>
		/// Latest numeric vital-signs value per hardware channel. It is written from pull threads
		/// and read by FindVitalSignsParameter, hence the lock.
		/// </summary>
		private readonly Dictionary<int, SpiNumericData> _vitalSignsParameters = new Dictionary<int, SpiNumericData>();
		/// <summary>
		/// Device slots that have sent at least one status change. Nothing here clears it, so once
		/// all three slots have reported, IsStatusForAllVitalSignsDevicesReceived stays true.
		/// </summary>
		private readonly HashSet<VitalSignsDeviceSlot> _vitalSignsStatusSlots = new HashSet<VitalSignsDeviceSlot>();
		private Timer _timer;
		/// <summary>
		/// 1 while a pull runs and 0 otherwise. It is changed only through Interlocked in _Refresh,
		/// so overlapping ticks see it atomically.
		/// </summary>
		private int _refreshing;
		/// <summary>
		/// Whether SetInfo also sends to the server. NotifyServer scopes set it.
		/// </summary>
		private bool _notifyServer = true;
		private string _access;
		/// <summary>
		/// Last recording command seen, sent or received. DesiredRecordingMode, ShouldBeRecording
		/// and ShouldBeRecordingToAmp are derived from it.
		/// </summary>
		private RecordingCommand _recordingCommand;
		private RecordingStatus _recordingStatus;
		private AmplifierStatus _amplifierStatus;
		private User _currentUser;
		private string _splitRecordingBanner;
		private string _storageFullEndRecordingBanner;
		private ResetVideoStreamEnum _switchingStream;
		private ImportBehavior _onlineTransferBehavior;
		private bool _onlineTransferEnabled = true;
		private string _onlineTransferEnabledTooltip;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<VS_ConnStateChangedEventArgs> VS_ConnStateChangedEvent;
		public event EventHandler<VS_AmpSetupSlotsChangedEventArgs> VS_AmpSetupGUIchangedEvent;
		public event EventHandler<SpiNumericData> VitalSignsParameterUpdated;
		/// <summary>
		/// An issue the recorder reports (e.g. "RecordingWhenShouldNotBe"); the flag asks the handler to
		/// wait until it is dealt with.
		/// </summary>
		public event Action<IssuePacketHeader, bool> ApplicationIssue;

		/// <summary>
		/// Without a server given, a resilient proxy to the local recorder service is made, or to a
		/// remote acquire when an access code is given (then IsRemoteProxy is true).
		/// </summary>
		public RecorderProxy(ReaderStateManager state, IRecorderServer recorder = null, EndpointAddress endpoint = null, Guid? accessCode = null)
		{
			_state = state;
			InfoManager = new InfoManager(ContextTypes.MontageTypeId.ReviewMontage);

			if (!Int32.TryParse(ConfigurationManager.AppSettings["RecorderProxyReadIntervalMs"], out _minRefreshInterval))
				_minRefreshInterval = 30;
			int timeout;
			// RecorderServerProxyTimeout is passed as read to the resilient proxy, or 30 when
			// missing or not an integer.
			if (!Int32.TryParse(ConfigurationManager.AppSettings["RecorderServerProxyTimeout"], out timeout))
				timeout = 30;

			IsRemoteProxy = accessCode.HasValue;
			// A server passed in is used as is. Otherwise a non-null access code selects the
			// remote proxy, and the endpoint may be null in both cases.
			_recorderServer = recorder ?? (accessCode.HasValue
				? (IRecorderServer)new RemoteRecorderServerResilientProxy(endpoint, timeout, accessCode.Value)
				: new RecorderServerResilientProxy(endpoint, timeout));

			try
			{
				// A false ping or an exception leaves Initialized false and skips the pull, so
				// construction does not throw when the service is down. No PropertyChanged handler
				// can be attached yet, so this first pull only fills the cache.
				Initialized = _recorderServer.Ping();
				if (Initialized)
				{
					_Pull();
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Recorder service not reachable", ex);
				Initialized = false;
			}
		}

		#region State from the server

		public bool Initialized { get; private set; }
		public bool IsRemoteProxy { get; private set; }

		public AmplifierStatus AmplifierStatus => _amplifierStatus;
		public AmplifierSetup AmplifierSetup
		{
			get { return _Get<AmplifierSetup>(InfoTypes.AmplifierSetup); }
			set { SetInfo(value); }
		}
		public ExamInfo Exam => _Get<ExamInfo>(ExtensionInfoTypes.ExamInfo);
		public PatientInfo Patient => _Get<PatientInfo>(ExtensionInfoTypes.PatientInfo);
		public Montage Montage => _Get<Montage>(InfoTypes.MontageInfo);
		/// <summary>
		/// The label collection wins, and a single label info is the fallback.
		/// </summary>
		public LabelCollection Labels => _Get<LabelCollection>(InfoTypes.LabelCollectionInfo) ?? _Get<LabelCollection>(InfoTypes.LabelInfo);
		public EventTypes EventTypes => _Get<EventTypes>(InfoTypes.EventTypeCollectionInfo);
		public NotchFrequencyInfo NotchFrequency => _Get<NotchFrequencyInfo>(ExtensionInfoTypes.NotchFrequencyInfo);
		public VideoDescription VideoDescription => _Get<VideoDescription>(InfoTypes.VideoDescription);
		public CameraDeviceStatus CameraPTZStatus => _Get<CameraDeviceStatus>(InfoTypes.CameraDeviceStatus);
		public CameraSetting[] CameraSettingsFromDB => VideoDescription?.CameraSettings;
		public CameraResolutionEnum ResolutionFromCamera { get; private set; }
		public SoftwareVersionInfo SoftwareVersionInfo => _Get<SoftwareVersionInfo>(InfoTypes.SoftwareVersionInfo);
		public AmplifierConnection AmplifierConnection => _Get<AmplifierConnection>(InfoTypes.AmplifierConnectionInfo);
		public AmplifierConnectionUpdate AmplifierConnectionUpdate => _Get<AmplifierConnectionUpdate>(InfoTypes.AmplifierConnectionUpdate);
		public AmplifierVersionUpdate AmplifierVersionUpdate => _Get<AmplifierVersionUpdate>(InfoTypes.AmplifierVersionUpdate);
		public AmpNetworkStatusInfo StratusAmpNetworkStatusInfoForReconnect { get; set; }
		public AmpVersionInfo StratusAmpVersionInfoForReconnect { get; set; }
		public DaisyChainInfo DaisyChain => _Get<DaisyChainInfo>(InfoTypes.DaisyChainInfo);
		public ImpedanceResults LastImpedanceResults { get; private set; }
		public PowerLossRecoveryInfo PowerLossRecoveryInfo => _Get<PowerLossRecoveryInfo>(InfoTypes.PowerLossRecoveryInfo);

		public bool AmplifierConnected => _amplifierStatus != null && _amplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Connected;
		public RecordingModes DesiredRecordingMode => _recordingCommand?.RecordingMode ?? RecordingModes.None;
		public bool ShouldBeRecording => _recordingCommand != null && _recordingCommand.Record;
		public bool ShouldBeRecordingToAmp => _recordingCommand != null && _recordingCommand.RecordToAmplifier;
		public bool ShouldBePowerLossRecovery => PowerLossRecoveryInfo != null;
		public bool HasStartedRecording => Exam != null;
		public bool IsRecordingToFile => _recordingStatus != null && _recordingStatus.IsRecording;
		public bool IsRecordingToAmplifier => _amplifierStatus != null && _amplifierStatus.IsRecording;
		/// <summary>
		/// An exam must be known, and either the file or the amplifier must be recording. For
		/// example, recording only into the amplifier's storage still counts as properly recording.
		/// </summary>
		public bool IsProperlyRecording => HasStartedRecording && (IsRecordingToFile || IsRecordingToAmplifier);
		/// <summary>
		/// A recording was asked for but no data is being stored.
		/// </summary>
		public bool DisplayNotRecordingOverlay => ShouldBeRecording && !IsProperlyRecording;
		public bool ContinuousImpedanceOn => AmplifierSetup != null && AmplifierSetup.ContinuousImpedanceOn;
		public bool RecordVideo => VideoDescription != null && VideoDescription.CameraDescriptions.Any(c => c.Record);
		public int NumberOfRecordingVideos => VideoDescription == null ? 0 : VideoDescription.CameraDescriptions.Count(c => c.Record);
		public string AmplifierStatusWarning
		{
			get
			{
				// A warning appears only when the amplifier reports internal storage with a
				// nonzero total and nothing remaining. A total of 0 gives no warning.
				if (_amplifierStatus != null && _amplifierStatus.HasInternalStorage && _amplifierStatus.InternalStorageTotalMB > 0 && _amplifierStatus.InternalStorageRemainingMB <= 0)
					return Strings.AmplifierInternalStorageFullString;
				return null;
			}
		}
		public bool IsStatusForAllVitalSignsDevicesReceived
		{
			get
			{
				lock (_vitalSignsStatusSlots)
					return _vitalSignsStatusSlots.Contains(VitalSignsDeviceSlot.VS_1_Slot) && _vitalSignsStatusSlots.Contains(VitalSignsDeviceSlot.VS_2_Slot)
						&& _vitalSignsStatusSlots.Contains(VitalSignsDeviceSlot.NIRS_Slot);
			}
		}

		public SpiNumericData FindVitalSignsParameter(int hardwareChannel)
		{
			lock (_vitalSignsParameters)
			{
				SpiNumericData data;
				return _vitalSignsParameters.TryGetValue(hardwareChannel, out data) ? data : null;
			}
		}

		public IInfoBase GetInfo(Guid infoType)
		{
			// Asks the server directly and bypasses the cache. It returns null when the server has
			// no data or the info type maps to no cache type.
			byte[] data = _recorderServer.GetInfo(infoType);
			Type type;
			if (data == null || !InfoTypes.TryGetCacheTypeFromInfoType(infoType, out type))
				return null;
			return Toolbox.Utils.Tools.DataContractDeserialize(data, type) as IInfoBase;
		}

		#endregion
		#region Client-side state

		public User CurrentUser
		{
			get { return _currentUser; }
			set { _currentUser = value; _SendPropertyChanged(nameof(CurrentUser)); }
		}
		public string SplitRecordingBanner
		{
			get { return _splitRecordingBanner; }
			set { _splitRecordingBanner = value; _SendPropertyChanged(nameof(SplitRecordingBanner)); }
		}
		public string StorageFullEndRecordingBanner
		{
			get { return _storageFullEndRecordingBanner; }
			set { _storageFullEndRecordingBanner = value; _SendPropertyChanged(nameof(StorageFullEndRecordingBanner)); }
		}
		public ResetVideoStreamEnum SwitchingStream
		{
			get { return _switchingStream; }
			set { _switchingStream = value; _SendPropertyChanged(nameof(SwitchingStream)); }
		}
		public ImportBehavior OnlineTransferBehavior
		{
			get { return _onlineTransferBehavior; }
			set { _onlineTransferBehavior = value; _SendPropertyChanged(nameof(OnlineTransferBehavior)); }
		}
		public bool OnlineTransferEnabled
		{
			get { return _onlineTransferEnabled; }
			set { _onlineTransferEnabled = value; _SendPropertyChanged(nameof(OnlineTransferEnabled)); }
		}
		public string OnlineTransferEnabledTooltip
		{
			get { return _onlineTransferEnabledTooltip; }
			set { _onlineTransferEnabledTooltip = value; _SendPropertyChanged(nameof(OnlineTransferEnabledTooltip)); }
		}
		public bool CanShowMessageBox { get; set; } = true;

		/// <summary>
		/// The password of the logged-in user; it goes with the next exam so the recorder can split it.
		/// </summary>
		public void SetAccess(string access)
		{
			_access = access;
		}

		/// <summary>
		/// While the returned scope is open, SetInfo only updates this proxy, not the server.
		/// </summary>
		public IDisposable NotifyServer(bool notify)
		{
			// The scope restores the value it replaced, so nested scopes unwind correctly when
			// disposed in reverse order.
			bool previous = _notifyServer;
			_notifyServer = notify;
			return new _Scope(() => _notifyServer = previous);
		}

		/// <summary>
		/// Blocks until PropertyChanged is raised for the name, or the service timeout passes.
		/// </summary>
		public bool WaitForPropertyChanged(string propertyName)
		{
			using (var changed = new ManualResetEventSlim(false))
			{
				// The handler is attached before waiting, so a change raised by a timer pull
				// meanwhile is caught. A change raised before the call is not seen, and the wait
				// returns false after 30 seconds.
				PropertyChangedEventHandler handler = (s, e) => { if (e.PropertyName == propertyName) changed.Set(); };
				PropertyChanged += handler;
				try
				{
					return changed.Wait(TimeSpan.FromSeconds(30));
				}
				finally
				{
					PropertyChanged -= handler;
				}
			}
		}

		#endregion
		#region Commands

		public void SetInfo(IInfoBase info)
		{
			// A null info is ignored and nothing is sent.
			if (info == null)
				return;
			// The cache is updated first, so dependent properties change at once, before the
			// server echoes the info.
			_SetLocal(info);
			if (_notifyServer)
				SetPacket(new InfoPacket(info));
		}

		public void SetPacket(IPacket packet)
		{
			// Each packet is serialized on its own, as a one-element array.
			_recorderServer.SetPacket(PacketSerializer.Serialize(new[] { packet }));
		}

		/// <summary>
		/// Events are written into the recording as packets.
		/// </summary>
		public void InsertEvent(InfoPacket eventPacket)
		{
			SetPacket(eventPacket);
		}

		public void StartRecording(PatientInfo patient, VisitInfo visit, ExamInfo exam, RecordingModes recordingMode)
		{
			// The password set by SetAccess goes along only when it is non-empty.
			if (string.IsNullOrEmpty(_access))
				_recorderServer.StartNewExam(patient, visit, exam);
			else
				_recorderServer.StartNewExamWithAccess(patient, visit, exam, _access);
			// Caching the exam makes HasStartedRecording true before the recording command goes
			// out.
			_SetLocal(patient);
			_SetLocal(visit);
			_SetLocal(exam);
			SetInfo(new RecordingCommandInfo(recordingMode, AmplifierModes.FENVEZAData, true));
		}

		public void ChangeAmplifierMode(AmplifierModes mode, bool calibrationMode = false)
		{
			// Keeps the desired recording mode and changes only the amplifier mode.
			SetInfo(new RecordingCommandInfo(DesiredRecordingMode, mode, true, calibrationMode));
		}

		/// <summary>
		/// Stops storing data; the amplifier keeps its mode.
		/// </summary>
		public void StopRecording()
		{
			// The amplifier keeps the mode from its last status, or None when no status has
			// arrived yet.
			SetInfo(new RecordingCommandInfo(RecordingModes.None, _amplifierStatus?.Mode ?? AmplifierModes.None));
		}

		public void StopAll(bool continueAmbulatoryRecording = false)
		{
			_recorderServer.StopAll(continueAmbulatoryRecording);
		}

		/// <summary>
		/// Ends the exam: the server stops and the exam state kept here is cleared.
		/// </summary>
		public void EndRecording()
		{
			StopAll(false);
			_ClearExam();
		}

		/// <summary>
		/// The server splits the file itself; here only the finished exam is forgotten.
		/// </summary>
		public void StopForSplit()
		{
			_ClearExam();
		}

		public void TurnOffHeadbox()
		{
			SetInfo(new RecordingCommandInfo(RecordingModes.None, AmplifierModes.None, false));
		}

		/// <summary>
		/// The headbox is switched off only when nothing should be recorded.
		/// </summary>
		public void CheckTurnOffHeadBox()
		{
			if (!ShouldBeRecording && !ShouldBePowerLossRecovery)
				TurnOffHeadbox();
		}

		public void UpdateImpedanceTestUserOnServer()
		{
			if (CurrentUser == null)
				return;
			SetInfo(new LastImpedanceTestUserInfo { UserName = CurrentUser.UserName });
		}

		public void SaveGlobalParameters()
		{
			// A missing state or config cache gives a null info, which SetInfo ignores.
			SetInfo(_state?.ConfigCache?.GlobalParametersEditable);
		}

		/// <summary>
		/// Sends the montage of the current perspective to the recorder.
		/// </summary>
		public void ApplyCurrentPerspective()
		{
			var perspective = _state?.PerspectiveSelector?.Perspective;
			if (perspective?.AcquireMontage == null)
				return;
			var montage = perspective.AcquireMontage;
			// The override is written into the perspective's montage object itself before it is
			// sent.
			if (perspective.AcquireAllChannelControl != null)
				montage.AllChannelControl = perspective.AcquireAllChannelControl;
			SetInfo(montage);
		}

		public void SendVitalSignsCommand(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType, VitalSignsCmd command, string serialPort)
		{
			SetInfo(new VitalSignsCommand(deviceSlot, deviceType, command, serialPort));
		}

		#endregion
		#region Refresh

		public void StopRefresh()
		{
			if (_timer == null) return;
			_timer.Stop();
			_timer.Dispose();
			_timer = null;
		}

		public void StartRefresh(int ms = 0)
		{
			StopRefresh();
			// Example: StartRefresh() with the default setting runs every 30 ms, and
			// StartRefresh(500) every 500 ms.
			if (ms < _minRefreshInterval)
				ms = _minRefreshInterval;
			_timer = new Timer(ms);
			// Elapsed fires on thread-pool threads, so ticks can overlap when a pull outlasts the
			// interval. _Refresh guards against that.
			_timer.Elapsed += (s, e) => _Refresh();
			_timer.Start();
		}

		private void _Refresh()
		{
			// A tick is skipped while the previous pull still runs.
			if (Interlocked.CompareExchange(ref _refreshing, 1, 0) != 0)
				return;
			try
			{
				// Errors are logged and never reach the timer. The finally block clears the flag,
				// so one failed pull does not stop later ticks.
				_Pull();
			}
			catch (TimeoutException)
			{
				_logger.Warn("Recorder service timeout");
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
			finally
			{
				Interlocked.Exchange(ref _refreshing, 0);
			}
		}

		/// <summary>
		/// Reads the server queue (null when empty) and handles each packet in order.
		/// </summary>
		internal void _Pull()
		{
			byte[] data = _recorderServer.GetData();
			if (data == null || data.Length == 0)
				return;
			// Each packet updates the cached state and raises its events before it is forwarded,
			// so post-processors see the state already updated.
			foreach (IPacket packet in PacketSerializer.Deserialize(data))
			{
				_Handle(packet);
				_PushToPostProcessors(packet);
			}
		}

		private void _Handle(IPacket packet)
		{
			if (packet is InfoPacket infoPacket && infoPacket.Info != null)
			{
				_SetLocal(infoPacket.Info);
				// The camera answers a resolution request with a camera command.
				if (infoPacket.Info is CameraCommandInfo cameraCommand)
				{
					ResolutionFromCamera = cameraCommand.Resolution;
					_SendPropertyChanged(nameof(ResolutionFromCamera));
				}
			}
			else if (packet is NotifyInfoPacket notify)
			{
				// The split notifications are raised as PropertyChanged under names no property
				// has. Listeners that match the name, such as WaitForPropertyChanged, receive
				// them.
				if (notify.InfoTypeId == InfoTypes.NotifyRecordingFinished)
					_ClearExam();
				else if (notify.InfoTypeId == InfoTypes.NotifyRecordingSplitStarted)
					_SendPropertyChanged("NotifyRecordingSplitStarted");
				else if (notify.InfoTypeId == InfoTypes.NotifyRecordingSplitFinished)
					_SendPropertyChanged("NotifyRecordingSplitFinished");
				else if (notify.InfoTypeId == InfoTypes.NotifyRecordingSplitRelease)
					_SendPropertyChanged("NotifyRecordingSplitRelease");
			}
			else if (packet is AmplifierStatusPacket statusPacket)
			{
				_amplifierStatus = statusPacket.AmplifierStatus;
				// A new amplifier status raises every property derived from it.
				_SendPropertyChanged(nameof(AmplifierStatus), nameof(AmplifierConnected), nameof(IsRecordingToAmplifier),
					nameof(ContinuousImpedanceOn), nameof(AmplifierStatusWarning), nameof(IsProperlyRecording), nameof(DisplayNotRecordingOverlay));
			}
			else if (packet is RecordingStatusPacket recordingPacket)
			{
				_recordingStatus = recordingPacket.RecordingStatus;
				_SendPropertyChanged(nameof(IsRecordingToFile), nameof(IsProperlyRecording), nameof(DisplayNotRecordingOverlay));
			}
			else if (packet is ImpedancePacket impedancePacket)
			{
				LastImpedanceResults = impedancePacket.ImpedanceResults;
				_SendPropertyChanged(nameof(LastImpedanceResults));
			}
			else if (packet is AmplifierConnectionPacket connectionPacket)
			{
				_SetLocal(connectionPacket.Connection);
			}
			else if (packet is IssuePacket issuePacket)
			{
				// Issues are passed on with the wait flag false.
				ApplicationIssue?.Invoke(issuePacket.Header, false);
			}
		}

		#endregion
		#region Infos kept here

		/// <summary>
		/// Holds one info per info type, and a newer info replaces the older one.
		/// </summary>
		private readonly Dictionary<Guid, IInfoBase> _infos = new Dictionary<Guid, IInfoBase>();

		private T _Get<T>(Guid infoType) where T : class
		{
			lock (_infos)
			{
				IInfoBase info;
				// An info of an unexpected class reads as null.
				return _infos.TryGetValue(infoType, out info) ? info as T : null;
			}
		}

		/// <summary>
		/// Keeps the info and raises PropertyChanged for the properties that read it.
		/// </summary>
		private void _SetLocal(IInfoBase info)
		{
			if (info == null)
				return;
			Guid type = info.InfoType;
			if (type == InfoTypes.RecorderCommandInfo)
			{
				// Recording commands are not cached in _infos; only the inner command is kept.
				_recordingCommand = (info as RecordingCommandInfo)?.RecordingCommand;
				_SendPropertyChanged(nameof(DesiredRecordingMode), nameof(ShouldBeRecording), nameof(ShouldBeRecordingToAmp), nameof(DisplayNotRecordingOverlay));
				return;
			}
			if (type == InfoTypes.VitalSignsStatusChange || type == InfoTypes.VitalSignsComPort || type == InfoTypes.VitalSignsComOpenError
				|| type == InfoTypes.VitalSignsNumericParametersList || type == InfoTypes.LicenseInfo)
			{
				// Vital-signs infos go only to _HandleVitalSigns and are not cached. LicenseInfo
				// is also cached and then handled like any other info.
				_HandleVitalSigns(info);
				if (type != InfoTypes.LicenseInfo)
					return;
			}
			if (type == InfoTypes.GlobalParameters)
			{
				// Setting OnlineTransferBehavior raises its own PropertyChanged.
				OnlineTransferBehavior = ((ralvaTra.Signum.Data.Parameters.GlobalParameters)info).OnlineImportBehaviour;
			}
			lock (_infos)
			{
				_infos[type] = info;
			}
			if (info is ISettingsInfo)
			{
				// Settings infos also go to the info manager, when one is set.
				_infoManager?.SetInfo(info);
			}

			// Info types not listed here are cached without raising any event.
			if (type == InfoTypes.AmplifierSetup) _SendPropertyChanged(nameof(AmplifierSetup), nameof(ContinuousImpedanceOn));
			else if (type == ExtensionInfoTypes.ExamInfo) _SendPropertyChanged(nameof(Exam), nameof(HasStartedRecording), nameof(IsProperlyRecording), nameof(DisplayNotRecordingOverlay));
			else if (type == ExtensionInfoTypes.PatientInfo) _SendPropertyChanged(nameof(Patient));
			else if (type == InfoTypes.MontageInfo) _SendPropertyChanged(nameof(Montage));
			else if (type == InfoTypes.LabelInfo || type == InfoTypes.LabelCollectionInfo) _SendPropertyChanged(nameof(Labels));
			else if (type == InfoTypes.EventTypeCollectionInfo) _SendPropertyChanged(nameof(EventTypes));
			else if (type == ExtensionInfoTypes.NotchFrequencyInfo) _SendPropertyChanged(nameof(NotchFrequency));
			else if (type == InfoTypes.VideoDescription) _SendPropertyChanged(nameof(VideoDescription), nameof(RecordVideo), nameof(NumberOfRecordingVideos), nameof(CameraSettingsFromDB));
			else if (type == InfoTypes.CameraDeviceStatus) _SendPropertyChanged(nameof(CameraPTZStatus));
			else if (type == InfoTypes.SoftwareVersionInfo) _SendPropertyChanged(nameof(SoftwareVersionInfo));
			else if (type == InfoTypes.AmplifierConnectionInfo) _SendPropertyChanged(nameof(AmplifierConnection));
			else if (type == InfoTypes.AmplifierConnectionUpdate) _SendPropertyChanged(nameof(AmplifierConnectionUpdate));
			else if (type == InfoTypes.AmplifierVersionUpdate) _SendPropertyChanged(nameof(AmplifierVersionUpdate));
			else if (type == InfoTypes.DaisyChainInfo) _SendPropertyChanged(nameof(DaisyChain));
			else if (type == InfoTypes.PowerLossRecoveryInfo) _SendPropertyChanged(nameof(ShouldBePowerLossRecovery));
		}

		private void _HandleVitalSigns(IInfoBase info)
		{
			VS_ConnStateChangedEventArgs args = null;
			if (info is VitalSignsStatusChange status)
			{
				lock (_vitalSignsStatusSlots) _vitalSignsStatusSlots.Add(status.DeviceSlot);
				// A parameter status that carries data updates only the parameter value. Without
				// data, it falls through to the connection event.
				if (status.StatusChange == VS_StatusChanged.ParameterStatus && status.NumericData != null)
				{
					_UpdateVitalSignsParameter(status.NumericData);
					return;
				}
				args = new VS_ConnStateChangedEventArgs(status.DeviceSlot, status.DeviceType, status.StatusChange);
			}
			else if (info is VitalSignsComPort port)
			{
				args = new VS_ConnStateChangedEventArgs(port.DeviceSlot, port.DeviceType, port.ComPort);
			}
			else if (info is VitalSignsComOpenError error)
			{
				args = new VS_ConnStateChangedEventArgs(error.DeviceSlot, error.DeviceType, error.ErrorState, error.ErrorMessage);
			}
			else if (info is VitalSignsNumericParametersList list)
			{
				foreach (var data in list.ParameterList ?? new List<SpiNumericData>())
					_UpdateVitalSignsParameter(data);
				return;
			}
			else if (info is LicenseInfo license)
			{
				args = new VS_ConnStateChangedEventArgs(license.HasExtVitalSignsLicense, license.HasNirsLicense);
			}
			if (args == null)
				return;

			VS_ConnStateChangedEvent?.Invoke(this, args);
			// The connection event always fires, but the slot event fires only when
			// _vsSlots.Update reports a change.
			if (_vsSlots.Update(args.ChangeType, args.DeviceSlot, args.DeviceType))
				VS_AmpSetupGUIchangedEvent?.Invoke(this, _vsSlots.GetState());
		}

		private void _UpdateVitalSignsParameter(SpiNumericData data)
		{
			// The key comes from the device type and data type, so two values that map to the same
			// hardware channel overwrite each other.
			int hardwareChannel = VShelperChannel(data);
			lock (_vitalSignsParameters) _vitalSignsParameters[hardwareChannel] = data;
			VitalSignsParameterUpdated?.Invoke(this, data);
		}

		private static int VShelperChannel(SpiNumericData data)
		{
			return ralvaTra.Signum.Data.VitalSignsHelpers.VShelper.GetHardwareChannelForDataCode(data.DeviceType, data.DataType);
		}

		private void _ClearExam()
		{
			lock (_infos)
			{
				// Visit info is removed too, though no property reads it. The recording command is
				// kept, so ShouldBeRecording is unchanged after this.
				_infos.Remove(ExtensionInfoTypes.ExamInfo);
				_infos.Remove(ExtensionInfoTypes.VisitInfo);
				_infos.Remove(ExtensionInfoTypes.PatientInfo);
				_infos.Remove(InfoTypes.PowerLossRecoveryInfo);
			}
			// With the exam gone, IsProperlyRecording becomes false. If a recording is still
			// requested, DisplayNotRecordingOverlay becomes true.
			_recordingStatus = null;
			_SendPropertyChanged(nameof(Exam), nameof(Patient), nameof(HasStartedRecording), nameof(IsRecordingToFile),
				nameof(IsProperlyRecording), nameof(ShouldBePowerLossRecovery), nameof(DisplayNotRecordingOverlay));
		}

		#endregion
		#region AProcessor

		protected override ILog _GetLogger()
		{
			return _logger;
		}

		public override void Reset()
		{
		}

		protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
		{
		}

		protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			// The proxy is only a packet source. Packets reach post-processors through
			// _PushToPostProcessors in _Pull.
			throw new NotSupportedException("recorder proxy should not perform any processing");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The timer is stopped first so no new tick starts. Errors while disposing the
				// server are logged, and base disposal still runs.
				StopRefresh();
				try
				{
					_recorderServer.Dispose();
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Runs the given action once per Dispose. NotifyServer uses it to restore the previous
		/// flag.
		/// </summary>
		private class _Scope : IDisposable
		{
			private readonly Action _onDispose;
			public _Scope(Action onDispose) { _onDispose = onDispose; }
			public void Dispose() { _onDispose(); }
		}

		private void _SendPropertyChanged(params string[] propertyNames)
		{
			// The handler is copied once, so the delegate checked for null is the one called.
			// Events are raised in the order the names are given.
			var handler = PropertyChanged;
			if (handler == null)
				return;
			foreach (var name in propertyNames)
				handler(this, new PropertyChangedEventArgs(name));
		}
	}
}
