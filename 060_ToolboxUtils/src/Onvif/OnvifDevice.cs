/*
 * Wraps an ONVIF camera's device, media and PTZ SOAP services in WCF channels so callers can read
 * and change stream settings, on-screen text, clock and pan/tilt/zoom. The URI constructor takes
 * the camera type and stream index from the URI, measures the device's clock offset without
 * credentials, then builds authenticated channels that are handed that offset, and finally picks
 * the media profile for the stream index. ConfigureOnvifDevice must run before any PTZ call, since
 * it loads the PTZ token, timeout and velocity spaces. Getters read through a cache in
 * OnvifCameraInfo and only query the camera when a cached value is null, zero or empty; the Force
 * methods query again. The active profile chosen by _GetMediaProfile decides which encoder
 * configuration every read and write uses.
 */
using log4net;

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.ServiceModel.Samples.CustomToken;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.ServiceModel.Security.Tokens;

namespace Toolbox.Utils.Onvif
{
    public class OnvifDevice
    {
        private static ILog _logger = LogManager.GetLogger(typeof(OnvifDevice));

        /// <summary>
        /// Local clock minus device clock, taken when the clock is read. It stays TimeSpan.Zero if
        /// that read fails during construction.
        /// </summary>
        private TimeSpan _deviceTimeDifference;
        private deviceservices.onvif.org.Device _device;
        private media.onvif.org.Media _media;
        private ptz.onvif.org.PTZ _ptz;
        private double _speed;
        private string _cameraType;
        private string _ptzProfileToken;
        private string _mediaProfileToken;
        private string _defaultPTZTimeout;
        /// <summary>
        /// Created by _CreateOnvifServices with the IP and credentials when the URI constructor
        /// runs. The parameterless constructor creates an empty one so HasPTZCapabilities can be
        /// used before any setup.
        /// </summary>
        private OnvifCameraInfo _cameraInfo;
        private ptz.onvif.org.PTZConfigurationOptions _ptzConfigOptions;
        private Uri _deviceAbsoluteUri;

        public bool IsConnected { get; private set; }

        public bool HasPTZCapabilities
        {
            get
            {
                return _cameraInfo.CameraHasPTZCapabilities;
            }

            private set
            {
                _cameraInfo.CameraHasPTZCapabilities = value;
            }
        }

        /// <summary>
        /// Which media profile and encoder configuration this instance works on; the URI
        /// constructor sets it from the stream index in the URI.
        /// </summary>
        int _encoderConfigIndex = 0;
        int _nrOfEncoderConfigs = 2;  // overwritten with the actual profile count by _GetMediaProfile
        /// <summary>
        /// Set by _GetMediaProfile to the profile at _encoderConfigIndex, or to the first profile
        /// when that index is out of range. Once set, _GetVideoEncoderConfiguration always uses
        /// this profile's encoder token.
        /// </summary>
        media.onvif.org.Profile _activeProfile = null;


        /// <summary>
        /// Leaves every service channel null, so the media-based methods guarded by _CheckMedia
        /// throw until a connected instance is used.
        /// </summary>
        public OnvifDevice()
        {
            _cameraInfo = new OnvifCameraInfo();
        }

        /// <summary>
        /// Constructor. Initialize Onvif connections and camera settings but do not make changes to the camera.
        /// </summary>
        public OnvifDevice(Uri uri, string username, string password)
        {
            // Camera type and stream index are taken from the full URI. Only the host is used as
            // the address; the ports and paths of the services come from CameraStreamConnections.
            _cameraType = CameraStreamConnections.GetCameraTypeFromString(uri.AbsoluteUri);
            _encoderConfigIndex= CameraStreamConnections.GetStreamIndex(uri.AbsoluteUri);
            var ip = uri.Host;
            _deviceAbsoluteUri = _CreateOnvifServices(ip, username, password);
            // True only if the camera returned at least one media profile. The profile may be the
            // first one instead of the one at the requested index.
            IsConnected = _GetMediaProfileToken();
            
        }

        /// <summary>
        /// Reads the time difference and the PTZ configuration of the ONVIF Device
        /// </summary>
        public void ConfigureOnvifDevice()
        {
            // Reads the clock again on the device service URI. The channels already built keep the
            // offset they were given at construction, because TimeSpan is a value type.
            _GetTimeDifference(_deviceAbsoluteUri);
            _GetPTZProfileToken();
            if (HasPTZCapabilities)
            {
                _AddPTZConfiguration();
            }
            // Resets any speed set earlier to 0.5, so call SetSpeed after this method.
            SetSpeed(0.5);
            _logger.Info("SetupOnvifDevice completed");
        }

