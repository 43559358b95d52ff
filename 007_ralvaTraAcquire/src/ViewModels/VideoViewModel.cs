/*
 * Keeps a static dictionary of VideoView clients keyed by port, built from the recorder proxy's
 * VideoDescription, and wraps each client in a VideoPlayerViewModel inside Videos for the UI. When
 * the proxy reports a new VideoDescription, _InitializeCameraSettings runs through the dispatcher.
 * Under a lock, _Setup first prunes views whose address changed during a stream switch. Only while
 * the shared _initialized flag is clear does it add local or remote views, pad them to two and
 * connect them. _ResetViewModels then creates or rebinds the players and publishes Video1 and
 * Video2. Display-mode commands toggle each player's IsVisible and remember the last mode, and
 * camera switching builds a new VideoDescription that is sent through SetInfo.
 */
namespace ralvaTra.Acquire.ViewModels;

using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using Toolbox.Utils;

public class VideoViewModel : RecorderViewModelBase
{
    /// <summary>
    /// Passed to every VideoPlayerViewModel this class creates or resets.
    /// </summary>
    private readonly bool _hidePtz;
    private readonly Orientation? _ptzOrientation;
    private readonly static ILog _logger = LogManager.GetLogger(typeof(VideoViewModel));
    /// <summary>
    /// Shared by all instances. _Setup sets it after building clients, and it blocks further
    /// additions until DisposeVideos or DisposeVideo clears it.
    /// </summary>
    private static bool _initialized;
    /// <summary>
    /// Assigned only in _ResetViewModels, from the first and last entries of Videos.
    /// </summary>
    public static VideoView Video1 { get; private set; }
    public static VideoView Video2 { get; private set; }

    /// <summary>
    /// Host of the remote acquire service used by the video views; defaults to localhost.
    /// </summary>
    public static string RemoteAcquireServiceHost { get; set; } = "localhost";
    /// <summary>
    /// Serializes _Setup, because the view dictionary and the initialized flag are static.
    /// </summary>
    private static readonly object _initLock = new object();
    /// <summary>
    /// Keyed by camera port, or by 0 and 1 for placeholder views. It is static, yet each
    /// constructor replaces it with a new empty dictionary.
    /// </summary>
    private static Dictionary<int, VideoView> _videoViews;
    /// <summary>
    /// Replayed by ShowLastMode and ShowCurrentVideoCommand. HideAllVideos resets it to NoVideo
    /// unless asked to preserve it.
    /// </summary>
    private VideoDisplayMode _lastMode;
    private string _videosToShow;
    private bool _hideVideoIfNotRecording;
    private bool _showButtonToToggleRecording;
    private bool _showNotRecordingOverlay;
    /// <summary>
    /// Raised after initialization with the number of non-null, enabled views, including any
    /// placeholders that report Enabled.
    /// </summary>
    public event Action<int> VideoInitilized;

    private ObservableCollection<VideoPlayerViewModel> _videos;
    private bool _isVideoOn;
    private bool _isVideoSelected;
    private VideoView _selectedVideo;
    private bool _allowPoppingOut;
    private bool _showPTZAboveVideo;

    /// <summary>
    /// comma-delimited list of videos to show
    /// Only matters when VideoDisplayMode = Many
    /// e.g. "1,3" - show cameras 1 and 3
    /// </summary>
    public string VideosToShow { get => _videosToShow; set { _videosToShow = value; _SendPropertyChanged("VideosToShow"); } }

    public bool HideVideoIfNotRecording { get => _hideVideoIfNotRecording; set { _hideVideoIfNotRecording = value; _SendPropertyChanged("HideVideoIfNotRecording"); } }
    public bool ShowButtonToToggleRecording { get => _showButtonToToggleRecording; set { _showButtonToToggleRecording = value; _SendPropertyChanged("ShowButtonToToggleRecording"); } }
    public bool ShowNotRecordingOverlay { get => _showNotRecordingOverlay; set { _showNotRecordingOverlay = value; _SendPropertyChanged("ShowNotRecordingOverlay"); } }

