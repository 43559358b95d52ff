/*
 * Lets an operator choose a quality preset and a PTZ speed for one camera, and sends each change
 * to the recorder as a CameraCommandInfo through RecorderProxy.SetInfo. Settings come from
 * RecorderProxy.CameraSettingsFromDB on login or when the proxy reports new ones; an element-wise
 * clone keeps the pre-edit values. ShowingCameraSetting picks which entry is edited. Choosing a
 * preset flows into the resolution, bitrate and quality setters, and each of these sends its own
 * command and a WriteSettings. Bindings are refreshed by raising change notifications, by
 * reflection, for every public property not on an ignore list.
 */
namespace ralvaTra.Acquire.ViewModels
{
	#region Using

	using ralvaTra.Acquire.ViewModels.Logics;
	using ralvaTra.Signum.Data;
	using ralvaTra.Patient.Extensions;
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using Toolbox.Utils.UITools;

	#endregion

	public class CameraStreamSettingsViewModel
		:
			RecorderViewModelBase
	{
		#region Fields

		private CameraResolutionProperty _cameraResolutionProperty;
		/// <summary>
		/// Holds the array read from RecorderProxy.CameraSettingsFromDB; the setters below change
		/// the entry that CurrentlyShowingSetting selects from it.
		/// </summary>
		private CameraSetting[]          _editingCameraSettings;
		/// <summary>
		/// Element-wise clones made right after each load, so OriginalSetting keeps the values as
		/// they were loaded.
		/// </summary>
		private CameraSetting[]          _originalSettings;
		/// <summary>
		/// Names skipped by _RefreshProperties; built lazily by _PrepareIgnoreList.
		/// </summary>
		private string[]                 _propertiesToIgnore;
		/// <summary>
		/// NoCommand here means "not yet derived": the getter then works the preset out from the
		/// current setting.
		/// </summary>
		private CameraCombinedQualityEnum _selectedCombinedQualityEnum;
		/// <summary>
		/// The bitrate and resolution fields only stop repeated assignments; their getters read the
		/// current setting instead.
		/// </summary>
		private int _selectedCameraBitrate;
		private int                               _selectedCameraQuality;
		private CameraResolutionEnum              _selectedCameraResolution;
		/// <summary>
		/// Chooses whether the first or the second camera entry is shown and edited.
		/// </summary>
		private CameraSetStatusEnum               _showingCameraSetting;
		private ObservableCollection<Tuple<CameraCombinedQualityEnum, string>> _availableCombinedQuality;
		private int               _ptzSpeed;
		/// <summary>
		/// Set when a stream switch starts and cleared once a connected PTZ status arrives for the
		/// same camera.
		/// </summary>
		private bool              _cameraSettingsIsChanging;
		private bool              _shouldBeVisible;
		private bool              _ptzSpeedSliderShouldBeVisible;

		#endregion

		/// <summary>
		/// Only the preset list is built here; camera settings load later, on login or when the
		/// proxy reports them.
		/// </summary>
		public CameraStreamSettingsViewModel(
			MainViewModel     main,
			RecorderProxy     recorder,
			CameraSetStatusEnum showSettingsForCamera = CameraSetStatusEnum.FirstCameraAll)
			: base(main, recorder)
		{
			ShowingCameraSetting = showSettingsForCamera;
			ShouldBeVisible      = true;
			_PrepareResolutionOptions();
			// Written to the field directly, so no SetSpeed command is sent during construction.
			_ptzSpeed = 5;
		}

		public CameraResolutionProperty CameraResolutionProperty
		{
			get => _cameraResolutionProperty;
			set
			{
				_cameraResolutionProperty = value;
				_SendPropertyChanged(nameof(CameraResolutionProperty));
			}
		}

		/// <summary>
		/// Each access runs the selection again; before any load it returns a fresh empty
		/// CameraSetting, so values assigned to it then are not kept.
		/// </summary>
		public CameraSetting CurrentlyShowingSetting => _GetCurrentlyEditing(_editingCameraSettings);

		public CameraSetting OriginalSetting => _GetCurrentlyEditing(_originalSettings);

		public CameraCombinedQualityEnum SelectedCombinedQualityEnum
		{
			get
			{
				// Once a preset other than NoCommand is cached it is returned as is, even after
				// the settings are reloaded.
				if (_selectedCombinedQualityEnum != CameraCombinedQualityEnum.NoCommand)
					return _selectedCombinedQualityEnum;
				// With no resolution on the setting the cache stays NoCommand, and the next read
				// tries again.
				_selectedCombinedQualityEnum = CurrentlyShowingSetting.CameraResolution == null 
												   ? CameraCombinedQualityEnum.NoCommand 
												   : CameraResolutionProperty.GetCombinedQualityEnumFromCameraSetting(CurrentlyShowingSetting);

				return _selectedCombinedQualityEnum;
			}
			set
			{
				if(_selectedCombinedQualityEnum == value)
					return;
				using(new WaitCursor(false))
				{
					// goingBelowThreshold holds when the new preset is among the flags of
					// GreaterThanResolutionThresholdForSwitchingStreams and the old one among
					// LessThanResolutionThresholdForSwitchingStreams; goingAboveThreshold is the
					// reverse.
					bool goingBelowThreshold = CameraCombinedQualityEnum.GreaterThanResolutionThresholdForSwitchingStreams.HasFlag(value) && CameraCombinedQualityEnum.LessThanResolutionThresholdForSwitchingStreams.HasFlag(_selectedCombinedQualityEnum);
					bool goingAboveThreshold = CameraCombinedQualityEnum.GreaterThanResolutionThresholdForSwitchingStreams.HasFlag(_selectedCombinedQualityEnum) && CameraCombinedQualityEnum.LessThanResolutionThresholdForSwitchingStreams.HasFlag(value);
					// A previous Custom preset tells nothing about the stream, so the two
					// "staying" checks look at the current stream URL instead.
					bool customSelectedFirst = _selectedCombinedQualityEnum == CameraCombinedQualityEnum.Custom;
					bool stayingBelowThreshold = customSelectedFirst && CameraCombinedQualityEnum.GreaterThanResolutionThresholdForSwitchingStreams.HasFlag(value) && CameraResolutionProperty.UrlCorrespondsToLowStream(CurrentlyShowingSetting.CameraStreamString);
					bool stayingAboveThreshold = customSelectedFirst && CameraCombinedQualityEnum.LessThanResolutionThresholdForSwitchingStreams.HasFlag(value) && CameraResolutionProperty.UrlCorrespondsToHighStream(CurrentlyShowingSetting.CameraStreamString);
					if(goingBelowThreshold || goingAboveThreshold || stayingBelowThreshold || stayingAboveThreshold)
					{
						// The video for this camera is disposed before the stream string is
						// rewritten, written and announced to the video view model; the flag is
						// cleared later in _OnRecorderProxyPropertyChanged.
						CameraSettingsIsChanging = true;
						MainViewModel?.OperatorViewModel?.VideoViewModel?.DisposeVideo(CurrentlyShowingSetting.CameraIP);

						if(goingBelowThreshold || stayingBelowThreshold)
						{
							CurrentlyShowingSetting.CameraStreamString = CameraResolutionProperty.GetCorrespondingHighStream(CurrentlyShowingSetting.CameraStreamString);
						}
						else if (goingAboveThreshold || stayingAboveThreshold)
						{
							CurrentlyShowingSetting.CameraStreamString = CameraResolutionProperty.GetCorrespondingLowStream(CurrentlyShowingSetting.CameraStreamString);
						}
						
						_WriteCameraSettings();
						MainViewModel?.OperatorViewModel?.VideoViewModel?.SendCameraSwitchInfo(
						CurrentlyShowingSetting,
						ShowingCameraSetting);
					}

					// Custom is dropped from the list once a real preset replaces it;
					// _HideOrShowCustomOption adds it back on login if the cached preset is
					// Custom.
					if (customSelectedFirst)
					{
						AvailableCombinedQuality.Remove(AvailableCombinedQuality.FirstOrDefault(x => x.Item1 == CameraCombinedQualityEnum.Custom));
					}

					_selectedCombinedQualityEnum                = value;
					// This cascade can send up to three Set commands and three WriteSettings, one
					// from each private setter whose value changed.
					_SetResolutionBitrateAndQualityFromCombinedQuality(_selectedCombinedQualityEnum);
					_SendPropertyChanged(nameof(SelectedCombinedQualityEnum));
				}
			}
		}

		/// <summary>
		/// Reads the preset's entry from CameraCombinedQualityDict; a preset missing from the
		/// dictionary makes the indexer throw KeyNotFoundException.
		/// </summary>
		private void _SetResolutionBitrateAndQualityFromCombinedQuality(CameraCombinedQualityEnum combinedQuality)
		{
			var hRes = CameraResolutionProperty.CameraCombinedQualityDict[combinedQuality].HorizontalResolution;
			var vRes = CameraResolutionProperty.CameraCombinedQualityDict[combinedQuality].VerticalResolution;
			SelectedCameraResolution = CameraResolutionProperty.GetEnumFromResolution(hRes, vRes);
			SelectedCameraBitrate = CameraResolutionProperty.CameraCombinedQualityDict[combinedQuality].Bitrate;
			SelectedCameraQuality = CameraResolutionProperty.CameraCombinedQualityDict[combinedQuality].Quality;
		}

		/// <summary>
		/// A null bitrate reads as 0; the setter compares against the cached field, so an
		/// assignment of 0 before any other value is skipped.
		/// </summary>
		private int SelectedCameraBitrate
		{
			get => CurrentlyShowingSetting.CameraBitrate == null ? 0 : CurrentlyShowingSetting.CameraBitrate.Value;
			set
			{
				if(_selectedCameraBitrate == value)
					return;
				
				_selectedCameraBitrate = value;
				
				// A null bitrate compares unequal to any int, so it is always replaced.
				if(CurrentlyShowingSetting.CameraBitrate != value)
				{
					CurrentlyShowingSetting.CameraBitrate = value;
				}
				_ExecuteSetBitrate();
				_WriteCameraSettings();
			}
		}

		private int SelectedCameraQuality
		{
			// Unlike bitrate and resolution, quality reads back the cached field and not the
			// setting.
			get => _selectedCameraQuality;
			set
			{
				if(_selectedCameraQuality == value)
					return;

				_selectedCameraQuality = value;
				if(CurrentlyShowingSetting.CameraQuality != value)
				{
					CurrentlyShowingSetting.CameraQuality = value;
				}
				_ExecuteSetQuality();
				_WriteCameraSettings();
			}
		}

		private CameraResolutionEnum SelectedCameraResolution
		{
			// NoCommand when the setting has no resolution; _ExecuteSetResolution sends whatever
			// this getter returns.
			get => CurrentlyShowingSetting.CameraResolution == null 
					   ? CameraResolutionEnum.NoCommand 
					   : CameraResolutionProperty.GetEnumFromResolution(CurrentlyShowingSetting.CameraResolution);
			set
			{
				if (_selectedCameraResolution == value)
					return;
				
				_selectedCameraResolution = value;
				// The setting receives a new CameraResolutionProperty built from the enum, and the
				// getter turns it back into an enum for the command.
				var resProp = new CameraResolutionProperty(_selectedCameraResolution);
				if(!ReferenceEquals(CurrentlyShowingSetting.CameraResolution, resProp))
				{
				 CurrentlyShowingSetting.CameraResolution = resProp;
				}
				_ExecuteSetResolution();
				_WriteCameraSettings();
			}
		}

		/// <summary>
		/// Changing this raises no notification by itself.
		/// </summary>
		public CameraSetStatusEnum ShowingCameraSetting
		{
			get => _showingCameraSetting; 
			set => _showingCameraSetting = value;
		}

		/// <summary>
		/// Also called when the proxy reports new CameraSettingsFromDB.
		/// </summary>
		public void LoadCameraSettingsAndRefreshProperties()
		{
			_LoadCameraSettings();
			_RefreshProperties();
		}

		protected override void _MainViewModelLoaded()
		{
			base._MainViewModelLoaded();
		}

		/// <summary>
		/// The ignore list and the settings are built only if still missing; the PTZ status
		/// request, the full refresh and the Custom check run on every login.
		/// </summary>
		protected override void _OnLoggedIn(object sender, EventArgs eventArgs)
		{
			if (_propertiesToIgnore == null)
			{
				_PrepareIgnoreList();
			}
			if(_editingCameraSettings == null)
			{
				_Logger.Debug("CameraStreamSettingsViewModel: _OnLoggedIn: _editingCameraSettings == null, loading settings.");
				_LoadCameraSettings();
			}
			_CheckPTZCapabilities();
			_RefreshProperties();
			_HideOrShowCustomOption();
			_SendPropertyChanged(nameof(ShouldBeVisible));
			_SendPropertyChanged(nameof(PTZSpeedSliderShouldBeVisible));
			_SendPropertyChanged(nameof(SettingsWidth));
			base._OnLoggedIn(sender, eventArgs);
		}

		/// <summary>
		/// Keeps the Custom entry present exactly when the cached preset is Custom; the collection
		/// is changed through _DispatcherInvoke.
		/// </summary>
		private void _HideOrShowCustomOption()
		{
			var customOptionIsVisible = AvailableCombinedQuality.Any(x => x.Item1 == CameraCombinedQualityEnum.Custom);
			var shouldBeVisible       = _selectedCombinedQualityEnum == CameraCombinedQualityEnum.Custom;
			if(shouldBeVisible && !customOptionIsVisible)
			{
				_DispatcherInvoke(() => AvailableCombinedQuality.Add(new Tuple<CameraCombinedQualityEnum, string>(CameraCombinedQualityEnum.Custom, _LoadString("CustomString"))));
			}
			else if(!shouldBeVisible && customOptionIsVisible)
			{
				_DispatcherInvoke(() => AvailableCombinedQuality.Remove(AvailableCombinedQuality.FirstOrDefault(x => x.Item1 == CameraCombinedQualityEnum.Custom)));
			}
		}

		#region Private

		/// <summary>
		/// The reply arrives as a CameraPTZStatus change, handled in
		/// _OnRecorderProxyPropertyChanged; with no connection string nothing is sent.
		/// </summary>
		private void _CheckPTZCapabilities()
		{
			if (!string.IsNullOrEmpty(CurrentlyShowingSetting.StreamConnectionString))
			{

				var command = new CameraCommandInfo
				{
					CameraUrl       = CurrentlyShowingSetting.StreamConnectionString,
					CameraPTZAction = CameraPTZCommandAction.PtzStatus
				};
				_RecorderProxySetInfo(command);
			}
		}

		/// <summary>
		/// The camera is identified by the given string, sent as CameraUrl.
		/// </summary>
		private void _RequestAvailableResolutions(string identifyingString)
		{
			var commmand = new CameraCommandInfo
			{
				CameraSettingsAction = CameraSettingsAction.RequestResolutionOptions,
				CameraUrl            = identifyingString
			};
			_RecorderProxySetInfo(commmand);
		}

		private void _RequestAvailableBitrates(string identifyingString)
		{
			var commmand = new CameraCommandInfo
			{
				CameraSettingsAction = CameraSettingsAction.RequestBitrates,
				CameraUrl            = identifyingString
			};
			_RecorderProxySetInfo(commmand);
		}

		/// <summary>
		/// Selection order: the SecondCameraAll entry if that is requested and present, then the
		/// FirstCameraAll entry, then the first element. Example: only [FirstCameraAll] with
		/// SecondCameraAll requested gives the first entry, and ShouldBeVisible then reads false.
		/// </summary>
		private CameraSetting _GetCurrentlyEditing(CameraSetting[] settings)
		{
			if(settings == null || settings.Length == 0)
			{
				_Logger.Debug($"CameraStreamSettingsViewModel: _GetCurrentlyEditing setting is null or empty: {settings?.Length}");
				return new CameraSetting();
			}
			if(ShowingCameraSetting == CameraSetStatusEnum.SecondCameraAll)
			{
				if(settings.Count(s => s.SetStatus == CameraSetStatusEnum.SecondCameraAll) > 0)
				{
					return settings.FirstOrDefault(s => s.SetStatus == CameraSetStatusEnum.SecondCameraAll);
				}
			}
			if(settings.Count(s => s.SetStatus == CameraSetStatusEnum.FirstCameraAll) > 0)
			{
				return settings.FirstOrDefault(s => s.SetStatus == CameraSetStatusEnum.FirstCameraAll);
			}

			return settings.FirstOrDefault();
		}

		private void _LoadCameraSettings()
		{
			// If the proxy has nothing yet, a refresh is requested and loading goes on with
			// whatever the proxy holds, possibly null.
			if(RecorderProxy.CameraSettingsFromDB == null)
			{
				_RefreshCameraSettings();
			}
			_editingCameraSettings = RecorderProxy.CameraSettingsFromDB;
			_Logger.Debug($"CameraStreamSettingsViewModel: _LoadCameraSettings, _editingCameraSettings set with count: {_editingCameraSettings?.Count()}");
			_SendPropertyChanged(nameof(ShouldBeVisible));
			_SendPropertyChanged(nameof(SettingsWidth));
			_CheckPTZCapabilities();
			// Cloning comes last, so the originals match what was just loaded.
			_CloneCameraSettings();
		}

		private void _CloneCameraSettings()
		{
			if(_editingCameraSettings == null)
				return;
			var newSettings = new System.Collections.Generic.List<CameraSetting>();
			
			foreach(var setting in _editingCameraSettings)
			{
				newSettings.Add((CameraSetting)setting.Clone());
			}
			_originalSettings = newSettings.ToArray();
		}

		/// <summary>
		/// Public instance properties without a set accessor are ignored, plus
		/// CameraResolutionProperty; properties with a private setter still count as writable and
		/// are refreshed.
		/// </summary>
		private void _PrepareIgnoreList()
		{
			var list = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(p => !p.CanWrite)
				.Select(p => p.Name).ToList();
			list.Add(nameof(CameraResolutionProperty));
			_propertiesToIgnore = list.ToArray();
			_Logger.Debug($"CameraStreamSettingsViewModel: _PrepareIgnoreList: propertiesToIgnore: {string.Join(", ", _propertiesToIgnore)}");
			_Logger.Debug($"CameraStreamSettingsViewModel: {nameof(ShouldBeVisible)}: {ShouldBeVisible}");
		}

		private void _RefreshProperties()
		{
			if(_propertiesToIgnore == null)
			{
				_PrepareIgnoreList();
			}

			_RefreshProperties(_propertiesToIgnore);
		}

		private void _RefreshProperties(params string[] propertiesToIgnore) 
		{
			var propertiesToRefresh = new System.Collections.Generic.List<string>();
			// GetProperties() without flags returns public properties only, so private ones such
			// as SelectedCameraBitrate are never announced here.
			foreach(var p in GetType().GetProperties())
			{
				var pName = p.Name;
				if(propertiesToIgnore.Contains(pName))
					continue;
				propertiesToRefresh.Add(pName);
				_SendPropertyChanged(pName);
			}
			_Logger.Debug($"CameraStreamSettingsViewModel: _RefreshProperties: properties: {string.Join(", ", propertiesToRefresh)}");
		}


		/// <summary>
		/// Only the shown setting is sent, not the whole array; nothing is written before a load.
		/// </summary>
		private void _WriteCameraSettings()
		{
			if(_editingCameraSettings == null)
				return;
			var command = new CameraCommandInfo();
			command.CameraSettingsAction = CameraSettingsAction.WriteSettings;
			command.Settings      = new[] { CurrentlyShowingSetting };
			_RecorderProxySetInfo(command);
		}

		private void _RefreshCameraSettings()
		{
			// New settings are picked up when the proxy raises a CameraSettingsFromDB change.
			_RecorderProxySetInfo(new CameraCommandInfo { CameraSettingsAction = CameraSettingsAction.RefreshCameraSettings });
		}

		#endregion

		public int PTZSpeed
		{
			get => _ptzSpeed;
			set
			{
				// Same-value assignments are skipped, so the initial speed of 5 is only sent after
				// it changes.
				if(_ptzSpeed == value)
					return;
				_ptzSpeed = value;
				var command = new CameraCommandInfo
				{
					Speed           = value,
					CameraUrl       = CurrentlyShowingSetting.StreamConnectionString,
					CameraPTZAction = CameraPTZCommandAction.SetSpeed
				};
				_RecorderProxySetInfo(command);
				_SendPropertyChanged(nameof(PTZSpeed));

			}
		}

		/// <summary>
		/// Exceptions are logged and swallowed, so callers go on; a WriteSettings is still sent
		/// after a failed Set command.
		/// </summary>
		private void _RecorderProxySetInfo(IInfoBase info)
		{
			try
			{
				RecorderProxy.SetInfo(info);
			}
			catch(Exception e)
			{
				_Logger.Error($"CameraStreamSettingsViewModel RecorderProxy SetInfo Error", e);
			}
		}

		private void _ExecuteSetResolution()
		{
			var command = new CameraCommandInfo
			{
				CameraSettingsAction = CameraSettingsAction.SetResolution,
				CameraUrl            = CurrentlyShowingSetting.StreamConnectionString,
				Resolution           = SelectedCameraResolution
			};

			_RecorderProxySetInfo(command);
		}

		private void _ExecuteSetBitrate()
		{
			// With no bitrate on the setting no command is sent.
			if(CurrentlyShowingSetting.CameraBitrate == null)
				return;

			var command = new CameraCommandInfo
			{
				CameraSettingsAction = CameraSettingsAction.SetBitrate,
				CameraUrl            = CurrentlyShowingSetting.StreamConnectionString,
				Bitrate              = CurrentlyShowingSetting.CameraBitrate.Value
			};

			_RecorderProxySetInfo(command);
		}

		private void _ExecuteSetQuality()
		{
			// With no quality on the setting no command is sent.
			if(CurrentlyShowingSetting.CameraQuality == null)
				return;

			var command = new CameraCommandInfo
			{
				CameraSettingsAction = CameraSettingsAction.SetQuality,
				CameraUrl            = CurrentlyShowingSetting.StreamConnectionString,
				Quality              = CurrentlyShowingSetting.CameraQuality.Value
			};

			_RecorderProxySetInfo(command);
		}

		#region Overrides of RecorderViewModelBase
		protected override void _OnRecorderProxyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(e.PropertyName == nameof(RecorderProxy.CameraSettingsFromDB))
			{
				if(RecorderProxy?.CameraSettingsFromDB == null)
					_Logger.Debug($"CameraStreamSettingsViewModel: _OnRecorderProxyPropertyChanged: RecorderProxy.CameraSettingsFromDB == null!");
				else
				{
					_Logger.Debug($"CameraStreamSettingsViewModel: _OnRecorderProxyPropertyChanged: RecorderProxy.CameraSettingsFromDB count: {RecorderProxy?.CameraSettingsFromDB?.Count()}");
				
					LoadCameraSettingsAndRefreshProperties();
				}
			}
			if(e.PropertyName == nameof(RecorderProxy.ResolutionFromCamera))
			{
				// The camera's reported resolution replaces the setting's value without a write or
				// a change notification.
				CurrentlyShowingSetting.CameraResolution = new CameraResolutionProperty(RecorderProxy
				                                                                            .ResolutionFromCamera);
			}
			if(e.PropertyName == nameof(RecorderProxy.CameraPTZStatus))
			{
				if(RecorderProxy.CameraPTZStatus != null && RecorderProxy.CameraPTZStatus.IsConnected)
				{
					// A connected status for the same camera ends the stream switch that the
					// preset setter started.
					if(CameraSettingsIsChanging && CameraResolutionProperty.SameCamera(RecorderProxy.CameraPTZStatus.CameraUrl, CurrentlyShowingSetting.StreamConnectionString))
					{
						CameraSettingsIsChanging = false;
					}
				}
				if(RecorderProxy.CameraPTZStatus != null && CameraResolutionProperty.SameCamera(RecorderProxy.CameraPTZStatus.CameraUrl, CurrentlyShowingSetting.StreamConnectionString))
				{
					// Slider visibility follows the PTZ capabilities reported for the shown
					// camera.
					PTZSpeedSliderShouldBeVisible = RecorderProxy.CameraPTZStatus.HasPTZCapabilities;
				}
				
			}
			base._OnRecorderProxyPropertyChanged(sender, e);
		}
		#endregion

