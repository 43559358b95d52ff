using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using ralvaTra.Signum.Data.DataConverters;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;

namespace ralvaTra.Signum.Amplifiers
{
    /// <summary>
    /// Photic device that flashes through the amplifier. Frequency 0 stops the flashing. A loaded
    /// program is played item by item on a background task.
    /// </summary>
    public class StratusAmplifierPhoticDevice : IPhotic, IDisposable
    {
        #region fields and properties
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusAmplifierPhoticDevice));
        protected IStratusPhoticDeviceCallBack _photicDeviceCallBack;

        volatile bool _isplayingPhoticProgram = false;
        volatile int _photicProgramPlayPos = 0;

        volatile bool _pauseProgram = false;
        volatile bool _isPhoticFlashing = false;
        readonly object _playLock = new object();
        int _playRequest = 0;
        volatile int _photicitemPlaying = -1;

        #endregion

        #region IDisposable members
        public bool IsDisposed { get; set; }
        #endregion

        #region IPhoticDevice Members
        public event Action PhoticProgramPlayStarted;
        public event Action PhoticProgramPlayFinished;
        public event Action ConnectionStatusChanged; // do not pass parameter to match interface
        public event Action<PhoticProgramItem> StartProcessingPhoticProgramItem;
        public event Action<PhoticProgramItem> FinishProcessingPhoticProgramItem;

        PhoticProgram _photicProgram = null;

        #endregion
        #region constructor
        public StratusAmplifierPhoticDevice(IStratusPhoticDeviceCallBack photicDeviceCallBack)
        {
            _photicDeviceCallBack = photicDeviceCallBack;
        }
        #endregion

        #region private methods
        #endregion
        #region public methods
        public void Dispose()
        {
            this.IsDisposed = true;
        }
        #endregion

            #region IPhotic Members
        public Boolean IsConnected
        {
            get 
            {
                return _photicDeviceCallBack.IsPhoticConnected();
            }
        }
        public Boolean IsFlashing
        {
            get { return _isPhoticFlashing; }
        }
        public Boolean IsPlayingPhoticProgram
        {
            get
            {
                return this._isplayingPhoticProgram;
            }
            set
            {
                try
                {
                    // The events fire only when the value actually changes.
                    if (value == this._isplayingPhoticProgram)
                    {
                        return;
                    }
                    this._isplayingPhoticProgram = value;
                    if (value)
                    {
                        if (this.PhoticProgramPlayStarted != null)
                        {
                            PhoticProgramPlayStarted();
                        }
                    }
                    else
                    {
                        if (this.PhoticProgramPlayFinished != null)
                        {
                            PhoticProgramPlayFinished();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("set IsPlayingPhoticProgram failed. Error: ", ex);
                }
            }
        }
        public int CurrentPlayingPhoticProgramItem
        {
            get
            {
                return _photicitemPlaying;
            }
        }

        public void DisconnectPhotic()
        {
        }
        /// <summary>
        /// This function stops the on going flashing and stops the playing of the program. To resume press the play button.
        /// </summary>
        public void StopNow()
        {
            // A play still waiting to start is cancelled too.
            Interlocked.Increment(ref this._playRequest);
            this._pauseProgram = true;
            this._photicDeviceCallBack.SendPhoticCommandToAmplifier(0);
            this._isPhoticFlashing = false;
            IsPlayingPhoticProgram = false;
        }
        /// <summary>
        /// The item will flash only once when triggered from the keyboard.
        /// </summary>
        public void FlashOnce()
        {
            this._photicDeviceCallBack.SendPhoticCommandToAmplifier(0xFF);
        }
        /// <summary>
        /// The item will start to flash at the frequency until stopped by using StopNow.
        /// </summary>
        /// <param name="frequency"></param>
        public void StartFlashingAtFrequency(Int32 frequency)
        {
            // Frequencies above 255 do not fit in a byte and wrap when cast.
            this._photicDeviceCallBack.SendPhoticCommandToAmplifier((byte)frequency);
            this._isPhoticFlashing = (byte)frequency != 0;
        }

        /// <summary>
        /// Intensity is ignored, because the amplifier command carries only a frequency.
        /// </summary>
        public void StartFlashingAtFrequency(Int32 frequency, Int32 intensity)
        {
            StartFlashingAtFrequency(frequency);
        }

        public void FlashOnce(Int32 intensity)
        {
            FlashOnce();
        }

        /// <summary>
        /// Load a PhoticProgram to be used by the user. Please note that any programs send and load before SetInfo(Stop) from
        /// ViewModels will be ingored.
        /// </summary>
        /// <param name="program"></param>
        public void LoadPhoticProgram(PhoticProgram program)
        {
            try
            {
                // Loading the same program again keeps the current position.
                if (program == null || program.Equals(this._photicProgram))
                {
                    return;
                }
                    // Loading a different program stops play and restarts from item 0.
                    IsPlayingPhoticProgram = false;

                    this._photicProgram = program;
                    this._photicitemPlaying = 0;
                }
            catch (Exception ex)
            {
                _logger.Error("LoadPhoticProgram failed. Error: ", ex);
            }
        }
        /// <summary>
        /// Asychronously start or pause the loaded program. Since this function will start &#160;asynchronous process, the completion of this function
        /// does not indicate the complition of the process.
        /// </summary>
        /// <param name="isPlayingPhoticProgram">Bool value to start or stop/pause.</param>
        /// <param name="currentPlayingPhoticProgramItem">The item to continue playing from. Exisiting programs start form 0.</param>
        public void StartPauseLoadedPhoticProgram(bool isPlayingPhoticProgram, int currentPlayingPhoticProgramItem = 0)
        {
            this._photicitemPlaying = currentPlayingPhoticProgramItem;
            // The flag is the current play state, so false starts playing and true pauses.
            if (!isPlayingPhoticProgram)
            {
                int request = Interlocked.Increment(ref this._playRequest);
                // Any running play ends first; only the latest request plays.
                this._pauseProgram = true;
                try
                {
                    // launch asynchronous call to function.
                    Task.Factory.StartNew(() =>
                    {
                        lock (this._playLock)
                        {
                            if (request != this._playRequest)
                            {
                                return;
                            }
                            this._pauseProgram = false;
                            this._photicitemPlaying = currentPlayingPhoticProgramItem;
                            ProcessLoadedPhoticProgram();
                        }
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error("ProcessLoadedPhoticProgram - Task start failed. Error: ", ex);
                }
            }
            else
            {
                Interlocked.Increment(ref this._playRequest);
                this._pauseProgram = true;
            }
        }
        /// <summary>
        /// Stop(and not pause) and set the program index of loaded program to the beginning. The process need not be running for this function
        /// to be executed.
        /// </summary>
        public void ResetLoadedPhoticProgram()
        {
            Interlocked.Increment(ref this._playRequest);
            this._pauseProgram = true;
            this._photicitemPlaying = 0;
            this._photicProgramPlayPos = 0;
        }

        /// <summary>
        /// Asynchronously play the photic program loaded. This function is called by a "Task" launched by StartPauseLoadedPhoticProgram.
        /// </summary>
        public void ProcessLoadedPhoticProgram()
        {
            try
            {
                IsPlayingPhoticProgram = true;
                PhoticProgramItem[] items = this._photicProgram.Items.OrderBy(x => x.SequenceOrder).ToArray();
                // Resumes from the item requested by the caller, if it differs from the stored
                // position.
                if (this._photicitemPlaying != this._photicProgramPlayPos)
                {
                    this._photicProgramPlayPos = this._photicitemPlaying;
                }

                for (int index = this._photicProgramPlayPos; index < items.Count(); index++)
                {
                    if (this._pauseProgram || !IsConnected)
                    {
                        break;
                    }
                    this._photicitemPlaying = index;
                    // A finished zero-frequency item is skipped on resume. A flashing item is
                    // replayed from its start.
                    if (items[index].Frequency == 0)
                    {
                        this._photicProgramPlayPos = index + 1;
                    }
                    if (items[index].Frequency > 0)
                    {
                        this._photicProgramPlayPos = index;
                    }
                    this._processPhoticProgramItem(items[index]);
                }
                // When play ran to the end without a pause, the next play starts from the first
                // item.
                if (this._pauseProgram == false)
                {
                    this._photicProgramPlayPos = 0;
                    this._photicitemPlaying = 0;
                }
                IsPlayingPhoticProgram = false;
            }
            catch (Exception ex)
            {
                _logger.Error("ProcessLoadedPhoticProgram failed. Error: ", ex);
            }
        }

        private void _processPhoticProgramItem(PhoticProgramItem item)
        {
            try
            {
                if (item == null)
                {
                    return;
                }
                Stopwatch st = new Stopwatch();
                st.Start();

                if(this.StartProcessingPhoticProgramItem != null)
                    this.StartProcessingPhoticProgramItem(item);

                this._photicDeviceCallBack.SendPhoticCommandToAmplifier((byte)item.Frequency);

                // The loop polls every 10 ms, so a pause or disconnect ends the item within about
                // that time.
                while (st.Elapsed < TimeSpan.FromSeconds(item.Duration))
                {
                    if (this._pauseProgram || !IsConnected)
                    {
                        break;
                    }
                    Thread.Sleep(10);
                }
                // The zero command is always sent afterwards, so flashing never runs on past an
                // item, even when the item was interrupted.
                this._photicDeviceCallBack.SendPhoticCommandToAmplifier(0);

                if (this.FinishProcessingPhoticProgramItem != null)
                    this.FinishProcessingPhoticProgramItem(item);
            }
            catch (Exception ex)
            {
                _logger.Error("_processPhoticProgramItem failed. Error: ", ex);
            }
        }
        #endregion
    }
}
