/*
 * Moves camera configuration between the config database, ONVIF cameras on the network and the
 * CameraSettingsModel objects used by callers. Reading loads the stored CameraSetting rows and
 * pings each non-usb camera. When a camera answers, its live resolution, bitrate and OSD name
 * overwrite the stored ones, and the model's quality list is trimmed to the resolutions the camera
 * reports. Saving matches models to stored rows by CameraKey, creates or deletes rows, copies
 * model fields in, pushes settings to online cameras and writes everything back in one database
 * call. Most failures are logged and queued in _exceptionQueue instead of thrown; GetServiceErrors
 * drains that queue, and SaveCameraSettings reports success only while it is empty.
 */
using log4net;
using System;
using Toolbox.Utils.Onvif;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Config.Data;
using ralvaTra.Signum.Data;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.HikVisionSDK;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using ralvaTra.Signum.LittleHelper.Video;
using ralvaTra.Signum.Server.Data;

namespace ralvaTra.Signum.RecorderServer.Logics
{
	public class CameraSettings
	{
		protected IInfoManager _infoManager;
		/// <summary>
		/// Device port handed to HikVisionCameraConfig for the audio setup; it is separate from the
		/// port stored in each setting.
		/// </summary>
		private const Int16 CameraDefaultServerPort =  8000;

		/// <summary>
		/// Audio setup tasks in flight, keyed "AudioConfig:" plus the camera host, so at most one
		/// runs per host; each task removes its own key when it ends, letting a later save start
		/// another.
		/// </summary>
		private ConcurrentDictionary<string, Task> _configureTasksForCamera = new ConcurrentDictionary<string, Task>();

		/// <summary>
		/// Messages built by _HandleError collect here across calls until GetServiceErrors drains
		/// them; SaveCameraSettings reads it to decide its result.
		/// </summary>
		protected ConcurrentQueue<string> _exceptionQueue = new ConcurrentQueue<string>();

		public CameraSettings()
		{
		}
		/// <summary>
		/// Writes the live resolution, bitrate and, when available, OSD name into the given setting
		/// in memory only; nothing is saved here. The result is IsConnected, taken before the
		/// reads, so a read that throws later does not change it. On any failure other than the OSD
		/// read, the error is queued and the out values become a zero time difference and an empty
		/// resolution list.
		/// </summary>
		private bool _GetSettingsFromOnlineCamera(CameraSetting setting, out TimeSpan timeDifference, out List<Tuple<int, int>> resolutions)
		{
			bool returnBool = false;
			try
			{
				var onvifRes = new OnvifDevice(new Uri(setting.StreamConnectionString), setting.Username, setting.Password);
				returnBool = onvifRes.IsConnected;

				onvifRes.GetResolution(out int verticalResolution, out int horizontalResolution);

				int bitrate = onvifRes.GetBitrate();


				setting.CameraResolution = new CameraResolutionProperty(verticalResolution, horizontalResolution);
				setting.CameraBitrate = bitrate;
				// The OSD read is optional: its failure is logged but not queued, so it never
				// counts as a service error.
				try
				{
					if(onvifRes.GetOSDCameraName() != null)
					{
						setting.CameraOSDName = onvifRes.GetOSDCameraName();
					}
				}
				catch (Exception e)
				{
					_logger.Error("GetOSD not supported", e);
				}
				

				timeDifference = onvifRes.GetTimeDifference();
				
				 resolutions = onvifRes.GetAvailableResolutions();
			}
			catch (Exception e)
			{
				_HandleError(e, "_GetSettingsFromOnlineCamera " + setting.StreamConnectionString);
				timeDifference = new TimeSpan(0);

				resolutions = new List<Tuple<int, int>>();
			}
			return returnBool;
		}

		

