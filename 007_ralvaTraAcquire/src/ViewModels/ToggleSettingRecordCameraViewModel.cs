/*
 * Exposes the record flag of a single camera, chosen by CameraIndex, on top of the recorder
 * proxy's VideoDescription. Index 0 maps to camera 1, index 1 maps to camera 2, and any other
 * index maps to neither. Reads always come from the proxy's current description. Writes send a
 * modified clone through RecorderProxy.SetInfo, and the bound values change once the proxy reports
 * a new VideoDescription. At that point all four derived properties are raised again.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using System.Windows;
using System.ComponentModel;

using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;
using System;

namespace ralvaTra.Acquire.ViewModels
{
    public class ToggleSettingRecordCameraViewModel : RecorderViewModelBase
    {
        private MainViewModel _mainViewModel;
        /// <summary>
        /// Defaults to -1 through the constructor. With that index RecordCamera reads false and
        /// writes change nothing.
        /// </summary>
        private int _cameraIndex;

        public ToggleSettingRecordCameraViewModel(MainViewModel main, RecorderProxy recorder, int index = -1)
            : base(main, recorder)
        {
            _mainViewModel = main;
            CameraIndex = index;
        }

        public int CameraIndex
        {
            get
            {
                return _cameraIndex;
            }
            set
            {
                _cameraIndex = value;
                _SendPropertyChanged("CameraIndex");
            }
        }

        /// <summary>
        /// Routes to the camera-specific property. For example, with CameraIndex 1 the getter
        /// returns RecordCamera2 and the setter writes RecordCamera2.
        /// </summary>
        public bool RecordCamera
        {
            get
            {
                if (CameraIndex == 0)
                {
                    return RecordCamera1;
                }
                else if (CameraIndex == 1)
                {
                    return RecordCamera2;
                }

                return false;
            }
            set
            {
                // Confirmation is asked only when recording is being turned off for a camera that
                // is recording now. Answering No returns before anything is written or raised.
                // Turning a camera on, or turning off a camera that is already off, never asks.
                if (!value)
                {
                    if ((CameraIndex == 0 && RecordCamera1) ||
                        (CameraIndex == 1 && RecordCamera2) )
                    {
                        if (Toolbox.Utils.Interfaces.MessageBoxResult.No == _GetService<IMessageBoxService>().
                                                        ShowYesNoQuestion(_LoadString("WarningString"), 
                                                                          _LoadString("StopVideoRecordingRemotelyQuestionString")))
                            return;
                    }
                }

                // If the index is neither 0 nor 1, nothing is written, but the notification below
                // is still raised.
                if (CameraIndex == 0)
                {
                    RecordCamera1 = value;
                }
                if (CameraIndex == 1)
                {
                    RecordCamera2 = value;
                }
                _SendPropertyChanged("RecordCamera");
            }
        }

        public bool RecordCamera1
        {
            get 
            {
                return RecorderProxy.VideoDescription != null ? RecorderProxy.VideoDescription.RecordCamera1 : false; 
            }
            set
            {
                using (new WaitCursor(false))
                {
                    // The description is cloned and changed, then sent whole through SetInfo, so
                    // the proxy's current object is never changed in place. Without a description
                    // there is nothing to clone, and the request is dropped.
                    if (RecorderProxy.VideoDescription == null)
                        return;
                    VideoDescription newVideoDescription = Tools.Clone(RecorderProxy.VideoDescription);
                    CameraDescription c1Setting = newVideoDescription.Camera1;
                    // A description without a Camera1 entry drops the request, and SetInfo is not
                    // called.
                    if (c1Setting == null) 
                        return;

                    c1Setting.Record = value;
                    RecorderProxy.SetInfo(newVideoDescription);
                }
            }
        }

        public bool RecordCamera2
        {
            get 
            {
                return RecorderProxy.VideoDescription != null ? RecorderProxy.VideoDescription.RecordCamera2 : false;
            }
            set
            {
                using (new WaitCursor(false))
                {
                    // Follows the same clone-and-send path as RecordCamera1, but for the Camera2
                    // entry.
                    if (RecorderProxy.VideoDescription == null)
                        return;
                    VideoDescription newVideoDescription = Tools.Clone(RecorderProxy.VideoDescription);
                    CameraDescription c2Setting = newVideoDescription.Camera2;
                    if (c2Setting == null)
                        return;

                    c2Setting.Record = value;
                    RecorderProxy.SetInfo(newVideoDescription);
                }
            }
        }

        /// <summary>
        /// Whenever the proxy replaces VideoDescription, every property derived from it is raised
        /// so bindings re-read the new values. Then the base handling runs.
        /// </summary>
        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("VideoDescription"))
            {
                _SendPropertyChanged("RecordCamera");
                _SendPropertyChanged("RecordCamera1");
                _SendPropertyChanged("RecordCamera2");
                _SendPropertyChanged("RecordVideo");
            }
            base._OnRecorderProxyPropertyChanged(sender, e);
        }

        public bool RecordVideo
        {
            // True when either camera records, whatever CameraIndex is.
            get { return RecordCamera1 || RecordCamera2; }
        }

        /// <summary>
        /// Drops the reference to the main view model before the base class cleans up.
        /// </summary>
        public override void Dispose()
        {
            _mainViewModel = null;
            base.Dispose();
        }
    }
}