    public ObservableCollection<VideoPlayerViewModel> Videos { get => _videos; set { _videos = value; _SendPropertyChanged("Videos"); } }
    public bool IsVideoOn { get => _isVideoOn; set { _isVideoOn = value; _SendPropertyChanged("IsVideoOn"); } }
    public bool IsVideoSelected { get => _isVideoSelected; set { _isVideoSelected = value; _SendPropertyChanged("IsVideoSelected"); } }
    /// <summary>
    /// IsVideoSelected becomes true only for a non-null selection while more than one player
    /// exists, and that value gates CloseSelectedVideoCommand.
    /// </summary>
    public VideoView SelectedVideo { get => _selectedVideo; set { _selectedVideo = value; _SendPropertyChanged("SelectedVideo"); IsVideoSelected = value != null && this.Videos.Count > 1; } }
    /// <summary>
    /// The enabled view and the recording player need not be the same entry. One enabled player
    /// plus another recording player is enough.
    /// </summary>
    public bool HasVideo => Videos.Where(v => v.VideoView.Enabled).Count() > 0 && (Videos.Where(v => v.IsRecording).Count() > 0);

    /// <summary>
    /// Each get builds a new Command around the predicate and the action.
    /// </summary>
    public Command CloseSelectedVideoCommand
    {
        get
        {
            return new Command(_CanCloseSelectedVideo, _ExecuteCloseSelectedVideo);
        }
    }

    public Command HideAllVideosCommand
    {
        get
        {
            return new Command(_CanHideAllVideos, ExecuteHideAllVideos);
        }
    }

    public Command ShowCurrentVideoCommand
    {
        get
        {
            return new Command(_CanShowCurrentVideo, _ExecuteShowCurrentVideo);
        }
    }

    public CommandParam ShowVideoCommand
    {
        get
        {
            return new CommandParam(CanShowVideo, ExecuteShowVideo);
        }
    }

    /// <summary>
    /// The constructor only stores the options and starts a fresh view dictionary. Clients and
    /// players appear later, when the recorder proxy raises a VideoDescription change.
    /// </summary>
    public VideoViewModel(MainViewModel main, RecorderProxy recorder, bool hidePtz = false, Orientation? ptzOrientation = null, bool allowPoppingOut = false, bool showPTZAboveVideo = false) : base(main, recorder)
    {
        _hidePtz = hidePtz;
        _ptzOrientation = ptzOrientation;
        _allowPoppingOut = allowPoppingOut;
        _showPTZAboveVideo = showPTZAboveVideo;
        _videoViews = new Dictionary<int, VideoView>();
        Videos = new ObservableCollection<VideoPlayerViewModel>();
        // Adding or removing players raises a change for "Videos" itself, so bindings to the
        // collection property re-read it.
        this.Videos.CollectionChanged += this.Videos_CollectionChanged;
    }