		/// <summary>
		/// The array is sized from the stored count and filled in order, so a setting whose model
		/// throws leaves its slot unfilled and the unused slots stay null at the tail. The quality
		/// is derived from the setting after live values were written into it, so an online
		/// camera's quality follows its live resolution.
		/// </summary>
		public CameraSettingsModel[] GetAllCameraSettings()
		{
			var settings = _GetCameraSettingsFromConfigDomain();

			var cameras = new CameraSettingsModel[settings.GetLength(0)];
			int index = 0;
			foreach (CameraSetting setting in settings)
			{
				try
				{
					bool onlineBool = false;
					TimeSpan timeDifference = new TimeSpan(0);
					List<Tuple<int, int>> resolutions = new List<Tuple<int, int>>();

					try
					{
						// usb cameras and cameras that do not answer a ping stay offline with a
						// zero time difference and an empty resolution list, which leaves their
						// quality list unpruned.
						if (setting.Protocol != "usb" && _PingSuccess(setting.CameraIP))
						{
							onlineBool = _GetSettingsFromOnlineCamera(setting, out timeDifference, out resolutions);

						}
					}
					catch (Exception e)
					{
						_HandleError(e, "Cannot Get settings from Camera at " + setting.CameraIP);
					}

					var camResolution = CameraResolutionProperty.GetCombinedQualityEnumFromCameraSetting(setting);

					var cam = new CameraSettingsModel
					{
						CameraIP = setting.CameraIP,
						UserName = setting.Username,
						Password = setting.Password,
						CameraKey = setting.CameraKey,
						CameraOSDName  = setting.CameraOSDName,
						SetStatus = (CameraStatusEnum)setting.SetStatus,
						TCPEnabled = setting.TCPEnabled,
						Quality = (CameraQualityEnum)camResolution,
						Online = onlineBool,
						TimeDifference = timeDifference,
						CameraType = CameraStreamConnections.GetCameraTypeFromString(setting.CameraStreamString),
						ConnectionString = setting.CameraStreamString,
						SyncShift = setting.VideoCameraSyncShift
					};

					_RemoveUnsupportedResolutions(cam, resolutions);
					cameras.SetValue(cam, index++);
				}
				catch (Exception ex)
				{
					_HandleError(ex, "Error gettings settings for Camera: " + setting.StreamConnectionString);
				}
			}

			return cameras;
		}

		/// <summary>
		/// Drops each quality whose combined resolution matches none of the reported pairs; Custom
		/// is always kept. An empty list, as for offline cameras, leaves QualityList unchanged.
		/// Removals are made after the scan, not during it.
		/// </summary>
		private void _RemoveUnsupportedResolutions(CameraSettingsModel model, List<Tuple<int, int>> resolutions)
		{
			if (resolutions.Count > 0)
			{
				var streamQualityToRemove = new List<CameraQualityEnum>();
				foreach (var quality in model.QualityList)
				{
					if (quality != CameraQualityEnum.Custom)
					{
						bool success = false;
						foreach (var res in resolutions)
						{
							if (CameraResolutionProperty.CompareEnumToResolution((CameraCombinedQualityEnum)quality, res.Item1, res.Item2))
							{
								success = true;
								break;
							}
						}
						if (!success)
						{
							streamQualityToRemove.Add(quality);
						}
					}
				}
				foreach (CameraQualityEnum streamQuality in streamQualityToRemove)
				{
					model.QualityList.Remove(streamQuality);
				}
			}
		}

		/// <summary>
		/// Database errors are queued rather than thrown, so callers carry on and learn of them
		/// through the queue.
		/// </summary>
		private void _WriteCameraSettings(CameraSetting[] settingsToWrite, CameraSetting[] settingsToDelete = null)
		{
			try
			{
				using (var configDomain = new ConfigDomain(ConnectionStringHelper.ConfigConnectionString))
				{
					configDomain.WriteCameraSettings(settingsToWrite, settingsToDelete);
				}
			}
			catch (Exception e)
			{
				_HandleError(e, "Error writing to database");
			}
		}

		public string ReadDefaultCameraPassword()
		{
			using (var configDomain = new ConfigDomain(ConnectionStringHelper.ConfigConnectionString))
			{
				return configDomain.GetParameter(ParameterIds.DefaultCameraPassword);
			}
		}
		public string GetVideoFormat()
		{
			using (var configDomain = new ConfigDomain(ConnectionStringHelper.ConfigConnectionString))
			{
				// Falls back to ".mp4" when no extension parameter is stored.
				return configDomain.GetParameter(ParameterIds.VideoExtension) ?? ".mp4";
			}
		}

