/*
 * Exposes pan, tilt and zoom controls for one camera, identified by its URL and number, and turns
 * each control change into a camera command sent through the recorder proxy. Press and release of
 * a direction or zoom button sends a start or stop command on a background task. Any error from
 * those tasks goes to the main view model. PTZ capability comes from the recorder's
 * CameraPTZStatus notifications, which this view model requests when the main view model loads and
 * again on Reset.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public class CameraPTZControlsViewModel : RecorderViewModelBase
	{
        private bool _showPTZControls;

		public bool ShowPTZControls
		{
			get => _showPTZControls;
			set
			{
                _showPTZControls = value;
				_Logger.Debug($"ShowPTZControls set to {value}");
				_SendPropertyChanged("ShowPTZControls");
				_SendPropertyChanged("IsPTZEnabled");
			}
		}

		private string _cameraUrl;

		public string CameraUrl
		{
			get => _cameraUrl;
			set
			{
				_cameraUrl = value;
				_SendPropertyChanged("CameraUrl");
			}
		}

		private int _cameraNo;

		public int CameraNo
		{
			get => _cameraNo;
			private set
			{
				_cameraNo = value;
				_SendPropertyChanged("CameraNo");
			}
		}

		private bool _canPTZ;

		public bool CanPTZ
		{
			get => _canPTZ;
			private set
			{
				_canPTZ = value;
				_Logger.Debug($"CanPTZ set to: {value}");
				_SendPropertyChanged("CanPTZ");
				_SendPropertyChanged("IsPTZEnabled");
			}
		}

		private Orientation _orientation;

		public Orientation Orientation
		{
			get => _orientation;
			set
			{
				_orientation = value;
				_SendPropertyChanged("Orientation");
			}
		}

		private bool _showHorizontalControlsAboveVideo;
		public bool ShowHorizontalControlsAboveVideo
		{
			get => _showHorizontalControlsAboveVideo;
			set
			{
				_showHorizontalControlsAboveVideo = value;
				_SendPropertyChanged("ShowHorizontalControlsAboveVideo");
			}
		}

		/// <summary>
		/// PTZ is usable only when the camera reports PTZ capability and the controls are shown.
		/// This is why both setters also raise IsPTZEnabled.
		/// </summary>
		public bool IsPTZEnabled => CanPTZ && ShowPTZControls;

		public CameraPTZControlsViewModel(MainViewModel main, RecorderProxy recorder, string cameraUrl, int cameraNo)
			: base(main, recorder)
		{
			CameraUrl = cameraUrl;
			CameraNo = cameraNo;
		}

		/// <summary>
		/// Makes sure the default speed of 5 is applied only on the first login, so a speed the
		/// user picked later is kept across re-logins.
		/// </summary>
		private bool hasSetDefaultPTZSpeed = false;
		protected override void _OnLoggedIn(object sender, EventArgs eventArgs)
		{
			base._OnLoggedIn(sender, eventArgs);
			if (!hasSetDefaultPTZSpeed)
			{
				PTZSpeed = 5;
				hasSetDefaultPTZSpeed = true;
			}
		}
		protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(RecorderProxy.CameraPTZStatus))
			{
				// With no camera URL the handler returns early, which also skips the stream-flag
				// clearing and the base handler for this property.
				if (CameraUrl == null)
					return;
				// The status and this camera match when their main-channel stream strings are
				// equal, ignoring case.
				if (
					Toolbox.Utils.CameraStreamConnections.GetStreamStringForChannel(RecorderProxy.CameraPTZStatus.CameraUrl, CameraStreamConnections.ChannelMain).Equals
						(Toolbox.Utils.CameraStreamConnections.GetStreamStringForChannel(CameraUrl, CameraStreamConnections.ChannelMain), StringComparison.OrdinalIgnoreCase)
				)
				{
					// Uses OR so that once a matching status has reported PTZ capability, CanPTZ
					// stays true. Only Reset with a different URL clears it.
					CanPTZ |= RecorderProxy.CameraPTZStatus.HasPTZCapabilities;
				}
			}
			if (e.PropertyName == nameof(RecorderProxy.CameraPTZStatus))
			{
				// Finds this camera's port in the video description, or 0 if no description
				// matches. Port 5556 selects the SecondCamera flag. Any other value, including 0,
				// selects FirstCamera.
				var port = RecorderProxy.VideoDescription.CameraDescriptions.FirstOrDefault(x => CameraResolutionProperty.SameCamera(x.CameraAddress, CameraUrl))?.Port ?? 0;
				var resetFlag = port == 5556 ? ResetVideoStreamEnum.SecondCamera : ResetVideoStreamEnum.FirstCamera;

				if (RecorderProxy.CameraPTZStatus?.IsConnected == true)
				{
					// The switching flag is cleared only when the status says the camera is
					// connected and it belongs to this camera's URL.
					if (RecorderProxy.SwitchingStream.HasFlag(resetFlag) && CameraResolutionProperty.SameCamera(RecorderProxy.CameraPTZStatus.CameraUrl, CameraUrl))
					{
						//Don't remove this line here only
						RecorderProxy.SwitchingStream &= ~(resetFlag);
					}
				}
			}
			base._OnRecorderProxyPropertyChanged(sender, e);
		}

		private bool _isUpPressed;
		public bool IsUpPressed
		{
			get { return _isUpPressed; }
			set
			{
				// Pressing a button starts movement and releasing it sends a generic stop. The
				// same pattern repeats for the other direction and zoom buttons.
				if (value)
				{
					// The task is not awaited, so the setter returns at once and the pressed state
					// updates before the command reaches the recorder.
					_SendCameraMoveActionAsync(CameraPTDirection.Up);
				}
				else
				{
					_SendCameraStopActionAsync();
				}
				_isUpPressed = value;
				_SendPropertyChanged();
			}
		}
		private bool _isDownPressed;
		public bool IsDownPressed
		{
			get { return _isDownPressed; }
			set
			{
				if (value)
				{
					_SendCameraMoveActionAsync(CameraPTDirection.Down);
				}
				else
				{
					_SendCameraStopActionAsync();
				}
				_isDownPressed = value;
				_SendPropertyChanged();
			}
		}
		private bool _isLeftPressed;
		public bool IsLeftPressed
		{
			get { return _isLeftPressed; }
			set
			{
				if (value)
				{
					_SendCameraMoveActionAsync(CameraPTDirection.Left);
				}
				else
				{
					_SendCameraStopActionAsync();
				}
				_isLeftPressed = value;
				_SendPropertyChanged();
			}
		}
		private bool _isRightPressed;
		public bool IsRightPressed
		{
			get { return _isRightPressed; }
			set
			{
				if (value)
				{
					_SendCameraMoveActionAsync(CameraPTDirection.Right);
				}
				else
				{
					_SendCameraStopActionAsync();
				}
				_isRightPressed = value;
				_SendPropertyChanged();
			}
		}

		private bool _isZoomInPressed;
		public bool IsZoomInPressed
		{
			get { return _isZoomInPressed; }
			set
			{
				if (value)
				{
					_SendCameraActionAsync(CameraPTZCommandAction.ZoomIn);
				}
				else
				{
					_SendCameraStopActionAsync();
				}
				_isZoomInPressed = value;
				_SendPropertyChanged();
			}
		}
		private bool _isZoomOutPressed;
		public bool IsZoomOutPressed
		{
			get { return _isZoomOutPressed; }
			set
			{
				if (value)
				{
					_SendCameraActionAsync(CameraPTZCommandAction.ZoomOut);
				}
				else
				{
					_SendCameraStopActionAsync();
				}
				_isZoomOutPressed = value;
				_SendPropertyChanged();
			}
		}

		private int _ptzSpeed;
		public int PTZSpeed
		{
			get
			{
				return _ptzSpeed;
			}
			set
			{
				// An unchanged value returns early, so setting the same speed again sends nothing
				// to the recorder.
				if (_ptzSpeed == value)
					return;
				_ptzSpeed = value;
				// The speed is carried by a Zoom action command for this camera URL.
				var cameraCommand = new CameraCommandInfo() { Speed = value, CameraUrl = CameraUrl, CameraPTZAction = CameraPTZCommandAction.Zoom, };
				RecorderProxy.SetInfo(cameraCommand);
				_SendPropertyChanged();
			}
		}

		private Task _SendCameraMoveActionAsync(CameraPTDirection direction)
		{
			return Task.Run(() =>
			{
				try
				{
					var cameraCommand = new CameraCommandInfo() { CameraUrl = CameraUrl, CameraPTZAction = CameraPTZCommandAction.Start, Direction = direction, };
					RecorderProxy.SetInfo(cameraCommand);
                }
				catch (Exception ex)
				{
					// Errors are reported through the main view model instead of being thrown,
					// because nothing awaits this task.
					MainViewModel.Error = ex;
				}
			});
		}
	
		private Task _SendCameraActionAsync(CameraPTZCommandAction action)
		{
			return Task.Run(() =>
			{
				try
				{
					var cameraCommand = new CameraCommandInfo() { CameraUrl = CameraUrl, CameraPTZAction = action,  };
					RecorderProxy.SetInfo(cameraCommand);
				}
				catch (Exception ex)
				{
					MainViewModel.Error = ex;
				}
			});
		}

		private Task _SendCameraStopActionAsync()
		{
			return Task.Run(() =>
			{
				try
				{
					var cameraCommand = new CameraCommandInfo() { CameraUrl = CameraUrl, CameraPTZAction = CameraPTZCommandAction.Stop };
					RecorderProxy.SetInfo(cameraCommand);
				}
				catch (Exception ex)
				{
					MainViewModel.Error = ex;
				}
			});
		}

		protected override void _MainViewModelLoaded()
		{
			try
			{
				// A failed status request is reported, and base loading still runs afterwards.
				_GetCameraPTZStatus();
			}
			catch (Exception ex)
			{
				MainViewModel.Error = ex;
			}
			base._MainViewModelLoaded();
		}

		private void _GetCameraPTZStatus()
		{
			// With no URL, nothing is requested and CanPTZ keeps its current value.
			if (CameraUrl != null)
			{
				var cameraCommand = new CameraCommandInfo() { CameraUrl = CameraUrl, CameraPTZAction = CameraPTZCommandAction.GetPTZStatus };
				RecorderProxy.SetInfo(cameraCommand);
			}
		}

		public void Reset(string cameraUrl)
		{
			// Writes the backing field directly, so no CameraUrl change notification is raised.
			// CanPTZ is cleared only when the URL actually changes. The status is requested again
			// in either case.
			if (_cameraUrl != cameraUrl)
			{
				_cameraUrl = cameraUrl;
				CanPTZ = false;
			}
		 
			_GetCameraPTZStatus();
		}
	}
}