        private Uri _CreateOnvifServices(string ip, string username, string password)
        {
            _logger.Info("SetupOnvifDevice");

            // With the URI constructor the field is still null here, so the info object is built
            // with this IP and these credentials. With the parameterless constructor the existing
            // object is kept.
            if (_cameraInfo == null)
            {
                _cameraInfo = new OnvifCameraInfo(ip, username, password);
            }

            // Stops the HTTP stack from sending an Expect: 100-continue header and waiting for the
            // server's reply before posting SOAP bodies.
            ServicePointManager.Expect100Continue = false;

            var onvifUri = CameraStreamConnections.GetOnvifServicesConnectionUri(ip, _cameraType);
            var mediaUri = CameraStreamConnections.GetOnvifMediaServiceUri(ip, _cameraType);
            var ptzUri = CameraStreamConnections.GetOnvifPTZServiceUri(ip, _cameraType);

            // The clock is read before the channels are built, because _GetChannel passes
            // _deviceTimeDifference into the username credentials. If the read fails, the error is
            // only logged and the channels get a zero offset.
            try
            {
                _GetTimeDifference(onvifUri);
            }
            catch (Exception ex)
            {
                _logger.Error("Error getting time difference, check camera IP and credentials", ex);
            }

            _device = _GetDeviceService(onvifUri, username, password);
            _media = _GetMediaService(mediaUri, username, password);
            _ptz = _GetPtzService(ptzUri, username, password);

            return onvifUri;
        }

        /// <summary>
        /// Uses the first PTZ configuration the camera lists. Its token and default timeout are
        /// later used by _AddPTZConfiguration and by every continuous move.
        /// </summary>
        private void _GetPTZProfileToken()
        {
            try
            {
                var ptzConfigs = _ptz.GetConfigurations(new ptz.onvif.org.GetConfigurationsRequest());

                if (ptzConfigs.PTZConfiguration.Length > 0)
                {
                    _ptzProfileToken = ptzConfigs.PTZConfiguration[0].token;
                    _defaultPTZTimeout = ptzConfigs.PTZConfiguration[0].DefaultPTZTimeout;
                    HasPTZCapabilities = true;
                    _logger.Debug("_GetPTZProfileToken() HasPTZCapabilities true");
                }
                else
                {
                    HasPTZCapabilities = false;
                    
                }
            }
            catch (Exception ex)
            {
                // The flag is cleared before the message is checked, so it is false even when the
                // wrapped exception below is thrown.
                HasPTZCapabilities = false; // Probably this exception means no PTZ capabilities
                if (ex.Message.Contains("not supported"))
                {
                    _logger.Debug("_GetPTZProfileToken() HasPTZCapabilities false ");
                } else
                {
                    throw new Exception("Error getting PTZ token", ex);
                }
                
            }
        }

