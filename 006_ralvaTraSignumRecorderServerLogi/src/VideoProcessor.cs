/*
 * Turns recorder and camera information packets into control of live video services. It keeps the
 * running services in _videoServices and builds replacements in _newVideoServices when a camera is
 * switched. _OnNewInfo dispatches incoming infos: a VideoDescription either updates the existing
 * hosts or begins a per-stream switch, which completes in _OnCameraStatus once a connected status
 * arrives for the new camera's address. Recording follows the latest RecordingCommand, the video
 * license and one shared timer that splits every saving stream into a new file. Locks guard the
 * shared state: _videoServices itself, _newVideoServicesLock, _lock, _splitter and each service
 * instance. FFCallbackDude turns wrapper events into sync, file-ready, issue and connection-status
 * packets.
 */
using System;
using System.Collections.Concurrent;
using ralvaTra.Signum.Data.Packets;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using ConnectionStatus = Toolbox.FFWrapperCLI.ConnectionStatus;
using System.Timers;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Data;
using ralvaTra.Signum.Server.Processors;
using ralvaTra.Server.DbVersionHelper;
using Signum.VitalSigns.CMS;
using Toolbox.FFWrapperCLI;
using Toolbox.Utils;
using Toolbox.Utils.Onvif;
using Toolbox.VideoService;
using Toolbox.VideoServiceLogics;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    partial class VideoProcessor: AInfoPacketProcessor
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof (VideoProcessor));
        /// <summary>
        /// Last ExamInfo received; when set, _GetNextFileName writes video files next to its
        /// RecordedPath instead of into the personal folder.
        /// </summary>
        ExamInfo _currentexamInfo;
        /// <summary>
        /// Latest recording command from _OnNewInfo; _AddAndOrUpdateHost, _StartNewCamera and
        /// _OnCameraStatus read its Record flag to decide whether a service should start recording
        /// straight away.
        /// </summary>
        private RecordingCommand _currentRecordingCommand;
        /// <summary>
        /// Description currently in effect; it is replaced on a camera switch by
        /// _SendVideoDescriptionForSwitch and is the base for comparisons in _OnVideoDescription.
        /// </summary>
        private VideoDescription _currentVideoDescription;
        /// <summary>
        /// Lock object that guards creation and teardown of _fileSplitTimer, so two streams
        /// starting together cannot both create a timer.
        /// </summary>
        private object _splitter = new object();
        /// <summary>
        /// Camera settings loaded from the configuration database; _PrepareCamerasSettings changes
        /// SetStatus on these instances in place before they are written back.
        /// </summary>
        private CameraSetting[] _cameraSettings;
        /// <summary>
        /// Null until the first LicenseInfo arrives; _HasVideoLicense treats null as licensed.
        /// </summary>
        private bool? _hasVideoLicense;
        /// <summary>
        /// Services currently streaming; the list object also serves as the lock for every read or
        /// change of its contents.
        /// </summary>
        private List<VideoWcfServiceLogics> _videoServices;
        private Timer _fileSplitTimer;
        /// <summary>
        /// Services created for a pending camera switch, guarded by _newVideoServicesLock; created
        /// lazily by _StartNewCamera and moved into _videoServices by _ResetVideoServices.
        /// </summary>
        private List<VideoWcfServiceLogics> _newVideoServices;
        /// <summary>
        /// ONVIF devices keyed by camera URL; an entry also means the camera is already configured,
        /// so _ConfigureOnvif skips it.
        /// </summary>
        private ConcurrentDictionary<string, OnvifDevice> _cameraOnvifDeviceDict;

        private readonly object _newVideoServicesLock = new object();
        /// <summary>
        /// Pending switch target per stream number, 0 for camera 1 and 1 for camera 2; an entry
        /// blocks a second switch of the same stream until it completes or is cancelled.
        /// </summary>
        private ConcurrentDictionary<int, CameraDescription> _newCameraDescription = new ConcurrentDictionary<int, CameraDescription>();
        /// <summary>
        /// Background configuration task per camera URL; an entry exists only while its task runs
        /// and blocks duplicate configuration of the same URL.
        /// </summary>
        private ConcurrentDictionary<string, Task> _configureTasksForCamera = new ConcurrentDictionary<string, Task>();
        /// <summary>
        /// Callback handlers keyed by camera address; looked up when a service is disposed to
        /// unregister its callback first.
        /// </summary>
        private readonly Dictionary<string, FFCallbackDude> _callbackDudes =  new Dictionary<string, FFCallbackDude>();
        /// <summary>
        /// Serializes camera commands so PTZ and settings requests for devices do not interleave.
        /// </summary>
        private object _lock = new object();
        
        public VideoProcessor() : base(true)
        {
            _ignoreLockRule = true;
            // Both collections are created here because the lock and lookup code elsewhere uses
            // them without null checks.
            _videoServices = new List<VideoWcfServiceLogics>();
            _cameraOnvifDeviceDict = new ConcurrentDictionary<string, OnvifDevice>();
        }
        
        /// <summary>
        /// Reloads camera settings from the database and publishes a fresh VideoDescription
        /// followed by a GotSettings command carrying the same settings array. Without a license
        /// the description has no cameras but still carries the settings.
        /// </summary>
        public void ResetVideo(bool hasLicense = true)
        {
            // Replaces any cached settings, so edits done through WriteSettingsToDatabase are
            // picked up here.
            _cameraSettings = _GetCameraSettingsFromConfigDomain().ToArray();
            CameraSetting camera1, camera2;
            _PrepareCameraSettingsOrder (out camera1, out camera2);

            var v = _PrepareVideoDescription (camera1, camera2, hasLicense);
            v.CameraSettings = _cameraSettings;
            _infoManager.SetInfo(v);
            _infoManager.SetInfo (new CameraCommandInfo()
            {
                Settings = _cameraSettings,
                CameraSettingsAction = CameraSettingsAction.GotSettings
            });
        }

        /// <summary>
        /// Forwards the reference time as ticks together with a performance counter value to
        /// FFWrapper; failures are logged and never thrown to the caller.
        /// </summary>
        public static void ResetTime(DateTime now, long performanceCounter)
        {
            try
            {
                FFWrapper.ResetTime(now.Ticks, performanceCounter);
            }
            catch (Exception ex)
            {
                _logger.Error("Could not reset time", ex);                
            }
        }

        /// <summary>
        /// Keeps entries whose status is ActiveAsCamera1 or later in the enum order, dropping
        /// statuses that come before it.
        /// </summary>
        CameraSetting[] _FilterActiveCameraSettings (CameraSetting[] settings)
        {
            return settings.Where (s => s.SetStatus >= CameraSetStatusEnum.ActiveAsCamera1).ToArray();
        }
        
        /// <summary>
        /// Builds the description from at most two cameras: camera 1 always gets port 5556 and
        /// camera 2 port 5557, and those port numbers are later used to tell the streams apart.
        /// Without a license, or with both cameras null, the description has an empty camera array.
        /// </summary>
        static VideoDescription _PrepareVideoDescription (CameraSetting camera1, CameraSetting camera2, bool hasLicense = true)
        {
            var cameraDescripitons = new List<CameraDescription>();
            if (hasLicense)
            {
                if (camera1 != null)
                {
                    cameraDescripitons.Add(new CameraDescription(camera1.StreamConnectionString, 5556, camera1.CameraKey, true, CameraDescription.CameraType.Video)
                    {
                        TCPEnabled = camera1.TCPEnabled,
                        Protocol = camera1.Protocol
                    });                    
                }

                if (camera2 != null)
                {
                    cameraDescripitons.Add(new CameraDescription(camera2.StreamConnectionString, 5557, camera2.CameraKey, true, CameraDescription.CameraType.Video)
                    {
                        TCPEnabled = camera2.TCPEnabled,
                        Protocol = camera2.Protocol
                    });
                }
            }
            var v = new VideoDescription(cameraDescripitons.ToArray(), true);
            return v;
        }

        /// <summary>
        /// Takes the first setting marked ActiveAsCamera1 and the first marked ActiveAsCamera2;
        /// either is null when no setting has that status.
        /// </summary>
        private void _PrepareCameraSettingsOrder (out CameraSetting camera1, out CameraSetting camera2)
        {
            camera1 = _cameraSettings.FirstOrDefault (s => s.SetStatus == CameraSetStatusEnum.ActiveAsCamera1);
            camera2 = _cameraSettings.FirstOrDefault (s=> s.SetStatus == CameraSetStatusEnum.ActiveAsCamera2);
        }

        /// <summary>
        /// Finds the service for this address and camera type, or creates one with stream id -1 and
        /// adds it, then applies the Record flag. While a recording is in progress, a change of
        /// that flag starts or stops the service at once and emits a VideoStarted or VideoStopped
        /// marker. Exceptions are logged only, so one bad camera does not stop _AddAndOrUpdateHosts
        /// from handling the rest.
        /// </summary>
        private void _AddAndOrUpdateHost(CameraDescription cameraDescription)
        {
            bool isExternal = cameraDescription.Type == CameraDescription.CameraType.External;
            try
            {
                // Matching needs both the address and the type, so an external source and a video
                // camera on the same address get separate services.
                VideoWcfServiceLogics service = _videoServices.FirstOrDefault(x => x.CameraDescription.CameraAddress.Equals(cameraDescription.CameraAddress) && x.CameraDescription.Type == cameraDescription.Type);

                if (service == null)
                {
                    service = _CreateVideoService(cameraDescription, -1, false);
                    if (service != null)
                        _videoServices.Add(service);
                }

                // External sources only need a running service; record flags and event markers
                // apply to video cameras only.
                if (isExternal)
                    return;

                var prevShouldRecord = service.ShouldRecord;
                service.ShouldRecord = cameraDescription.Record;

                // Acts only on a change of the flag, so repeated descriptions with the same Record
                // value do not restart the save or send duplicate markers.
                if (_currentRecordingCommand.Record && prevShouldRecord != cameraDescription.Record)
                {
                    EventMarker msg;
                    if (cameraDescription.Record)
                    {
                        _StartRecording(service);
                        // The marker names the camera by port: 5556 is "Camera 1" and every other
                        // port is "Camera 2", matching _PrepareVideoDescription.
                        msg = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.VideoStarted, "") { Annotation = cameraDescription.Port == 5556 ? "Camera 1" : "Camera 2" };
                    }
                    else
                    {
                        _StopRecording(service);
                        msg = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.VideoStopped, "") { Annotation = cameraDescription.Port == 5556 ? "Camera 1" : "Camera 2" };
                    }
                    _PushToPostProcessors(new InfoPacket(msg));
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returns the lowest id from 0 to 3 that no service uses, for example 2 when ids 0 and 1
        /// are taken; returns 0 when there are no services, and throws when all four ids are in
        /// use.
        /// </summary>
        private int _SmallestStreamIdThatIsNotTaken()
        {
            if (_videoServices == null) return 0;
            var existingIds = _videoServices.Select(v => v.StreamId);
            if (existingIds == null) return 0;
            int maxNoOfCameras = 2;
            for (int i = 0; i < 2 * maxNoOfCameras; i++)
            {
                if (!existingIds.Contains(i)) return i;
            }
            throw new NotImplementedException("The function _SmallestStreamIdThatIsNotTaken() in VideoProcessor is written to support max 2 cameras. If you are adding more cameras this function needs to be updated accordingly.");
        }

        /// <summary>
        /// Fills in data before the packet reaches the base class. A CameraDeviceStatus that claims
        /// no PTZ gets the flag from the cached ONVIF device for its URL; the packet is changed in
        /// place. A LicenseInfo sets the license the first time it arrives; after that only a
        /// change from unlicensed to licensed is taken, so once true the flag stays true.
        /// </summary>
        public override void Push(IPacket packet)
        {
            var infoPacket = packet as InfoPacket;
            var deviceStatus = infoPacket?.Info as CameraDeviceStatus;
            if (deviceStatus != null && !deviceStatus.HasPTZCapabilities)
            {
                if (_cameraOnvifDeviceDict.ContainsKey(deviceStatus.CameraUrl))
                    (((packet as InfoPacket).Info as CameraDeviceStatus)).HasPTZCapabilities = _cameraOnvifDeviceDict[deviceStatus.CameraUrl].HasPTZCapabilities;
            }
            if (infoPacket?.Info?.InfoType == InfoTypes.LicenseInfo)
            {
                var hasVideoLicense = ((infoPacket.Info as LicenseInfo).HasVideoLicense);
                if (!_hasVideoLicense.HasValue) {
                    _logger.InfoFormat ("Video license first time update to {0}", hasVideoLicense);
                    _hasVideoLicense = hasVideoLicense;
                } else {
                    _logger.InfoFormat ("Video license update from {0} to {1}", _hasVideoLicense.Value, hasVideoLicense);

                    if (!_hasVideoLicense.Value) {
                        _hasVideoLicense = hasVideoLicense;
                    }
                }
            }
            base.Push(packet);
        }

        /// <summary>
        /// Unknown license counts as licensed, so recording can start before the first LicenseInfo
        /// arrives.
        /// </summary>
        private bool _HasVideoLicense() {
            if (!_hasVideoLicense.HasValue) {
                return true;
            }
            return _hasVideoLicense.Value;
        }

        /// <summary>
        /// False for any URL without a configured ONVIF device, so a camera still being configured
        /// reports no PTZ.
        /// </summary>
        private bool _HasPTZCapabilities(string cameraUrl)
        {
            OnvifDevice camera;
            if (!_cameraOnvifDeviceDict.TryGetValue(cameraUrl, out camera))
            {
                return false;
            }
            
            _logger.Debug($"VideoProcessor _HasPTZCapabilities returning {camera.HasPTZCapabilities}");
            return camera.HasPTZCapabilities;
        }

        /// <summary>
        /// Returns the part of the URI user info before the first colon, for example "u" from
        /// "u:p"; empty when there is no URI or no user info.
        /// </summary>
        public static string GetUsername(Uri uri)
        {
            if (uri == null || string.IsNullOrWhiteSpace(uri.UserInfo))
            {
                return string.Empty;
            }
                
            var username = uri.UserInfo.Split(':');
            return username.Length > 0 ? username[0] : string.Empty;
        }
        
        /// <summary>
        /// Returns the second colon-separated part of the user info, for example "p" from "u:p";
        /// empty when there is no password part.
        /// </summary>
        public static string GetPassword(Uri uri)
        {
            if (uri == null || string.IsNullOrWhiteSpace(uri.UserInfo))
            {
                return string.Empty;
            }
                
            var username = uri.UserInfo.Split(':');
            return username.Length > 1 ? username[1] : string.Empty;
        }
        
        protected override log4net.ILog _GetLogger() { return _logger; }

        public override void Reset()
        {
            // no info for this, do nothing.
        }

        /// <summary>
        /// Runs under _lock. Settings-level actions need no device and are handled at once. Device
        /// actions look up the ONVIF device by URL and fall back to the device registered for the
        /// camera's other stream. Through that fallback PTZ actions still run but settings actions
        /// are skipped. Exceptions, including unknown PTZ actions, are logged.
        /// </summary>
        void _OnCameraCommand (CameraCommandInfo action)
        {
            try
            {
                lock (_lock)
                {
                    OnvifDevice camera = null;
                    var isOtherStream = false;
                    if (action.CameraSettingsAction == CameraSettingsAction.GetSettings ||
                        action.CameraSettingsAction == CameraSettingsAction.GotSettings ||
                        action.CameraSettingsAction == CameraSettingsAction.WriteSettingsToDatabase)
                    {
                        _CameraSettingsAction(action, null);
                        return;
                    }
                    if (action.CameraUrl == null || !_cameraOnvifDeviceDict.TryGetValue(action.CameraUrl, out camera))
                    {
                        // OtherCameraStream maps the URL to the same camera's other stream, so a
                        // command sent for either stream can reach the one device that was
                        // configured.
                        if (action.CameraUrl == null || !_cameraOnvifDeviceDict.TryGetValue(CameraResolutionProperty.OtherCameraStream(action.CameraUrl), out camera))
                        {
                            _logger.Info("Camera URL not found: " + action.CameraUrl);
                            return;
                        }
                        isOtherStream = true;
                    }

                    if (action.CameraPTZAction != CameraPTZCommandAction.NoAction)
                    {
                        _CameraPTZAction(action, camera);   
                    }

                    if (action.CameraSettingsAction != CameraSettingsAction.NoAction && !isOtherStream)
                    {
                        _CameraSettingsAction(action, camera);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Answers a settings request by querying the device or database and pushing a reply packet
        /// with the matching Got action and the requesting URL. Actions without a case here do
        /// nothing.
        /// </summary>
        private void _CameraSettingsAction(CameraCommandInfo action, OnvifDevice camera)
        {
            switch (action.CameraSettingsAction)
            {
                case CameraSettingsAction.GetSettings:
                    // Uses the cached settings when present, so unsaved in-memory changes from a
                    // camera switch are returned rather than the database copy.
                    var settings = _cameraSettings ?? _GetCameraSettingsFromConfigDomain();
                    _PushCameraSettingsAsInfoPacketToPostProcessors(settings, CameraSettingsAction.GotSettings);
                    break;

                case CameraSettingsAction.WriteSettingsToDatabase:
                    _WriteCameraSettingsToDatabase(action.Settings);
                    break;

                case CameraSettingsAction.GetResolution:
                    var cameraResolutionResponse = _GetResolutionFromCamera(action.CameraUrl, camera);
                    _PushToPostProcessors(new InfoPacket(cameraResolutionResponse));
                    break;

                case CameraSettingsAction.GetAvailableResolutions:
                    var cameraResolutionsResponse = _PrepareAvailableResolutionsResponse(action.CameraUrl, camera);
                    _PushToPostProcessors(new InfoPacket(cameraResolutionsResponse));
                    break;

                case CameraSettingsAction.GetAvailableBitrates:
                    var cameraBitrateResponse = _PrepareAvailableBitrateResponse(action.CameraUrl, camera);
                    _PushToPostProcessors(new InfoPacket(cameraBitrateResponse));
                    break;

                case CameraSettingsAction.GetBitrate:
                    _PushToPostProcessors(new InfoPacket(new CameraCommandInfo()
                    {
                        Bitrate = camera.GetBitrate(),
                        CameraUrl = action.CameraUrl,
                        CameraSettingsAction = CameraSettingsAction.GotBitrate,
                    }));
                    break;

                case CameraSettingsAction.GetOSDs:
                    _PushToPostProcessors(new InfoPacket(new CameraCommandInfo()
                    {
                        CameraOSDName = camera.GetOSDCameraName(),
                        CameraUrl = action.CameraUrl,
                        CameraSettingsAction = CameraSettingsAction.GotOSDs,
                    }));
                    break;


            }
        }

        /// <summary>
        /// Wraps the device's bitrate range in a GotAvailableBitrates reply tagged with the URL so
        /// the receiver can match it to its request.
        /// </summary>
        private CameraCommandInfo _PrepareAvailableBitrateResponse(string cameraUrl, OnvifDevice camera)
        {
            var availablebBitrateRange = camera.GetAvailableBitrateRange();
            var cameraBitrateResponse = new CameraCommandInfo()
            {
                AvailableBitrateRange = availablebBitrateRange,
                CameraUrl = cameraUrl,
                CameraSettingsAction = CameraSettingsAction.GotAvailableBitrates,
            };
            return cameraBitrateResponse;
        }

        /// <summary>
        /// A null array writes nothing; otherwise the whole array is saved through a short-lived
        /// ConfigDomain.
        /// </summary>
        private static void _WriteCameraSettingsToDatabase(CameraSetting[] settings)
        {
            if (settings == null) return;
            using (var configDomain = new ConfigDomain(ConnectionStringHelper.ConfigConnectionString))
            {
                configDomain.WriteCameraSettings(settings);
            }
        }

        /// <summary>
        /// Converts each size pair reported by the device into a resolution enum, passing Item1
        /// then Item2 in that order, and returns them in a GotAvailableResolutions reply.
        /// </summary>
        private static CameraCommandInfo _PrepareAvailableResolutionsResponse(string cameraUrl, OnvifDevice camera)
        {
            var availableResolutions = camera.GetAvailableResolutions();
            List<CameraResolutionEnum> availableCameraResolutions = new List<CameraResolutionEnum>();
            foreach (var availableResolution in availableResolutions)
            {
                availableCameraResolutions.Add(CameraResolutionProperty.GetEnumFromResolution(availableResolution.Item1, availableResolution.Item2));
            }
            _logger.Debug($"VideoProcessor _PrepareAvailableResolutionsResponse: CameraUrl: {cameraUrl}, AvailableResolutions Count: {availableCameraResolutions.Count()}");
            
            var cameraResolutionsResponse = new CameraCommandInfo()
            {
                AvailableResolutions = availableCameraResolutions,
                CameraUrl = cameraUrl,
                CameraSettingsAction = CameraSettingsAction.GotAvailableResolutions,
            };
            return cameraResolutionsResponse;
        }

        /// <summary>
        /// Reads the current size from the device and replies with GotResolution; the values
        /// received into h and w are passed on in the order w, h.
        /// </summary>
        private CameraCommandInfo _GetResolutionFromCamera(string cameraUrl, OnvifDevice camera)
        {
            int h, w;
            camera.GetResolution(out h, out w);
            var cameraResolutionResponse = new CameraCommandInfo()
            {
                Resolution = CameraResolutionProperty.GetEnumFromResolution(w, h),
                CameraUrl = cameraUrl,
                CameraSettingsAction = CameraSettingsAction.GotResolution,
            };
            return cameraResolutionResponse;
        }

        /// <summary>
        /// Wraps a settings array and action in a CameraCommandInfo and sends it to the post
        /// processors.
        /// </summary>
        private void _PushCameraSettingsAsInfoPacketToPostProcessors(CameraSetting[] settings, CameraSettingsAction action)
        {
            var cameraCommandInfo =
                new CameraCommandInfo() {Settings = settings, CameraSettingsAction = action};
            _PushToPostProcessors(new InfoPacket(cameraCommandInfo));
        }

        /// <summary>
        /// Reads all camera settings through a ConfigDomain that is disposed before the array is
        /// returned.
        /// </summary>
        private static CameraSetting[] _GetCameraSettingsFromConfigDomain()
        {
            CameraSetting[] settings;
            using (var configDomain = new ConfigDomain(ConnectionStringHelper.ConfigConnectionString))
            {
                settings = configDomain.GetCameraSettings();
            }
            return settings;
        }

        /// <summary>
        /// Reads the configured extension once and caches it for the process lifetime. ".avi" and
        /// ".mp4" are kept as stored, "avi to .mp4" records as ".avi", and any other value falls
        /// back to ".mp4"; matching ignores case.
        /// </summary>
        private string _GetFileVideoExtension()
        {
            if(_cachedVideoExtension != null)
                return _cachedVideoExtension;

            string videoExtension = DatabaseHelper.ReadVideoExtensionFromStorage();
            switch (videoExtension.ToLower())
            {
                case ".avi":
                case ".mp4":
                    break;
                case ".avi to .mp4":
                    videoExtension = ".avi";
                    break;
                default:
                    videoExtension = ".mp4";
                    break;
            }

            _cachedVideoExtension = videoExtension;

            return _cachedVideoExtension;
        }

        private string _cachedVideoExtension;

        /// <summary>
        /// Carries out one PTZ command on the device. Movement and zoom commands are silently
        /// skipped for devices without PTZ, while an unknown action or direction throws and is
        /// logged by _OnCameraCommand.
        /// </summary>
        void _CameraPTZAction(CameraCommandInfo action, OnvifDevice camera)
        {
            switch (action.CameraPTZAction)
            {
                case CameraPTZCommandAction.GetPTZCapabilities:
                    // Capability comes from the cached device for the requested URL, which can
                    // differ from the fallback device passed in for the other stream.
                    var hasPTZCapabilities = _HasPTZCapabilities(action.CameraUrl);

                    _PushToPostProcessors(new InfoPacket(new CameraDeviceStatus()
                    {
                        CameraUrl = action.CameraUrl,
                        HasPTZCapabilities = hasPTZCapabilities,
                        IsConnected = camera.IsConnected,
                    }));
                    break;
                case CameraPTZCommandAction.SetSpeed:
                    // The incoming speed is scaled by 0.1, so a speed of 5 is sent to the device
                    // as 0.5.
                    camera.SetSpeed(action.Speed * 0.1);
                    break;
                case CameraPTZCommandAction.StopMoveZoom:
                    if (!camera.HasPTZCapabilities)
                        break;
                    camera.StopMoveZoom();
                    break;
                case CameraPTZCommandAction.StartContinousMove:
                    if (!camera.HasPTZCapabilities)
                        break;
                    switch (action.Direction)
                    {
                        case CameraPTDirection.Up:
                            camera.StartMoveUp();
                            break;
                        case CameraPTDirection.Down:
                            camera.StartMoveDown();
                            break;
                        case CameraPTDirection.Left:
                            camera.StartMoveLeft();
                            break;
                        case CameraPTDirection.Right:
                            camera.StartMoveRight();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case CameraPTZCommandAction.StartZoomIn:
                    if (!camera.HasPTZCapabilities)
                        break;
                    camera.StartZoomIn();
                    break;
                case CameraPTZCommandAction.StartZoomOut:
                    if (!camera.HasPTZCapabilities)
                        break;
                    camera.StartZoomOut();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The attribute lets this .NET Framework method catch AccessViolationException, which
        /// handlers otherwise do not receive.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void _OnNewInfo(IInfoBase info)
        {
            try
            {
                if (info.InfoType == InfoTypes.VideoDescription)
                {
                    _OnVideoDescription (info);
                }
                else if (info.InfoType == InfoTypes.RecorderCommandInfo)
                {
                    _logger.Info("RecorderCommandInfo");
                    var cmd = (RecordingCommandInfo)info;
                    // Stored before acting so that services started or switched later see the same
                    // command.
                    _currentRecordingCommand = cmd.RecordingCommand;
                    _OnRecorderCommand(cmd);
                }
                else if (info.InfoType == ExtensionInfoTypes.ExamInfo)
                {
                    _currentexamInfo = info as ExamInfo;
                }
                else if (info.InfoType == InfoTypes.CameraCommandInfo)
                {
                    _OnCameraCommand(info as CameraCommandInfo);
                }
                else if (info.InfoType == InfoTypes.CameraDeviceStatus)
                {
                    _OnCameraStatus (info as CameraDeviceStatus);
                }
                else if (info.InfoType == InfoTypes.AmplifierSetup
                    && (info as AmplifierSetup).RecordingMode == RecordingModes.QRS
                    && _currentVideoDescription != null)
                {
                    var description = Tools.Clone (_currentVideoDescription);
                    if (description.Camera1 != null)
                        description.Camera1.Record = false;
                    if (description.Camera2 != null)
                        description.Camera2.Record = false;
                    Push (new InfoPacket (description));
                }
            }
            catch(AccessViolationException ex)
            {
                // Disposing the VideoService can call an event not disposed in FF. So call the code again.
                _logger.Error(ex);
                try
                {
                    // Tears everything down and rebuilds from the last description before handling
                    // the failing info a second time; a second failure is only reported.
                    _Close();
                    _OnVideoDescription(_currentVideoDescription);
                    _OnNewInfo(info);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    _PushToPostProcessors(new IssuePacket(e));
                }
            }
            catch( Exception ex)
            {
                _logger.Error(ex);
                _PushToPostProcessors(new IssuePacket(ex));
            }
        }

        /// <summary>
        /// Set to 1 while a status is being processed; statuses arriving in that time are dropped,
        /// not queued.
        /// </summary>
        int _processingCameraDevicestatus = 0;
        /// <summary>
        /// Reacts to a connected camera. If no active service uses the URL, it completes a pending
        /// switch to that address when no recording is running or the new camera is not set to
        /// record. If an active service uses it, the camera's ONVIF device is configured. Null or
        /// disconnected statuses are ignored.
        /// </summary>
        void _OnCameraStatus(CameraDeviceStatus status)
        {
            if (System.Threading.Interlocked.CompareExchange(ref _processingCameraDevicestatus, 1, 0) != 0)
            {
                return;
            }
            try
            {
                if (status == null || (!status.IsConnected))
                {
                    return;
                }
            
                var cameraUrl = status.CameraUrl;
                lock (_videoServices)
                {
                    if (!(_videoServices.Count(x => (x.CameraDescription.CameraAddress == cameraUrl)) > 0))
                    {
                        lock (_newVideoServicesLock)
                        {
                            var cameraDesc = _newVideoServices?.FirstOrDefault(x => x.CameraDescription.CameraAddress == cameraUrl)?.CameraDescription;
                            if (cameraDesc != null && (!_currentRecordingCommand.Record || !cameraDesc.Record))
                            {
                                // The pending camera's port gives the stream: 5556 is stream 0 and
                                // every other port stream 1.
                                var streamNo = (cameraDesc.Port == 5556) ? 0 : 1;
                                _ReplaceVideoServices(streamNo);
                            }
                        }
                        return;
                    }

                    try
                    {
                        _ConfigureOnvif(cameraUrl);
                    }
                    catch (Exception e)
                    {
                        _logger.Info("Camera status Error: " + cameraUrl, e);
                    }
                }
            }
            finally
            {
                System.Threading.Interlocked.Exchange (ref _processingCameraDevicestatus, 0);
            }
        }

        /// <summary>
        /// Completes a switch in a fixed order: update the in-memory settings, publish the new
        /// description, save the settings, then swap the services. Any failure reports an issue and
        /// cancels the switch. The pending entry is removed at the end either way.
        /// </summary>
        private void _ReplaceVideoServices(int streamNo)
        {
            CameraDescription newDescription;
            if (!_newCameraDescription.TryGetValue(streamNo, out newDescription))
            {
                return;
            }
            _logger.Info($"Replacing Video settings for stream {streamNo}");
            try
            {
                if (_newVideoServices != null && _newVideoServices.Count > 0)
                {
                    _PrepareCamerasSettings (newDescription, streamNo);
                    _SendVideoDescriptionForSwitch (newDescription, streamNo);
                    _WriteCameraSettingsToDatabase (_cameraSettings);
                    _ResetVideoServices (newDescription.CameraAddress, streamNo);
                }
            }
            catch (Exception e)
            {
                _logger.Info("Error Changing VideoServices: " + newDescription?.CameraAddress, e);
                _PushToPostProcessors(new IssuePacket(new Exception("Could not connect to the Camera")));
                _CancelCameraSwitch(streamNo);
            }
            _newCameraDescription.TryRemove(streamNo, out newDescription);
        }
        
        /// <summary>
        /// Swaps services for one stream under the _videoServices lock. The old service for the
        /// stream is stopped, disposed and forgotten with its callback and ONVIF device. Pending
        /// services with a matching stream id are opened and moved into the active list.
        /// </summary>
        private void _ResetVideoServices(string cameraUrl, int streamNo)
        {
            if (_newVideoServices == null)
            {
                return;
            }
            lock (_videoServices)
            {                
                // Counts are only logged; a larger pending list is unexpected but the swap still
                // goes ahead.
                var prevCount = _videoServices.Count;
                var newCount = _newVideoServices.Count;
                if (newCount > prevCount)
                {
                    _logger.Warn($"Unexpected: replacing {prevCount} videoservices " +
                        $"with {newCount} new services. " +
                        $"Expected at most {prevCount}. This may indicate duplicate services in _newVideoServices.");
                }
                else
                {
                    _logger.Info($"{prevCount} videoservices are being replaced by {newCount} new services");
                }

                var oldService = _videoServices.FirstOrDefault(vs => vs.StreamId == streamNo);
                if (oldService != null)
                {
                    string address = oldService.CameraDescription.CameraAddress;
                    _StopRecording(oldService);
                    _DisposeVideoService(address);
                    _RemoveCallbackDude(address);
                }

                if (_videoServices.FirstOrDefault(xx => xx.CameraDescription.CameraAddress == cameraUrl) == null)
                {
                    lock (_newVideoServicesLock)
                    {
                        foreach (var newService in _newVideoServices)
                        {
                            // Accepts the stream id itself or that id plus half the previous
                            // count; with two old services and stream 1 that is ids 1 and 2, with
                            // four old services and stream 0 it is ids 0 and 2.
                            if (newService.StreamId == streamNo || newService.StreamId == streamNo + prevCount/2)
                            {
                                newService.OpenVideoHost ();
                                _videoServices.Add(newService);
                            }
                        }
                    }
                    // dispose is false because the moved services are now active and must stay
                    // open.
                    _RemoveNewVideoService (cameraUrl, false);
                }
            }
        }

        /// <summary>
        /// Only addresses starting with "rtsp" get ONVIF configuration; others are treated as local
        /// sources.
        /// </summary>
        private bool _isIPCamera(string address)
        {
            return address.StartsWith("rtsp");
        }
        
        /// <summary>
        /// Non-IP sources are reported as connected without PTZ right away. IP cameras are
        /// configured once per URL on a background task that creates the ONVIF device, stores it
        /// and publishes its status. The check and the add happen under one lock so two callers
        /// cannot start two tasks for the same URL.
        /// </summary>
        private void _ConfigureOnvif(string cameraUrl)
        {
            if (!_isIPCamera(cameraUrl))
            {
                _infoManager.SetInfo(new CameraDeviceStatus()
                {
                    CameraUrl = cameraUrl,
                    HasPTZCapabilities = false,
                    IsConnected = true,
                });
                return;
            }

            var key = cameraUrl;

            lock (_configureTasksForCamera)
            {
                if (_configureTasksForCamera.ContainsKey(key) ||
                    _cameraOnvifDeviceDict.ContainsKey(cameraUrl))
                {
                    _logger.Info($"Onvif configuration already set for camera: {cameraUrl}");
                    return;
                }
                _configureTasksForCamera.TryAdd(key, Task.Run(() =>
                {
                    try
                    {
                        var uri = new Uri(cameraUrl);
                        _logger.Info($"Creating OnvifDevice and configuring Camera: {cameraUrl}");
                        // Credentials come from the user info part of the camera URL; either value
                        // is empty when absent.
                        var device = new OnvifDevice(uri, GetUsername(uri), GetPassword(uri));
                        _logger.Info($"Starting Configuration of Camera: {cameraUrl}");
                        device.ConfigureOnvifDevice();
                        
                        // The camera clock is set to UTC only when shared cameras are disabled, so
                        // a camera used by several systems keeps its own time.
                        if (!DatabaseHelper.IsSharedCamerasEnabled())
                        {
                            _logger.Info($"Setting Time on camera: {cameraUrl}");
                            device.SetTime(TimeTools.Now, "GMT+0");
                        }
                        
                        _logger.Debug($"Adding OnvifDevice to dict, device hash: {device.GetHashCode()}, dict size: {_cameraOnvifDeviceDict.Count()}");
                        _cameraOnvifDeviceDict[cameraUrl] = device;
                        _infoManager.SetInfo(new CameraDeviceStatus()
                        {
                            CameraUrl = cameraUrl,
                            HasPTZCapabilities = device.HasPTZCapabilities,
                            IsConnected = true,
                        });
                        _logger.Info($"Finished Configuring Camera:{cameraUrl}");
                    }
                    catch (Exception e)
                    {
                        _logger.Info("Configure Camera Error: " + cameraUrl, e);

                        // A failed configuration also cancels any pending switch whose target is
                        // this URL.
                        foreach (var x in _newCameraDescription.Where(x => x.Value.CameraAddress == cameraUrl))
                        {
                            _CancelCameraSwitch(x.Key);
                        }
                    }
                    finally
                    {
                        Task removedTask;
                        // Removing the task entry lets a later status retry configuration when no
                        // device was stored.
                        _configureTasksForCamera.TryRemove(key, out removedTask);
                    }
                }));
            }
        }

        /// <summary>
        /// Handles a new description. Empty ones are ignored. When a description is already
        /// current, a different camera on stream 1, or on stream 2 when both descriptions have one,
        /// starts a switch. Hosts are updated only while no switch is pending, and the first
        /// description received becomes the current one.
        /// </summary>
        private void _OnVideoDescription(IInfoBase info)
        {
            var v = info as VideoDescription;
            if (v?.CameraDescriptions == null|| !v.CameraDescriptions.Any())
            {
                return;
            }
            if (_cameraSettings == null)
                _cameraSettings = _GetCameraSettingsFromConfigDomain().ToArray();
            
            if (_currentVideoDescription != null)
            {
                if (v?.Camera1 != null)
                {
                    var new1 = v.Camera1.CameraAddress;
                    var old1 = _currentVideoDescription.Camera1.CameraAddress;
                    // SameCamera compares camera identity rather than raw strings, so another
                    // stream of the same camera does not start a switch.
                    if (!CameraResolutionProperty.SameCamera(new1, old1))
                    {
                        _StartNewCameraStreams(v,0);
                    }
                
                    if (v.Camera2 != null && _currentVideoDescription.Camera2 != null)
                    {
                        var new2 = v.Camera2.CameraAddress;
                        old1 = _currentVideoDescription.Camera2.CameraAddress;
                        if (!CameraResolutionProperty.SameCamera(new2, old1))
                        {
                            _StartNewCameraStreams(v, 1);
                        }
                    }
                }
            }

            //_newCameraDescription is initially empty if server is started.
            if (_newCameraDescription.IsEmpty)
            {
                _AddAndOrUpdateHosts(v);

                if (_currentVideoDescription == null)
                {
                    _currentVideoDescription = v;
                }
            }
        }

        /// <summary>
        /// Starts a switch of one stream to the camera whose key the description lists for that
        /// stream. Each of its descriptions not already current is started, unless the other stream
        /// is already switching to the same camera. Video entries reserve the stream in
        /// _newCameraDescription before starting; errors report an issue and cancel the switch.
        /// </summary>
        private void _StartNewCameraStreams(VideoDescription videoDescription, int streamNo)
        {
            if (_newCameraDescription.ContainsKey(streamNo))
            {
                _logger.Info($"Already started switch for camera stream {streamNo}");
                return;
            }
            _logger.Info("Create services for new camera");
            var otherStreamNo = (streamNo == 0) ? 1 : 0;
            CameraDescription otherCamera;
            _newCameraDescription.TryGetValue(otherStreamNo, out otherCamera);
            
            try
            {
                var cameraKeyTest = streamNo == 0 ? videoDescription.Camera1.CameraKey : videoDescription.Camera2.CameraKey;

                foreach (var cameraDescription in videoDescription
                    .CameraDescriptions.Where(c => c.CameraKey == cameraKeyTest)
                    )
                {
                    if (!_currentVideoDescription.CameraDescriptions.Contains(cameraDescription))
                    {
                        //Making sure that Main or/and Secondary camera always start 
                        if (otherCamera == null ||
                            !CameraResolutionProperty.SameCamera(otherCamera.CameraAddress, cameraDescription.CameraAddress))
                        {
                            if (cameraDescription.Type == CameraDescription.CameraType.External)
                            {
                                // External entries do not reserve a stream; their number is offset
                                // by the video camera count, so stream 0 with two current video
                                // cameras uses 2.
                                _StartNewCamera(cameraDescription, streamNo + _currentVideoDescription.CameraDescriptions.Count(x => x.Type == CameraDescription.CameraType.Video));
                            }
                            else if (_newCameraDescription.TryAdd(streamNo, cameraDescription))
                            {
                                _StartNewCamera(cameraDescription, streamNo);
                            }
                            else
                            {
                                _logger.Warn("Not able to add camera, must already be switching");
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Could not connect to the selected camera", e);
                _PushToPostProcessors(new IssuePacket(new Exception("Could not connect to the Camera")));
                _CancelCameraSwitch(streamNo);
            }            
        }

        /// <summary>
        /// Creates a pending service for a camera unless one already exists, among active or
        /// pending services, for the same address and type. In either duplicate case the stream's
        /// pending switch is dropped. New video cameras are also configured over ONVIF and, while a
        /// recording runs and the camera is set to record, start recording at once. Errors are
        /// logged and rethrown.
        /// </summary>
        private void _StartNewCamera(CameraDescription cameraDescription, int streamNo)
        {
            try
            {
                bool isExternal = cameraDescription.Type == CameraDescription.CameraType.External;

                // External USB sources get no service here.
                if (isExternal && cameraDescription.Protocol == "usb")
                    return;
                
                var currentWithAddress = _videoServices.FirstOrDefault(x => x.CameraDescription.CameraAddress.Equals(cameraDescription.CameraAddress) && x.CameraDescription.Type == cameraDescription.Type);
                if (currentWithAddress != null)
                {
                    if (!isExternal)
                    {
                        _logger.Info(
                            $"_StartNewCamera: service already live in _videoServices for {cameraDescription.CameraAddress}, removing pending switch for stream {streamNo}.");
                        CameraDescription streamReq;
                        _newCameraDescription.TryRemove(streamNo, out streamReq);
                    }
                    return;
                }
                lock (_newVideoServicesLock)
                {

                    if (_newVideoServices == null)
                    {
                        _newVideoServices = new List<VideoWcfServiceLogics>();
                    }

                    var newWithAddress = _newVideoServices.FirstOrDefault(x => x.CameraDescription.CameraAddress.Equals(cameraDescription.CameraAddress) && x.CameraDescription.Type == cameraDescription.Type);

                    if (newWithAddress != null)
                    {
                        if (!isExternal)
                        {
                            _logger.Info($"_StartNewCamera: service already pending in _newVideoServices for {cameraDescription.CameraAddress}, removing pending switch for stream {streamNo}.");
                            CameraDescription streamReq;
                            _newCameraDescription.TryRemove(streamNo, out streamReq);
                        }
                        return;
                    }

                    var service = _CreateVideoService(cameraDescription, streamNo, true);
                    if (service == null)
                    {
                        _logger.Error($"_StartNewCamera: _CreateVideoService returned null for {cameraDescription.CameraAddress}.");
                        if (!isExternal)
                        {
                            CameraDescription streamReq;
                            _newCameraDescription.TryRemove(streamNo, out streamReq);
                        }
                        return;
                    }

                    _newVideoServices.Add(service);

                    if (isExternal)
                        return;
                    
                    try
                    {
                        _ConfigureOnvif(cameraDescription.CameraAddress);
                    }
                    catch(Exception e)
                    {
                        _logger.Error(e);
                    }

                    // ShouldRecord is set even when recording is not running, so a later start
                    // knows whether this camera takes part.
                    service.ShouldRecord = cameraDescription.Record;

                    if (_currentRecordingCommand.Record && cameraDescription.Record)
                    {
                        Task.Run(() =>
                        {
                            _logger.Debug($"Start Recording on new Camera");
                            // Stopping the timer first makes _StartRecording create a fresh one,
                            // so the split interval restarts with the new camera.
                            _StopFileSplitTimer();
                            _StartRecording(service);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Undoes a pending switch only when one exists for the stream. Pending and active services
        /// with the target address are disposed, then the description is published again using the
        /// camera still on the stream, or the current description when none is left.
        /// </summary>
        private void _CancelCameraSwitch(int streamNo)
        {            
            CameraDescription description;
            if (_newCameraDescription.TryRemove(streamNo, out description))
            {
                _RemoveNewVideoService(description.CameraAddress, true);
                _DisposeVideoService(description.CameraAddress);

                var cameraInUse = _videoServices.FirstOrDefault(v => v.StreamId == streamNo);
                var cameraDescr = cameraInUse?.CameraDescription;

                _SendVideoDescriptionForSwitch(cameraDescr, streamNo);
            }
        }

        /// <summary>
        /// Applies each camera description with an address to the host list, all under the
        /// _videoServices lock.
        /// </summary>
        private void _AddAndOrUpdateHosts(VideoDescription videoDescription)
        {
            lock (_videoServices)
            {
                foreach (var c in videoDescription.CameraDescriptions)
                {
                    if (c.CameraAddress == null)
                        continue;
                    _AddAndOrUpdateHost(c);
                }
            }
        }

        /// <summary>
        /// Moves the active status for the stream to the target camera's settings entry and sets
        /// the previous holder to NotActive; nothing changes when they already match. Errors, such
        /// as a missing entry, are logged and rethrown so the caller cancels the switch.
        /// </summary>
        private void _PrepareCamerasSettings(CameraDescription cameraDescription, int streamNo)
        {
            try
            {

                var currentSetStatus = streamNo == 0 ? CameraSetStatusEnum.ActiveAsCamera1 : CameraSetStatusEnum.ActiveAsCamera2;

                CameraSetting targetCamera = _cameraSettings.FirstOrDefault(x => x.CameraKey == cameraDescription.CameraKey);
                CameraSetting currentCamera = _cameraSettings.FirstOrDefault(s => s.SetStatus == currentSetStatus);


                if (targetCamera.CameraKey != currentCamera.CameraKey)
                {
                    targetCamera.SetStatus = currentSetStatus;
                    currentCamera.SetStatus = CameraSetStatusEnum.NotActive;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error Changing CameraSettings", e);
                throw;
            }
        }

        /// <summary>
        /// Builds and publishes a description that keeps the other stream's camera and puts the
        /// given camera on this stream, marks the stream to reset and makes it current. With no
        /// camera given, the current description is published again unchanged.
        /// </summary>
        private void _SendVideoDescriptionForSwitch(CameraDescription cameraDescription, int streamNo)
        {
            if (cameraDescription == null)
            {
                _infoManager.SetInfo(_currentVideoDescription);
                return;
            }

            VideoDescription newDescriptor;
            // Without a second camera the new description has only the given camera, whatever the
            // stream number.
            if (_currentVideoDescription.Camera2 == null)
            {
                newDescriptor = new VideoDescription(new[] { cameraDescription }, true);
            }
            else
            {
                if (streamNo == 0)
                {
                    var camera2 = _currentVideoDescription.Camera2;
                    newDescriptor = new VideoDescription(new[] { cameraDescription, camera2 }, true);
                }
                else
                {
                    var camera1 = _currentVideoDescription.Camera1;
                    newDescriptor = new VideoDescription(new[] { camera1, cameraDescription }, true);
                }
            }
            ResetVideoStreamEnum resetStreamEnum = (streamNo == 0)
                ? ResetVideoStreamEnum.Stream1
                : ResetVideoStreamEnum.Stream2;
            newDescriptor.StreamToReset = resetStreamEnum;
            newDescriptor.CameraSettings = _cameraSettings;
            _currentVideoDescription = newDescriptor;
            _infoManager.SetInfo(newDescriptor);
        }

        /// <summary>
        /// Under the service lock, starts saving when the command says record, the amplifier is not
        /// in Calibration or SubjectGrounded mode and the service is not saving yet. It stops
        /// saving when the command says stop and the service is saving.
        /// </summary>
        private void _CheckCameraRecording(RecordingCommandInfo command, VideoWcfServiceLogics camera)
        {
            _logger.Info("_CheckCameraRecording: " + camera.CameraDescription.CameraAddress);
            lock (camera)
            {
                _logger.Info("Start IsVideoSave");
                var isRecording = camera.IsVideoSave;
                _logger.Info("After IsVideoSave: " + isRecording.ToString());
                if (command.RecordingCommand.Record)
                {
                    _logger.Info("Check Recording");
                    if (command.RecordingCommand.AmplifierMode != AmplifierModes.Calibration &&
                        command.RecordingCommand.AmplifierMode != AmplifierModes.SubjectGrounded &&
                        !isRecording)
                    {
                        _logger.Info("Initiate _StartRecording");
                        _StartRecording(camera);
                    }
                }
                else if (isRecording)
                {
                    _logger.Info("Initiate _StopRecording to stop");
                    _StopRecording(camera);
                }
            }
        }
        
        /// <summary>
        /// Applies a recording command to every video service, working on a snapshot of the list so
        /// the lock is not held during slow start or stop calls.
        /// </summary>
        private void _OnRecorderCommand(RecordingCommandInfo command)
        {
            List<VideoWcfServiceLogics> lst;
            lock (_videoServices)
            {
                lst = new List<VideoWcfServiceLogics>(_videoServices);
            }
            foreach (var service in lst)
            {
                if (service.CameraDescription.Type == CameraDescription.CameraType.Video)
                {
                    // A stop while saving with avi to mp4 conversion enabled runs synchronously,
                    // so the save has ended when this call returns; every other case runs in the
                    // background.
                    if (!command.RecordingCommand.Record && service.IsVideoSave && DatabaseHelper.IsAvi2Mp4Conversion())
                    {
                        _CheckCameraRecording(command, service);                    
                    }
                    else
                    {
                        Task.Run(() =>
                        {
                            _CheckCameraRecording(command, service);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Gives the record flag for camera 1 or 2 from the current description, true when none
        /// exists yet; other numbers throw.
        /// </summary>
        private bool _GetShouldRecordCamera(int cameraNumber)
        {
            if (_currentVideoDescription == null)
                return true;
            switch (cameraNumber)
            {
                case 1:
                    return _currentVideoDescription.RecordCamera1;
                case 2:
                    return _currentVideoDescription.RecordCamera2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(cameraNumber), "camera number can only be 1 or 2");
            }
        }

        /// <summary>
        /// Starts saving on a snapshot of every service, external ones included; each start still
        /// checks the license and recording mode.
        /// </summary>
        public void StartRecording()
        {
            _logger.Info("StartRecording()");

            List<VideoWcfServiceLogics> lst;
            lock (_videoServices)
            {
                lst = new List<VideoWcfServiceLogics>(_videoServices);
            }
            foreach (var l in lst)
            {
                _StartRecording(l);
            }
        }

        /// <summary>
        /// Under the service lock, starts a file named after the service's stream id and makes sure
        /// the split timer runs. Nothing is saved without a video license or in QRS recording mode.
        /// </summary>
        private void _StartRecording(VideoWcfServiceLogics camera)
        {
            lock (camera)
            {
                _logger.InfoFormat("License to save to video: {0}", _HasVideoLicense());

                if (_HasVideoLicense()
                    && _currentRecordingCommand.RecordingMode != RecordingModes.QRS
                    )
                {
                    var streamId = camera.StreamId;
                    var fileName = _GetNextFileName(streamId.ToString());

                    _logger.InfoFormat("Calling SaveToVideoFile for {0}", fileName);
                    camera.StartVideoSave(fileName);
                    _SetupFileSplitTimer();
                }
            }           
        }

        /// <summary>
        /// Creates the one shared, repeating split timer if none exists. The interval comes from
        /// the description's split time in minutes, for example 10 giving 600 s, else from the
        /// VideoFileSizeSecs app setting, else 300 s; the seconds are multiplied by 1000 for the
        /// timer.
        /// </summary>
        private void _SetupFileSplitTimer()
        {
            lock (_splitter)
            {
                if (_fileSplitTimer != null)
                {
                    _logger.Info("Video file splitter already running");
                    return;
                }

                double splitTimeSec = 0;

                if (_currentVideoDescription.VideoFileSplitTimeMins != null)
                {
                        splitTimeSec = (_currentVideoDescription.VideoFileSplitTimeMins ?? 5) * 60;
                }
                
                else if (!double.TryParse(ConfigurationManager.AppSettings["VideoFileSizeSecs"], out splitTimeSec))
                {
                    splitTimeSec = 300; // 5 minutes * 60 seconds
                }
                _logger.InfoFormat("Creating a video file splitter for {0} seconds.", splitTimeSec);
                _fileSplitTimer = new Timer(splitTimeSec * 1000);   //convert to miliseconds
                _fileSplitTimer.Elapsed += _SplitFiles;
                _fileSplitTimer.AutoReset = true;
                _fileSplitTimer.Start();
            }
        }

        /// <summary>
        /// Stops the timer and clears the field so the next _SetupFileSplitTimer creates a new one.
        /// </summary>
        private void _StopFileSplitTimer()
        {
            lock (_splitter)
            {
                if (_fileSplitTimer != null)
                {
                    _logger.Info("Stop file splitter");
                    _fileSplitTimer.Stop();
                    _fileSplitTimer = null;
                }
            }
        }
        
        /// <summary>
        /// Builds the next file path as the folder, the stream id and the UTC time in the form
        /// yyyy-MM-dd_HH_mm_ss with a trailing Z, plus the configured extension. The folder is
        /// created when missing.
        /// </summary>
        private string _GetNextFileName(string streamId)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if(_currentexamInfo != null) { 
                folder = Path.GetDirectoryName(_currentexamInfo.RecordedPath) + "\\"; // ensure trailing slash
            }
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            var dateTime = DateTime.UtcNow;
            var prefix = dateTime.ToString("yyyy-MM-dd") + "_" + dateTime.ToString("HH_mm_ss") + "Z";
            var file = Path.ChangeExtension(folder + streamId + "_" + prefix, _GetFileVideoExtension());
            _logger.Debug("Next file : " + file);
            return file;
        }

        /// <summary>
        /// Runs on each timer tick. Every video service in a snapshot gets a new file name with the
        /// current time and splits on its own task under its own lock, so a split cannot run at the
        /// same time as a start or stop on that service. Errors are logged per service.
        /// </summary>
        private void _SplitFiles(object sender, EventArgs e)
        {
            try
            {
                _logger.Info("Splitting video");
                List<VideoWcfServiceLogics> lst;
                lock (_videoServices)
                {
                    lst = new List<VideoWcfServiceLogics>(_videoServices);
                }
                foreach (var service in lst)
                {
                    if (service.CameraDescription.Type == CameraDescription.CameraType.Video)
                        Task.Run(() =>
                        {
                            try
                            {
                                lock (service)
                                {
                                    var fileName = _GetNextFileName(service.StreamId.ToString());
                                    service.SplitFile(fileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex);
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Stops saving on a snapshot of all active services.
        /// </summary>
        private void _StopRecording()
        {
            _logger.Info("_StopRecording()");

            List<VideoWcfServiceLogics> lst;
            lock (_videoServices)
            {
                lst = new List<VideoWcfServiceLogics>(_videoServices);
            }
            foreach (var l in lst)
            {
                _StopRecording(l);
            }
        }

        /// <summary>
        /// Stops saving under the service lock so it does not overlap a start or split on the same
        /// service.
        /// </summary>
        private void _StopRecording(VideoWcfServiceLogics camera)
        {
            lock (camera)
            {
                string address = camera.CameraDescription?.CameraAddress;
                _logger.InfoFormat("Calling StopVideoSave for {0}", address);
                camera.StopVideoSave();
            }
        }

        /// <summary>
        /// Keeps only the last folder name and the file name, for example "b\c.mp4" from
        /// "C:\a\b\c.mp4".
        /// </summary>
        public static string GetFileNameWithSubFolder(string filePath)
        {
            return Path.Combine(Path.GetDirectoryName(filePath).Split(Path.DirectorySeparatorChar).Last(), Path.GetFileName(filePath));
        }

        /// <summary>
        /// Volatile so a second Dispose on another thread sees the flag and returns.
        /// </summary>
        private volatile bool _isDisposing = false;

        protected override void Dispose(bool disposing)
        {
            if (_isDisposing)
            {
                return;
            }
            _isDisposing = true;
            _Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stops the timer before stopping recording so no split runs on a stopped service, then
        /// disposes all active and pending services and drops the callback handlers.
        /// </summary>
        private void _Close()
        {
            _StopFileSplitTimer();
            _StopRecording();
            _DisposeVideoService();
            _callbackDudes.Clear();
        }
        /// <summary>
        /// Public stop that also stops the split timer; errors are logged rather than thrown.
        /// </summary>
        public void StopRecording()
        {
            try
            {
            _StopFileSplitTimer();
            _StopRecording();
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Disposes and clears every active service, then every pending one.
        /// </summary>
        private void _DisposeVideoService()
        {
            lock (_videoServices)
            {
                foreach (var videoService in _videoServices)
                {
                    _logger.DebugFormat("Disposing instance {0}", videoService.CameraDescription.CameraAddress);
                    videoService.Dispose();
                }
                _videoServices.Clear();
            }

            _DisposeNewVideoService();
        }


        private void _DisposeNewVideoService()
        {
            if (_newVideoServices != null)
            {
                lock (_newVideoServicesLock)
                {
                    foreach (var newVideoService in _newVideoServices)
                    {
                        _logger.DebugFormat("Disposing instance {0}", newVideoService.CameraDescription.CameraAddress);
                        newVideoService.Dispose();
                    }
                    _newVideoServices.Clear();
                }
            }
        }

        /// <summary>
        /// Disposes and removes every active service whose address is the same camera as the given
        /// one. Indices go from last to first so RemoveAt does not shift entries not yet visited.
        /// The callback registered under the given address is unregistered first.
        /// </summary>
        private void _DisposeVideoService(string cameraAddress)
        {
            if (_videoServices == null)
            {
                return;
            }

            try
            {
                lock (_videoServices) {
                    ((from i in Enumerable.Range(0, _videoServices.Count).Reverse()
                      where CameraResolutionProperty.SameCamera (_videoServices[i].CameraDescription.CameraAddress, cameraAddress)
                        select i)).ToList().ForEach(i =>
                        {
                            _logger.DebugFormat("Disposing instance {0}",
                            _videoServices[i].CameraDescription.CameraAddress);
                            FFCallbackDude callbackDude;
                            if (_callbackDudes.TryGetValue(cameraAddress, out callbackDude))
                            {
                                _videoServices[i].UnRegisterCallBack(callbackDude.OnFFEvent);
                            }
                            _videoServices[i].Dispose();
                            _videoServices.RemoveAt(i);
                        });
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in disposing video service", ex);
            }
        }

        /// <summary>
        /// Removes pending services for the same camera, disposing them only when asked; callers
        /// pass false when the service was moved into the active list. Indices are collected in
        /// descending order so each removal leaves the remaining indices valid.
        /// </summary>
        private void _RemoveNewVideoService(string cameraAddress, bool dispose)
        {
            if (_newVideoServices == null)
            {
                return;
            }
            try
            {
                var streamList = (from i in Enumerable.Range(0, _newVideoServices.Count).Reverse()
                    where CameraResolutionProperty.SameCamera(_newVideoServices[i].CameraDescription.CameraAddress, cameraAddress)
                    select i).ToList();
                
                lock (_newVideoServicesLock) {
                    foreach (int i in streamList)
                    {
                        if (dispose)
                        {
                            _logger.DebugFormat("Disposing instance {0}", _newVideoServices[i].CameraDescription.CameraAddress);
                            FFCallbackDude callbackDude;
                            if (_callbackDudes.TryGetValue(cameraAddress, out callbackDude))
                            {
                                _newVideoServices[i].UnRegisterCallBack(callbackDude.OnFFEvent);
                            }
                            _newVideoServices[i].Dispose();
                        }
                        _newVideoServices.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in disposing video service", ex);
            }
        }

        /// <summary>
        /// Forgets the callback handler and the cached ONVIF device for the address, so the next
        /// connected status for it configures the camera again.
        /// </summary>
        private void _RemoveCallbackDude(string cameraAddress)
        {
            if (_callbackDudes == null)
            {
                return;
            }
            try
            {
                _logger.InfoFormat("Remove OnvifDevice: {0}", cameraAddress);
                _callbackDudes.Remove(cameraAddress);
                OnvifDevice device=null;
                if (!_cameraOnvifDeviceDict.TryRemove(cameraAddress, out device))
                {
                    _logger.InfoFormat("Unable to Remove OnvifDevice: {0}", cameraAddress);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error removing _callbackDude when disposing video: ", ex);
            }
        }

        /// <summary>
        /// Resets the wrapper clock, then tells post processors the time base changed by pushing a
        /// timing packet with DateTime.MinValue and the current time.
        /// </summary>
        public void ResetVideoTime(DateTime now, long performanceCount)
        {
            ResetTime(now, performanceCount);
            _PushToPostProcessors(new TimingInfoPacket(DateTime.MinValue, TimeTools.Now));
        }

        /// <summary>
        /// Fills encoder and source settings from USBCameraParametersConfig.config. Each value that
        /// parses as an integer overwrites its default and others are left alone. Any exception,
        /// such as a missing file or key, is logged and false is returned with whatever values were
        /// set before it.
        /// </summary>
        private bool _GetUSBSettingsFromConfig(out EncoderSettings settings, SourceSettings sourceSettings)
        {
            settings = new EncoderSettings();

            try
            {
                ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = "USBCameraParametersConfig.config";
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
                int value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoH264Profile"].Value, out value))
                    settings.profile = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoConstantRateFactor"].Value, out value))
                    settings.crf = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoGOP"].Value, out value))
                    settings.gop = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoMaxBFrames"].Value, out value))
                    settings.bframes = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoRefFrames"].Value, out value))
                    settings.refs = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoWidth"].Value, out value))
                    settings.width = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoHeight"].Value, out value))
                    settings.height = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoMaxBitrate"].Value, out value))
                    settings.videoBitrate = value;
                if (Int32.TryParse(config.AppSettings.Settings["VideoFrameRate"].Value, out value))
                    settings.framerate = value;
                if (Int32.TryParse(config.AppSettings.Settings["AudioSampleRate"].Value, out value))
                    settings.audioSamplerate = value;
                if (Int32.TryParse(config.AppSettings.Settings["AudioChannels"].Value, out value))
                    settings.audioChannels = value;
                if (Int32.TryParse(config.AppSettings.Settings["AudioBitrate"].Value, out value))
                    settings.audioBitrate = value;

                if (Int32.TryParse(config.AppSettings.Settings["VideoLatencyMS"].Value, out value))
                    sourceSettings.videoLatencyMs = value;
                if (Int32.TryParse(config.AppSettings.Settings["AudioLatencyMS"].Value, out value))
                    sourceSettings.audioLatencyMs = value;

                return true;
            }
            catch (Exception ex)
            {
                _logger.Info("EncodingParameteresConfig file not found, using defaults", ex);
            }

            return false;
        }


        /// <summary>
        /// Handles wrapper events for one camera address and the host number given at creation,
        /// passing results on through the push and reset callbacks.
        /// </summary>
        private class FFCallbackDude
        {
            private readonly int _host;
            private readonly System.Action<IPacket> _push;
            private readonly System.Action<int> _resetCameras;
            private readonly string _cameraUrl;
            private readonly string _cameraIP;
            /// <summary>
            /// Last connection status seen, used to report only changes.
            /// </summary>
            private SourceConnectionStatusArgs _lastSourceConnectionStatusArgs;
            private ConcurrentDictionary<string, OnvifDevice> _cameraOnvifDeviceDict;

            /// <summary>
            /// For non-USB cameras the URL is parsed for its host name; a USB camera keeps the raw
            /// string instead.
            /// </summary>
            public FFCallbackDude(int host, string cameraUrl, Action<IPacket> push, ConcurrentDictionary<string, OnvifDevice> cameraOnvifDeviceDict, Action<int> resetCameras, bool usbCamera)
            {
                _host = host;
                _cameraUrl = cameraUrl;

                if (!usbCamera)
                {
                    var uri = new Uri(cameraUrl);
                    _cameraIP = uri.DnsSafeHost;
                }
                else
                {
                    _cameraIP = cameraUrl;
                }
                _push = push;
                _cameraOnvifDeviceDict = cameraOnvifDeviceDict;
                _resetCameras = resetCameras;
            }

            /// <summary>
            /// Handles each event on a thread-pool task so the wrapper's callback returns at once;
            /// handler errors are logged and pushed as issues.
            /// </summary>
            public void OnFFEvent(EventArgs args)
            {
                Task.Run(() =>
                {
                    try
                    {
                        _FFEventCallbackHandler(args, _host);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        _push.Invoke(new IssuePacket(e));
                    }
                });
            }

            /// <summary>
            /// Dispatches by event type: sync point, file ready, wrapper message or connection
            /// status; other event types are ignored.
            /// </summary>
            private void _FFEventCallbackHandler(EventArgs args, int callerId)
            {
                _logger.Debug("_FFEventCallbackHandler");
                var syncEventArgs = args as SyncPointEventArgs;
                if (syncEventArgs != null)
                {
                    var debug = string.Format(
                        "Syncpoint arrived. Filepos: {0:G}, System clock {1:HH:mm:ss.ffff}",
                        syncEventArgs.videoTime, syncEventArgs.PCTime);
                    _logger.Info(debug);

                    var msg = new VideoSyncPacket
                    {
                        PCSyncPoint = new VideoSyncPointFactory(Path.GetFileName(syncEventArgs.fileName))
                            .Create(
                                syncEventArgs.PCTime,
                                syncEventArgs.videoTime,
                                syncEventArgs.isGood,
                                callerId)
                    };
                    _push.Invoke(msg);

                    // A sync point less than 10 ms into the video position asks for a camera reset
                    // for this host.
                    if (syncEventArgs.videoTime.TotalMilliseconds < 10)
                    {
                        _resetCameras.Invoke(_host);
                    }
                    return;
                }

                var videoFileReadyArgs = args as VideoFileReadyEventAgrs;
                if (videoFileReadyArgs != null)
                {
                    _push.Invoke(new InfoPacket(new VideoFileReadyInfo
                    {
                        VideoFileName = videoFileReadyArgs.fileName,
                    }));
                    return;
                }

                var info = args as FFMessageEventArgs;
                if (info != null)
                {
                    // Any message becomes an issue packet named after the message type; only
                    // FileSinkError adds explanatory text and an error log.
                    if (info.message == FFMessageType.FileSinkError)
                    {
                        var message = "FileSinkError from FF. Most likely we are trying to write PCM audio to mp4 file or AAC audio to avi file.";
                        _push.Invoke(new IssuePacket(new IssuePacketHeader(IssueStatus.NotSpecified, ((FFMessageEventArgs)args).message.ToString(), message)));
                        _logger.Error(message);
                    }
                    else
                    {

                        _push.Invoke(new IssuePacket(new IssuePacketHeader(IssueStatus.NotSpecified, ((FFMessageEventArgs)args).message.ToString(), "")));
                    }
                    return;
                }

                var update = args as SourceConnectionStatusArgs;
                if (update != null)
                {
                    _logger.Debug($"OnFFEvent, cameraIP: {_cameraIP}, msg: {update.message}");
                    //Get an update only when the status actually changes or when you receive the first event with success status.
                    if ((_lastSourceConnectionStatusArgs == null && update.status == ConnectionStatus.Success) ||
                        ((_lastSourceConnectionStatusArgs != null) &&
                         _lastSourceConnectionStatusArgs.status != update.status))
                    {
                        // The device may be registered under the camera's high or low stream URL,
                        // so both are tried and the high stream is checked first.
                        var highUrl = CameraResolutionProperty.GetCorrespondingHighStream(_cameraUrl);
                        var lowUrl = CameraResolutionProperty.GetCorrespondingLowStream(_cameraUrl);
                        if (_cameraOnvifDeviceDict.ContainsKey(highUrl))
                        {
                            _push.Invoke(new InfoPacket(new CameraDeviceStatus()
                            {
                                CameraUrl = _cameraUrl,
                                IsConnected = update.status == ConnectionStatus.Success,
                                HasPTZCapabilities = _cameraOnvifDeviceDict[highUrl].HasPTZCapabilities,
                            }));

                            // A timeout drops the cached device, so a later connected status
                            // configures the camera again through _ConfigureOnvif.
                            if (update.status == ConnectionStatus.Timeout)
                            {
                                OnvifDevice tmp;
                                _cameraOnvifDeviceDict.TryRemove(highUrl, out tmp);
                            }
                        }
                        else if (_cameraOnvifDeviceDict.ContainsKey(lowUrl))
                        {
                            _push.Invoke(new InfoPacket(new CameraDeviceStatus()
                            {
                                CameraUrl = _cameraUrl,
                                IsConnected = update.status == ConnectionStatus.Success,
                                HasPTZCapabilities = _cameraOnvifDeviceDict[lowUrl].HasPTZCapabilities,
                            }));
                            if (update.status == ConnectionStatus.Timeout)
                            {
                                OnvifDevice tmp;
                                _cameraOnvifDeviceDict.TryRemove(lowUrl, out tmp);
                            }
                        }
                        else
                        {
                            // Without a cached device, the status is sent with only the connection
                            // flag.
                            _push.Invoke(new InfoPacket(new CameraDeviceStatus()
                            {
                                CameraUrl = _cameraUrl,
                                IsConnected = update.status == ConnectionStatus.Success,
                            }));
                        }
                    }
                    // Stored for every status event, including ones that were not reported.
                    _lastSourceConnectionStatusArgs = update;
                }
            }
        }

    }
}