    private void Videos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        _SendPropertyChanged("Videos");
    }

    /// <summary>
    /// Reuses ExecuteShowVideo, so the same visibility rules and error handling apply to the
    /// remembered mode.
    /// </summary>
    public void ShowLastMode()
    {
        ExecuteShowVideo(_lastMode);
    }

    /// <summary>
    /// Disposes all the video clients
    /// </summary>
    public static void DisposeVideos()
    {
        // Returns early when no instance has built the dictionary yet.
        if (_videoViews == null) return;

        foreach (var video in _videoViews)
        {
            video.Value.Dispose();
        }
        _videoViews.Clear();
        // Clearing the flag lets the next _Setup call rebuild clients from the current
        // description.
        _initialized = false;
    }

    public void DisposeVideo(string cameraIP)
    {
        if (_videoViews == null) return;
        try
        {
            // Matches the first view whose CameraUrl contains the given text, so a substring such
            // as a bare IP is enough.
            var video = _videoViews.FirstOrDefault(v => v.Value.CameraUrl.Contains(cameraIP));
            if (video.Value != null)
            {
                try
                {
                    // The connecting frame is written before disposal, and any failure here is
                    // swallowed so that disposal still runs.
                    video.Value.VideoImageFeed?.WriteVideoConnectingFrame();
                }
                catch { }

                video.Value.Dispose();
                _videoViews.Remove(video.Key);
                _logger.DebugFormat("Camera {0} Disposed from view", cameraIP);
            }
            // The flag is cleared even when no view matched, which makes the next _Setup go
            // through _SetupVideoClients again.
            _initialized = false;
        }
        catch (Exception e)
        {
            _logger.Error("Error Disposing Video", e);
        }

    }

    /// <summary>
    /// Connects to the RTSP server and launches the video thread
    /// </summary>
    public void ConnectVideo()
    {
        foreach (var video in _videoViews)
        {
            video.Value.ConnectVideo();
        }
    }

    /// <summary>
    /// Disconnects from the RTSP server and terminates the video thread
    /// </summary>
    public static void DisconnectVideo()
    {
        // Static, so it works on whichever dictionary the latest instance installed.
        if (_videoViews == null) return;

        foreach (var video in _videoViews)
        {
            video.Value.DisconnectVideo();
        }
    }

    private void _ResetViewModels()
    {
        // On the first initialization there are no players yet, so one is built per view.
        if (!Videos.Any())
        {
            _CreateNewVideoPlayerViewModels();
        }
        else
        // for cases like, disconnected from video and reconnected, VideoViewModel doesn't get destroyed
        // so we just need to reset the videos
        {
            // A key of 0 counts as not found here, because default(int) is 0 and the placeholder
            // views use small keys.
            var firstStreamVideoKey = _videoViews.Keys.FirstOrDefault(x => CameraStreamConnections.IsFirstVideo(x));
            if (firstStreamVideoKey != default && _videoViews.TryGetValue(firstStreamVideoKey, out var firstStreamVideo))
            {
                // Rebinds the existing first player to the first-stream client at index 0 and
                // copies RecordCamera1 into its recording state.
                Videos.First().Reset(firstStreamVideo, 0, _hidePtz, _ptzOrientationValue, _allowPoppingOut, _showPTZAboveVideo, CameraSetStatusEnum.FirstStream);
                Videos.First().IsRecording = RecorderProxy.VideoDescription.RecordCamera1;

                var secondStreamVideoKey = _videoViews.Keys.FirstOrDefault(x => CameraStreamConnections.IsSecondVideo(x));
                if (secondStreamVideoKey != default && _videoViews.TryGetValue(secondStreamVideoKey, out var secondStreamVideo))
                {
                    // The second-stream client goes to the last player, which is the same object
                    // as the first when only one player exists.
                    Videos.Last().Reset(secondStreamVideo, 1, _hidePtz, _ptzOrientationValue, _allowPoppingOut, _showPTZAboveVideo, CameraSetStatusEnum.SecondStream);
                    Videos.Last().IsRecording = RecorderProxy.VideoDescription.RecordCamera2;
                }
            }
            else
            {
                // With no first-stream view, any second-stream view is bound into the first player
                // slot instead.
                var anySecondStreamVideoKey = _videoViews.Keys.FirstOrDefault(x => CameraStreamConnections.IsSecondVideo(x));
                if (anySecondStreamVideoKey != default && _videoViews.TryGetValue(anySecondStreamVideoKey, out var anySecondStreamVideo))
                {
                    Videos.First().Reset(anySecondStreamVideo, 0, _hidePtz, _ptzOrientationValue, _allowPoppingOut, _showPTZAboveVideo, CameraSetStatusEnum.SecondStream);
                    Videos.First().IsRecording = RecorderProxy.VideoDescription.RecordCamera2;
                }
            }
        }

        // With a single player, Video1 and Video2 refer to the same view.
        Video1 = Videos.First().VideoView;
        Video2 = Videos.Last().VideoView;
    }

    /// <summary>
    /// Every player receives Horizontal from this property.
    /// </summary>
    private Orientation _ptzOrientationValue => Orientation.Horizontal;

    /// <summary>
    /// Players are indexed in the dictionary's key enumeration order. For example, placeholder key
    /// 0 gets status None, while any other key is classed as first or second stream by
    /// CameraStreamConnections.
    /// </summary>
    private void _CreateNewVideoPlayerViewModels()
    {
        int i = 0;
        foreach (var key in _videoViews.Keys)
        {
            var cameraSetStatusEnum = CameraSetStatusEnum.None;
            if (key != default)
            {
                cameraSetStatusEnum = CameraStreamConnections.IsFirstVideo(key) ? CameraSetStatusEnum.FirstStream : CameraSetStatusEnum.SecondStream;
            }
            _AddVideoPlayerViewModel(_videoViews[key], i++, cameraSetStatusEnum);
        }
    }

    /// <summary>Adds a VideoPlayerViewModel to the works</summary>
    private void _AddVideoPlayerViewModel(VideoView video, int currentIdx, CameraSetStatusEnum status)
    {
        // New players start as recording and copy the two overlay toggles as they are at creation
        // time. Later changes to those toggles here are not pushed to existing players by this
        // class.
        var playerViewModel = new VideoPlayerViewModel(MainViewModel, RecorderProxy, video, currentIdx, _hidePtz, _ptzOrientationValue, _allowPoppingOut, _showPTZAboveVideo, status)
        {
            // Defaults to recording
            IsRecording = true,
            ShowButtonToToggleRecording = this.ShowButtonToToggleRecording,
            ShowNotRecordingOverlay = this.ShowNotRecordingOverlay
        };
        Videos.Add(playerViewModel);
    }

    /// <summary>Can close only if there is a selected video</summary>
    private bool _CanCloseSelectedVideo() => IsVideoSelected;

    private bool _CanHideAllVideos()
    {
        return true;
    }

    /// <summary>
    /// Needs at least one player and the recorder's RecordVideo flag.
    /// </summary>
    private bool _CanShowCurrentVideo() => Videos?.Count > 0 && RecorderProxy.RecordVideo;

    /// <summary>
    /// Accepts a VideoDisplayMode, an int (0 maps to Video1, 1 to Video2, any other value returns
    /// false) or a mode name as a string. A null parameter fails TryParse and returns false.
    /// </summary>
    public bool CanShowVideo(object parameter)
    {
        VideoDisplayMode x;
        if (parameter is VideoDisplayMode)
        {
            x = (VideoDisplayMode)parameter;
        }
        else
        {
            if (parameter is int i)
            {
                switch (i)
                {
                    case 0:
                        x = VideoDisplayMode.Video1;
                        break;
                    case 1:
                        x = VideoDisplayMode.Video2;
                        break;
                    default:
                        return false;
                }
            }
            else if (!Enum.TryParse((string)parameter, out x))
            {
                return false;
            }
        }

        // Returns false before any players exist, so the index checks below are never reached with
        // an empty list.
        if (Videos == null || Videos.Count == 0)
            return false;

        switch (x)
        {
            case VideoDisplayMode.Video1:
                // For example, with HideVideoIfNotRecording true and RecordCamera1 false this
                // returns false even for an enabled view, and with HideVideoIfNotRecording false
                // only Enabled matters.
                return Videos[0].VideoView.Enabled && (RecorderProxy.VideoDescription.RecordCamera1 || !HideVideoIfNotRecording);
            case VideoDisplayMode.Video2:
                return Videos[1].VideoView.Enabled && (RecorderProxy.VideoDescription.RecordCamera2 || !HideVideoIfNotRecording);
            case VideoDisplayMode.Video1And2:
                // The combined mode checks only that both views are enabled and ignores the
                // recording flags.
                return Videos[0].VideoView.Enabled && Videos[1].VideoView.Enabled;
            case VideoDisplayMode.VideoAndFENVEZA:
                return true;
            default:
                // Any mode without a case, such as NoVideo, throws here instead of returning
                // false.
                throw new ArgumentException("invalid VideoDisplayMode");
        }
    }

    /// <summary>
    /// This will hide the currently selected video and set it to null.
    /// </summary>
    private void _ExecuteCloseSelectedVideo()
    {
        try
        {
            // Clearing the selection also sets IsVideoSelected to false through the property
            // setter.
            SelectedVideo = null;
        }
        catch (Exception x)
        {
            MainViewModel.Error = x;
        }
    }

    /// <summary>
    /// Hides all videos and forgets the last display mode
    /// </summary>
    public void ExecuteHideAllVideos()
    {
        // Passes false, so the remembered mode becomes NoVideo.
        HideAllVideos(false);
    }

    /// <summary>
    /// Hides all videos
    /// </summary>
    public void HideAllVideos(bool preserveLastMode = false)
    {
        try
        {
            // Hiding touches each player's IsVisible flag but keeps the clients connected.
            foreach (var video in Videos)
            {
                video.IsVisible = false;
            }

            if (!preserveLastMode)
            {
                _lastMode = VideoDisplayMode.NoVideo;
            }

            // IsVideoOn is cleared even when the last mode is kept, so a later ShowLastMode can
            // restore it.
            IsVideoOn = false;
        }
        catch (Exception x)
        {
            MainViewModel.Error = x;
        }
    }

    private void _ExecuteShowCurrentVideo()
    {
        try
        {
            // Errors are reported through MainViewModel.Error here and also inside
            // ExecuteShowVideo.
            ExecuteShowVideo(_lastMode);
        }
        catch (Exception x)
        {
            MainViewModel.Error = x;
        }
    }

    /// <summary>
    /// Unlike CanShowVideo, this takes only a VideoDisplayMode or a string. An unparsable string
    /// throws ArgumentException, which the catch below routes to MainViewModel.Error.
    /// </summary>
    public void ExecuteShowVideo(object parameter)
    {
        try
        {
            VideoDisplayMode x;
            if (parameter is VideoDisplayMode)
                x = (VideoDisplayMode)parameter;
            else if (!Enum.TryParse((string)parameter, out x))
                throw new ArgumentException("invalid VideoDisplayMode");

            if (!Videos.Any()) return;

            // Every player is hidden first, so only the players chosen by the mode below end up
            // visible.
            foreach (var video in Videos)
            {
                video.IsVisible = false;
            }

            switch (x)
            {
                case VideoDisplayMode.Video1:
                    // Visibility follows CanShowVideo, so a disabled view, or a non-recording one
                    // while hiding is on, stays hidden.
                    Videos[0].IsVisible = CanShowVideo(x);
                    break;
                case VideoDisplayMode.Video2:
                    Videos[1].IsVisible = CanShowVideo(x);
                    break;
                case VideoDisplayMode.Video1And2:
                    Videos[0].IsVisible = CanShowVideo(VideoDisplayMode.Video1);
                    Videos[1].IsVisible = CanShowVideo(VideoDisplayMode.Video2);
                    break;
                case VideoDisplayMode.VideoAndFENVEZA:
                    // The count guards let this mode work with a single player.
                    if (Videos.Count > 0) Videos[0].IsVisible = CanShowVideo(VideoDisplayMode.Video1);
                    if (Videos.Count > 1) Videos[1].IsVisible = CanShowVideo(VideoDisplayMode.Video2);
                    break;
            }

            // The mode is remembered and IsVideoOn set even when CanShowVideo left every player
            // hidden. NoVideo has no case, so it leaves all players hidden but still sets
            // IsVideoOn.
            _lastMode = x;
            IsVideoOn = true;

            //this is necessary to remote recorder to know that we are displaying
            //different cameras
            Videos[0].IsRecording = RecorderProxy.VideoDescription.RecordCamera1;
            Videos[1].IsRecording = RecorderProxy.VideoDescription.RecordCamera2;
        }
        catch (Exception x)
        {
            MainViewModel.Error = x;
        }
    }

    /// <summary>
    /// Setups/Initializes the clients for the videos
    /// </summary>
    private void _InitializeCameraSettings()
    {
        // _Setup leaves _initialized false when there are no camera descriptions or when setup
        // threw, and nothing else runs in that case.
        _Setup();
        if (!_initialized) return;
        _ResetViewModels();
        IsVideoOn = true;

        // Counts only non-null, enabled entries of the shared dictionary.
        VideoInitilized?.Invoke(_videoViews.Values.Count(v => v != null && v.Enabled));

        // Marks any stream switch as finished. _Setup prunes old views only while SwitchingStream
        // is not None.
        RecorderProxy.SwitchingStream = ResetVideoStreamEnum.None;
    }

    /// <summary>
    /// Considers descriptions of the given type plus any using the USB protocol, whatever their
    /// type.
    /// </summary>
    private void _RemoveOldVideoClients(IEnumerable<CameraDescription> sourceAddresses, CameraDescription.CameraType type)
    {
        if (sourceAddresses == null) return;

        var camAddrToRemove = sourceAddresses
            .Where(x => x.Type == type || x.Protocol == CameraStreamConnections.Usb);
        foreach (var item in camAddrToRemove)
        {
            // Each candidate disposes at most one stale view, namely the first one found on its
            // port or alternative port.
            _RemoveOldVideoView(item.Port, item.CameraAddress);
        }
    }

    private void _RemoveOldVideoView(int port, string cameraAddress)
    {
        try
        {
            // A view is stale when it sits on the description's port or that port's alternative
            // stream port but points at a different address. For example, if port 5556 now
            // describes a new address, the old 5556 view is picked.
            var video = _videoViews.FirstOrDefault(v => v.Value.CameraUrl != null && ((v.Key.Equals(port) || (v.Key.Equals(_GetAlternativePort(port)))) && !v.Value.CameraUrl.Equals(cameraAddress)));
            if (video.Value != null)
            {
                // Disposing by URL also clears _initialized, which is what lets _Setup add the
                // replacement view afterwards.
                this.DisposeVideo(video.Value.CameraUrl);
            }
        }
        catch (Exception x)
        {
            _logger.Error(x);
        }
    }

    private int _GetAlternativePort(int port)
    {
        return CameraStreamConnections.GetAlternativePortForStream(port);
    }

    private void _SetupVideoClients(IEnumerable<CameraDescription> sourceAddresses)
    {
        if (sourceAddresses == null) return;

        // Local proxies build views from Video-type descriptions, and remote proxies build them
        // from the proxy's ordered remote camera list.
        if (!RecorderProxy.IsRemoteProxy)
        {
            this._AddVideoViews(sourceAddresses, CameraDescription.CameraType.Video);
        }
        else
        {
            _AddRemoteVideoViews();
        }

        // Pads to exactly two views with placeholders that have a null URL and keys from 0 upward.
        // For example, one real camera gives a difference of 1 and adds key 0.
        if (_videoViews.Count < 2)
        {
            var difference = 2 - _videoViews.Count;
            for (int i = 0; i < difference; i++)
            {
                var fakeVideo = new VideoView(i, null);
                _videoViews.Add(i, fakeVideo);
            }
        }

        // Connects every view in the dictionary, placeholders included.
        this.ConnectVideo();
    }

    private void _AddVideoViews(IEnumerable<CameraDescription> sourceAddresses, CameraDescription.CameraType type)
    {
        foreach (var item in sourceAddresses.Where(x => x.Type == type))
        {
            // A description is skipped when its address already has a view or its port is already
            // a key.
            if (!this._IsCameraUrlAlreadyInVideoView(item) && !_videoViews.ContainsKey(item.Port))
            {
                var vid = new VideoView(item.Port, item.CameraAddress);
                // An empty host falls back to localhost before it is copied into the view.
                if (string.IsNullOrEmpty(RemoteAcquireServiceHost))
                {
                    RemoteAcquireServiceHost = "localhost";
                }
                _logger.Info($"Changing video host from {vid.RemoteAcquireServiceHost} to {RemoteAcquireServiceHost}");

                vid.RemoteAcquireServiceHost = RemoteAcquireServiceHost;
                _videoViews.Add(item.Port, vid);
            }
        }
    }

    private void _AddRemoteVideoViews()
    {
        if (RecorderProxy.VideoDescription == null) return;

        // Order by CameraStatus, so that CameraSetStatusEnum.FirstStream cam is first
        foreach (var cam in RecorderProxy.VideoDescription.GetRemoteCameraDescriptionsOrdered())
        {
            // Also skips a camera whose alternative stream port already has a view, so a camera
            // never gets views for both of its streams.
            if (!this._IsCameraUrlAlreadyInVideoView(cam) && !_videoViews.ContainsKey(cam.Port) &&
            !_videoViews.ContainsKey(_GetAlternativePort(cam.Port)))
            {
                // Remote views are keyed by the camera's own port.
                var video = new RemoteControlVideoView(MainViewModel, cam);
                _videoViews.Add(cam.Port, video);
            }
        }
    }

    private bool _IsCameraUrlAlreadyInVideoView(CameraDescription cam)
    {
        // Compares addresses exactly, and placeholders with a null URL never match.
        return _videoViews.FirstOrDefault(v => v.Value.CameraUrl != null && v.Value.CameraUrl.Equals(cam.CameraAddress)).Value != null;
    }

    protected override void _OnRecorderProxyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(RecorderProxy.VideoDescription))
        {
            // Camera initialization goes through _DispatcherInvoke, and the overlays are then
            // refreshed against the new description.
            _DispatcherInvoke(_InitializeCameraSettings);
            _SetCombinedNotRecordingVideoOverlay();

        }
        else if (e.PropertyName == nameof(RecorderProxy.IsRecordingToFile))
        {
            _SetCombinedNotRecordingVideoOverlay();
        }
        else if (e.PropertyName == nameof(RecorderProxy.IsRecordingToAmplifier))
        {
            _SetCombinedNotRecordingVideoOverlay();
        }
        else if (e.PropertyName == nameof(RecorderProxy.RecordVideo))
        {
            // When video recording turns on, players that CanShowVideo rejects for their Index are
            // hidden. Any index other than 0 or 1 is rejected.
            if (RecorderProxy.RecordVideo)
            {
                foreach (var video in Videos.Where(video => !CanShowVideo(video.Index)))
                {
                    video.IsVisible = false;
                }
            }
        }
        else if (e.PropertyName == nameof(RecorderProxy.SwitchingStream))
        {
            // Each flag in SwitchingStream marks the matching player's settings as changing, and
            // the second flag is applied only when a second player exists.
            if (Videos?.Count() > 0)
            {
                Videos[0].CameraSettingsIsChanging = RecorderProxy.SwitchingStream.HasFlag(ResetVideoStreamEnum.Video1);
                if (Videos.Count() > 1)
                {
                    Videos[1].CameraSettingsIsChanging = RecorderProxy.SwitchingStream.HasFlag(ResetVideoStreamEnum.Video2);
                }
            }
        }
        // Runs after this class's own handling of the change.
        base._OnRecorderProxyPropertyChanged(sender, e);
    }

    private void _SetCombinedNotRecordingVideoOverlay()
    {
        // Each camera is handled only when the proxy, the description and that camera are
        // non-null.
        if (RecorderProxy?.VideoDescription?.Camera1 != null)
        {
            _SetNotRecordingVideoOverly(RecorderProxy.VideoDescription.Camera1);
        }
        if (RecorderProxy?.VideoDescription?.Camera2 != null)
        {
            _SetNotRecordingVideoOverly(RecorderProxy.VideoDescription.Camera2);
        }
    }

    private void _SetNotRecordingVideoOverly(CameraDescription camera)
    {
        var cameraConfig = camera.Record;

        int key;
        if (RecorderProxy.IsRemoteProxy)
        {
            // Remote views are keyed by the camera's sub-stream port, so the key is recomputed.
            // Local views use the plain port.
            key = CameraStreamConnections.GetSubStreamForCamera(camera.Port, camera.Protocol);
        }
        else
        {
            key = camera.Port;
        }

        if (_videoViews.ContainsKey(key))
        {
            bool recordingMode = RecorderProxy.IsRecordingToFile || RecorderProxy.IsRecordingToAmplifier;

            // The overlay shows when the camera is not set to record or the recorder is writing
            // neither to file nor to the amplifier. For example, Record true with both outputs off
            // still shows it.
            _videoViews[key].SetNotRecordingOverlayMessage(!cameraConfig || !recordingMode);
        }
    }

    /// <summary>Setups the program to initialize the clients for video</summary>
    private void _Setup()
    {
        // Holds the static lock for both pruning and adding, so concurrent description changes
        // cannot interleave edits to the shared dictionary.
        lock (_initLock)
        {
            if (RecorderProxy.VideoDescription.CameraDescriptions == null) return;
            try
            {
                // remove video views that are not in the new video description
                if (_videoViews.Count > 0 && RecorderProxy.SwitchingStream != ResetVideoStreamEnum.None)
                {
                    if (!RecorderProxy.IsRemoteProxy)
                    {
                        _RemoveOldVideoClients(RecorderProxy.VideoDescription.CameraDescriptions, CameraDescription.CameraType.Video);
                    }
                    else
                    {
                        _RemoveOldVideoClients(RecorderProxy.VideoDescription.CameraDescriptions, CameraDescription.CameraType.RemoteVideo);
                    }
                }

                // Once initialized, additions are skipped until a disposal clears the flag.
                if (_initialized) return;

                // add new vides that were missing (new ones)
                _SetupVideoClients(RecorderProxy.VideoDescription.CameraDescriptions);
                // Set only after the clients were added and connected without throwing.
                _initialized = true;
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }
    }

    /// <summary>
    /// Counts players that have a SelectedCamera. With one such player it sends a single-camera
    /// description built from the setting. With two, it pairs the setting with the other camera
    /// from the current description, chosen by status. A status of None with two players sends
    /// nothing.
    /// </summary>
    public void SendCameraSwitchInfo(CameraSetting setting, CameraSetStatusEnum status)
    {
        if (Videos == null) return;
        if (setting == null)
            return;

        var currentVideosAreSyncedWithClient = Videos.Where(v => v.SelectedCamera != null);
        if (currentVideosAreSyncedWithClient == null || currentVideosAreSyncedWithClient.Count() == 0) return;
        try
        {
            if (currentVideosAreSyncedWithClient.Count() == 1)
            {
                this._SendVideoDescription(setting.StreamConnectionString, Videos[0].IsRecording, setting.CameraKey);
            }
            else if (currentVideosAreSyncedWithClient.Count() == 2)
            {
                if (status == CameraSetStatusEnum.FirstStream)
                {
                    // then the other must be the second one
                    this._SendVideoDescription(setting.StreamConnectionString,
                        Videos[0].IsRecording,
                        setting.CameraKey,
                        RecorderProxy.VideoDescription.Camera2.CameraAddress,
                        Videos[1].IsRecording,
                        RecorderProxy.VideoDescription.Camera2.CameraKey);
                }
                else if (status == CameraSetStatusEnum.SecondStream)
                {
                    this._SendVideoDescription(RecorderProxy.VideoDescription.Camera1.CameraAddress,
                        Videos[0].IsRecording,
                        RecorderProxy.VideoDescription.Camera1.CameraKey,
                        setting.StreamConnectionString,
                        Videos[1].IsRecording,
                        setting.CameraKey);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Error preparing and sending VideoDescription info when switching camera stream", ex);
        }
    }

    private void _SendVideoDescription(string camUrl1, bool camera1recording, string cameraKey1, string? camUrl2 = null, bool camera2recording = false, string cameraKey2 = null)
    {
        VideoDescription description;
        // Camera 1 is always described on port 5556 and camera 2 on port 5557.
        CameraDescription camera1 = new CameraDescription(camUrl1, port: 5556, camKey: cameraKey1, record: camera1recording);

        // A null second URL produces a one-camera description.
        if (camUrl2 == null)
        {
            description = new VideoDescription(new[] { camera1 });
        }
        else
        {
            CameraDescription camera2 = new CameraDescription(camUrl2, port: 5557, camKey: cameraKey2, record: camera2recording);
            description = new VideoDescription(new[] { camera1, camera2 });
        }

        // The camera settings list is copied from the current description so the new one still
        // offers the same cameras to switch to.
        description.VideoFileSplitTimeMins = 5;
        description.CameraSettings = RecorderProxy.VideoDescription.CameraSettings;
        RecorderProxy.SetInfo(description);
    }

    public void SwitchCameraSettings(string cameraKey, CameraSetStatusEnum status)
    {
        try
        {
            // Works on the Clone() result rather than on the stored setting. An unknown key makes
            // FirstOrDefault return null, and the resulting exception is logged below.
            var setting = (CameraSetting)RecorderProxy.VideoDescription.CameraSettings.FirstOrDefault(x => x.CameraKey == cameraKey).Clone();
            _logger.Debug("New Camera connecting: " + setting.CameraStreamString);
            SendCameraSwitchInfo(setting, status);
        }
        catch (Exception x)
        {
            _logger.Error("Error Switching Camera", x);
        }
    }

    public bool SwitchCamera(string newCamera, CameraSetStatusEnum cameraSetStatus)
    {
        // Returns false without switching when the key is already among the current camera
        // descriptions.
        if (_CameraAlreadyInVideos(newCamera)) return false;

        try
        {
            this.SwitchCameraSettings(newCamera, cameraSetStatus);
            // Returns true once the switch was requested, because errors inside
            // SwitchCameraSettings are logged there and not rethrown.
            return true;
        }
        catch (Exception x)
        {
            _logger.Error("Error Switching Stream", x);
            return false;
        }
    }

    private bool _CameraAlreadyInVideos(string camera)
    {
        // Matches on CameraKey across every current description, whatever its type.
        return RecorderProxy.VideoDescription.CameraDescriptions.Count(c => c.CameraKey == camera) > 0;
    }
}
