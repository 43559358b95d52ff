/*
 * Backs one video tile. It bundles a VideoView, a PTZ controls view model and a record-toggle view
 * model for one camera index, together with a list of selectable cameras sorted by display name.
 * The constructor and Reset both go through _initialize, so the same tile can be reused for
 * another stream or index. The camera list is taken from the recorder's VideoDescription and
 * filtered to cameras whose set status is default or equals CameraStatus. When CameraStatus is not
 * default, SelectedCamera is the first camera with that status. Dispose disposes both child view
 * models and clears them.
 */
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Acquire.ViewModels.Logics;

namespace ralvaTra.Acquire.ViewModels
{
    public class VideoPlayerViewModel : RecorderViewModelBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof (VideoPlayerViewModel));
        private VideoView _videoView;
        private bool _isVisible;
        private bool _isPoppedOut;
        private int _index;
        private bool _isRecording;
        private CameraPTZControlsViewModel _ptzViewModel;
        private bool _showButtonToToggleRecording;
        private bool _showNotRecordingOverlay;
        private ToggleSettingRecordCameraViewModel _toggleSettingRecordCameraViewModel;
        /// <summary>
        /// Holds the last filtered snapshot of the camera settings. It stays null until the
        /// recorder's description contains at least one camera.
        /// </summary>
        private CameraSetting[] _allCameras;
        private bool _cameraSettingIsChanging;
        private string _selectedCamera;

        public VideoView VideoView
        {
            get { return _videoView; }
            set { _videoView = value; _SendPropertyChanged("VideoView"); }
        }

        public Command SoundOnOffCommand { get; private set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            // Also raises IsPopoutVisible, so bindings to that name re-read whenever visibility
            // changes.
            set { _isVisible = value; _SendPropertyChanged("IsVisible"); _SendPropertyChanged("IsPopoutVisible"); }
        }

        public bool IsPoppedOut
        {
            get { return _isPoppedOut; }
            set { _isPoppedOut = value; _SendPropertyChanged("IsPoppedOut"); }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; _SendPropertyChanged("Index"); }
        }

        public bool IsRecording
        {
            get { return _isRecording; }
            set { _isRecording = value; _SendPropertyChanged("IsRecording"); }
        }

        public CameraPTZControlsViewModel PtzViewModel
        {
            get { return _ptzViewModel; }
            set { _ptzViewModel = value; _SendPropertyChanged("PtzViewModel"); }
        }

        public bool ShowButtonToToggleRecording
        {
            get { return _showButtonToToggleRecording; }
            set
            {
                _showButtonToToggleRecording = value;
                _SendPropertyChanged("ShowButtonToToggleRecording");
            }
        }

        public bool ShowNotRecordingOverlay
        {
            get { return _showNotRecordingOverlay; }
            set { _showNotRecordingOverlay = value; _SendPropertyChanged("ShowNotRecordingOverlay"); }
        }

        public ToggleSettingRecordCameraViewModel ToggleSettingRecordCameraViewModel
        {
            get { return _toggleSettingRecordCameraViewModel; }
            set { _toggleSettingRecordCameraViewModel = value; _SendPropertyChanged("ToggleSettingRecordCameraViewModel"); }
        }

        public bool AllowPoppingOut { get; private set; }

        /// <summary>
        /// Created in the constructor over an ObservableCollection&lt;CameraSetting&gt; and sorted
        /// by DisplayName. _PopulateAvailableCameras casts Source back to that collection type.
        /// </summary>
        public CollectionViewSource CameraViewSource { get; set; }

        /// <summary>
        /// Changes only when a non-default status is passed to the constructor or Reset. Passing
        /// the default keeps the previous value.
        /// </summary>
        public CameraSetStatusEnum CameraStatus { get; private set; }

        public bool CameraSettingsIsChanging
        {
            get
            {
                return _cameraSettingIsChanging;
            }
            set
            {
                // Raises a notification only on an actual change, so setting the same value twice
                // does not refresh bindings.
                if (_cameraSettingIsChanging != value)
                {
                    _cameraSettingIsChanging = value;
                    _SendPropertyChanged("CameraSettingsIsChanging");
                }
            }
        }

        /// <summary>
        /// Read-only for bindings. Only _UpdateListForCombobox assigns it, and only when
        /// CameraStatus is not default.
        /// </summary>
        public string SelectedCamera
        {
            get
            {
                return _selectedCamera;
            }
        }

        public VideoPlayerViewModel(MainViewModel main, RecorderProxy recorder, VideoView videoView, int index, bool hidePtz, Orientation ptzOrientation, bool allowPoppingOut, bool showHorizontalControlsAboveVideo = false, CameraSetStatusEnum status = CameraSetStatusEnum.em_CameraSetStatus_Default)
            : base(main, recorder)
        {
            // The view source has to exist before _initialize, because _initialize ends by filling
            // it.
            CameraViewSource = UITools.CreateSortedViewSource("DisplayName", null, new ObservableCollection<CameraSetting>(), null);
            _initialize(videoView, index, hidePtz, ptzOrientation, allowPoppingOut, showHorizontalControlsAboveVideo, status);
        }



        /// <summary>
        /// Shared by the constructor and Reset. The PTZ view model is created only once, so on Reset
        /// its index and settings from the first call stay in place; the record-toggle view model
        /// is recreated when the index changes.
        /// </summary>
        private void _initialize(VideoView videoView, int index, bool hidePtz, 
                                 Orientation ptzOrientation, bool allowPoppingOut, bool showHorizontalControlsAboveVideo = false, CameraSetStatusEnum status = CameraSetStatusEnum.em_CameraSetStatus_Default)
        {
            // Compared before Index is overwritten. On the first call the old Index is 0, so index
            // 0 counts as unchanged, yet the toggle view model is still created because it is
            // null.
            bool indexChanged = Index != index;
            VideoView = videoView;
            Index = index;

            // A new command is created on every initialize, but no change is raised for it, so a
            // binding keeps the instance it already read.
            SoundOnOffCommand = new Command(() => true, _ExecuteSoundOnOff);

            AllowPoppingOut = allowPoppingOut;

            if (PtzViewModel == null)
            {
                PtzViewModel = new CameraPTZControlsViewModel(MainViewModel, RecorderProxy, videoView.CameraUrl, index)
                {
                    ShowPTZControls = !hidePtz,
                    Orientation = ptzOrientation,
                    ShowHorizontalControlsAboveVideo = showHorizontalControlsAboveVideo
                };
            }

            if (ToggleSettingRecordCameraViewModel == null || indexChanged)
            {
                // The previous toggle view model is disposed before it is replaced, so it does not
                // outlive its tile.
                ToggleSettingRecordCameraViewModel?.Dispose();
                ToggleSettingRecordCameraViewModel = new ToggleSettingRecordCameraViewModel(MainViewModel, RecorderProxy, index);
            }

            // For example, a Reset that passes the default status after an earlier non-default
            // status keeps that earlier status, along with its filtered camera list and selection.
            if (CameraSetStatusEnum.em_CameraSetStatus_Default != status)
            {
                CameraStatus = status;
            }

            // Must run after CameraStatus is set, because the filter and the selection both read
            // it.
            _UpdateListForCombobox();
        }

        private void _ExecuteSoundOnOff()
        {
            // Muting and restoring the volume are left to VideoView.IsSoundOn, which remembers the
            // volume in use before muting.
            VideoView.IsSoundOn = !VideoView.IsSoundOn;
        }

        private void _PopulateAvailableCameras()
        {
            // If no snapshot has been taken yet, the displayed list is left exactly as it is.
            if (_allCameras == null) { return; }

            var srcCam = (CameraViewSource.Source as ObservableCollection<CameraSetting>);
            // The list is emptied before refilling. If adding fails partway, the error is logged
            // and the list stays partly filled.
            srcCam.Clear();
            try
            {               
                _allCameras.ToList().ForEach(srcCam.Add);
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to Add Cameras to ViewSource",ex);
            }
        }

        private bool _SwitchToCamera(string newCamera)
        {
            try
            {
                // A null anywhere in the chain leaves result null. Reading Value then throws, and
                // the catch logs the exception and turns it into false.
                bool? result = MainViewModel?.OperatorViewModel?.VideoViewModel?.SwitchCamera(newCamera, CameraStatus);
                return result.Value;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }
        
        private void _UpdateListForCombobox()
        {
            try
            {
                // A null description or a null CameraSettings gives a null count, which compares
                // as not greater than 0. In that case the previous snapshot, list and selection
                // stay as they were.
                if (RecorderProxy.VideoDescription?.CameraSettings?.Count() > 0)
                {
                    try
                    {
                        // With CameraStatus at its default, both conditions test the same value,
                        // so only default-status cameras pass.
                        _allCameras = RecorderProxy.VideoDescription.CameraSettings.Where(x => x.SetStatus == CameraSetStatusEnum.em_CameraSetStatus_Default || x.SetStatus == CameraStatus).ToArray();
                        _PopulateAvailableCameras();

                        if ((CameraStatus != CameraSetStatusEnum.em_CameraSetStatus_Default))
                        {
                            // Takes the CameraKey of the first camera carrying exactly
                            // CameraStatus. The result is null when no camera has that status.
                            _selectedCamera = _allCameras?.FirstOrDefault(c => c.SetStatus == CameraStatus)?.CameraKey;
                            _SendPropertyChanged("SelectedCamera");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error Updating _allCameras", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error updating Cameralist", ex);
            }
        }

        protected override void _OnLoggedOut(object sender, EventArgs e)
        {
            // Closes any popped-out view on logout before the base handling runs.
            if (IsPoppedOut)
            {
                IsPoppedOut = false;
            }

            base._OnLoggedOut(sender, e);
        }

        /// <summary>
        /// Needs PtzViewModel, so Reset must not be called after Dispose, which clears it. The PTZ
        /// view model is pointed at the new stream's URL before the shared initialization runs.
        /// </summary>
        public void Reset(VideoView videoView, int index, bool hidePtz, Orientation ptzOrientation, bool allowPoppingOut, bool showHorizontalControlsAboveVideo = false, CameraSetStatusEnum status = CameraSetStatusEnum.em_CameraSetStatus_Default)
        {
            PtzViewModel.Reset(videoView.CameraUrl);
            _initialize(videoView, index, hidePtz, ptzOrientation, allowPoppingOut, showHorizontalControlsAboveVideo, status);
        }

        public override void Dispose()
        {
            // Both children are disposed before their references are cleared and the base class is
            // disposed.
            PtzViewModel?.Dispose();

            ToggleSettingRecordCameraViewModel?.Dispose();
            ToggleSettingRecordCameraViewModel = null;
            PtzViewModel = null;
            base.Dispose();
        }
    }
}
