/*
 * Controls a TrackIt photic stimulator through a TrackitPhoticDevice, either as single flashes, as
 * continuous flashing at one frequency, or by timed playback of a PhoticProgram whose items run in
 * SequenceOrder on a background task. Playback state is shared between the caller's thread and
 * that task through _pauseProgram, _photicProgramPlayPos and CurrentPlayingPhoticProgramItem. The
 * expected order is to load or reset a program, then call StartPauseLoadedPhoticProgram to start
 * or pause; a paused program resumes from the stored position. Events report playback start and
 * finish, each item's start and finish, and the device's connection changes. TrackitVersion splits
 * a six-character version string into three two-digit numbers.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralvaTra.Signum.Data;
using log4net;
using TrackIt;
using static TrackIt.IncomingData;
using static TrackIt.OutgoingData;

namespace ralvaTra.Signum.Amplifier.Trackit
{
    public class TrackitPhotic : IPhotic, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TrackitPhotic));
        /// <summary>
        /// Created in the constructor and set to null by Dispose, so code that may run after
        /// Dispose reads it into a local and checks for null first.
        /// </summary>
        private TrackitPhoticDevice _photic;
        /// <summary>
        /// Index into the sorted item array where the next playback starts. A frequency-0 item
        /// moves it past itself, while a flashing item leaves it on itself, so a flashing item that
        /// was paused replays from its start.
        /// </summary>
        private int _photicProgramPlayPos;

        /// <summary>
        /// Whether an active device is connected and able to send data
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // After Dispose has set _photic to null, this reports false.
                TrackitPhoticDevice photic = _photic;
                return photic != null && photic.IsConnected;
            }
        }

        public PhoticProgram LoadedPhoticProgram { get; private set; }

        /// <summary>
        /// Create a new TrackIt Photic device instance
        /// </summary>
        public TrackitPhotic()
        {
            // Both callbacks given to the device are empty, so device messages and heartbeat
            // replies arrive but have no effect here.
            _photic = new TrackitPhoticDevice(_OnDeviceMessage, x => _HeartbeatACK(x));
            // Re-raises the device's status change as this class's own event, reading the event
            // field at each call so handlers added later are still reached.
            _photic.ConnectionStatusChanged += () =>
            {
                if (ConnectionStatusChanged != null)
                    ConnectionStatusChanged();
            };
            _photicProgramPlayPos = 0;
        }

        private void _HeartbeatACK(HeartbeatResponse hbr)
        {
        }


        private void _OnDeviceMessage(object sender, DeviceMessage e)
        {
        }

        public event System.Action PhoticProgramPlayFinished;
        public event System.Action PhoticProgramPlayStarted;
        public event Action ConnectionStatusChanged;
        public event Action<PhoticProgramItem> StartProcessingPhoticProgramItem;
        public event Action<PhoticProgramItem> FinishProcessingPhoticProgramItem;

        /// <summary>
        /// Set by StopNow, LoadPhoticProgram, ResetLoadedPhoticProgram and pause requests. The
        /// playback loop checks it before each item and about every 10 ms inside an item, so a
        /// pause stops playback mid-item.
        /// </summary>
        private bool _pauseProgram;
        private bool _isPlayingPhoticProgram;
        public bool IsPlayingPhoticProgram
        {
            get
            {
                return _isPlayingPhoticProgram;
            }
            // Every assignment raises an event, even when the value does not change: true raises
            // PhoticProgramPlayStarted and false raises PhoticProgramPlayFinished. During playback
            // these events run on the task's thread.
            set
            {
                _isPlayingPhoticProgram = value;
                if (value == true)
                {
                    Action PhoticProgramPlayStartedCopy = this.PhoticProgramPlayStarted;
                    if (PhoticProgramPlayStartedCopy != null)
                        PhoticProgramPlayStartedCopy();
                }
                if (value == false)
                {
                    Action PhoticProgramPlayFinishedCopy = this.PhoticProgramPlayFinished;
                    if (PhoticProgramPlayFinishedCopy != null)
                        PhoticProgramPlayFinishedCopy();
                }
            }
        }

        private int _currentPlayingPhoticProgramItem;
        public int CurrentPlayingPhoticProgramItem
        {
            get
            {
                return _currentPlayingPhoticProgramItem;
            }
            private set
            {
                _currentPlayingPhoticProgramItem = value;
            }
        }
 
        public void StartFlashingAtFrequency(int frequency)
        {
            // Uses intensity 7 when none is given, the same default as FlashOnce().
            StartFlashingAtFrequency(frequency, 7);
        }

        public void StartFlashingAtFrequency(int frequency, int intensity)
        {
            // A frequency of zero or below sends nothing to the device.
            _SendFlashAndDurationFromFrequency(frequency, intensity);
        }

        public void StopNow()
        {
            // The pause flag is set first so that a running playback loop stops at its next check
            // and does not send FlashAt again after StopFlashing.
            _pauseProgram = true;
            _photic.StopFlashing();
            // Raises PhoticProgramPlayFinished even when nothing was playing.
            IsPlayingPhoticProgram = false;
        }

        public void LoadPhoticProgram(PhoticProgram program)
        {
            // Pauses any running playback before the program is swapped, and moves both positions
            // back to the first item.
            _pauseProgram = true;
            LoadedPhoticProgram = program;
            CurrentPlayingPhoticProgramItem = 0;
            _photicProgramPlayPos = 0;
        }

        /// <summary>
        /// The flag gives the current state: false means not playing, so playback starts; true
        /// means playing, so it pauses. In both cases the index argument becomes the resume
        /// position.
        /// </summary>
        public void StartPauseLoadedPhoticProgram(bool isPlayingPhoticProgram, int currentPlayingPhoticProgramItem = 0)
        {
            CurrentPlayingPhoticProgramItem = currentPlayingPhoticProgramItem;

            if (isPlayingPhoticProgram == false)
            {
                _pauseProgram = false;
                try
                {
                    // The try covers only task scheduling. Exceptions thrown inside
                    // ProcessLoadedPhoticProgram happen on the task and are not logged here.
                    Task.Factory.StartNew(ProcessLoadedPhoticProgram);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
            else
            {
                _pauseProgram = true;
            }
        }

        public void ResetLoadedPhoticProgram()
        {
            _pauseProgram = true;
            CurrentPlayingPhoticProgramItem = 0;
            _photicProgramPlayPos = 0;
        }

        /// <summary>
        /// Runs on the calling thread until the program ends or is paused;
        /// StartPauseLoadedPhoticProgram runs it on a task instead.
        /// </summary>
        public void ProcessLoadedPhoticProgram()
        {
            IsPlayingPhoticProgram = true;

            // Items are sorted on every run, so the stored positions index the SequenceOrder, not
            // the list's own order.
            PhoticProgramItem[] items = LoadedPhoticProgram.Items.OrderBy(x => x.SequenceOrder).ToArray();

            // Need to handle the case where we're in the middle of a program and came back to it
            if (CurrentPlayingPhoticProgramItem != _photicProgramPlayPos)
            {
                // For example, if playback paused at position 4 and the caller passes 2, playback
                // resumes at item 2.
                _photicProgramPlayPos = CurrentPlayingPhoticProgramItem;
            }

            for (int index = _photicProgramPlayPos; index < items.Count(); index++)
            {
                if (_pauseProgram || IsConnected == false)
                {
                    break;
                }
                CurrentPlayingPhoticProgramItem = index;
                // Example: for frequencies 0 then 10, a pause during item 0 leaves position 1, so
                // the wait item is skipped on resume; a pause during item 1 also leaves 1, so item
                // 1 replays in full. Negative frequencies change neither.
                if (items[index].Frequency == 0)
                {
                    _photicProgramPlayPos = index+1;
                }
                if (items[index].Frequency > 0)
                {
                    _photicProgramPlayPos = index;
                }
                _processPhoticProgramItem(items[index]);
            }

            // The position rewinds to the first item only while _pauseProgram is still clear, that
            // is after a full run or a stop on disconnect. A paused run keeps its position.
            if (_pauseProgram == false)
            {
                _photicProgramPlayPos = 0;
                CurrentPlayingPhoticProgramItem = 0;
            }

            IsPlayingPhoticProgram = false;
        }

        /// <summary>
        /// Null items return without raising either event. Duration is in seconds, and FlashAt is
        /// sent again about every 10 ms for the whole duration; items with frequency zero or below
        /// only wait.
        /// </summary>
        private void _processPhoticProgramItem(PhoticProgramItem item)
        {
            if (item == null)
            {
                return;
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (this.StartProcessingPhoticProgramItem != null)
            {
                StartProcessingPhoticProgramItem(item);
            }

            while (sw.Elapsed < TimeSpan.FromSeconds(item.Duration))
            {
                if (_pauseProgram || IsConnected == false)
                {
                    break;
                }
                if (item.Frequency > 0)
                {
                    _SendFlashAndDurationFromFrequency(item.Frequency, item.Intensity);
                }
                Thread.Sleep(10);
            }
            // Read into a local because Dispose may set the field to null while this runs on the
            // task.
            TrackitPhoticDevice photic = _photic;
            if (photic != null)
            {
                photic.StopFlashing();
            }

            // Raised even when the item was cut short by a pause or disconnect.
            if (this.FinishProcessingPhoticProgramItem != null)
            {
                FinishProcessingPhoticProgramItem(item);
            }
        }

        private void _SendFlashAndDurationFromFrequency(int frequency, int intensity)
        {
            if (frequency > 0)
            {
                _photic.FlashAt(frequency, intensity);
            }
        }

        public bool IsFlashing
        {
            get
            {
                return _photic.IsFlashing;
            }
        }

        public void FlashOnce()
        {
            _photic.SendFlashOnce(7);
        }

        public void FlashOnce(int intensity)
        {
            _photic.SendFlashOnce(intensity);
        }

        /// <summary>
        /// Can be called more than once. After the first call _photic is null and later calls
        /// return. IsConnected then reports false; other members that touch _photic throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_photic == null)
                {
                    return;
                }
                // If CloseAll throws, _photic stays set and the error is only logged, so a later
                // call tries to close again.
                _photic.CloseAll();
                _photic = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void DisconnectPhotic()
        {
            Dispose();
        }
    }

    public class TrackitVersion
    {
        /// <summary>
        /// Major
        /// </summary>
        public int Major { get; private set; }

        /// <summary>
        /// Mid Version
        /// </summary>
        public int Mid { get; private set; }

        /// <summary>
        /// Minor Version
        /// </summary>
        public int Minor { get; private set; }

        /// <summary>
        /// Example: "010203" gives Major 1, Mid 2, Minor 3. A null or empty string throws
        /// ArgumentNullException, a length other than six throws FormatException, and a pair that
        /// is not digits makes int.Parse throw FormatException.
        /// </summary>
        public TrackitVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentNullException("must specify version");
            }
            if (version.Length != 6)
            {
                throw new FormatException("must specify version string in the format xxyyzz where xx is the major version, yy is the mid version and the zz is the minor version");
            }
            Major = int.Parse(version.Substring(0, 2));
            Mid = int.Parse(version.Substring(2, 2));
            Minor = int.Parse(version.Substring(4, 2));
        }
    }
}
