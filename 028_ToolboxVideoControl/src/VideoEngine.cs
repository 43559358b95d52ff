/*
 * Plays video by coupling an IVideoSource, which opens a URL or service channel and controls
 * playback, with a VideoImageFeed built on the same FFWrapper that holds frames, dimensions,
 * position and audio. Most public methods lock the engine instance, forward the call to the
 * source, the feed or both, log it, and log then rethrow any exception. Callers first prepare the
 * display, which opens the source and sizes the feed and its audio, then start, pause, continue or
 * stop, and finally close or dispose. Wrapper events are only logged, except that a failed
 * connection or end of file makes the engine stop itself on a new thread. Volume and audio calls
 * use a timed lock and give up after 100 ms instead of blocking.
 */
using System;
using System.Linq;

using Toolbox.FFWrapperCLI;

using System.ServiceModel;

using log4net;
using System.Windows.Controls;

namespace Toolbox.VideoControl
{
    /// <summary>
    /// The engine instance itself is the lock object for every locked call here, so any outside
    /// code that locks on an engine also blocks these methods.
    /// </summary>
    public class VideoEngine : IDisposable
    {
        /// <summary>
        /// The logger name carries the instance hash code so log lines from several engines can be
        /// told apart.
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// Used here only to register the event callback and to unregister it in Dispose; Dispose
        /// never disposes the wrapper itself.
        /// </summary>
        private FFWrapper _ffmpeg;

        /// <summary>
        /// Created in the constructor and set to null in Dispose; only JPGSnapShot, SetVolume and
        /// GetVolume check it for null.
        /// </summary>
        private VideoImageFeed _videoFeed;
        public VideoImageFeed VideoImageFeed
        {
            get
            {
                return _videoFeed;
            }
        }

        private IVideoSource _source;
        public IVideoSource Source
        {
            get
            {
                return _source;
            }
        }

        /// <summary>
        /// The callback is registered last, after the feed and source are assigned, so an event
        /// that calls Stop finds both set. The source is not checked for null here; only IsReady,
        /// IsPause and IsStreamPlay guard against a null source.
        /// </summary>
        public VideoEngine(FFWrapper wrapper, IVideoSource source)
        {
            _logger = LogManager.GetLogger("VideoEngine (" + this.GetHashCode() + ")");

            _ffmpeg = wrapper;
            _source = source;

            _videoFeed = new VideoImageFeed(wrapper);

            _ffmpeg.RegisterFFEventCallback(this.FFEventCallbackHandler);
        }
        /// <summary>
        /// Same as the other constructor, except the feed also gets the out-of-bounds parameters.
        /// </summary>
        public VideoEngine(FFWrapper wrapper, IVideoSource source, VideoOutOfBoundsParams voob)
        {
            _logger = LogManager.GetLogger("VideoEngine (" + this.GetHashCode() + ")");

            _ffmpeg = wrapper;
            _source = source;

            _videoFeed = new VideoImageFeed(wrapper, voob);

            _ffmpeg.RegisterFFEventCallback(this.FFEventCallbackHandler );
        }

