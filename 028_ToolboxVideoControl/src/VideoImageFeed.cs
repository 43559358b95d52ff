/*
 * Decodes video frames on a background thread, paces them against audio playback and wall-clock
 * time, and hands each frame to the UI dispatcher to be displayed. Start launches
 * _DecodeNextFrameThread, which reads a frame through _ReadFrame into _workBuffer, optionally
 * feeds audio from FFWrapper into an SDL audio wrapper, works out the audio/video skew, then
 * either arms the one-shot _displayTimer or sleeps. _DisplayFrame runs on the dispatcher, raises
 * FrameReady with the shared buffer and signals _notify, and the decode loop waits on that signal,
 * so only one frame is in flight at a time. PrepareVideoDimension must run before frames can be
 * read, PrepareAudio is optional, and Pause/Continue stop and resume the stopwatch that drives
 * pacing. A second DispatcherTimer, used in stream mode, paints fixed message frames when no video
 * arrives in time.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using log4net;
using Toolbox.FFWrapperCLI;
using Toolbox.SDLWrapper;

namespace Toolbox.VideoControl
{
    /// <summary>
    /// Threads involved: the decode thread writes _workBuffer, _position and the audio queue, while
    /// the dispatcher reads the buffer and publishes Position. _mutexWork, _audioLock and _elapsed
    /// are the locks that separate them.
    /// </summary>
    public class VideoImageFeed : INotifyPropertyChanged
    {
        /// <summary>
        /// Named with the instance hash code so log lines from several feeds can be told apart.
        /// </summary>
        ILog _logger;

        //
        // Display timer
        //
        DispatcherTimer _displayTimer;

        //
        // Frame work variables
        //
        FFWrapper _ffmpeg;
        /// <summary>
        /// Null whenever audio is off; every access goes through _audioLock, and _IsAudio tests for
        /// null to decide whether the decode loop handles audio at all.
        /// </summary>
        SDLAudioWrapper _sdlAudio;
        /// <summary>
        /// Read by the decode loop and _ReadFrame as their exit condition; Start sets it before the
        /// thread begins and Stop clears it before waking the thread.
        /// </summary>
        bool _running = false;
        DispatcherTimer _noVideoFrameTimer;
        bool _showNotRecordingOverlayMessage;
        bool _connectingTextVisible;

        /// <summary>
        /// Auto-reset handshake: the decode loop blocks on it after each pass and is released by
        /// _DisplayFrame, by its own sleep branch, or by Stop.
        /// </summary>
        AutoResetEvent _notify = new AutoResetEvent(false);
        /// <summary>
        /// Guards _sdlAudio against PrepareAudio or Close swapping it out while the decode thread
        /// is using it; Monitor is re-entrant, so PrepareAudio can call _CloseAndCleanupAudio while
        /// already holding it.
        /// </summary>
        object _audioLock = new object();

        //
        // Decode thread
        //
        Thread _decodeThread;

        //
        // Buffers & dimensions
        //
        byte[] _workBuffer;
        /// <summary>
        /// Scratch frame the decoder fills outside the lock, so the UI can keep reading _workBuffer
        /// during a slow decode; it is resized whenever its length differs from _workBuffer.
        /// </summary>
        byte[] _workBuffer2;
        int _workWidth;
        int _workHeight;
        int _renderWidth;
        int _renderHeight;
        /// <summary>
        /// Supplies the message texts and the no-image tolerance interval; the two-argument
        /// constructor replaces this default.
        /// </summary>
        VideoOutOfBoundsParams _voob = new VideoOutOfBoundsParams();
        /// <summary>
        /// Guards the work buffer together with its width, height and render size, so a reader
        /// never sees a buffer paired with the wrong dimensions.
        /// </summary>
        object _mutexWork = new object();

        //
        // Play info
        //
        int _frameDisplayed;
        /// <summary>
        /// Decode-thread copy of the playback position in seconds, where -1 means unknown; it is
        /// published to Position from the dispatcher or from the loop's sleep branch.
        /// </summary>
        double _position = -1;
        bool _streamPlay;
        /// <summary>
        /// Wall clock for playback: running means playing. Pause stops it, Continue resumes it, and
        /// the decode loop restarts it at stream starts and at the audio anchor.
        /// </summary>
        Stopwatch _elapsed = new Stopwatch();
        /// <summary>
        /// Kept even when no audio device exists, so PrepareAudio can apply it once a device is
        /// created.
        /// </summary>
        double _volume = 1.0;

        //
        // Performance
        //
        Stopwatch _displayTime = new Stopwatch();
        /// <summary>
        /// These stopwatches and accumulators collect millisecond totals; _LogTimeStatistics
        /// divides them by 200 for averages and then zeroes them.
        /// </summary>
        Stopwatch _decodeTime = new Stopwatch();
        Stopwatch _readTime = new Stopwatch();
        Stopwatch _writeTime = new Stopwatch();
        Stopwatch _measuredTimerTime = new Stopwatch();
        double _averageDisplayTime;
        double _averageDecodeTime;
        double _avDecode2DisplayTime;
        long _audioBytesRead;
        double _avReadTime;
        double _avWriteTime;
        double _avMeasuredTimerTime;


        /// <summary>
        /// Set to -1 by Start, ClearPosition and PrepareVideoDimension; otherwise it holds the
        /// stream start pts plus elapsed playing time, copied from _position.
        /// </summary>
        public double Position { get; private set; }

        /// <summary>
        /// Raised on the dispatcher after a frame was handed to FrameReady and the decode thread
        /// was released.
        /// </summary>
        public event Action FrameDisplayed;

        //
        // Render callback
        //
        public event EventHandler<VideoFrameEventArgs> FrameReady;

        //
        // Constructors
        //
        public VideoImageFeed(FFWrapper ffmpeg)
        {
            // The logger is created first so _Initialize and everything after it can log.
            _logger = LogManager.GetLogger("VideoImageFeed (" + this.GetHashCode() + ")");
            _ffmpeg = ffmpeg;
            _Initialize();
        }
        /// <summary>
        /// The parameters are assigned after the chained constructor, so _Initialize runs with the
        /// default VideoOutOfBoundsParams.
        /// </summary>
        public VideoImageFeed( FFWrapper ffmpeg, VideoOutOfBoundsParams voob )
            : this( ffmpeg )
        {
            _voob = voob;
        }

        /// <summary>
        /// Binds the display timer to Application.Current's dispatcher, so a WPF Application must
        /// exist at construction time, and the Tick handler runs on the UI thread.
        /// </summary>
        private void _Initialize()
        {
            //
            // Dispatcher
            //
            _displayTimer = new DispatcherTimer( DispatcherPriority.Render, Application.Current.Dispatcher );
            _displayTimer.Tick += _DisplayFrame;

            Position = -1;
        }

        //
        // Image Buffer
        //
        public byte[] VideoImage
        {
            // Returns the live shared array rather than a copy; the decode thread overwrites its
            // contents in place for each new frame, and it is null until PrepareVideoDimension
            // runs.
            get
            {
                lock ( _mutexWork )
                    return _workBuffer;
            }
        }

        //
        // Dimensions
        //
        public int Height
        {
            // Zero until PrepareVideoDimension; it can change when the decoder reports new frame
            // dimensions.
            get
            {
                lock ( _mutexWork )
                    return _workHeight;
            }
        }

        public int Width
        {
            get
            {
                lock ( _mutexWork )
                    return _workWidth;
            }
        }

        //
        // Stream play (live mode)
        //  - don't care about audio/video sync
        //  - show the latest video frame that was decoded
        //
        public bool StreamPlay
        {
            // Enabling stream mode also starts the no-video timer, which is created only once.
            // Disabling it leaves that timer running, but the decode loop then applies sync pacing
            // again.
            set
            {
                _streamPlay = value;
                if ( _streamPlay )
                { 
                    _InitializeNoVideoFrameTimer();
                }
            }
        }

        //
        // Timer: Update image to display
        //
        private void _DisplayFrame( object sender, EventArgs e )
        {
            // The timer is stopped first so each Start from the decode loop yields exactly one
            // tick, and the finally block releases the decode thread even on early return or
            // exception. On the not-running return, FrameDisplayed is not raised, because the code
            // after the try/finally is skipped.
            try
            {
                _displayTime.Restart();

                _displayTimer.Stop();
                _avMeasuredTimerTime += _measuredTimerTime.ElapsedMilliseconds;
                if ( !_running )
                {
                    _logger.Info( "_DisplayFrame not running" );
                    return;
                }

                //
                // Update Position
                //
                Position = _position;

                //
                // Update Image
                //
                _SendVideoImageToRenderer();

                _frameDisplayed++;
            }
            finally
            {
                _notify.Set();
            }
            //
            // Inform external objects
            //
            if(this.FrameDisplayed != null)
            {
                FrameDisplayed();
            }
            _averageDisplayTime += _displayTime.ElapsedMilliseconds;

        }
        public void ClearAudioBuffer()
        {
           
        }
        //
        // Decode thread
        //
        private void _DecodeNextFrameThread()
        {
            // Runs until _ReadFrame reports a negative size or _running turns false, and pauses
            // audio on the way out.
            _logger.Info( "_DecodeNextFrameThread" );

            //
            // Initial state
            //
            _ContinueAudio();

            // These variables persist across passes: the audio pts of the last successful read,
            // the pts of the stream's first frame, the computed audio playback time, and the audio
            // anchor (systemAudioTime) that all skew is measured from; -1 marks each as unknown.
            double audioPts = -1;
            double previousVideoPts = -1;
            double techAudioTime = -1;
            bool decodeVideoFrame = true;
            bool decodeAudioFrame = _IsAudio();
            int sleepTimeMS = 10;
            double videoPts = -1;
            double systemAudioTime = -1;

            // Each pass reads at most one video and one audio frame, decides what the next pass
            // may read, then schedules display; the loop continues only after _notify is signalled
            // and while _running holds.
            do
            {
                // While paused, the stopwatch is stopped, so a video frame is always read; this
                // keeps frames coming after seeks even though time does not advance.
                decodeVideoFrame |= !_IsPlaying();

                //
                // Audio might have been disabled because of decoder error
                // even though original data was present
                //
                decodeAudioFrame &= _IsPlaying() || _streamPlay;

                // Per-pass values; -1 means not computed on this pass.
                double ptsAudioResult = -1;
                bool firstFrame = false;
                double techVideoTime = -1;
                double systemVideoTime = -1;
                double bufferedAudio = -1;

                // Captured before the flags are recomputed below, so a pass displays exactly when
                // it read a new frame, while the later decisions only affect the next pass.
                bool displayVideoFrame = decodeVideoFrame;


                //
                // Decode next video frame
                //
                if ( decodeVideoFrame && _ReadFrame( ref videoPts, ref firstFrame ) < 0 )
                {
                    //
                    // No frame
                    //
                    _logger.Info( "Exiting decode thread for size < 0" );
                    break;
                }

                //
                // Stream switching/repositioning?
                //
                if ( firstFrame )
                {
                    //
                    // Clear record of previous streams
                    //
                    previousVideoPts = videoPts;

                    //
                    // Reset audio times
                    //
                    audioPts = -1;
                    systemAudioTime = -1;
                    techAudioTime = -1;

                    //
                    // Clear audio buffer
                    //
                    _FlushAudio();

                    //
                    // Restart System Time Tracking
                    //
                    _RestartStopWatchIfPlaying();
                }

                systemVideoTime = _GetElapsedSystemPlayingTime();

                //
                // Decode next audio frame
                //
                if ( decodeAudioFrame )
                {
                    // The first read after a reset has no audio pts yet, so the video pts serves
                    // as the reference; later reads continue from the last audio pts so that reads
                    // never step backwards.
                    ptsAudioResult = _ffmpeg.ReadAudioFromInterface( audioPts < 0 ? videoPts : audioPts );
                    // A result of -1 means no audio was played back, and the last known audio pts
                    // stands in for it; that stays -1 if no read has ever succeeded.
                    if ( ptsAudioResult == -1 )
                    {
                        //
                        // Not playing back audio, try to keep sync with video
                        //
                        ptsAudioResult = audioPts;
                    }
                    else
                    {
                        //
                        // Use pts recorded since audio frames can be longer than video, or vic
                        // versa so that there is no backtracking for multiple reads
                        //
                        audioPts = ptsAudioResult;
                    }
                }

                //
                // Technical time in seconds for when video/audio frame
                // should have been played back
                //
                if ( _IsAudio() )
                {
                    //
                    // Buffered audio measured in seconds
                    //
                    bufferedAudio = _GetBufferedAudio();
                    // Audio playback time is the pts last queued minus what is still queued.
                    // Example: pts 5.5 with 0.15 s buffered gives techAudioTime 5.35.
                    if ( ptsAudioResult >= 0 )
                    {
                        //
                        // atts: pts of audio played back
                        //
                        techAudioTime = ptsAudioResult - bufferedAudio;
                    }
                    else if ( audioPts >= 0 )
                    {
                        //
                        // Can't decode more audio, track playback info
                        // with last successful read
                        //
                        techAudioTime = audioPts - bufferedAudio;
                    }
                }
                //
                // Find relative audio start position based on the first
                // decode/processed video frame
                //
                if ( systemAudioTime < 0 && techAudioTime >= 0 )
                {
                    // The first known audio time becomes the anchor, and the stopwatch restarts at
                    // the same moment, so stopwatch seconds and (audio time minus anchor) measure
                    // the same interval.
                    systemAudioTime = techAudioTime;
                    _RestartStopWatchIfPlaying();
                }

                // By default both streams are read next pass; the sync checks below may clear
                // either flag.
                decodeVideoFrame = true;
                decodeAudioFrame = _IsAudio();

                //
                // timing is in relation to the system time
                // skew positive is an indication that stream is behind sytem time
                //
                techVideoTime = (systemAudioTime < 0) ? (videoPts - previousVideoPts) : Math.Max( videoPts - systemAudioTime, 0 );
                // Without an audio anchor, video time is the offset from the stream's first frame;
                // with one, it is the offset from the anchor, floored at 0. Skew is how far audio
                // playback has moved past its anchor. Example: anchor 5.0, techAudioTime 5.35
                // gives skew 0.35; videoPts 5.32 gives techVideoTime 0.32.
                double techSkew = (techAudioTime - systemAudioTime);

                //
                // Too early to display video
                //
                // Use tolerance: The refresh rate is not always exact on the monitor, so we need
                // to allow time deviation in case our schedule is off, e.g. We might be rendering
                // every 16.6666666667 ms on a 60Hz monitor.
                //
                //
                if ( !_streamPlay )
                {
                    //
                    // Catch up
                    //
                    if ( ptsAudioResult >= 0 )
                    {
                        // Audio is treated as lagging when its skew falls more than 50 ms behind
                        // the stopwatch. Example: stopwatch 1.0, skew 0.8 gives a threshold of
                        // 0.95, and two 0.1 s pops raise the skew to 1.0, ending the loop.
                        double bufferedToPlay = systemVideoTime - 0.05;
                        // Queued audio is dropped from the front until audio catches up; the loop
                        // stops early once the queue reports nothing cleared.
                        while ( techSkew < bufferedToPlay )
                        {
                            // Returns the seconds removed, which advance the computed audio time
                            // one-for-one.
                            double cleared = _PopFrontAudio();
                            if ( cleared <= 0 )
                                break;

                            techAudioTime += cleared;
                            techSkew = (techAudioTime - systemAudioTime);
                        }
                    }

                    //
                    // Catch up audio since it can't play past video
                    //
                    if ( systemVideoTime < techSkew )
                    {
                        //
                        // Catch up audio
                        //
                        double waitTime = techSkew - systemVideoTime;
                        // Audio that is ahead of the stopwatch by at least one 10 ms poll is not
                        // read next pass. Example: skew 0.35 at stopwatch 0.30 is 0.05 ahead, so
                        // audio reading pauses.
                        double sleepTime = (double)sleepTimeMS / 1000.0;
                        decodeAudioFrame = waitTime < sleepTime;
                    }

                    //
                    // Catch up video since it can't play past audio
                    //
                    if ( systemVideoTime < techVideoTime )
                    {
                        //
                        // Catch up video
                        //
                        double catchUpTime = techVideoTime - systemVideoTime;
                        // The same rule holds video back: with techVideoTime 0.32 at stopwatch
                        // 0.30, the next frame is not read, because 0.02 s is not under 0.01 s.
                        double pollTime = (double)sleepTimeMS / 1000.0;
                        decodeVideoFrame = catchUpTime < pollTime;
                    }
                }

                // Example: a stream whose first frame had pts 12.0, played for 2.5 s by the
                // stopwatch, reports position 14.5.
                _position = previousVideoPts + systemVideoTime;

                //
                // For live play, show the latest frame available
                // - clocks will drift and eventually break the sync
                //
                if ( displayVideoFrame )
                {
                    //
                    // Show frame after sleep, otherwise decode now
                    //
                    _displayTimer.Interval = TimeSpan.FromMilliseconds( sleepTimeMS );
                    // The frame is already in _workBuffer; the timer shows it about 10 ms later on
                    // the dispatcher, and its tick releases this loop.
                    _displayTimer.Start();
                }
                else
                {
                    //
                    // Update Position
                    //
                    Position = _position;

                    // No new frame this pass, so the thread paces itself and signals its own
                    // handshake, making the following WaitOne return at once.
                    Thread.Sleep( sleepTimeMS );
                    _notify.Set();
                }
            } while ( _notify.WaitOne() && _running ); // block, unblock on new frame or stop

            //
            // Pause audio
            //
            _PauseAudio();

            _logger.Info( "Exiting decode thread" );
        }
        /// <summary>
        /// Only a running (playing) stopwatch is reset, so a paused feed stays paused at zero
        /// elapsed time.
        /// </summary>
        private void _RestartStopWatchIfPlaying()
        {
            lock ( _elapsed )
            {
                if ( _elapsed.IsRunning )
                    _elapsed.Restart();
            }
        }
        private bool _IsPlaying()
        {
            lock ( _elapsed )
            {
                return _elapsed.IsRunning;
            }
        }
        /// <summary>
        /// Reports 0 while paused, which the sync checks treat as no time having passed.
        /// </summary>
        private double _GetElapsedSystemPlayingTime()
        {
            lock ( _elapsed )
            {
                if ( _elapsed.IsRunning )
                    return (double)_elapsed.ElapsedMilliseconds / 1000.0;
                return 0;
            }
        }
        private bool _IsAudio()
        {
            lock ( _audioLock )
            {
                return _sdlAudio != null;
            }
        }
        /// <summary>
        /// Amount of audio buffered in seconds
        /// </summary>
        /// <returns></returns>
        private double _GetBufferedAudio()
        {
            // Seconds still queued in the SDL wrapper, or 0 without audio; this is subtracted from
            // the queued pts to estimate what is audible.
            lock ( _audioLock )
            {
                if ( _sdlAudio != null )
                    return _sdlAudio.GetBufferedSeconds();
            }

            return 0;
        }
        /// <summary>
        /// Pop front in seconds
        /// </summary>
        /// <returns></returns>
        private double _PopFrontAudio()
        {
            // Drops the oldest queued audio and returns its length in seconds; 0 without audio
            // ends the catch-up loop.
            lock ( _audioLock )
            {
                if ( _sdlAudio != null )
                    return _sdlAudio.PopFront();
            }

            return 0;
        }
        /// <summary>
        /// Called at each stream start so audio from the previous stream or position is not played
        /// against the new one.
        /// </summary>
        private void _FlushAudio()
        {
            lock ( _audioLock )
            {
                if ( _sdlAudio != null )
                    _sdlAudio.Flush();
            }
        }
        /// <summary>
        /// The decoder is detached before the device is closed, so it stops writing into an
        /// interface that is going away; the field is nulled even when it was already null.
        /// </summary>
        private unsafe void _CloseAndCleanupAudio()
        {
            lock ( _audioLock )
            {
                if ( _sdlAudio != null )
                {
                    //
                    // Inform ffmpeg wrapper about new audio
                    // param: If null, disbalbe audio processing/playback
                    //
                    _ffmpeg.SetAudioInterface( null );

                    _sdlAudio.Close();
                }

                //
                // Unload SDL audio wrapper
                //
                _sdlAudio = null;
            }
        }
        
        /// <summary>
        /// Resets both the published value and the decode thread's copy; the decode loop overwrites
        /// _position on its next pass.
        /// </summary>
        public void ClearPosition()
        {
            Position = -1;
            _position = -1;
        }
        /// <summary>
        /// Returns 0 when dimensions are unset or when stopped while waiting, a positive size when
        /// a frame was copied into _workBuffer, and a negative decoder result that ends the decode
        /// loop. Because only negative values end the loop, a feed without dimensions keeps polling
        /// here.
        /// </summary>
        private int _ReadFrame( ref double pts, ref bool firstFrame )
        {
            lock ( _mutexWork )
            {
                // Without PrepareVideoDimension there is no buffer to decode into, so nothing is
                // read and pts stays unchanged.
                if ( _workWidth < 1 || _workHeight < 1 )
                {
                    _logger.Error( "Work buffer is not ready!" );
                    return 0;
                }
            }

            // Zero means no frame yet; the loop retries until a frame arrives, the decoder returns
            // a negative size, or Stop clears _running.
            int size = 0;
            //
            // Render the frame only if a new one is available
            //
            FrameData data = new FrameData();
            while ( size == 0 && _running )
            {
                lock ( _mutexWork )
                {
                    //
                    // Width/Height
                    //
                    data.width = _workWidth;
                    data.height = _workHeight;

                    //
                    // Frame data
                    //
                    if ( _workBuffer2 == null || _workBuffer2.Length != _workBuffer.Length )
                        _workBuffer2 = new byte[_workBuffer.Length];

                    // The decoder writes into the scratch buffer outside the lock, so UI readers
                    // of _workBuffer are not blocked for the whole decode.
                    data.frame = _workBuffer2;
                }

                //
                // Get frame from decoder
                //
                _readTime.Restart();
                // The decoder fills data in place, including size, status, first-frame flag, frame
                // time and possibly new dimensions.
                size = _ffmpeg.ReadFrameGetSize( data );
                // With status 0 the thread waits 10 ms before retrying; any other status retries
                // at once.
                if ( size == 0 )
                {
                    //
                    // No frame available, wait for the next...
                    //
                    if ( data.status == 0 )
                        Thread.Sleep( 10 );
                }
                else
                {
                    _avReadTime += _readTime.ElapsedMilliseconds;

                    // The finished frame is copied under the lock, so renderers never see a
                    // half-written image.
                    lock ( _mutexWork )
                    {
                        //
                        // Copy data into UI buffer
                        //
                        Buffer.BlockCopy( _workBuffer2, 0, _workBuffer, 0, _workBuffer.Length );
                    }
                }
            }

            //
            // Frame dimensions may have changed between runs, so update
            // our internal work buffers to match new incoming dimensions
            //
            lock ( _mutexWork )
            {
                // When the decoder reports other dimensions or a differently sized array, the
                // decoder's array becomes the work buffer, and later frames are read at the new
                // size.
                if ( data.width != _workWidth || data.height != _workHeight || _workBuffer.Length != data.frame.Length )
                {
                    _logger.Info( "Frame dimension has changed within FFWrapper: " + _workWidth + "x" + _workHeight );
                    _workBuffer = data.frame;
                    _workWidth = data.width;
                    _workHeight = data.height;

                    //
                    // Don't inform render target about new dimension in case of a planned one
                    // that is pending, the new dimension information will be present when frame
                    // is available
                    //
                }
            }

            // Returned through ref so the decode loop can detect stream starts and track the
            // frame's pts.
            firstFrame = data.firstFrame;
            pts = data.frameTime;

            return size;
        }
        /// <summary>
        /// Re-sends the current work buffer without waiting for a new frame, on whatever thread
        /// calls it.
        /// </summary>
        public void ForceSendFrameReady()
        {
            _logger.Info( "ForceSendFrameReady" );
            _SendVideoImageToRenderer();
        }
        /// <summary>
        /// Raised when a FrameReady handler throws; the exception is passed along instead of
        /// rethrown.
        /// </summary>
        public event EventHandler<FFExceptionEventArgs> FrameError;
        public event EventHandler<FFExceptionEventArgs> DecodeError;
        /// <summary>
        /// Sends only when the work and render dimensions are all positive, and render dimensions
        /// come only from PrepareVideoDimension. The lock stays held while handlers run, so the
        /// decode thread cannot copy a new frame into the buffer they are reading.
        /// </summary>
        private void _SendVideoImageToRenderer()
        {
            _writeTime.Restart();

            //
            // Inform target (e.g. The UI overlay)
            //
            if ( FrameReady != null )
            {
                lock ( _mutexWork )
                {
                    if ( _workWidth > 0 && _workHeight > 0 && _renderWidth > 0 && _renderHeight > 0 )
                    {
                        try
                        {
                            // The overlay is drawn straight into _workBuffer before handlers see
                            // it, so it stays in that frame's data.
                            if ( _showNotRecordingOverlayMessage )
                            {
                                _AddNotRecordingOverlay();
                            }
                            //
                            // Primitive: buffer passed by reference via EventArgs arg
                            //
                            FrameReady( this, new VideoFrameEventArgs( _workWidth, _workHeight, _renderWidth, _renderHeight, _workBuffer ) );
                            // A delivered frame restarts the no-video countdown, which keeps the
                            // 'no video' message from replacing live frames.
                            _ResetNoVidoFrameTimer();
                        }
                        catch ( Exception e )
                        {
                            //
                            // Happens if UI closes before new image is sent
                            //
                            if ( FrameError != null )
                                FrameError( this, new FFExceptionEventArgs { Exc = e } );
                        }
                    }
                }
            }

            _avWriteTime += _writeTime.ElapsedMilliseconds;
        }

        /// <summary>
        /// Logs only when _frameDisplayed is a multiple of 200, zero included; each average is the
        /// accumulated total divided by 200, and the accumulators are cleared after logging.
        /// </summary>
        private void _LogTimeStatistics( int frameDisplayed, long interval, double pts, double apts, long elapsed, double avDisp, int left )
        {
            if ( _frameDisplayed % 200 == 0 )
            {
                long systemTime = _elapsed.ElapsedMilliseconds;

                StringBuilder s = new StringBuilder();
                s.Append( "Frame: " ).Append( _frameDisplayed );
                s.Append( " - ival: " ).Append( interval );
                s.Append( " - pts: " ).Append( pts.ToString( "F3" ) );
                s.Append( " - apts: " ).Append( apts.ToString( "F3" ) );
                s.Append( " - elapsed: " ).Append( elapsed );
                s.Append( " - (PC): " ).Append( systemTime );
                s.Append( " - audio: " ).Append( _audioBytesRead );
                s.Append( " - left: " ).Append( left );
                s.Append( " - aival: " ).Append( (_avDecode2DisplayTime / 200).ToString( "F3" ) );
                s.Append( " - adecode: " ).Append( (_averageDecodeTime / 200).ToString( "F3" ) );
                s.Append( " - adisp: " ).Append( (_averageDisplayTime / 200).ToString( "F3" ) );
                s.Append( " - amea: " ).Append( (_avMeasuredTimerTime / 200).ToString( "F3" ) );
                s.Append( " - aread: " ).Append( (_avReadTime / 200).ToString( "F3" ) );
                s.Append( " - awrite: " ).Append( (_avWriteTime / 200).ToString( "F3" ) );

                _logger.Debug( s );

                //
                // Reset
                //
                _avDecode2DisplayTime = 0;
                _averageDecodeTime = 0;
                _averageDisplayTime = 0;

                _avReadTime = 0;
                _avWriteTime = 0;
                _avMeasuredTimerTime = 0;
            }
        }        
        /// <summary>
        /// The decode thread is stopped before audio is torn down, so its final audio pause runs
        /// while the device still exists.
        /// </summary>
        public void Close()
        {
            _logger.Info( "Close" );

            //
            // Stop all processing
            //
            Stop();

            //
            // Close audio device
            //
            _CloseAndCleanupAudio();
        }
        public void Start()
        {
            _logger.Info( "Start" );

            // Serialized with Stop on this instance, so a start cannot interleave with a join.
            lock ( this )
            {
                if ( _running )
                {
                    _logger.Info( "... already running" );
                    return;
                }

                // Clears any leftover signal from a previous run, so the new loop's first WaitOne
                // really waits for a display tick.
                _notify.Reset();

                //
                // Full reset of playback position
                //
                Position = -1;
                _position = -1;

                //
                // Decoding thread
                //
                _decodeThread = new Thread( _DecodeNextFrameThread );
                // A fresh thread per start, raised above normal priority so decoding keeps pace
                // with the UI timer.
                _decodeThread.Priority = ThreadPriority.AboveNormal;

                //
                // Start 
                //
                _running = true;
                if ( !_decodeThread.IsAlive )
                {
                    _logger.Info( "Starting decode thread" );
                    _decodeThread.Start();
                }
            }
        }
        public void Stop()
        {
            _logger.Info( "Stop" );

            lock ( this )
            {

                // Cleared first so that the thread, once woken, fails the loop condition and exits
                // instead of decoding another frame.
                _running = false;

                if ( _decodeThread != null && _decodeThread.IsAlive )
                {
                    //
                    // stop blocking
                    //
                    _notify.Set();

                    _logger.Info( "Waiting for decode thread" );

                    // Blocks the caller until the decode thread has left its loop and paused
                    // audio.
                    _decodeThread.Join();

                    _logger.Info( "Finished waiting for decode thread" );
                }

                _decodeThread = null;

            }
        }
        /// <summary>
        /// Allocates 4 bytes per pixel for the requested size. Example: 1920x1080 gives an
        /// 8,294,400-byte buffer. The render size is what the sending code passes along as the
        /// target size. Call this before Start, or _ReadFrame reads nothing.
        /// </summary>
        public void PrepareVideoDimension( int orgWidth, int orgHeight, int renderWidth, int renderHeight )
        {
            _logger.Info( "PrepareVideoDimension: " + orgWidth + "x" + orgHeight );
            lock ( _mutexWork )
            {
                //
                // Reset playback position
                //
                Position = -1;
                _position = -1;


                //
                // Prepare work buffers
                //
                _workWidth = orgWidth;
                _workHeight = orgHeight;
                _renderWidth = renderWidth;
                _renderHeight = renderHeight;

                //
                // We might request a larger dimension than
                // the underlying image if the desired dimension
                // does not conform to supported block sizes
                // in ffmpeg
                //
                _workBuffer = new byte[_workWidth * _workHeight * 4];
            }
        }
        /// <summary>
        /// Replaces any earlier audio device with a new one for the given stream format. On failure
        /// the decoder's audio is disabled and the field stays null, so the decode loop runs
        /// video-only.
        /// </summary>
        public unsafe void PrepareAudio( int rate, int bits, int channels )
        {
            _logger.Info( "PrepareAudio: rate=" + rate + ", bits=" + bits + ", channels=" + channels );
            lock ( _audioLock )
            {
                try
                {
                    //
                    // Release the audio device of an earlier stream
                    //
                    _CloseAndCleanupAudio();

                    //
                    // Create new SDL Audio
                    //
                    string processDescription = ProcessHelper.GetCurrentProcessName();
                    // The device is labelled with the current process name plus ".Audio".
                    _sdlAudio = new SDLAudioWrapper( processDescription + ".Audio" );

                    //
                    // Inform ffmpeg wrapper about new audio interface
                    //
                    _logger.Info( "Setting audio interface" );
                    // The decoder is given the new interface before the device is initialized.
                    _ffmpeg.SetAudioInterface( _sdlAudio.GetAudioInterface() );

                    //
                    // Initialize SDL device given the stream audio parameters
                    //
                    if ( _sdlAudio.Initialize( rate, bits, channels ) )
                    {
                        // Applies a volume set before any device existed.
                        _sdlAudio.SetVolume( _volume );
                    }
                    else
                    {
                        //
                        // Inform decoder
                        //
                        _ffmpeg.EnableAudio( false );

                        _logger.Error( "Failed to initialize audio device" );

                        // The failed wrapper is dropped without Close, so _IsAudio turns false.
                        _sdlAudio = null;
                    }
                }
                catch ( Exception e )
                {
                    _logger.Error( "Error creating SDL audio: ", e );
                    _sdlAudio = null;
                }
            }
        }
        /// <summary>
        /// The value is stored even without a device and applied when PrepareAudio creates one.
        /// </summary>
        public void SetVolume( double volume )
        {
            _volume = volume;

            lock ( _audioLock )
            {
                if ( _sdlAudio != null )
                    _sdlAudio.SetVolume( _volume );
            }
        }
        /// <summary>
        /// Returns the device's own volume, or 0 when there is no device rather than the stored
        /// value.
        /// </summary>
        public double GetVolume()
        {
            lock ( _audioLock )
            {
                if ( _sdlAudio != null )
                    return _sdlAudio.GetVolume();
            }

            return 0;
        }
        /// <summary>
        /// Stopping the stopwatch freezes pacing time, makes the loop read a video frame every pass
        /// and stops audio reads unless in stream mode.
        /// </summary>
        public void Pause()
        {
            lock ( _elapsed )
            {
                _elapsed.Stop();
            }

            _PauseAudio();
        }
        /// <summary>
        /// Passes 1 to the wrapper to pause; errors are logged, not thrown, so Stop and the decode
        /// thread's exit path cannot fail here.
        /// </summary>
        private void _PauseAudio()
        {
            try
            {
                lock ( _audioLock )
                {
                    if ( _sdlAudio != null )
                        _sdlAudio.Pause( 1 );
                }
            }
            catch ( Exception e )
            {
                _logger.Error( "Error pausing audio: ", e );
            }
        }
        /// <summary>
        /// Start (not Restart) resumes the stopwatch from its accumulated time, so pacing continues
        /// where it stopped.
        /// </summary>
        public void Continue()
        {
            lock ( _elapsed )
            {
                _elapsed.Start();
            }

            _ContinueAudio();
        }
        /// <summary>
        /// Passes 0 to the wrapper to resume; the decode thread also calls this at startup.
        /// </summary>
        private void _ContinueAudio()
        {
            try
            {
                lock ( _audioLock )
                {
                    if ( _sdlAudio != null )
                        _sdlAudio.Pause( 0 );
                }
            }
            catch ( Exception e )
            {
                _logger.Error( "Error continuing audio: ", e );
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void _SendPropertyChanged( string name )
        {
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( name ) );
            }
        }

        /// <summary>
        /// Created only once per instance; it fires after the no-image tolerance unless a delivered
        /// frame restarts it first.
        /// </summary>
        private void _InitializeNoVideoFrameTimer()
        {
            if ( _noVideoFrameTimer == null )
            {
                _noVideoFrameTimer = new DispatcherTimer( DispatcherPriority.Render, Application.Current.Dispatcher );
                _noVideoFrameTimer.Tick += _NoVideoFrameTimerElapsed;
                _noVideoFrameTimer.Interval = _voob.noImageTolerance;
                _noVideoFrameTimer.Start();
            }
        }
        /// <summary>
        /// Runs on the dispatcher when no frame has been delivered within the current interval.
        /// </summary>
        private void _NoVideoFrameTimerElapsed( object sender, EventArgs e )
        {
            //
            // Only show 'Video not ready' if there isn't already a 'Connecting' message
            // This can happen, if a reconnect finishes in under X seconds.
            //
            if ( !_connectingTextVisible )
            {
                WriteNoVideoFrame();
            }
            // After the first expiry the interval drops to 250 ms, so the message keeps being
            // redrawn until a frame resets the timer to the tolerance.
            if ( _noVideoFrameTimer != null && _noVideoFrameTimer.Interval == _voob.noImageTolerance )
            {
                //
                // Show the 'No video...' message at a faster interval, we don't want a blank screen.
                //
                _noVideoFrameTimer.Interval = TimeSpan.FromMilliseconds( 250 );
            }
        }
        /// <summary>
        /// Skipped while dimensions are unknown; failures are logged and the feed keeps running.
        /// </summary>
        private void _InitializeNotRecordingLayer( int width, int height )
        {
            try
            {
                if ( width > 0 && height > 0 )
                {
                    FixedFrames.InitializeNotRecording( width, height, _voob.notRecordingText );
                }
            }
            catch ( Exception ex )
            {
                _logger.Error( "Problem initalizing fixed frames.", ex );
            }
        }
        /// <summary>
        /// The flag suppresses the no-video message until a real frame clears it in
        /// _ResetNoVidoFrameTimer.
        /// </summary>
        public void WriteVideoConnectingFrame()
        {
            _connectingTextVisible = true;
            _WriteMessageFrame( _voob.connectingText, true );
        }
        public void WriteNoVideoFrame()
        {
            _WriteMessageFrame( _voob.noVideoText, false );
        }
        /// <summary>
        /// Builds a fixed message frame at the current size and sends it straight to FrameReady,
        /// bypassing _mutexWork and the overlay, on the caller's thread.
        /// </summary>
        private void _WriteMessageFrame( string msg, bool connecting )
        {
            try
            {
                int width, height;
                // Before PrepareVideoDimension, messages are drawn at 1280x720.
                if ( _workWidth == 0 || _workHeight == 0 )
                {
                    width = 1280;
                    height = 720;
                }
                else
                {
                    width = _workWidth;
                    height = _workHeight;
                }
                // Buffer size and render size are the same here, since the message frame is built
                // at its display size.
                byte[] buffer = connecting ? FixedFrames.GetConnectingVideoUYV( width, height, msg ) : FixedFrames.GetNoVideoUYV( width, height, msg );
                // A null buffer from the frame builder means nothing is sent.
                if ( buffer != null && FrameReady != null )
                {
                    FrameReady( this, new VideoFrameEventArgs( width, height, width, height, buffer ) );
                }
            }
            catch ( Exception ex )
            {
                _logger.Error( "Error: writing fixed video frame.", ex );
            }
        }
        /// <summary>
        /// The layer is prepared only when turning the message on, at the current work size;
        /// _InitializeNotRecordingLayer skips it while that size is unknown.
        /// </summary>
        public void SetNotRecordingOverlayMessage( bool setValue )
        {
            _showNotRecordingOverlayMessage = setValue;
            if ( setValue )
            {
                _InitializeNotRecordingLayer( _workWidth, _workHeight );
            }
        }
        /// <summary>
        /// Writes the text into the live work buffer at the current work size; this runs under
        /// _mutexWork from the render path.
        /// </summary>
        private void _AddNotRecordingOverlay()
        {
            try
            {
                FixedFrames.CopyYUVText( _workWidth, _workHeight, _workBuffer, _voob.notRecordingText );
            }
            catch ( Exception ex )
            {
                _logger.Error( "Error writing not recording on top of buffer.", ex );
            }
        }
        /// <summary>
        /// Stop then Start restarts the countdown from zero, and the interval is returned to the
        /// tolerance if the 250 ms repeat was active.
        /// </summary>
        private void _ResetNoVidoFrameTimer()
        {
            _connectingTextVisible = false;
            if ( _noVideoFrameTimer != null )
            {
                _noVideoFrameTimer.Stop();
                //
                // If connecting text is being shown, make sure the non-fast interval is being used.
                //
                if ( _noVideoFrameTimer.Interval != _voob.noImageTolerance )
                {
                    _noVideoFrameTimer.Interval = _voob.noImageTolerance;
                }
                _noVideoFrameTimer.Start();
            }
        }

        /// <summary>
        /// Carries the frame's own size, the target render size and a reference to the pixel array,
        /// which is shared rather than copied when it comes from the work buffer.
        /// </summary>
        public class VideoFrameEventArgs : EventArgs
        {
            public VideoFrameEventArgs( int width, int height, int renderWidth, int renderHeight, byte[] buffer )
            {
                Width = width;
                Height = height;
                RenderWidth = renderWidth;
                RenderHeight = renderHeight;
                Buffer = buffer;
            }

            public int Width { get; private set; }
            public int Height { get; private set; }
            public int RenderWidth { get; private set; }
            public int RenderHeight { get; private set; }
            public byte[] Buffer { get; private set; }
        }

        /// <summary>
        /// Wraps a handler exception for FrameError.
        /// </summary>
        public class FFExceptionEventArgs : EventArgs
        {
            public Exception Exc { get; set; }
        }

        /// <summary>
        /// Only the two dispatcher timers are stopped and released here; the decode thread and
        /// audio device are ended by Close.
        /// </summary>
        public void Dispose()
        {
            if ( _displayTimer != null )
            {
                _displayTimer.Stop();
            }
            _displayTimer = null;

            if ( _noVideoFrameTimer != null )
            {
                _noVideoFrameTimer.Stop();
            }
            _noVideoFrameTimer = null;
        }
    }
}