		private void _SetVideoExtension(string extension)
		{
			try
			{
				using (var configDomain = new ConfigDomain(ConnectionStringHelper.ConfigConnectionString))
				{
					configDomain.SetParameter(ParameterIds.VideoExtension, "VideoExtension", extension);
				}
			}
			catch (Exception e)
			{
				_HandleError(e, "Error setting VideoExtension");
			}
		}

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
		/// Returns false at once for a null array. Each model has its own try, so one camera's
		/// failure is queued and the rest are still handled. Stored settings that no model names
		/// stay in currentSettings and are written back unchanged. The result also counts errors
		/// left by earlier calls that GetServiceErrors has not drained.
		/// </summary>
		public bool SaveCameraSettings(CameraSettingsModel[] cameras, string videoExtension)
		{
			if (cameras == null)
			{
				return false;
			}

			try
			{
				_SetVideoExtension(videoExtension);
			}
			catch (Exception e)
			{
				_HandleError(e, "Error setting Video Extesion");
			}

			var currentSettings = _GetCameraSettingsFromConfigDomain().ToList();
			var settingsToDelete = new List<CameraSetting>();

			foreach (CameraSettingsModel cam in cameras)
			{
				try
				{
					// SingleOrDefault throws when two stored settings share the key; that camera
					// is then skipped with a queued error.
					var newSetting = currentSettings.SingleOrDefault(s => s.CameraKey == cam.CameraKey);
					
					// A Deleted model is removed when stored; with no stored match it is dropped and not
					// created as a new setting.
					if (cam.Deleted)
					{
						if (newSetting != null)
						{
							settingsToDelete.Add(newSetting);
							currentSettings.Remove(newSetting);
						}
						continue;
					}


					// A model with no stored match becomes a new setting with a fresh Guid, added
					// so the final write stores it.
					if (newSetting == null)
					{
						newSetting = _CreateNewSettingsWithDefaultValues(cam.CameraType);
						currentSettings.Add(newSetting);
					}

			
					_UpdateSettingsFromModel(newSetting, cam);

					// The Online flag comes from the caller's model; no new reachability check is
					// made here.
					if (cam.Online)
					{
						_ApplySettingsToCamera(newSetting);
					}

				}
				catch (Exception e)
				{
					_HandleError(e, "Cannot Save settings for " + cam.ConnectionString);
				}
			}

			_WriteCameraSettings(currentSettings.ToArray(),settingsToDelete.ToArray());

			return _exceptionQueue.IsEmpty;
		}

		/// <summary>
		/// usb cameras are skipped. Each step has its own try, so a failed step is queued and the
		/// next still runs; the OSD step is only logged. The resolution may be switched in the
		/// setting before it is sent. A null CameraBitrate or CameraQuality makes Value throw,
		/// which is queued as that step's failure.
		/// </summary>
		private void _ApplySettingsToCamera(CameraSetting cameraSetting)
		{
			try
			{
				if (cameraSetting.Protocol == "usb")
				{
					return;
				}
				if (cameraSetting.CameraIP == null)
				{
					_HandleError(new ArgumentNullException("cameraAddress"), cameraSetting.StreamConnectionString);
					return;
				}

				_logger.Info("Applying settings to : " + cameraSetting.CameraIP);


				var cameraUri = new Uri(cameraSetting.StreamConnectionString);
				var onvifAccess = new OnvifDevice(cameraUri, cameraSetting.Username, cameraSetting.Password);


				try
				{
					onvifAccess.SetOSDCameraName(cameraSetting.CameraOSDName);
				}
				catch (Exception e)
				{
					_logger.Error("Could not set CameraName for " + cameraSetting.CameraIP, e);
				}

				try
				{
					// Only starts a background task for Hikvision streams and does not wait for
					// it.
					if (CameraStreamConnections.IsHikvision(cameraSetting.CameraStreamString))
					{
						_SetAudioEncodeType(cameraUri, cameraSetting.Username, cameraSetting.Password);
					}
				}
				catch (Exception e)
				{
					_HandleError(e, "Could not set AudioEncodeType for " + cameraSetting.CameraIP);
				}

				var availableResolution = onvifAccess.GetAvailableResolutions();
				_CheckResolution(cameraSetting, availableResolution);



				try
				{
					onvifAccess.SetResolution(cameraSetting.CameraResolution.CameraVerticalResolution, cameraSetting.CameraResolution.CameraHorizontResolution);
				}
				catch (Exception e)
				{
					_HandleError(e, "Could not set Resolution for " + cameraSetting.CameraIP);
				}

				try
				{
					onvifAccess.SetBitrate((int)cameraSetting.CameraBitrate.Value);
				}
				catch (Exception e)
				{
					_HandleError(e, "Could not set Bitrate for " + cameraSetting.CameraIP);
				}

				try
				{
					onvifAccess.SetQuality(cameraSetting.CameraQuality.Value);
				}
				catch (Exception e)
				{
					_HandleError(e, "Could not set Quality for " + cameraSetting.CameraIP);
				}
			}
			catch (Exception e)
			{
				_HandleError(e, "_ApplySettingsToCamera for " + cameraSetting.CameraIP);
			}
		}

