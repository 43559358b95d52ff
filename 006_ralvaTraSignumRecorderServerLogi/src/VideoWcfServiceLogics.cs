/*
 * Owns one camera's ffmpeg wrapper and the net.tcp WCF host that exposes it, and drives recording
 * into files through that wrapper. The host is opened on a background task that retries once a
 * second under _hostLock. _openHostTaskRunning and _openHostGeneration let shutdown or a later
 * open stop an older retry task. Start, split and stop check IsVideoSave, and split and stop mark
 * the file they finish with a .ready file. Shutdown tears down the host and wrapper; Restart then
 * creates a new wrapper and starts opening again.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoService;
using Toolbox.VideoServiceLogics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Server;
using log4net;
using System.Threading.Tasks;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Helper class to start and stop WCF FFMpeg video updates
    /// </summary>
    public class VideoWcfServiceLogics
    {
        /// <summary>
        /// Serializes creating, checking and tearing down _videoHost1; the retry task and
        /// _CreateAndOpenHost both take it, which works because Monitor locks are reentrant on one
        /// thread.
        /// </summary>
        private object _hostLock = new object();
        /// <summary>
        /// Zero when no open task may run; otherwise holds the generation of the one task allowed
        /// to run. Shutdown resets it to zero, and the running task then exits at its next check.
        /// </summary>
        private int _openHostTaskRunning;
        /// <summary>
        /// Incremented on each open attempt, e.g. first open gets 1 and claims the counter;
        /// shutdown zeroes it; a restart gets 2 and claims it, so the old task sees 2 instead of 1
        /// and exits.
        /// </summary>
        private int _openHostGeneration;

        /// <summary>
        /// WCF Host
        /// </summary>
        private VideoServiceHost<VideoWcfService> _videoHost1;

        /// <summary>
        /// Passed to the hosted service through params1; shutdown disposes it and sets it to null,
        /// and Restart replaces it.
        /// </summary>
        private FFFileServerWrapper _ffmpeg1;
        /// <summary>
        /// Constructor arguments for the hosted VideoWcfService, rebuilt each time a host is
        /// created.
        /// </summary>
        private object[] params1;

        /// <summary>
        /// The logger
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(VideoWcfServiceLogics));

        public bool StartupFailed { get; set; }

        /// <summary>
        /// Reads and writes the Record flag on the CameraDescription object, so other holders of
        /// that object see the change.
        /// </summary>
        public bool ShouldRecord { get { return CameraDescription.Record; } set { CameraDescription.Record = value; } }

        public bool ClockSet { get; set; }

        public CameraDescription CameraDescription { get; private set; }

        /// <summary>
        /// With delayStart false the host starts opening at once; otherwise OpenVideoHost or
        /// Restart must be called before the service is reachable.
        /// </summary>
        public VideoWcfServiceLogics(FFFileServerWrapper ffWrap, CameraDescription cameraDescription, bool delayStart)
        {
            CameraDescription = cameraDescription;
            _ffmpeg1 = ffWrap;
            StartupFailed = false;
            if (!delayStart)
                OpenVideoHost();
        }

        /// <summary>
        /// Open FFMpeg WCF Host
        /// </summary>
        /// <returns></returns>
        public void OpenVideoHost()
        {
            // Only errors from the synchronous part of opening reach this catch; failures inside
            // the retry task are logged there and retried.
            try
            {
                _OpenVideoHost();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return;
            }
        }

        /// <summary>
        /// Start saving an avi file recording
        /// </summary>
        public void StartVideoSave(string filename)
        {
            // Nothing starts when the camera is not set to record, or when the wrapper already
            // reports a save or a pending save.
            if (!this.ShouldRecord)
            {
                _logger.Info("Should not record in StartVideoSave");
                return;
            }
            if(IsVideoSave)
            {
                _logger.Info("Already saving in StartVideoSave");
                return;
            }
            _logger.Info("StartVideoSave: " + filename);
            // The name is kept so that split and stop know which file to mark ready.
            _currentVideoFileName = filename;
            _ffmpeg1.SaveToVideoFile(_currentVideoFileName);
            _logger.Info("After StartVideoSave");
        }

        /// <summary>
        /// Continues the current video recording in a new file
        /// </summary>
        public void SplitFile(string filename)
        {
            _logger.InfoFormat($"Splitting to a new file {filename} for {CameraDescription.CameraAddress}");

            // While idle, _currentVideoFileName stays unchanged and the new filename is not used
            // at all.
            if (!IsVideoSave)
            {
                // mark file ready anyway so that we don't get stuck
                _MarkVideoFileReady(_currentVideoFileName);
                return;
            }

            var prevFile = _currentVideoFileName;
            _currentVideoFileName = filename;
            
            _ffmpeg1?.SplitFile(_currentVideoFileName);
            // The previous file is marked ready only after the wrapper has been told to continue
            // in the new file.
            _MarkVideoFileReady(prevFile);
        }

        public void StopVideoSave()
        {
            // Stopping while idle does nothing and leaves _currentVideoFileName as it is.
            if (!IsVideoSave)
            {
                return;
            }
            _ffmpeg1?.StopVideoSave();
            _MarkVideoFileReady(_currentVideoFileName);
            // With the name cleared, a later idle SplitFile marks nothing, because
            // _MarkVideoFileReady ignores null.
            _currentVideoFileName = null;
        }

        /// <summary>
        /// A pending save counts as saving, so a recording that is still starting blocks a second
        /// StartVideoSave; every read calls into the wrapper and writes two Info log lines.
        /// </summary>
        public bool IsVideoSave
        {
            get
            {
                bool pending = false;
                _logger.Info("Before IsVideoSave");
                bool save = _ffmpeg1.IsVideoSave(ref pending);
                var ret = save || pending;
                _logger.Info("After IsVideoSave: " + save + ", pending: " + pending);
                
                return ret;
            }
        }

        public Int32 StreamId { get; internal set; }

        /// <summary>
        /// Creates a .ready file resulting from a split or end of streaming event
        /// </summary>
        /// <param name="filename"></param>
        private static void _MarkVideoFileReady(string filename)
        {
            // A null name, as left after StopVideoSave or before any save, makes this a no-op.
            if (string.IsNullOrEmpty(filename))
                return;
            
            try
            {
                // The marker replaces the file's last extension in the same folder, e.g. rec.avi
                // gives rec.ready.
                string readyFile = Path.ChangeExtension(filename, ".ready");
                // An existing marker is kept, so marking the same file twice creates nothing new.
                if (File.Exists(readyFile))
                    return;
                // The stream from File.Create is disposed at once so the empty marker file is not
                // held open.
                File.Create(readyFile).Dispose();
            }
            catch (Exception e)
            {
                // Errors are only logged; callers carry on as if the file had been marked.
                _logger.Error(e);
            }
        }

        private string _currentVideoFileName;

        private bool _IsVideoHostValid()
        {
            lock (_hostLock)
            {
                return (_videoHost1 != null);
            }
        }
        /// <summary>
        /// Errors from shutdown are logged here, so Dispose does not pass them to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _ShutdownVideo();
            }
            catch (Exception e)
            {
                _logger.Error("Error disposing ServiceHostLogics: ", e);
            }
        }

        /// <summary>
        /// Start WCF Services for ffmpeg object
        /// </summary>
        /// <returns></returns>
        private void _OpenVideoHost()
        {
            // An existing host is left alone; only a missing host starts a retry task.
            if (_IsVideoHostValid())
            {
                _logger.Error($"_videoHost1 != null");
                return;
            }

            // The counter is claimed atomically with this task's generation before the task
            // starts, so only one retry task can run for it.
            var generation = Interlocked.Increment(ref _openHostGeneration);

            if (Interlocked.CompareExchange(ref _openHostTaskRunning, generation, 0) == 0)
            {
                // The task is not awaited, so the caller returns at once and the host may open
                // later.
                Task.Run(() =>
                {
                    // The loop keeps retrying once a second until a host opens or shutdown changes
                    // the counter.
                    while (true)
                    {
                        lock (_hostLock)
                        {
                            // The atomic read sees zero after shutdown or a newer generation after
                            // a later open; in both cases this task stops without creating a host.
                            if (Interlocked.CompareExchange(ref _openHostTaskRunning, 0, 0) != generation)
                                return;
                            if (_CreateAndOpenHost())
                            {
                                // Clears the counter only if it still holds this generation, so a
                                // newer open's claim is kept.
                                Interlocked.CompareExchange(ref _openHostTaskRunning, 0, generation);
                                return;
                            }
                        }
                        // Sleeping outside the lock lets shutdown take _hostLock between attempts.
                        Thread.Sleep(1000);
                    }
                });
            }
        }

        /// <summary>
        /// Returns true once the host is open; any exception from building, configuring or opening
        /// returns false, so the retry task tries again.
        /// </summary>
        private bool _CreateAndOpenHost()
        {
            lock (_hostLock)
            {
                try
                {
                    params1 = new object[] { _ffmpeg1 };
                    var baseAddress = new Uri(string.Format("net.tcp://{0}:{1}/VideoService/", "localhost", CameraDescription.Port));
                    _videoHost1 = new VideoServiceHost<VideoWcfService>(params1, typeof(VideoWcfService), baseAddress);
                    _videoHost1.ConfigureHost<IVideoRecorderService>();
                    // Handlers are attached before Open so the Opened event raised during opening
                    // reaches them.
                    _videoHost1.Opened += _VideoHost1Opened;
                    _videoHost1.Faulted += _VideoHost1Faulted;
                    _videoHost1.UnknownMessageReceived += _VideoHost1UnknownMessageReceived;
                    _videoHost1.Open();
                    return true;
                }
                catch (Exception e)
                {
                    // On failure the handlers are detached and the field cleared, so
                    // _IsVideoHostValid stays false and the next attempt builds a fresh host.
                    if (_videoHost1 != null)
                    {
                        _videoHost1.Opened -= _VideoHost1Opened;
                        _videoHost1.Faulted -= _VideoHost1Faulted;
                        _videoHost1.UnknownMessageReceived -= _VideoHost1UnknownMessageReceived;
                    }
                    _videoHost1 = null;
                    _logger.Error(e);
                    return false;
                }
                
            }
        }

        private void _VideoHost1UnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
        {
            _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        private void _VideoHost1Faulted(object sender, EventArgs e)
        {
            _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        private void _VideoHost1Opened(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shutdown resources
        /// </summary>
        private void _ShutdownVideo()
        {
            // Zeroing the counter before taking the lock makes a pending retry task exit at its
            // next check instead of opening a host after shutdown.
            Interlocked.Exchange(ref _openHostTaskRunning, 0);

            _logger.Info("Shutting down video host 1 ...");
            // Holding _hostLock keeps a retry task from creating a host while teardown runs.
            lock (_hostLock)
            {
                if (_videoHost1 != null)
                {
                    // Each teardown step has its own try, so one failing step does not skip the
                    // rest.
                    try
                    {
                        _videoHost1.Opened -= _VideoHost1Opened;
                        _videoHost1.Faulted -= _VideoHost1Faulted;
                        _videoHost1.UnknownMessageReceived -= _VideoHost1UnknownMessageReceived;
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error unsubscribing in shutdown", e);
                    }

                    try
                    {
                        // The source is closed before the host, and the wrapper is disposed only
                        // after the host has stopped receiving messages.
                        _ffmpeg1.CloseSource();
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error closing ffmpeg source", e);
                    }

                    try
                    {
                        _videoHost1.Close(); // stop receiving messages
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error closing video host", e);
                    }

                    try
                    {
                        _ffmpeg1.Dispose();  // close resources
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error disposing ffmpeg", e);
                    }
                    _ffmpeg1 = null;

                    // Both fields end up null, so a second shutdown takes the final branch and
                    // only logs.
                    _videoHost1 = null;
                }
                else if (_ffmpeg1 != null)
                {
                    // Get here when startup delayed but no host setup yet
                    // Get here when a video restart message is received before a host is setup
                    try
                    {
                        _ffmpeg1.CloseSource();
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error closing ffmpeg source", e);
                    }

                    try
                    {
                        _ffmpeg1.Dispose();  // close resources
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error disposing ffmpeg", e);
                    }

                    _ffmpeg1 = null;
                }
                else
                    _logger.Info("_videoHost1 already null when _ShutdownVideo() called.");
            }
        }

        /// <summary>
        /// Restart the video services
        /// </summary>
        internal void Restart()
        {
            // Exceptions here are swallowed without logging; failures inside the retry task
            // started by _OpenVideoHost are still logged there.
            try
            {
                _ShutdownVideo();
                // A new wrapper is required because shutdown disposed the old one and set the
                // field to null.
                _ffmpeg1 = new FFFileServerWrapper("FF");
                _OpenVideoHost();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Unregister the event callback on an FENVEZA Data receipt in FFMpeg
        /// </summary>
        /// <param name="cb"></param>
        internal void UnRegisterCallBack(ManagedEventDelegate cb)
        {
            // A null callback is ignored; errors while unregistering, including a null wrapper
            // after shutdown, are logged rather than thrown.
            if(cb == null)
            {
                return;
            }
            try
            {
                _ffmpeg1.UnRegisterFFEventCallback(cb);
            }
            catch(Exception e)
            {
                _logger.Error("Unable to Unregister CallBack", e);
            }
        }
    }
}