		public bool CameraSettingsIsChanging
		{
			get => _cameraSettingsIsChanging;
			private set
			{
				_cameraSettingsIsChanging = value;
				_SendPropertyChanged(nameof(CameraSettingsIsChanging));
			}
		}

		/// <summary>
		/// Each label is the resource string "&lt;preset&gt;String" followed by the dictionary
		/// entry's text; Custom is added last with its own resource string.
		/// </summary>
		private void _PrepareResolutionOptions()
		{
			
			AvailableCombinedQuality = new ObservableCollection<Tuple<CameraCombinedQualityEnum, string>>();
			foreach(var resMode in CameraResolutionProperty.CameraCombinedQualityDict.Keys)
			{
				var key  = $"{resMode}String";
				var text = $"{_LoadString(key)} {CameraResolutionProperty.CameraCombinedQualityDict[resMode]}";
				AvailableCombinedQuality.Add(new Tuple<CameraCombinedQualityEnum, string>(resMode, text));
			}
			AvailableCombinedQuality.Add(new Tuple<CameraCombinedQualityEnum, string>(CameraCombinedQualityEnum.Custom, _LoadString("CustomString")));
		}

		public ObservableCollection<Tuple<CameraCombinedQualityEnum, string>> AvailableCombinedQuality
		{
			get => _availableCombinedQuality;
			private set
			{
				_availableCombinedQuality = value;
				_SendPropertyChanged(nameof(AvailableCombinedQuality));
			}
		}