		/// <summary>
		/// usb gets port 0 and protocol "usb"; every other type gets rtsp on port 554. The sync
		/// shift starts at -70.
		/// </summary>
		private CameraSetting _CreateNewSettingsWithDefaultValues(string camType)
		{
			return new CameraSetting
			{
				CameraGuid = Guid.NewGuid(),
				CameraStreamString = CameraStreamConnections.GetDefaultCameraStreamString(camType),
				CameraPort = camType == "usb" ? 0 : 554,
				Protocol = camType == "usb" ? camType : "rtsp",
				VideoCameraSyncShift = -70,
				WriteSPSPPSToHeader = false
			};
		}

		/// <summary>
		/// A null ConnectionString keeps the stored stream string. For usb only the resolution
		/// comes from the quality table. For other types a non-Custom quality sets bitrate,
		/// resolution and quality from the table and, unless the type is "Other", rebuilds the
		/// stream string from the type's default with channel 1 for qualities ordered before Low
		/// and channel 2 otherwise, overriding any ConnectionString copied above. Custom keeps the
		/// stored values.
		/// </summary>
		private void _UpdateSettingsFromModel(CameraSetting setting, CameraSettingsModel camera)
		{
			if (setting == null)
			{
				return;
			}

			setting.CameraKey = camera.CameraKey;
			setting.Username = camera.UserName;
			setting.Password = camera.Password;
			setting.SetStatus = (CameraSetStatusEnum)camera.SetStatus;
			setting.CameraOSDName = camera.CameraOSDName;
			setting.CameraIP = camera.CameraIP;
			setting.TCPEnabled = camera.TCPEnabled;
			setting.VideoCameraSyncShift = camera.SyncShift;

			
			if (camera.ConnectionString != null)
			{
				setting.CameraStreamString = camera.ConnectionString;
			}
		
			if (camera.CameraType == "usb")
			{
				var combinedQuality = CameraResolutionProperty.CameraCombinedQualityDict[(CameraCombinedQualityEnum)camera.Quality];
				
				setting.CameraResolution = new CameraResolutionProperty(combinedQuality.VerticalResolution, combinedQuality.HorizontalResolution);
			}
			else if (camera.Quality != CameraQualityEnum.Custom)
			{
				if (camera.CameraType != "Other")
				{
					setting.CameraStreamString = CameraStreamConnections.GetStreamStringForChannel(
						connectionString: CameraStreamConnections.GetDefaultCameraStreamString(camera.CameraType),
						channel: camera.Quality < CameraQualityEnum.Low ? 1 : 2);
				}

				var combinedQuality = CameraResolutionProperty.CameraCombinedQualityDict[(CameraCombinedQualityEnum)camera.Quality];
				setting.CameraBitrate = combinedQuality.Bitrate;
				setting.CameraResolution = new CameraResolutionProperty(combinedQuality.VerticalResolution, combinedQuality.HorizontalResolution);
				setting.CameraQuality = combinedQuality.Quality;

			}
		}

		/// <summary>
		/// Looks for the exact (horizontal, vertical) pair using Tuple value equality; on no match
		/// the resolution object switches itself based on the stream string.
		/// </summary>
		private void _CheckResolution(CameraSetting setting,List<Tuple<int, int>> availableResolution)
		{
			if (!availableResolution.Contains(new Tuple<int, int>(setting.CameraResolution.CameraHorizontResolution, setting.CameraResolution.CameraVerticalResolution)))
			{
				setting.CameraResolution.SwitchToSupportedResolution(setting.CameraStreamString);
			}

		}

		/// <summary>
		/// A null entry or a missing IP is caught here and only logged, while an ONVIF failure
		/// inside the helper is also queued; either way the loop moves on to the next camera.
		/// </summary>
		public void SynchronizeCameraClockWithComputerClock(CameraSettingsModel[] cameras)
		{
			if (cameras == null)
			{
				return;
			}

			foreach (var camera in cameras)
			{
				try
				{
					_SynchronizeCameraClockWithComputerClock(camera);
				}
				catch (Exception e)
				{
					_logger.Error("Unable to Synchronize camera clock for camera: " + camera?.ConnectionString, e);
				}
			}
		}