        /// <summary>
        /// Stores the token of the profile chosen by _GetMediaProfile, which also sets
        /// _activeProfile and _nrOfEncoderConfigs as side effects. Returns false only when the
        /// camera has no profiles, leaving _mediaProfileToken unchanged.
        /// </summary>
        private bool _GetMediaProfileToken()
        {
            var profile = _GetMediaProfile(_encoderConfigIndex);
            if (profile != null)
            {
                _mediaProfileToken = profile.token;
                _logger.Info("MediaProfileToken is : " + _mediaProfileToken);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a username token to each request as a signed-and-encrypted supporting token.
        /// AllowInsecureTransport lets it travel over plain HTTP, and IncludeTimestamp false leaves
        /// out the WS-Security timestamp header.
        /// </summary>
        private static TransportSecurityBindingElement _GetTransportSecurityBindingElement()
        {
            TransportSecurityBindingElement result = new TransportSecurityBindingElement();
            result.EndpointSupportingTokenParameters.SignedEncrypted.Add(new UsernameTokenParameters());
            result.AllowInsecureTransport = true;
            result.IncludeTimestamp = false;
            return result;
        }

        /// <summary>
        /// SOAP 1.2 with UTF-8 text encoding.
        /// </summary>
        private static TextMessageEncodingBindingElement _GetTextMessageEncodingBindingElement()
        {
            return new TextMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8);
        }

        private static HttpTransportBindingElement _GetHttpTransportBindingElement()
        {
            // The receive limit is int.MaxValue and Digest HTTP authentication is used. Proxies
            // are bypassed, keep-alive is off and responses are streamed.
            return new HttpTransportBindingElement()
            {
                MaxReceivedMessageSize = 2147483647,
                KeepAliveEnabled = false,
                ProxyAddress = null,
                BypassProxyOnLocal = true,
                UseDefaultWebProxy = false,
                AuthenticationScheme = AuthenticationSchemes.Digest,
                TransferMode = TransferMode.StreamedResponse
            };
        }

        /// <summary>
        /// Uses a binding with no security element, so GetSystemDateAndTime is sent without
        /// credentials and works before the offset is known.
        /// </summary>
        private void _GetTimeDifference(Uri endpointUri)
        {
            HttpTransportBindingElement httpBE = _GetHttpTransportBindingElement();
            TextMessageEncodingBindingElement textMBE = _GetTextMessageEncodingBindingElement();
            var binding = new CustomBinding(textMBE, httpBE);
            binding.SendTimeout = TimeSpan.FromSeconds(15);

            _logger.Debug("GetSystemDateAndTime");
            var client = new deviceservices.onvif.org.DeviceClient(binding, new EndpointAddress(endpointUri));
            var dateAndTime = client.GetSystemDateAndTime();

            // The device's local date and time are compared with the PC's DateTime.Now at
            // whole-second precision. Example: PC at 10:00:30 and device at 10:00:00 give
            // +00:00:30; a device clock ahead of the PC gives a negative span.
            var date = dateAndTime.LocalDateTime.Date;
            var time = dateAndTime.LocalDateTime.Time;
            var computerDateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
            var timeDiff = DateTime.Now - computerDateTime;

            _logger.Debug("DeviceTimeDifference: " + timeDiff.ToString());
            _deviceTimeDifference = timeDiff;
        }

        private media.onvif.org.Media _GetMediaService(Uri endpointUri, string username, string password)
        {
            return _GetChannel<media.onvif.org.Media>(endpointUri, username, password);
        }

        private deviceservices.onvif.org.Device _GetDeviceService(Uri endpointUri, string username, string password)
        {
            return _GetChannel<deviceservices.onvif.org.Device>(endpointUri, username, password);
        }

        private ptz.onvif.org.PTZ _GetPtzService(Uri endpointUri, string username, string password)
        {
            return _GetChannel<ptz.onvif.org.PTZ>(endpointUri, username, password);
        }

        /// <summary>
        /// Builds a new binding and factory for each service: security, then text encoding, then
        /// HTTP transport, with a 15 second send timeout.
        /// </summary>
        private T _GetChannel<T>(Uri endpointUri, string username, string password)
        {
            HttpTransportBindingElement httpBE = _GetHttpTransportBindingElement();
            TextMessageEncodingBindingElement textMBE = _GetTextMessageEncodingBindingElement();
            TransportSecurityBindingElement transSecBE = _GetTransportSecurityBindingElement();
            var binding = new CustomBinding(transSecBE, textMBE, httpBE);
            binding.SendTimeout = TimeSpan.FromSeconds(15);
            var clientCred = new UsernameClientCredentials(new UsernameInfo(username, password, _deviceTimeDifference));
            var factory = new ChannelFactory<T>(binding, new EndpointAddress(endpointUri));
            // The default ClientCredentials behavior is removed and replaced with one built from
            // the username, password and stored clock offset, so the offset must be measured
            // before this runs.
            factory.Endpoint.Behaviors.Remove(typeof(ClientCredentials));
            factory.Endpoint.Behaviors.Add(clientCred);
            factory.Endpoint.Behaviors.Add(new HookServiceBehavior());
            return factory.CreateChannel();
        }

        /// <summary>
        /// Each read makes several media calls plus a capabilities call. Only the stream URIs are
        /// collected: one per media profile, in the order GetProfiles lists them.
        /// </summary>
        public IEnumerable<Uri> VideoEndpoints
        {
            get
            {
                List<Uri> configsWithUris = new List<Uri>();
                media.onvif.org.GetVideoSourcesRequest videoSrcRequest = new media.onvif.org.GetVideoSourcesRequest();
                media.onvif.org.GetVideoSourcesResponse videoSrcResponse = _media.GetVideoSources(videoSrcRequest);

                media.onvif.org.GetVideoSourceConfigurationsRequest vdoSrcConfigRequest = new media.onvif.org.GetVideoSourceConfigurationsRequest();
                media.onvif.org.GetVideoSourceConfigurationsResponse vdoSrcConfigResponse = _media.GetVideoSourceConfigurations(vdoSrcConfigRequest);

                media.onvif.org.GetProfilesRequest profileRequest = new media.onvif.org.GetProfilesRequest();
                media.onvif.org.GetProfilesResponse profileResponse = _media.GetProfiles(profileRequest);

                media.onvif.org.StreamSetup streamSetup = new media.onvif.org.StreamSetup();

                media.onvif.org.GetVideoEncoderConfigurationsRequest vdoEncoderConfigRequest = new media.onvif.org.GetVideoEncoderConfigurationsRequest();
                media.onvif.org.GetVideoEncoderConfigurationsResponse vdoEncoderConfigResponse = _media.GetVideoEncoderConfigurations(vdoEncoderConfigRequest);

                foreach (media.onvif.org.Profile profile in profileResponse.Profiles)
                {
                    media.onvif.org.Profile profile2 = _media.GetProfile(profile.token);
                    // Each profile gets a fresh, empty Transport on the shared StreamSetup before
                    // its stream URI is requested.
                    streamSetup.Transport = new media.onvif.org.Transport();
                    media.onvif.org.MediaUri streamUri = _media.GetStreamUri(streamSetup, profile.token);
                    media.onvif.org.VideoEncoding videoEncoding = profile2.VideoEncoderConfiguration.Encoding;
                    media.onvif.org.VideoEncoderConfigurationOptions videoConfig = _media.GetVideoEncoderConfigurationOptions(null, profile2.token);

                    configsWithUris.Add(new Uri(streamUri.Uri));
                }

                deviceservices.onvif.org.GetCapabilitiesRequest crequest = new deviceservices.onvif.org.GetCapabilitiesRequest();
                deviceservices.onvif.org.GetCapabilitiesResponse cresponse = _device.GetCapabilities(crequest);

                return configsWithUris.ToArray();

            }
        }

        /// <summary>
        /// Returns five strings in a fixed order: model, manufacturer, firmware version, serial
        /// number, hardware id.
        /// </summary>
        public string[] DeviceInfo
        {
            get
            {
                try
                {
                    var deviceInfo = _device.GetDeviceInformation(new deviceservices.onvif.org.GetDeviceInformationRequest());
                    return new string[] { deviceInfo.Model, deviceInfo.Manufacturer, deviceInfo.FirmwareVersion, deviceInfo.SerialNumber, deviceInfo.HardwareId };
                }
                catch (ProtocolException ex)
                {
                    _logger.Error(ex);
                    // A protocol error whose message contains "400" is reported as missing
                    // credentials, using AccessViolationException. Every other error is logged and
                    // rethrown unchanged.
                    if ((ex.Message).Contains("400"))
                    {
                        throw new System.AccessViolationException("username or password required");
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The date and time parts of computerTimeUTC are copied as they are, with no conversion,
        /// so the caller must pass a UTC value. The camera is set to manual time with daylight
        /// saving off and the given TZ string.
        /// </summary>
        public void SetTime(DateTime computerTimeUTC, string timeZone)
        {

            try
            {
                _logger.Debug("SetTime: computerTime=" + computerTimeUTC.ToString());
                _logger.Debug("SetTime: timeZone=" + timeZone);

                deviceservices.onvif.org.TimeZone timeZoneObject = new deviceservices.onvif.org.TimeZone();
                timeZoneObject.TZ = timeZone;

                deviceservices.onvif.org.DateTime dateTime = new deviceservices.onvif.org.DateTime();
                dateTime.Date = new deviceservices.onvif.org.Date();
                dateTime.Date.Day = computerTimeUTC.Day;
                dateTime.Date.Year = computerTimeUTC.Year;
                dateTime.Date.Month = computerTimeUTC.Month;
                dateTime.Time = new deviceservices.onvif.org.Time();
                dateTime.Time.Hour = computerTimeUTC.Hour;
                dateTime.Time.Minute = computerTimeUTC.Minute;
                dateTime.Time.Second = computerTimeUTC.Second;

                _device.SetSystemDateAndTime(deviceservices.onvif.org.SetDateTimeType.Manual, false, timeZoneObject, dateTime);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Measures the offset again on the device service and returns it. Channels that already
        /// exist keep the offset they were created with.
        /// </summary>
        public TimeSpan GetTimeDifference()
        {
            _GetTimeDifference(_deviceAbsoluteUri);
            return _deviceTimeDifference;
        }

        /// <summary>
        /// CameraCurrentResolution holds (height, width). CameraAvailableResolutions holds (width,
        /// height).
        /// </summary>
        private void _GetResolution(out int height, out int width)
        {
            if(_cameraInfo.CameraCurrentResolution == null)
                _GetAndCacheCurrentVideoEncoderConfiguration();
            height = _cameraInfo.CameraCurrentResolution.Item1;
            width = _cameraInfo.CameraCurrentResolution.Item2;
        }

        private int _GetBitrate()
        {
            // A bitrate of zero means "not cached yet"; the refresh below throws rather than
            // caching a zero.
            if(_cameraInfo.CameraCurrentBitrate == 0)
                _GetAndCacheCurrentVideoEncoderConfiguration();
            return _cameraInfo.CameraCurrentBitrate;
        }

        /// <summary>
        /// Refreshes the current resolution, OSD data and bitrate together, in that order. If the
        /// bitrate check throws, the resolution and OSD values are already cached, and the next
        /// GetBitrate call tries again.
        /// </summary>
        private void _GetAndCacheCurrentVideoEncoderConfiguration()
        {
            var videoEncoderConfig = _GetVideoEncoderConfiguration(_encoderConfigIndex);
            _cameraInfo.CameraCurrentResolution = new Tuple<int, int>(videoEncoderConfig.Resolution.Height, videoEncoderConfig.Resolution.Width);
            _CacheOSDCameraName();
            _cameraInfo.CameraCurrentBitrate = videoEncoderConfig.RateControl.BitrateLimit;

            if (_cameraInfo.CameraCurrentBitrate == 0)
            {
                throw new Exception("Camera bitrate error, bitrate is reported by camera as zero.");
            }
        }

        /// <summary>
        /// A null list triggers a scan of every profile. Afterwards the cached list is returned
        /// directly, so callers share and can change it.
        /// </summary>
        private List<Tuple<int,int>> _GetAvailableResolutions()
        {
            if (_cameraInfo.CameraAvailableResolutions == null)
            {
                _GetAndCacheVideoEncoderConfigurationOptions();
            }

            return _cameraInfo.CameraAvailableResolutions;
        }

        private string _GetOSDCameraName()
        {

            // If the camera has no plain-text OSD, the name stays empty and every call goes back
            // to the camera.
            if (string.IsNullOrEmpty(_cameraInfo.CameraOSDName))
            {
                _GetAndCacheCurrentVideoEncoderConfiguration();
            }
            return _cameraInfo.CameraOSDName;
        }

        /// <summary>
        /// _nrOfEncoderConfigs is reset to the current profile count by each _GetMediaProfile call.
        /// Per-profile failures are logged and skipped, so the cache holds results only from
        /// profiles that succeeded. Cached values are never cleared: resolutions are only added and
        /// the bitrate range only widens.
        /// </summary>
        private void _GetAndCacheVideoEncoderConfigurationOptions()
        {
            for (int i = 0; i < _nrOfEncoderConfigs; i++)
            {
                try
                {
                    var mediaProfile = _GetMediaProfile(i);
                    // The index here only matters for the length check in
                    // _GetVideoEncoderConfiguration. Once _activeProfile is set, every pass uses
                    // that profile's encoder token together with profile i's token.
                    var videoEncoderConfig = _GetVideoEncoderConfiguration(i);
                    var configOptions = _media.GetVideoEncoderConfigurationOptions(videoEncoderConfig.token, mediaProfile.token);
                    _CacheAvailableResolutions(configOptions);
                    _CacheBitrateRange(configOptions, videoEncoderConfig.RateControl.BitrateLimit);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        private void _CacheOSDCameraName()
        {
            var request = new media.onvif.org.GetOSDsRequest();
            var response = _media.GetOSDs(request);

            // When there are several plain-text OSDs, the last one wins for token, name and
            // position. The video source reference is taken from the last OSD of any type. If the
            // list is empty, nothing in the cache changes.
            foreach (var config in response.OSDs)
            {
                if (config.TextString.Type == "Plain")
                {
                    _cameraInfo.CameraOSDProfileToken = config.token;
                    _cameraInfo.CameraOSDName = config.TextString.PlainText;
                    _cameraInfo.CameraOSDPosition = config.Position;
                }

                _cameraInfo.CameraOSDVideoSourceConfigurationToken = config.VideoSourceConfigurationToken;

            }
        }

        private void _CacheBitrateRange(media.onvif.org.VideoEncoderConfigurationOptions configOptions, int birateLimit)
        {
            // Without an Extension element the existing range, which may be null, is left as it
            // was.
            if (configOptions.Extension == null)
            {
                _logger.Warn("Bitrate Range cannot be found in Config options");
                return;
            }
            int min, max;
            _ParseBitrateFromXML(configOptions, out min, out max);

            // The first parsed range is stored as is. Later ones widen it: (512, 4096) followed by
            // (256, 2048) gives (256, 4096).
            if (_cameraInfo.CameraBitrateRange == null)
            {
                _cameraInfo.CameraBitrateRange = new Tuple<int, int>(
                    min,
                    max);
                return;
            }
            _cameraInfo.CameraBitrateRange = new Tuple<int, int>(
                Math.Min(_cameraInfo.CameraBitrateRange.Item1, min),
                Math.Max(_cameraInfo.CameraBitrateRange.Item2, max));
        }

        private void _CacheAvailableResolutions(media.onvif.org.VideoEncoderConfigurationOptions configOptions)
        {
            if (_cameraInfo.CameraAvailableResolutions == null)
            {
                _cameraInfo.CameraAvailableResolutions = new List<Tuple<int, int>>();
            }

            // Only H.264 options are read. Pairs are stored as (width, height), and Tuple value
            // equality stops a size offered by several profiles from being added twice.
            foreach (var resolutionAvailable in configOptions.H264.ResolutionsAvailable)
            {
                if (_cameraInfo.CameraAvailableResolutions.Contains(new Tuple<int, int>(resolutionAvailable.Width,
                    resolutionAvailable.Height)) == false)
                {
                    _cameraInfo.CameraAvailableResolutions.Add(new Tuple<int, int>(resolutionAvailable.Width,
                        resolutionAvailable.Height));
                }
            }

            _logger.Debug($"OnvifDevice _CacheAvailableResolutions: CameraIP: {_cameraInfo.CameraIP}, CameraAvailableResolutions count: {_cameraInfo.CameraAvailableResolutions.Count}");
        }

        private Tuple<int, int> _GetAvailableBitrateRange()
        {
            if (_cameraInfo.CameraBitrateRange == null)
            {
                _GetAndCacheVideoEncoderConfigurationOptions();
            }
            return _cameraInfo.CameraBitrateRange;
        }

        private static void _ParseBitrateFromXML(media.onvif.org.VideoEncoderConfigurationOptions configurationOptions, out int min, out int max)
        {
            // This might come in from 2 different places
            // First try
            min = max = 0;
            // The first extension element's text is split on newlines with empty pieces removed.
            // When there are two or more pieces, the last two are the minimum and maximum.
            string[] response = configurationOptions.Extension.Any[0].InnerText.Split(new string[] { "\n", "" }
            , StringSplitOptions.RemoveEmptyEntries);
            if (response.Length >= 2)
            {
                // Throws if either value is not an integer, if max is not greater than min, or if
                // min is zero. Example: pieces ending "32","8192" give min 32 and max 8192.
                if (!(int.TryParse(response[response.Length - 2], out min) &&
                int.TryParse(response[response.Length - 1], out max)
                && max > min)
                || min == 0)
                {
                    throw new Exception("Camera not supported, bitrate response incorrect");
                }
                return;
            }

            //Vivotek Network Camera Crop Settings
            if (response.Length == 1 && configurationOptions.Extension.Any.Count() > 1)
            {
                string minString = configurationOptions.Extension.Any[1].LastChild.FirstChild.InnerText;
                string maxString = configurationOptions.Extension.Any[1].LastChild.LastChild.InnerText;
                int.TryParse(minString, out min);
                int.TryParse(maxString, out max);
            }

        }

        /// <summary>
        /// Reads the active encoder configuration, swaps in the new size and writes it back with
        /// persistence forced. The cached current resolution is not updated; use
        /// ForceCheckCurrentBitrateAndResolution to reread it.
        /// </summary>
        private void _SetResolution(int height, int width)
        {
            try
            {
                var r = new media.onvif.org.VideoResolution();
                r.Height = height;
                r.Width = width;

                var config = _GetVideoEncoderConfiguration(_encoderConfigIndex);
                config.Resolution = r;
                _logger.Info("Config token used to set is " + config.token);
                _media.SetVideoEncoderConfiguration(config, true);
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Onvif SetResolution Error, parameters: height = {0}, width = {1}", height, width), ex);
                throw;
            }
        }

        private void _SetBitrate(int bitrate)
        {
            var config = _GetVideoEncoderConfiguration(_encoderConfigIndex);
            // Bitrates above 2048 need a frame-rate limit of at least 25, so a lower limit is
            // raised in the same write. Example: 4096 with a limit of 15 sends 4096 and 25, while
            // 2048 leaves the frame rate unchanged.
            if (bitrate > 2048 && config.RateControl.FrameRateLimit < 25)
            {
                _logger.Info($"FrameRate needs to be higher to set bitrate={bitrate}, setting FrameRate=25");
                config.RateControl.FrameRateLimit = 25;
            }
            config.RateControl.BitrateLimit = bitrate;
            _media.SetVideoEncoderConfiguration(config, true);
        }

        /// <summary>
        /// Receives a value already converted by SetQuality and writes it back with persistence
        /// forced.
        /// </summary>
        private void _SetQuality(int quality)
        {
            var config = _GetVideoEncoderConfiguration(_encoderConfigIndex);
            config.Quality = quality;
            _media.SetVideoEncoderConfiguration(config, true);
        }

        private void _SetOSDCameraName(string cameraName)
        {
            try
            {
                // A null name returns without any camera call. An empty string is still sent.
                if (cameraName == null) return;

                // A missing OSD token means the OSD cache has never been filled, so the OSD list
                // is read before choosing between updating and creating.
                if(_cameraInfo.CameraOSDProfileToken == null)
                {
                    _CacheOSDCameraName();
                }

                // When a plain-text OSD name is cached, the current OSD is fetched by its token
                // and only its text is changed. Otherwise a new text OSD is created. The cached
                // name is not updated in either case.
                if (!string.IsNullOrEmpty(_cameraInfo.CameraOSDName))
                {
                    var request = new media.onvif.org.GetOSDRequest();
                    request.OSDToken = _cameraInfo.CameraOSDProfileToken;
                    var response = _media.GetOSD(request);

                    var setRequest = new media.onvif.org.SetOSDRequest();
                    setRequest.OSD = response.OSD;
                     
                    setRequest.OSD.TextString.PlainText = cameraName;
                    _media.SetOSD(setRequest);
                }
                else
                {
                    var configuration = CreateNewOSDNameConfiguration(cameraName);
                    var createRequest = new media.onvif.org.CreateOSDRequest();
                    createRequest.OSD = configuration;
                    media.onvif.org.CreateOSDResponse response = _media.CreateOSD(createRequest);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a plain-text OSD in the lower-left corner. It reuses the cached video source
        /// reference when one exists, and otherwise uses the token from _PrepareOSDTokens.
        /// </summary>
        private media.onvif.org.OSDConfiguration CreateNewOSDNameConfiguration(string cameraName)
        {
            string OSDToken; string VideoSourceToken;
            _PrepareOSDTokens(out OSDToken, out VideoSourceToken);

            var configuration = new media.onvif.org.OSDConfiguration();
            configuration.token = OSDToken;

            if(_cameraInfo.CameraOSDVideoSourceConfigurationToken != null)
            {
                configuration.VideoSourceConfigurationToken = _cameraInfo.CameraOSDVideoSourceConfigurationToken;
            } else
            {
                configuration.VideoSourceConfigurationToken = new media.onvif.org.OSDReference();
                configuration.VideoSourceConfigurationToken.Value = VideoSourceToken;
            }

            configuration.Position = new media.onvif.org.OSDPosConfiguration();
            configuration.Position.Type = "LowerLeft";
            configuration.Type = media.onvif.org.OSDType.Text;
            configuration.TextString = new media.onvif.org.OSDTextConfiguration();
            configuration.TextString.Type = "Plain";
            configuration.TextString.PlainText = cameraName;
            return configuration;
        }

        private void _PrepareOSDTokens(out string osdToken, out string videoSourceToken)
        {
            // The profile token must be known, because both the default tokens below and
            // _GetNextOSDToken branch on whether it starts with "Profile".
            if (_mediaProfileToken == null)
            {
                _GetMediaProfileToken();
            }

            var osdRequest = new media.onvif.org.GetOSDsRequest();
            var osdResponse = _media.GetOSDs(osdRequest);
            // When OSDs already exist, the new token continues the last one's numbering and shares
            // its video source. With none, a fixed default pair is chosen by the profile token
            // style.
            if (osdResponse.OSDs.Length > 0)
            {
                var lastOSD = osdResponse.OSDs.Last();
                osdToken = _GetNextOSDToken(lastOSD.token);
                videoSourceToken = lastOSD.VideoSourceConfigurationToken.Value;
            }
            else
            {
                if (_mediaProfileToken.StartsWith("Profile"))
                {
                    osdToken = "OsdToken_100";      
                    videoSourceToken = "VideoSourceToken";  
                }
                else
                {
                    osdToken = "OSD00000";
                    videoSourceToken = "00000";
                }
            }
        }

        private string _GetNextOSDToken(string lastToken)
        {
            // The numeric suffix is 3 characters for "Profile"-style tokens and 5 otherwise; a
            // suffix that fails to parse counts as 0. Example: "OsdToken_101" gives "101", then
            // 102, then "OsdToken_102". Replace swaps every occurrence of the suffix text, and
            // leading zeros are not kept: "OSD00003" becomes "OSD4".
            int lenIndexId = _mediaProfileToken.StartsWith("Profile") ? 3 : 5;
            string oldIndex = lastToken.Substring(lastToken.Length - lenIndexId);
            int r; int.TryParse(oldIndex, out r);
            return lastToken.Replace(oldIndex, (r = r + 1).ToString());
        }

        /// <summary>
        /// Starts from the first configuration's token. If the camera has more configurations than
        /// the index, it uses the active profile's encoder token, or else the last configuration
        /// whose Name equals the media profile token. Otherwise the first is kept. The full
        /// configuration is then fetched by that token.
        /// </summary>
        private media.onvif.org.VideoEncoderConfiguration _GetVideoEncoderConfiguration(int index)
        {
            var response = _media.GetVideoEncoderConfigurations(new media.onvif.org.GetVideoEncoderConfigurationsRequest());
            string configToken = response.Configurations[0].token;
            if (response.Configurations.Length > index)
            {
                _logger.Info("MediaProfile token is " + _mediaProfileToken);
                if (_activeProfile != null)
                {
                    configToken = _activeProfile.VideoEncoderConfiguration.token;
                }
                else
                {
                    for (int i = 0; i < response.Configurations.Length; i++)
                    {

                        _logger.Info("Token available " + response.Configurations[i].token + " with name " + response.Configurations[i].Name);
                        if (response.Configurations[i].Name.Equals(_mediaProfileToken))
                        {
                            configToken = response.Configurations[i].token;
                        }
                    }
                }
                _logger.Info("ConfigTokens is : " + configToken);
            }
            return _media.GetVideoEncoderConfiguration(configToken);
        }

        /// <summary>
        /// Each call resets _nrOfEncoderConfigs to the camera's profile count.
        /// </summary>
        private media.onvif.org.Profile _GetMediaProfile(int index)
        {
            var request = new media.onvif.org.GetProfilesRequest();
            var response = _media.GetProfiles(request);

            _nrOfEncoderConfigs = response.Profiles.Length;

            if (_nrOfEncoderConfigs > index)
            {
                // Only the stream's own index makes a profile active, so the scan in
                // _GetAndCacheVideoEncoderConfigurationOptions does not switch the active profile
                // when asked for other indexes.
                if(index == _encoderConfigIndex)
                {
                    _activeProfile = response.Profiles[index];
                }
                return response.Profiles[index];
            }
            else if (response.Profiles.Length > 0)
            {
                _activeProfile = response.Profiles[0];
                return response.Profiles[0];
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// Attaches the PTZ configuration to the media profile, then loads its options. The move
        /// and zoom methods need those options for their velocity-space URIs.
        /// </summary>
        private void _AddPTZConfiguration()
        {
            if ((_ptz != null) && (_media != null))
            {
                try
                {
                    _media.AddPTZConfiguration(_mediaProfileToken, _ptzProfileToken);
                    _ptzConfigOptions = _ptz.GetConfigurationOptions(_ptzProfileToken);
                }
                catch (Exception ex)
                {
                    // Only a "PTZ is not supported" message clears the flag. Any other error is
                    // wrapped and thrown, and _ptzConfigOptions stays unset.
                    if(ex.Message.Contains("PTZ is not supported"))
                    {
                        HasPTZCapabilities = false;
                        _logger.Debug("_AddPTZConfiguration() HasPTZCapabilities false");
                    } else
                    {
                        throw new Exception("Error adding PTZ config", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Guards every move, zoom and stop call. The flag is false until ConfigureOnvifDevice
        /// finds a PTZ configuration.
        /// </summary>
        private void _CheckPTZCapabilities()
        {
            if(HasPTZCapabilities == false)
            {
                throw new NotSupportedException("No PTZ Capabilities");
            }
        }

        /// <summary>
        /// Multiplier applied to each direction's unit velocity; a value of 0.5 turns a right move
        /// into x = 0.5.
        /// </summary>
        public void SetSpeed(double speed)
        {
            _speed = speed;
        }

        /// <summary>
        /// Stops both pan/tilt and zoom on the media profile. Every Stop* method calls it, so
        /// stopping one direction ends any movement.
        /// </summary>
        public void StopMoveZoom()
        {
            _CheckPTZCapabilities();
            _ptz.Stop(_mediaProfileToken, true, true);
        }

        /// <summary>
        /// Only x is set, so tilt stays at the float default of 0. Needs _ptzConfigOptions from
        /// ConfigureOnvifDevice; the first continuous pan/tilt velocity space is used, and the
        /// device's default PTZ timeout is passed as the move timeout.
        /// </summary>
        private void _MoveX(double value)
        {
            _CheckPTZCapabilities();
            ptz.onvif.org.PTZSpeed velocity = new ptz.onvif.org.PTZSpeed();
            velocity.PanTilt = new ptz.onvif.org.Vector2D();
            velocity.PanTilt.x = (float)(value * _speed);
            velocity.PanTilt.space = _ptzConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].URI;
            ptz.onvif.org.ContinuousMoveResponse responseMove = _ptz.ContinuousMove(new ptz.onvif.org.ContinuousMoveRequest(_mediaProfileToken, velocity, _defaultPTZTimeout));
        }

        /// <summary>
        /// Same as _MoveX but sets only y: positive tilts up and negative tilts down.
        /// </summary>
        private void _MoveY(double value)
        {
            _CheckPTZCapabilities();
            ptz.onvif.org.PTZSpeed velocity = new ptz.onvif.org.PTZSpeed();
            velocity.PanTilt = new ptz.onvif.org.Vector2D();
            velocity.PanTilt.y = (float)(value * _speed);
            velocity.PanTilt.space = _ptzConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].URI;
            ptz.onvif.org.ContinuousMoveResponse responseMove = _ptz.ContinuousMove(new ptz.onvif.org.ContinuousMoveRequest(_mediaProfileToken, velocity, _defaultPTZTimeout));
        }

        /// <summary>
        /// Uses the first continuous zoom velocity space. Positive values zoom in and negative
        /// values zoom out.
        /// </summary>
        private void _Zoom(double value)
        {
            _CheckPTZCapabilities();
            ptz.onvif.org.PTZSpeed velocity = new ptz.onvif.org.PTZSpeed();
            velocity.Zoom = new ptz.onvif.org.Vector1D();
            velocity.Zoom.x = (float)(value * _speed);
            velocity.Zoom.space = _ptzConfigOptions.Spaces.ContinuousZoomVelocitySpace[0].URI;
            ptz.onvif.org.ContinuousMoveResponse responseMove = _ptz.ContinuousMove(new ptz.onvif.org.ContinuousMoveRequest(_mediaProfileToken, velocity, _defaultPTZTimeout));
        }

        public void StartMoveLeft()
        {
            _MoveX(-1);
        }

        public void StopMoveLeft()
        {
            StopMoveZoom();
        }

        public void StartMoveUp()
        {
            _MoveY(1);
        }

        public void StopMoveUp()
        {
            StopMoveZoom();
        }

        public void StartMoveDown()
        {
            _MoveY(-1);
        }

        public void StopMoveDown()
        {
            StopMoveZoom();
        }

        public void StartMoveRight()
        {
            _MoveX(1);
        }

        public void StopMoveRight()
        {
            StopMoveZoom();
        }

        public void StartZoomIn()
        {
            _Zoom(1);
        }

        public void StopZoomIn()
        {
            StopMoveZoom();
        }

        public void StartZoomOut()
        {
            _Zoom(-1);
        }

        public void StopZoomOut()
        {
            StopMoveZoom();
        }

        public void SetResolution(int height, int width)
        {
            _SetResolution(height, width);
        }

        /// <summary>
        /// Bounds are inclusive. With no cached range the value is sent unchecked. Every error,
        /// including the out-of-range exception thrown here, is caught below and only logged, so
        /// the caller is never told the bitrate was not set.
        /// </summary>
        public void SetBitrate(int bitrate)
        {
            try
            {
                if (_cameraInfo.CameraBitrateRange == null)
                {
                    _logger.Error("Allowed range for Camera Bitrate not known, check with GetAvailableBitrateRange() before setting");
                    _SetBitrate(bitrate);
                    return;
                }

                if ((bitrate < _cameraInfo.CameraBitrateRange.Item1) ||
                   (bitrate > _cameraInfo.CameraBitrateRange.Item2))
                {
                    throw new ArgumentOutOfRangeException("Bitrate outside of allowable range");
                }
                else
                {
                    _SetBitrate(bitrate);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

        }

        public void SetQuality(int quality)
        {

            // Accepts 0 to 5 inclusive. The value is then converted by
            // CheckConvertQualityToPercentage for this camera type before it is written.
            if ((quality < 0) || (quality > 5))
            {
                throw new Exception("Quality outside of allowable range");
            }

            quality = CameraStreamConnections.CheckConvertQualityToPercentage(_cameraType, quality);
            _SetQuality(quality);
        }

        public void SetOSDCameraName(string cameraName)
        {
            _SetOSDCameraName(cameraName);
        }

        public void GetResolution(out int height, out int width)
        {
            _GetResolution(out height, out width);
        }

        public int GetBitrate()
        {
            return _GetBitrate();
        }

        public string GetOSDCameraName()
        {
            return _GetOSDCameraName();
        }

        public List<Tuple<int, int>> GetAvailableResolutions()
        {
            return _GetAvailableResolutions();
        }

        public Tuple<int, int> GetAvailableBitrateRange()
        {
            return _GetAvailableBitrateRange();
        }

        /// <summary>
        /// Required to clear out cached settings, as underlying camera settings have changed since initialization
        /// has occurred.  Perhaps only required for devices that don't respond properly for OSD requests
        /// </summary>
        public void ForceAvailableResolutionAndBitrateRangeRecheck()
        {
            // Reruns the full profile scan. New values merge into the existing caches and do not
            // replace them.
            _CheckMedia();

            _GetAndCacheVideoEncoderConfigurationOptions();
        }

        private void _CheckMedia()
        {
            // Only null when the parameterless constructor was used.
            if (_media == null)
            {
                throw new Exception("Device setup not completed, use SetupOnvifDevice or appropriate constructor");
            }
        }

        /// <summary>
        /// Overwrites the cached current resolution, OSD data and bitrate with fresh values from
        /// the camera.
        /// </summary>
        public void ForceCheckCurrentBitrateAndResolution()
        {
            _CheckMedia();
            _GetAndCacheCurrentVideoEncoderConfiguration();
        }
    }
}