		public bool ShouldBeVisible
		{
			// True only when the flag is set and the shown entry's SetStatus equals
			// ShowingCameraSetting, so a fallback entry of the other camera hides the panel.
			get => _shouldBeVisible && CurrentlyShowingSetting != null && CurrentlyShowingSetting.SetStatus == ShowingCameraSetting;
			set
			{
				_shouldBeVisible = value;
				_SendPropertyChanged(nameof(ShouldBeVisible));
			}
		}

		/// <summary>
		/// A star width of 0 collapses the settings column when the panel should not show.
		/// </summary>
		public GridLength SettingsWidth => new GridLength(ShouldBeVisible ? 1.0 : 0.0, GridUnitType.Star);

		private string _ShouldBeVisibleWhy()
		{
			// Lists each factor of ShouldBeVisible for logging.
			return $"_shouldBeVisible: {_shouldBeVisible}, CurrentlyShowingSetting != null: {CurrentlyShowingSetting != null}, CurrentlyShowingSetting.SetStatus == ShowingCameraSetting: {CurrentlyShowingSetting?.SetStatus == ShowingCameraSetting}, CurrentlyShowingSetting.SetStatus: {CurrentlyShowingSetting?.SetStatus}, ShowingCameraSetting: {ShowingCameraSetting}";
		}

		public bool PTZSpeedSliderShouldBeVisible
		{
			get => _ptzSpeedSliderShouldBeVisible;
			set
			{
				_ptzSpeedSliderShouldBeVisible = value;
				_SendPropertyChanged(nameof(PTZSpeedSliderShouldBeVisible));
			}
		}
	}
}