		private bool _SynchronizeCameraClockWithComputerClock(CameraSettingsModel camera)
		{
			if (camera.CameraIP == null)
			{
				throw new ArgumentNullException("cameraAddress");
			}

			_logger.Debug("_SynchronizeVideoClockWithComputerClock");

			try
			{
				// ConnectionString is appended straight after the IP, so it forms the rest of the
				// URI after the host.
				var cameraUri = new Uri($"http://{camera.CameraIP}{camera.ConnectionString}");
				var onvifAccess = new OnvifDevice(cameraUri, camera.UserName, camera.Password);
				onvifAccess.SetTime(TimeTools.Now, "GMT+0");

				_logger.Info("SetTime succeeded");
				return true;
			}
			catch (Exception e)
			{
				_HandleError(e, "SetTime Error: " + camera.CameraIP);
				return false;
			}
		}

		/// <summary>
		/// Network cameras must answer a ping first; a failed ping returns false without queuing an
		/// error, while an ONVIF exception is queued.
		/// </summary>
		public bool TestConnectionToCamera(CameraSettingsModel camera)
		{
			if (camera == null)
			{
				return false;
			}
		
			try
			{
				if (camera.CameraType == "usb")
				{
					var videoHelper= new VideoHelper();
					return videoHelper.TestConnectionToCamera(camera.ConnectionString);
				}
				else if (_PingSuccess(camera.CameraIP))
				{
					var cameraUri = new Uri("http://" + camera.CameraIP + camera.ConnectionString);
					var onvifAccess = new OnvifDevice(cameraUri, camera.UserName, camera.Password);
					onvifAccess.ConfigureOnvifDevice();
					return onvifAccess.IsConnected;
				}
			}
			catch (Exception e)
			{
				_HandleError(e, "Error Connecting to camera for " + camera.ConnectionString);
			}

			return false;
		}

		/// <summary>
		/// One echo with a 2000 ms timeout. A null address or any exception from Send gives false;
		/// for non-null addresses the elapsed time is logged at Debug level.
		/// </summary>
		private bool _PingSuccess(string address)
		{
			bool pingSucceeded = false;

			if (address != null)
			{
				//time ping
				var stopWatch = new Stopwatch();
				stopWatch.Start();

				var pingSender = new Ping();

				try
				{
					if (pingSender.Send(address, 2000).Status == IPStatus.Success)
					{
						pingSucceeded = true;
					}
				}
				catch
				{
					// ignored
				}

				pingSender.Dispose();

				stopWatch.Stop();
				_logger.Debug(string.Format("time pinging camera {0} : {1}", address, stopWatch.ElapsedMilliseconds));
			}

			return pingSucceeded;
		}
		
		private void _SetAudioEncodeType(Uri cameraUri, string username, string password)
		{
			var key = "AudioConfig:" + cameraUri.Host;
			// The lock makes the check and the add one step, so two saves for the same host cannot
			// both start a task.
			lock (_configureTasksForCamera)
			{
				if (_configureTasksForCamera.ContainsKey(key))
				{
					_logger.Info("Audio configuration already set");
					return;
				}
				_configureTasksForCamera.TryAdd(key, Task.Run(() =>
				{
					try
					{
						_logger.Info("Configuring Audio for HikVision host: " + cameraUri.AbsolutePath);
						new HikVisionCameraConfig(cameraUri.Host, CameraDefaultServerPort, username, password).SetAudioEncodeToMp2L2();
						_logger.Info("Completed Configuring Audio for HikVision: " + cameraUri.AbsolutePath);
					}
					catch (Exception e)
					{
						_logger.Info("HikVisionCameraConfig error: " + cameraUri.AbsolutePath, e);
					}
					finally
					{
						_configureTasksForCamera.TryRemove(key, out _);
					}
				}));
			}
		}
		
		private static ILog _logger = LogManager.GetLogger(typeof(CameraSettings));

		/// <summary>
		/// Each queued entry is the context message and the exception's message joined by " : ".
		/// </summary>
		private void _HandleError(Exception exp, string message)
		{
			_logger.Error(message, exp);
			_exceptionQueue.Enqueue(message + " : " + exp.Message);
		}

		/// <summary>
		/// Drains the queue so each error is returned once; an empty queue gives an empty array.
		/// </summary>
		public string[] GetServiceErrors()
		{
			try
			{
				var errors = new List<string>();
				while (true)
				{
					if (!_exceptionQueue.TryDequeue(out string error))
					{
						break;
					}
					errors.Add(error);
				}
				return errors.ToArray();
			}
			catch (Exception e)
			{
				_logger.Error(e);
				return null;
			}

		}
	}
}
