/*
 * Plays one camera's stream, the camera given at construction, through a service channel.
 * _PrepareEngine builds the wrapper, the remote client and the video engine. _ConnectVideoStream
 * checks for an acquire access code and for whether the video is on screen. It then either opens a
 * credentialed channel and starts the engine, or tears both down through _CloseChannel.
 * IsVideoControlActive reads the main view model's view mode, selected tab and toolbar to decide
 * whether the video is on screen.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ralvaTra.Localization;
using ralvaTra.Monitoring.Domain;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoControl;
using Toolbox.VideoService;

namespace ralvaTra.Acquire.ViewModels
{
    // No camera selection, only the selected one based on the current port.
    public class RemoteControlVideoView : VideoView
    {
        /// <summary>
        /// Supplies the patient state, the login connection identity, the view mode and the
        /// operator tab that decide whether and how the stream connects.
        /// </summary>
        private readonly MainViewModel _main;

        private CameraDescription _cameraSettings;
        private SimpleRemoteVideo<IVideoService> _remoteClient;

        /// <summary>
        /// Kept so that _CloseChannel can close it and set it back to null.
        /// </summary>
        private ChannelFactory<IVideoService> _channelFactory;

        /// <summary>
        /// The base view receives the camera's port and address, and the whole description is kept
        /// alongside.
        /// </summary>
        public RemoteControlVideoView(MainViewModel main, CameraDescription camera) : base(camera.Port, camera.CameraAddress)
        {
            _cameraSettings = camera;
            _main = main;
        }

        /// <summary>
        /// The wrapper is named "FF" plus the port, so port 3 gives "FF3". Any stream error on the
        /// remote client clears IsConnectedToVideoStream. The engine's out-of-range parameters
        /// carry localized messages and a 10 second span.
        /// </summary>
        protected override void _PrepareEngine(int port)
        {
            _ffWrap = new FFRemoteWrapper("FF" + port);

            _remoteClient = new SimpleRemoteVideo<IVideoService>(_ffWrap, null);
            _remoteClient.VideoStreamError += (t, e) => IsConnectedToVideoStream = false;

            var vro = new VideoOutOfBoundsParams(Strings.NoVideoMessage, Strings.NOTRECORDINGStringBig, TimeSpan.FromSeconds(10), Strings.CameraSwitchInformationString);
            _engine = new VideoEngine(_ffWrap, _remoteClient, vro);
        }

        /// <summary>
        /// The flag is cleared first, so every early return below leaves the view marked as not
        /// connected.
        /// </summary>
        protected override void _ConnectVideoStream(int port)
        {
            IsConnectedToVideoStream = false;

            // A missing patient state or an empty access code means there is no acquire session to
            // authenticate with, so nothing is opened.
            if (_main.PatientState == null || (_main.PatientState.AcquireAccessCode == Guid.Empty))
            {
                IsConnectedToVideoStream = false;
                return;
            }

            if (!IsVideoControlActive)
            {
                // When the video isn't on screen, the running engine and channel are stopped
                // rather than left streaming.
                _CloseChannel();
                return;
            }

            // AcquireRemoteEndpoint tells us if we're in SRvUsb or over the network. This is necessary to determine which transport protocol to use.
            var videoStringEndPoint = new Uri(_main.PatientState.AcquireRemoteEndpoint); // URI is a string

            // The endpoint's URI scheme selects the binding, and the URI's port and host build the
            // video source address.
            var protocol = new BindingsFactory(videoStringEndPoint.Scheme, true, false);
            var binding = protocol.CreateVideoFluxSourceBinding(SecurityMode.TransportWithMessageCredential);
            var address = protocol.CreateVideoSourceFluxEndpointUri(videoStringEndPoint.Port, true, videoStringEndPoint.Host);

            // The expected DNS identity of the service comes from the connection chosen at login.
            _channelFactory = new ChannelFactory<IVideoService>(binding, new EndpointAddress(address, new DnsEndpointIdentity(_main.LoginViewModel.SelectedConnection.Identity)));
            // The user name ties the session to the camera: the access code in "d" form
            // (hyphenated, no braces) plus "@" and the port, such as
            // "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx@2". The password is empty.
            _channelFactory.Credentials.UserName.UserName = _main.PatientState.AcquireAccessCode.ToString("d") + "@" + port;
            _channelFactory.Credentials.UserName.Password = string.Empty;
            // Both message-level service certificate checks and SSL certificate checks are routed
            // to a RemoteControlCertificateValidator instance.
            _channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.Custom;
            _channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new RemoteControlCertificateValidator();
            _channelFactory.Credentials.ServiceCertificate.SslCertificateAuthentication = new System.ServiceModel.Security.X509ServiceCertificateAuthentication
            {
                CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.Custom,
                CustomCertificateValidator = new RemoteControlCertificateValidator()
            };

            // Credentials are all set before CreateChannel, because the factory opens on its first
            // channel and its settings can't be changed after that.
            _engine.PrepareVideoDisplay(_channelFactory.CreateChannel());
            _engine.Start();
            IsConnectedToVideoStream = true;
            // Tells bindings that the image feed now comes from the new stream.
            _SendPropertyChanged("VideoImageFeed");
        }

        /// <summary>
        /// Returns true in split view or on the video tab. Otherwise it depends on a routine
        /// toolbar: on the FENVEZA tab, either video slot must be shown, and on other tabs the
        /// video must be popped out. Any other toolbar type gives false, and an exception is logged
        /// and also gives false.
        /// </summary>
        protected internal bool IsVideoControlActive
        {
            get
            {
                try
                {
                    if (_main.ViewMode == RCViewMode.Split)
                        return true;

                    if (_main.OperatorViewModel.SelectedTab == SelectedAcquireTab.Video)
                        return true;

                    // The "as" cast yields null for a toolbar that isn't the routine type, which
                    // falls through to false.
                    var v = _main.OperatorViewModel.FENVEZAViewModel.RightToolbarViewModel as Routine.RoutineRightToolbarViewModel;
                    if (v != null)
                    {
                        if (_main.OperatorViewModel.SelectedTab == SelectedAcquireTab.FENVEZA)
                            return v.ShowVideo1 || v.ShowVideo2;
                        return v.IsVideoPoppedOut;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }

                return false;
            }
        }

        /// <summary>
        /// The engine is stopped before its channel factory closes. Both are set to null, so a
        /// second call does nothing.
        /// </summary>
        private void _CloseChannel()
        {
            if (_engine != null)
            {
                _engine.Stop();
                _engine = null;
            }

            if (_channelFactory != null)
            {
                _channelFactory.Close();
                _channelFactory = null;
            }
        }

    }
}