        /// <summary>
        /// Handles the three event types the wrapper sends. Syncpoint and connection-status events
        /// are only logged, and only a failed connection or end of file triggers any action. Each
        /// branch catches and logs its own errors, so an exception never returns to the wrapper's
        /// caller.
        /// </summary>
        public void FFEventCallbackHandler(EventArgs args)
        {
            if (args is FFMessageEventArgs)
            {
                FFMessageType msg = (args as FFMessageEventArgs).message;

                _logger.Info("FFEvent: " + msg.ToString());

                try
                {
                    // End of file is handled like a failed connection.
                    if (msg == FFMessageType.FF_CONNECTION_FAILED || msg == FFMessageType.FF_END_OF_FILE)
                    {
                        // Stop runs on its own thread, which is never joined, so the callback
                        // returns at once instead of waiting for the engine lock and the stop
                        // calls. Errors are caught inside the thread because the outer catch
                        // cannot see them.
                        new System.Threading.Thread(() =>
                        {
                            try { this.Stop(); }
                            catch (Exception ex) { _logger.Error("Error in FFEvent: ", ex); }
                        }).Start();
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers only creating and starting the thread, not Stop itself.
                    _logger.Error("Error in FFEvent: ", ex);
                }
            }
            else if(args is SyncPointEventArgs)
            {
                try
                {
                    SyncPointEventArgs syncpoint = args as SyncPointEventArgs;
                    if (syncpoint != null)
                    {
                        // The PC time is written to ten-thousandths of a second, for example
                        // 14:03:07.1234, next to the file position in its "G" form.
                        string syncPointLog = string.Format("Syncpoint arrived. Filepos: {0}, System clock {1:HH:mm:ss.ffff}", syncpoint.videoTime.ToString("G"), syncpoint.PCTime);
                        _logger.Info(syncPointLog);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Error in FFEvent: ", ex);
                }
            }
            else if (args is SourceConnectionStatusArgs)
            {
                try
                {
                    SourceConnectionStatusArgs status = args as SourceConnectionStatusArgs;
                    if (status != null)
                    {
                        _logger.Info(status.message);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Error in FFEvent: ", ex);
                }
            }
        }
        #region IDisposable Members

        /// <summary>
        /// The callback is unregistered first so that no late event can start a Stop against an
        /// engine being torn down. Close then shuts the source and feed before the feed is disposed
        /// and dropped. Any failure is logged and rethrown, which leaves the rest of these steps
        /// undone.
        /// </summary>
        public void Dispose()
        {
            _logger.Info("Dispose");

            try
            {
                if(_ffmpeg != null)
                    _ffmpeg.UnRegisterFFEventCallback(this.FFEventCallbackHandler);

                this.Close();

                if (_videoFeed != null)
                    _videoFeed.Dispose();

                _videoFeed = null;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Dispose: ", ex);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Not locked; reports false when there is no source, otherwise whatever the source says.
        /// </summary>
        public bool IsReady()
        {
            try
            {
                if (_source == null)
                    return false;

                return _source.IsReady();
            }
            catch (Exception ex)
            {
                _logger.Error("Error in IsReady: ", ex);
                throw;
            }
        }

        /// <summary>
        /// The source is closed before the feed, and both happen under one lock so no other locked
        /// call runs in between.
        /// </summary>
        public void Close()
        {
            _logger.Info("Close");

            try
            {
                lock (this)
                {
                    _source.CloseSource();
                    _videoFeed.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Close: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Starts only the feed, without checking readiness or starting the source, unlike Start.
        /// </summary>
        public void StartVideoFeed()
        {
            _logger.Info("StartVideoFeed");

            try
            {
                lock (this)
                {
                    _videoFeed.Start();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Start: ", ex);
                throw;
            }
        }
        /// <summary>
        /// When the source is not ready nothing happens and no error is raised. Otherwise the feed
        /// is started before the source, so it is already running when the source begins.
        /// </summary>
        public void Start()
        {
            _logger.Info("Start");

            try
            {
                lock (this)
                {
                    if (_source.IsReady())
                    {
                        _videoFeed.Start();

                        _source.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Start: ", ex);
                throw;
            }
        }
        /// <summary>
        /// Each half has its own lock and its own catch, so the source is stopped even when
        /// stopping the feed fails. If both fail, only the source's exception is thrown; the feed's
        /// is only logged.
        /// </summary>
        public void Stop()
        {
            _logger.Info("Stop");

            Exception thrown = null;
            try
            {
                lock (this)
                {
                    _videoFeed.Stop();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Stop: ", ex);
                thrown = ex;
            }

            try
            {
                lock (this)
                {
                    _source.Stop();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Stop: ", ex);
                thrown = ex;
            }

            if (thrown != null)
                throw thrown;
        }

        /// <summary>
        /// The source is paused before the feed; unlike most calls here, a successful pause is not
        /// logged.
        /// </summary>
        public void Pause()
        {
            try
            {
                lock (this)
                {
                    _source.Pause();
                    _videoFeed.Pause();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Pause: ", ex);
                throw;
            }
        }

        public void Continue()
        {
            _logger.Info("Continue");

            try
            {
                lock (this)
                {
                    _source.Continue();
                    _videoFeed.Continue();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Continue: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Hands startPos to the source as the point to resume from, then resumes the feed as in
        /// the plain Continue.
        /// </summary>
        public void Continue(double startPos)
        {
            _logger.Info("Continue: " + startPos.ToString() );

            try
            {
                lock (this)
                {
                    _source.Continue(startPos);
                    _videoFeed.Continue();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Continue: ", ex);
                throw;
            }
        }

        /// <summary>
        /// With no source this reports paused (true), whereas IsReady reports not ready (false).
        /// </summary>
        public bool IsPause()
        {
            try
            {
                lock (this)
                {
                    if (_source == null)
                        return true;

                    bool result = _source.IsPause();

                    _logger.Info("IsPause: " + result.ToString());

                    return result;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in IsPause: ", ex);
                throw;
            }

        }

        /// <summary>
        /// Not locked and not logged; reads the source flag directly.
        /// </summary>
        public bool IsStreamPlay()
        {
            if (_source == null)
                return false;

            return _source.StreamPlay();
        }

        /// <summary>
        /// The feed is closed first and then reopened with the new source's dimensions and audio.
        /// The source is not closed here. Returns false when the source fails to open the URL.
        /// </summary>
        public bool PrepareVideoDisplay(String url)
        {
            _logger.Info("PrepareVideoDisplay: " + url);

            try
            {
                lock (this)
                {
                    _videoFeed.Close();

                    return _PrepareVideoDisplay(url);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in PrepareVideoDisplay: ", ex);
                throw;
            }
        }

        public bool ConnectToService(EndpointAddress address)
        {
            // The null-conditional only covers a missing Uri; a null address still throws here,
            // outside the try.
            _logger.Info("ConnectToService: " + address.Uri?.ToString());

            try
            {
                lock (this)
                {
                    return _source.ConnectToService(address);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ConnectToService: ", ex);
                throw;
            }
        }
        /// <summary>
        /// Neither locked nor logged; the channel goes straight to the source.
        /// </summary>
        public void SetChannel<I>(I channel)
        where I : class, Toolbox.VideoService.IVideoService
        {
            _source.SetChannel<I>(channel);
        }
        /// <summary>
        /// Takes the id and returns without doing anything.
        /// </summary>
        public void Authenticate(Guid uniqueId)
        {
        }

        /// <summary>
        /// Recording is handled entirely by the source; the feed is not involved.
        /// </summary>
        public void SaveToVideoFile(String fileName)
        {
            _logger.Info("SaveToVideoFile: " + fileName);

            try
            {
                lock (this)
                {
                    _source.SaveToVideoFile(fileName);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SaveToVideoFile: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Forwards the new file name to the source under the lock.
        /// </summary>
        public void SplitFile(String newFile)
        {
            _logger.Info("SplitFile: " + newFile);

            try
            {
                lock (this)
                {
                    _source.SplitFile(newFile);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SplitFile: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Ends recording in the source; playback state is untouched.
        /// </summary>
        public void StopVideoSave()
        {
            _logger.Info("StopVideoSave");

            try
            {
                lock (this)
                {
                    _source.StopVideoSave();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in StopVideoSave: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null when the feed has been disposed. Width, height and the converted pixels are
        /// taken under one lock so they belong to the same frame, while the slower JPEG encoding
        /// runs after the lock is released.
        /// </summary>
        public byte[] JPGSnapShot()
        {
            _logger.Info("JPGSnapShot");

            try
            {
                int frameWidth;
                int frameHeight;

                byte[] dataBuffer;

                lock (this)
                {
                    // check if we can get the image source
                    if (_videoFeed == null)
                    {
                        _logger.Warn("Unable to retrieve snapshot image from video feed");
                        return null;
                    }

                    frameWidth = _videoFeed.Width;
                    frameHeight = _videoFeed.Height;

                    // The result is used as packed Rgb24 pixels, so it must hold frameHeight times
                    // stride bytes for BitmapSource.Create to accept it.
                    dataBuffer = FixedFrames.YUV2RGB(_videoFeed.VideoImage, frameWidth, frameHeight);
                }

                System.Windows.Media.PixelFormat format = System.Windows.Media.PixelFormats.Rgb24;
                // For a 640-pixel wide frame: (640 * 24 + 7) / 8 = 15367 / 8 = 1920 bytes per row.
                int stride = (frameWidth * format.BitsPerPixel + 7) / 8; // 3 bytes per pixel - no padding.

                System.Windows.Media.Imaging.BitmapSource bitmap = System.Windows.Media.Imaging.BitmapSource.Create(frameWidth, frameHeight, 96, 96, format, System.Windows.Media.Imaging.BitmapPalettes.Halftone256, dataBuffer, stride);
                System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                // JPEG quality on the encoder's 1 to 100 scale.
                encoder.QualityLevel = 80;

                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));

                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                encoder.Save(stream);

                // ToArray copies the encoded JPEG out of the stream as the returned byte array.
                return stream.ToArray();
            }
            catch (Exception ex)
            {
                _logger.Error("Error in JPGSnapShot: ", ex);
                throw;
            }
        }

        /// <summary>
        /// The value comes straight from the source; its unit is whatever the source uses.
        /// </summary>
        public double Duration()
        {
            _logger.Info("Duration");

            try
            {
                lock (this)
                {
                    return _source.Duration();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Duration: ", ex);
                throw;
            }
        }

        /// <summary>
        /// The position is read from the feed, not from the source, so it follows the frames the
        /// feed holds.
        /// </summary>
        public double GetPosition()
        {
            try
            {
                lock (this)
                {
                    return _videoFeed.Position;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetPosition: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Only the source seeks; the feed is not reset here.
        /// </summary>
        public void Seek(double seconds)
        {
            try
            {
                lock (this)
                {
                    _source.Seek(seconds);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Seek: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Waits at most 100 ms for the engine lock. On a timeout, func is not run: the failure is
        /// only logged and default(T) is returned, so SetVolume and EnableAudio silently do
        /// nothing, GetVolume returns 0 and IsAudio returns false. Exceptions from func pass to the
        /// caller after the finally releases the lock.
        /// </summary>
        private T _TryLockThis<T>(Func<T> func)
        {
            if (System.Threading.Monitor.TryEnter(this, 100))
            {
                try
                {
                    return func();
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            else
            {
                _logger.Info("Unable to get lock");
            }

            return default(T);
        }
        /// <summary>
        /// The lambda returns true only to satisfy Func&lt;T&gt;; the result is discarded.
        /// </summary>
        public void SetVolume(double volume)
        {
            try
            {
                _TryLockThis(() =>
                {
                    _logger.Info("SetVolume: " + volume.ToString());

                    if (_videoFeed != null)
                        _videoFeed.SetVolume(volume);

                    return true;
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SetVolume: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns 0 both when the feed is gone and when the lock times out, so a caller cannot
        /// tell these cases from a real volume of 0.
        /// </summary>
        public double GetVolume()
        {
            try
            {
                return _TryLockThis(() =>
                {
                    _logger.Info("GetVolume");

                    if (_videoFeed != null)
                        return _videoFeed.GetVolume();

                    return 0;
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetVolume: ", ex);
                throw;
            }
        }

        /// <summary>
        /// The feed's audio buffer is cleared after the source switches audio, so samples queued
        /// under the old setting are dropped.
        /// </summary>
        public void EnableAudio(bool enable)
        {
            try
            {
                _TryLockThis(() =>
                {
                    _logger.Info("EnableAudio: " + enable.ToString());

                    _source.EnableAudio(enable);

                    _videoFeed.ClearAudioBuffer();

                    return true;
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Error in EnableAudio: ", ex);
                throw;
            }
        }

        /// <summary>
        /// The result is logged after the lock is released; a lock timeout shows up as false.
        /// </summary>
        public bool IsAudio()
        {
            try
            {
                bool result = _TryLockThis(() =>
                {

                    return _source.IsAudio();
                });

                _logger.Info("IsAudio: " + result.ToString());

                return result;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in IsAudio: ", ex);
                throw;
            }
        }

        public void SetOptimizeSeek(bool optimize)
        {
            _logger.Info("OptimizeSeek: " + optimize.ToString());

            try
            {
                lock (this)
                {
                    _source.SetOptimizeSeek(optimize);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in OptimizeSeel: ", ex);
                throw;
            }
        }

        /// <summary>
        /// The lock covers only the source query; the logging happens after release.
        /// </summary>
        public bool IsOptimizeSeek()
        {
            try
            {
                bool result = false;
                lock (this)
                {
                    result = _source.IsOptimizeSeek();
                }

                _logger.Info("IsOptimizeSeek: " + result.ToString());

                return result;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in IsOptimizeSeek: ", ex);
                throw;
            }
        }

        #region true/false interface, always UrlMode
        /// <summary>
        /// The service is set as the source channel and opened with an empty URL. The bool from
        /// _PrepareVideoDisplay is not returned, so callers of this overload get no open result.
        /// </summary>
        public void PrepareVideoDisplay(Toolbox.VideoService.IVideoService videoService)
        {
            try
            {
                lock (this)
                {
                    _videoFeed.Close();

                    _source.SetChannel<Toolbox.VideoService.IVideoService>(videoService);

                    _PrepareVideoDisplay("");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in PrepareVideoDisplay: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Callers must already hold the engine lock. The feed's StreamPlay flag is set before
        /// opening, OpenSource fills the original and render sizes by ref, and the feed is sized
        /// from them. Audio is prepared only when the source reports audio and its format can be
        /// read. If the format cannot be read, the method logs it and still returns true with no
        /// audio prepared.
        /// </summary>
        private bool _PrepareVideoDisplay(String url)
        {
            int orgWidth = 0;
            int orgHeight = 0;

            int renderWidth = 0;
            int renderHeight = 0;

            _videoFeed.StreamPlay = _source.StreamPlay();

            if (_source.OpenSource(url, ref orgWidth, ref orgHeight, ref renderWidth, ref renderHeight))
            {
                _logger.Info("OpenSource returned: " + orgWidth.ToString() + "x" + orgHeight.ToString() + " --> " + renderWidth.ToString() + "x" + renderHeight.ToString());

                // set the render dimensions correctly
                _videoFeed.PrepareVideoDimension(orgWidth, orgHeight, renderWidth, renderHeight);

                if (_source.IsAudio())
                {
                    // Start values passed by ref; the source may keep or overwrite them before
                    // PrepareAudio uses them.
                    int rate = 44100;
                    int bits = 16;
                    int channels = 2;

                    if (_source.GetAudioFormat(ref rate, ref bits, ref channels))
                    {
                        _logger.Info("Preparing audio: rate=" + rate.ToString() + ", bits=" + bits.ToString() + ", channels=" + channels.ToString());

                        _videoFeed.PrepareAudio(rate, bits, channels);
                    }
                    else
                    {
                        _logger.Error("Failed to retrieve GetAudioFormat");
                    }
                }
                else
                    _logger.Info("No audio");

                return true;
            }

            return false;
        }
        #endregion
    }

    /// <summary>
    /// The playback contract the engine drives. OpenSource and GetAudioFormat return success as a
    /// bool and report sizes and audio format through their ref parameters.
    /// </summary>
    public interface IVideoSource
    {
        void Start();
        void Stop();
        void Pause();
        void Continue();
        void Continue(double startPos);
        bool IsPause();
        bool OpenSource(String url, ref int orgWidth, ref int orgHeight, ref int renderWidth, ref int renderHeight);
        void CloseSource();
        void SaveToVideoFile(String fileName);
        void SplitFile(String newFile);
        void StopVideoSave();
        bool StreamPlay();
        bool IsReady();
        double Duration();
        void Seek(double seconds);
        bool IsAudio();
        void EnableAudio(bool enable);
        bool ConnectToService(EndpointAddress address);
        bool GetAudioFormat(ref int rate, ref int bits, ref int channels);
        void SetOptimizeSeek(bool enable);
        bool IsOptimizeSeek();
        void SetChannel<I>(I channel)
            where I : class, Toolbox.VideoService.IVideoService;
    }
}
