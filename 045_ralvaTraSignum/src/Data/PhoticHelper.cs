/*
 * Drives a photic flash device. It turns photic and recording commands into device calls, reports
 * device state back as packets through a callback, and keeps flashing annotations on the
 * recording's event line. Both constructors attach the same five device event handlers, and
 * Dispose removes them before stopping and disposing the device. SetInfo is the entry point and
 * remembers the latest recording command, which decides whether annotations may open. An opened
 * annotation is kept in _openPhoticEvent, with a flag beside it, so a later close can finish that
 * same marker with a duration.
 */
#region using

using System;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using log4net;


#endregion

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Helper class for the photic flash unit. Should be instantiated upon request.
    /// </summary>
    public class PhoticHelper
    {
        #region Constants

        public const int MaxIntensity = 7;
        #endregion

        #region Variables

        protected static ILog _logger = LogManager.GetLogger(typeof(PhoticHelper));

        /// <summary>
        /// This is null when no device was supplied, when loading it by name failed, or after a
        /// disconnect or a successful dispose. Status refreshes return early while it is null.
        /// </summary>
        private IPhotic _photicDevice;

        /// <summary>
        /// Every status, annotation and issue packet produced here goes out through this callback.
        /// </summary>
        private IPhoticPacketCallBack _callBack;

        /// <summary>
        /// Holds the latest recording command seen by SetInfo. It is null until one arrives, and
        /// every annotation check treats null as not recording.
        /// </summary>
        private RecordingCommand _currentRecordingCommand;

        /// <summary>
        /// True from the moment an opening annotation marker is sent until its closing marker is
        /// sent.
        /// </summary>
        private bool _isPhoticAnnotationEventOngoing;

        /// <summary>
        /// Label of the current annotation; for example, a frequency of 10 gives "10 Hz.".
        /// </summary>
        private string _currentPhoticAnnotationString;

        /// <summary>
        /// The live marker sent when an annotation opens. Closing reuses this same instance, sets
        /// its duration, resends it and clears the field.
        /// </summary>
        private EventMarker _openPhoticEvent;

        #endregion



        #region Properties

        #endregion 

        #region  ctor and dtor

        /// <summary>
        /// recommended for initial connect
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callback"></param>
        public PhoticHelper(IPhotic device, IPhoticPacketCallBack callback)
        {
            _photicDevice = device;
            _callBack = callback;

            // A null device leaves the helper with no handlers attached, and its status refreshes
            // then send nothing.
            if (_photicDevice != null)
            {
                // Program start and program finish both do nothing beyond refreshing status.
                _photicDevice.PhoticProgramPlayStarted += _UpdatePhoticStatus;
                _photicDevice.PhoticProgramPlayFinished += _UpdatePhoticStatus;
                _photicDevice.ConnectionStatusChanged += _PhoticDisconnected;
                _photicDevice.StartProcessingPhoticProgramItem += _PhoticDeviceOnStartProcessingPhoticProgramItem;
                _photicDevice.FinishProcessingPhoticProgramItem += _PhoticDeviceOnFinishProcessingPhoticProgramItem;
            }
        }

        /// <summary>
        /// Handlers are detached first, so device events raised during StopNow or Dispose no longer
        /// reach this helper; Stop still sends one final status packet. Exceptions are logged
        /// rather than thrown, and the field is cleared only when every step succeeds.
        /// </summary>
        public void Dispose()
        {
            if (_photicDevice == null)
                return;

            try
            {
                _photicDevice.PhoticProgramPlayStarted -= _UpdatePhoticStatus;
                _photicDevice.PhoticProgramPlayFinished -= _UpdatePhoticStatus;
                _photicDevice.ConnectionStatusChanged -= _PhoticDisconnected;
                _photicDevice.StartProcessingPhoticProgramItem -= _PhoticDeviceOnStartProcessingPhoticProgramItem;
                _photicDevice.FinishProcessingPhoticProgramItem -=
                    _PhoticDeviceOnFinishProcessingPhoticProgramItem;

                Stop();

                _photicDevice.Dispose();
                _photicDevice = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// use this to change it directly while running via the management category...
        /// </summary>
        /// <param name="assemblyname"></param>
        /// <param name="className"></param>
        /// <param name="callback"></param>
        public PhoticHelper(string assemblyname, string className, IPhoticPacketCallBack callback)
        {
            try
            {
                // Loads the named type from the named assembly and creates it with its
                // parameterless constructor. A type that does not implement IPhotic yields a null
                // device through the as cast. Any failure is only logged, and if it happens before
                // the callback is stored, the helper is left with neither a device nor a callback.
                Type classtype = AssemblyLoader.GetAssemblyByName(assemblyname).GetType(className);
                _photicDevice = Activator.CreateInstance(classtype) as IPhotic;

                _callBack = callback;

                if (_photicDevice != null)
                {
                    _photicDevice.PhoticProgramPlayStarted += _UpdatePhoticStatus;
                    _photicDevice.PhoticProgramPlayFinished += _UpdatePhoticStatus;
                    _photicDevice.ConnectionStatusChanged += _PhoticDisconnected;
                    _photicDevice.StartProcessingPhoticProgramItem += _PhoticDeviceOnStartProcessingPhoticProgramItem;
                    _photicDevice.FinishProcessingPhoticProgramItem += _PhoticDeviceOnFinishProcessingPhoticProgramItem;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// do not start an event from set info - enough has already happened in the Acquisition loop...
        /// </summary>
        /// <param name="info"></param>
        public void SetInfo(IInfoBase info)
        {
            // Exceptions from either branch are logged and swallowed, so a failing command never
            // reaches the caller.
            try
            {
                if (info.InfoType == InfoTypes.PhoticCommandInfo)
                    _OnPhoticSetup (info as PhoticCommandInfo);

                if (info.InfoType == InfoTypes.RecorderCommandInfo)
                {
                    var rci = (RecordingCommandInfo) info;
                    // Stored before the record check, so every later annotation decision sees the
                    // new recording state.
                    _currentRecordingCommand = rci.RecordingCommand;

                    // Ending a recording closes an open flashing annotation and stops the device.
                    if (!_currentRecordingCommand.Record)
                    {
                        if (_isPhoticAnnotationEventOngoing)
                        {
                            _SendPhoticAnnotationEvent(_currentPhoticAnnotationString, close: true);
                            _isPhoticAnnotationEventOngoing = false;
                        }
                        if (_photicDevice != null)
                            Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Stops immediately all flashing and restarts the current program from the beginning.
        /// </summary>
        public void Stop()
        {
            // Exceptions are logged. If StopNow throws, the status refresh after it is skipped and
            // no packet is sent.
            try
            {
                _photicDevice?.StopNow();

                _UpdatePhoticStatus();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Each branch that touches the device ends with a status refresh, so the callback sees the
        /// resulting state. An action outside the listed cases throws ArgumentOutOfRangeException,
        /// which SetInfo logs.
        /// </summary>
        public void _OnPhoticSetup(PhoticCommandInfo setup)
        {
            switch (setup.Action)
            {
                case PhoticCommandAction.FlashOnce:
                    _logger.DebugFormat("Processing flash command @ {0:o}", DateTime.Now);
                    
                    // The zero-duration flash marker is sent before the device is told to flash,
                    // so its timestamp comes before the flash itself.
                    _SendPhoticFlashOnceEvent();

                    _photicDevice.FlashOnce(setup.Intensity);
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.StopNow:
                    // The annotation is closed before the device stops. StopNow and
                    // StopFlashignAtFrequency follow identical steps here.
                    _StopFlashingAnnotationEvent ();
                    _photicDevice.StopNow ();
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.LoadPhoticProgram:
                    // A null program skips loading, but status is still reported.
                    if (setup.ProgramToLoad != null)
                        _photicDevice.LoadPhoticProgram (setup.ProgramToLoad);
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.StartOrPausePhoticProgram:
                    _photicDevice.StartPauseLoadedPhoticProgram (setup.IsPlayingPhoticProgram, setup.CurrentlyPlayingPhoticProgramItem);
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.ResetPhoticProgram:
                    _photicDevice.ResetLoadedPhoticProgram ();
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.StartFlashingAtFrequency:
                    // Opens a frequency annotation, or replaces an open one, before the device
                    // starts flashing at that frequency.
                    _StartFlashingAnnotationEvent (setup.FlashAtFrequency);
                    _photicDevice.StartFlashingAtFrequency (setup.FlashAtFrequency, setup.Intensity);
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.ContinueFlashingAtFrequency:
                    // Continuing starts the device at the given frequency without touching
                    // annotations, so an open marker keeps its earlier label.
                    _photicDevice.StartFlashingAtFrequency (setup.FlashAtFrequency, setup.Intensity);
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.StopFlashignAtFrequency:
                    _StopFlashingAnnotationEvent ();
                    _photicDevice.StopNow ();
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.DisconnectPhotic:
                    // After a disconnect the device field is null, so the status refresh that
                    // follows returns without sending anything.
                    _DisconnectPhotic();
                    _UpdatePhoticStatus();
                    break;
                case PhoticCommandAction.GetStatus:
                    _UpdatePhoticStatus ();
                    break;
                case PhoticCommandAction.CreatePhoticDevice:
                case PhoticCommandAction.FreePhoticDevice:
                    // The recorder's photic processor makes and frees the helper itself.
                    break;
                default:
                    throw new ArgumentOutOfRangeException ();
            }


        }


        /// <summary>
        /// The reference is cleared once the device disconnects. After that, Dispose returns at
        /// once and status refreshes stop.
        /// </summary>
        private void _DisconnectPhotic()
        {
            if (_photicDevice != null)
            {
                _photicDevice.DisconnectPhotic();
                _photicDevice = null;
            }
        }


        private void _PhoticDisconnected()
        {
            // When the device reports it is not connected, StartPauseLoadedPhoticProgram(true, 0)
            // is called on it. Status is refreshed in either case.
            if (_photicDevice != null && !_photicDevice.IsConnected)
                _photicDevice.StartPauseLoadedPhoticProgram(true, 0);
            
            _UpdatePhoticStatus();
        }

        /// <summary>
        /// Copies four device properties into a PhoticStatus packet. Any failure while reading the
        /// device or sending the packet is logged and reported as an IssuePacket.
        /// </summary>
        private void _UpdatePhoticStatus()
        {
            if (_photicDevice == null)
                return;

            try
            {
                var currentPhoticStatus = new PhoticStatus
                {
                    IsFlashing = _photicDevice.IsFlashing,
                    IsPhoticConnected = _photicDevice.IsConnected,
                    IsPlayingProgram = _photicDevice.IsPlayingPhoticProgram,
                    CurrentPlayingPhoticProgramItem = _photicDevice.CurrentPlayingPhoticProgramItem,
                };

                _callBack.SendPacket(new InfoPacket(currentPhoticStatus));

                _logger.DebugFormat(
                    "Update Photic Status: IsPhoticConnected: {0}, IsPlayingProgram: {1}, CurrentPlayingPhoticProgramItem: {2}",
                    _photicDevice.IsConnected,
                    _photicDevice.IsPlayingPhoticProgram,
                    _photicDevice.CurrentPlayingPhoticProgramItem);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _callBack.SendPacket(new IssuePacket(new IssuePacketHeader(ex))); 
                // send exception, but do not break acquisition
            }
        }

        /// <summary>
        /// Opens an annotation for a program item with a positive frequency while recording, when
        /// none is open. If one is already open, it is closed and a new one opens with this item's
        /// frequency, whatever that frequency or the recording state is. Example: items at 5 Hz
        /// then 10 Hz while recording send "5 Hz." on the first start, close it when that item
        /// finishes, then open "10 Hz.".
        /// </summary>
        private void _PhoticDeviceOnStartProcessingPhoticProgramItem(PhoticProgramItem photicProgramItem)
        {
            _UpdatePhoticStatus();

            if (photicProgramItem.Frequency > 0
                && _currentRecordingCommand?.Record == true
                && !_isPhoticAnnotationEventOngoing)
            {
                _currentPhoticAnnotationString = string.Format("{0} Hz.", photicProgramItem.Frequency);
                _SendPhoticAnnotationEvent( _currentPhoticAnnotationString);
                _isPhoticAnnotationEventOngoing = true;
                return;
            }

            if (_isPhoticAnnotationEventOngoing)
            {
                _SendPhoticAnnotationEvent (_currentPhoticAnnotationString, close: true) ;
                _currentPhoticAnnotationString = string.Format("{0} Hz.", photicProgramItem.Frequency);
                _SendPhoticAnnotationEvent(_currentPhoticAnnotationString);
            }
        }

        /// <summary>
        /// Closes the open marker when an item with a positive frequency finishes during recording.
        /// The label is rebuilt from the finished item first, but the close reuses the open marker,
        /// so the marker that is sent keeps its original message.
        /// </summary>
        private void _PhoticDeviceOnFinishProcessingPhoticProgramItem(PhoticProgramItem photicProgramItem)
        {
            _UpdatePhoticStatus();

            if (photicProgramItem.Frequency > 0
                && _currentRecordingCommand?.Record == true
                && _isPhoticAnnotationEventOngoing)
            {
                _currentPhoticAnnotationString = string.Format("{0} Hz.", photicProgramItem.Frequency);
                _SendPhoticAnnotationEvent(_currentPhoticAnnotationString, close: true); 
                _isPhoticAnnotationEventOngoing = false;
                _currentPhoticAnnotationString = "";
            }
        }

        /// <summary>
        /// Follows the program-item start logic for manual frequency flashing. It opens a labelled
        /// marker while recording when none is open, and otherwise replaces any open marker with
        /// one labelled with the new frequency.
        /// </summary>
        private void _StartFlashingAnnotationEvent(int flashAtFrequency)
        {
            // No annotation opens while not recording, nor before any recording command.
            if (_currentRecordingCommand?.Record == true && !_isPhoticAnnotationEventOngoing)
            {
                _currentPhoticAnnotationString = string.Format("{0} Hz.", flashAtFrequency);
                _SendPhoticAnnotationEvent(_currentPhoticAnnotationString);
                _isPhoticAnnotationEventOngoing = true;
                return;
            }
            // Reached when not recording or when a marker is already open. Only the open case
            // acts, closing the current marker before the new one is sent.
            if (_isPhoticAnnotationEventOngoing)
            {
                _SendPhoticAnnotationEvent(_currentPhoticAnnotationString, close: true); 
                _currentPhoticAnnotationString = string.Format("{0} Hz.", flashAtFrequency);
                _SendPhoticAnnotationEvent(_currentPhoticAnnotationString);
            }
        }

        private void _StopFlashingAnnotationEvent()
        {
            if (_currentRecordingCommand?.Record == true && _isPhoticAnnotationEventOngoing)
            {
                // This label does not change the closed marker, because closing reuses the open
                // instance and ignores the message.
                _currentPhoticAnnotationString = "Flashing";
                _SendPhoticAnnotationEvent(_currentPhoticAnnotationString, close: true);
                _isPhoticAnnotationEventOngoing = false;
                _currentPhoticAnnotationString = "";
            }
        }


        /// <summary>
        /// With close set, finishes the stored open marker: it is marked not live, given a duration
        /// from its start until now (opened 12 seconds earlier means 12 seconds), and the field is
        /// cleared. Otherwise a live marker with the minimum duration is created and stored. Either
        /// way the marker is sent, so a close resends the instance that was opened.
        /// </summary>
        private void _SendPhoticAnnotationEvent(string message, bool close = false)
        {
            EventMarker evt;

            if (close)
            {
                // use the old one
                evt = _openPhoticEvent;
                evt.IsLive = false;
                evt.Duration =  TimeTools.Now - evt.StartTime; //from this timespan is greater than zero
                _openPhoticEvent = null;
            }
            else
            {
                evt = new EventMarker(TimeTools.Now, EventMarker.MinimumDuration, EventTypes.PhoticFlashingEvent, message, "System",
                    isAutoGenerated: true) {IsLive = true}; // will be immediately displayed on the event line
                _openPhoticEvent = evt;
            }
            _callBack.SendPacket(new InfoPacket(evt));
        }

        /// <summary>
        /// Flash-once markers are point events with zero duration and never become the open marker,
        /// so they leave frequency annotations untouched.
        /// </summary>
        private void _SendPhoticFlashOnceEvent()
        {
            var evt = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.PhoticEvent, "Flash Once", "System",
                    isAutoGenerated: true);
            _callBack.SendPacket(new InfoPacket(evt));
        }

        #endregion
    }
}
