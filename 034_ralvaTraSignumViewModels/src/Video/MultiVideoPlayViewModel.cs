/*
 * Keeps one video player per recorded stream aligned with the player manager's FENVEZA timeline.
 * SetPosition queues requested times, and a background thread drains that queue and seeks every
 * stream to the newest one. During playback a 30 ms dispatcher timer maps the leading stream's
 * video time back to a FENVEZA time, pushes it to the manager, and switches to the next file or
 * segment when the current one runs out. The first exam-opened event starts the seek thread and
 * builds the players, and refresh events add players for new streams. _playTimerLock serializes
 * timer ticks, stepping, starting and seeking, while _checkNextFile guards the file-switch flags
 * shared by the file-ended handler and the tick.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.ViewModels;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace ralvaTra.Signum.ViewModels.Video
{
    public class MultiVideoPlayViewModel : SignumViewModelBase, IDisposable, IPlayer
    {
        public MultiVideoPlayViewModel(ReaderStateManager state, PatientStateManager proxy) : base(state, proxy)
        {
            // The VideoPlayers setter also enables WPF collection synchronization, with the
            // collection as its own lock, so bindings can follow changes made off the UI thread.
            VideoPlayers = new ObservableCollection<VideoPlayViewModel>();

            // _ExamOpened unsubscribes itself, so the seek thread is started at most once per
            // instance; later refreshes come only through the Refresh event.
            State.ExamOpened += _ExamOpened;
            State.Refresh += _RefreshVideoSync;
            _manager = state.PlayerManager;
            _manager = state.PlayerManager;
            _manager.Subscribe(this);
            // When another display stops, the manager's stop event lets this view jump the video
            // to the manager's position.
            _manager.PlayerStopped += _PlayerManagerPlayerStopped;

            // SetPosition fills this queue and _SeekThreadFunc drains it. Only the most recent
            // entry is ever seeked.
            _seekQue = new ConcurrentQueue<DateTime>();
        }

        public ObservableCollection<VideoPlayViewModel> VideoPlayers { get { return _videoPlayers; } private set { _videoPlayers = value; BindingOperations.EnableCollectionSynchronization(VideoPlayers, VideoPlayers); _SendPropertyChanged("VideoPlayers"); } }

        public override void Dispose()
        {
            // StopPlay runs first, so the timer stops and listeners get PlayerStopped while the
            // handlers are still attached.
            StopPlay();
            State.ExamOpened -= _ExamOpened;
            State.Refresh -= _RefreshVideoSync;
            _manager.PlayerStopped -= _PlayerManagerPlayerStopped;
            _manager.Unsubscribe(this);
            // Clearing the flag makes the seek loop exit at its next check. The join waits at most
            // one second and is skipped if the exam never opened and the thread never started.
            Interlocked.Exchange(ref _continueSeekThread, 0L);
            if (_seekingThread != null && _seekingThread.ThreadState != ThreadState.Unstarted)
                _seekingThread.Join(1000);
            foreach (var player in VideoPlayers)
            {
                ((Toolbox.Utils.NotifyPropertyChanged)player).Dispose();
            }
            // Clearing the list and the leading stream number makes _ActivePlayer return null from
            // here on.
            VideoPlayers.Clear();
            _activePlayer = null;
            base.Dispose();
        }

        /// <summary>
        /// The direction and speed arguments are not read. Playback restarts on the leading stream
        /// at the manager's position through _StartPlay, which takes the play-timer lock.
        /// </summary>
        public void Play(PlayStatus direction, double speed)
        {
            _logger.Debug("Play called");

            if (_ActivePlayer != null)
            {
                _StartPlay(_ActivePlayer, EventArgs.Empty);
            }
            else
            {
                _logger.Debug("No active video player");
            }
        }

        public void Pause()
        {
            _logger.Debug("Pause Called");
            // The timer is stopped before pausing, because a tick restarts a leading stream that
            // is not playing.
            _StopPlayTimer();
            if (_ActivePlayer != null)
                _ActivePlayer.Pause();
        }

        public void StopPlay()
        {
            _logger.Debug("StopPlay Called");
            Pause();
            _SendPlayerStopped();
        }

        /// <summary>
        /// Steps the stream the user stepped. If its Step returns true, the neighbouring file in
        /// the step direction is loaded paused and the other streams are not stepped. Otherwise a
        /// segment gap may redirect to the next segment, and if not, every other stream takes the
        /// same step.
        /// </summary>
        private void _Step(VideoPlayViewModel playerStepping, int units)
        {
            _logger.Debug("_Step");
            var skipped = false;
            if (playerStepping.Step(units))
            {
                VideoFile videofile;
                if (units > 0)
                {
                    if (_VideoSyncInfo.GetNextVideoFile(_currentVideoFile, out videofile))
                    {
                        _SkipToVideoFile(videofile, false, true);
                    }
                }
                else
                {
                    // One second is subtracted from the current file's start so the lookup
                    // position lies before that file. For example, a file starting at 10:00:00 is
                    // looked up from 09:59:59.
                    if (_currentVideoFile != null && _VideoSyncInfo.GetPreviousVideoFile(_currentVideoFile.FENVEZAStart.Subtract(TimeSpan.FromMilliseconds(1000)), out videofile))
                    {
                        // With end and pauseImmediately both true, the previous file is seeked to
                        // its FENVEZA end on all streams and left paused.
                        _SkipToVideoFile(videofile, true, true);
                    }
                }
                skipped = true;
            }
            // The stream the user stepped becomes the leading stream, whatever led before.
            _activePlayer = playerStepping.StreamNo;
            // After SetPosition has cleared the current file while paused, it is looked up again
            // at the manager's position. A failure is only logged, and the file stays null, which
            // makes the sync below do nothing.
            if (_currentVideoFile == null && _manager!=null && _VideoSyncInfo != null)
            {
                try
                {
                    var fenvezaPosition = _manager.Position;
                    var currentVideoFile = _VideoSyncInfo.GetVideoFile(fenvezaPosition, false);
                    _currentVideoFile = currentVideoFile;
                }
                catch (Exception eGetVideoFile)
                {
                    _logger.Error(eGetVideoFile);
                }
            }
            // Publishes the stepped video time to the manager as a FENVEZA position before the
            // segment check reads the manager's position.
            _SynchronizeFENVEZAPositionWithVideoPosition();
            if (skipped)
            {
                return;
            }
            // pauseImmediately is true here, so a step that lands in a gap between segments moves
            // to the next segment's start without playing.
            skipped = _CheckSkipToNextSegment(true);
            _SynchronizeFENVEZAPositionWithVideoPosition();
            if (skipped)
            {
                return;
            }
            // No skip happened, so the other streams take the same number of units to stay aligned
            // with the stepped one.
            foreach (var player in VideoPlayers)
            {
                if (player != playerStepping)
                    player.Step(units);
            }
        }

        /// <summary>
        /// Records the requested FENVEZA time as the target and queues it for the seek thread,
        /// unless this instance is currently driving the manager's playback.
        /// </summary>
        public void SetPosition(DateTime position)
        {
            _logger.Debug($"SetPosition = {position}:{position.Millisecond}");

            // When nothing is playing, the current file is forgotten so the next step or tick
            // looks it up afresh for the new position.
            if (_ActivePlayer == null || !_ActivePlayer.IsPlaying)
            {
                _currentVideoFile = null;
            }
            try
            {


                // A repeat of the current target is dropped, which also absorbs positions this
                // class pushed to the manager itself.
                if (position == _targetPosition)
                    return;
                _targetPosition = position;
                // IsVisible returns true in this class, so this check never returns early.
                if (!IsVisible)
                    return;

                // While this instance leads the manager's playback, incoming positions are not
                // queued, so the playing videos are not seeked back to their own echoes.
                if (_manager.IsPlaying && _manager.CurrentPlayer == this)
                    return;
                _lastUpdated = DateTime.Now;
                _seekQue.Enqueue(position);
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        private static ushort NoPlayer { get { return ushort.MaxValue; } }

        /// <summary>
        /// Seeks every stream that has a file at the position and marks the others unavailable. The
        /// result is the seek result of the stream that is playing. When nothing plays, it is the
        /// AND of all seeks: streams 1 and 2 returning true and false give false, and the seek
        /// thread retries.
        /// </summary>
        private bool _SeekVideo(DateTime fenvezaPosition)
        {
            _logger.Debug($"_SeekVideo = {fenvezaPosition}");
            var activeplayer = this.ActivePlayer;
            // A single conversion value is passed by reference to every stream's position
            // conversion in this loop.
            var converingDateTime = DateTime.MinValue;
            VideoFile vf;
            VideoPlayViewModel vpc = null;
            bool active = true;
            bool seek = true;

            foreach (var worker in VideoPlayers)
            {
                string url;
                bool actual;
                vf = _GetVideoFileAtPosition(worker.StreamNo, fenvezaPosition, false, out url, out actual);
                if (vf != null)
                {
                    vpc = worker;
                    var videoPos = vf.FENVEZAPosToVideoPos(fenvezaPosition, ref converingDateTime);
                    var seekingResult = worker.SeekVideo(url, videoPos);
                    if (activeplayer == null)
                    {
                        seek &= seekingResult;
                    }
                    else if (activeplayer == worker.StreamNo)
                    {
                        seek = seekingResult;
                    }

                }
                worker.IsVideoAvailable = (vf != null);
                // If the leading stream has no file at this position, leadership moves after the
                // loop to the last stream that did have one.
                if (_activePlayer.HasValue)
                    if ((vf == null) && (worker.StreamNo == _activePlayer.Value))
                        active = false;

                // Only while no leading player exists, the first stream in list order that has a
                // file sets the current file, because later iterations see it as non-null.
                if (_ActivePlayer == null && _currentVideoFile == null)
                {
                    _currentVideoFile = vf;
                }

            }
            if (!active && vpc != null)
                _activePlayer = vpc.StreamNo;
            return seek;
        }

        private VideoFile _GetVideoFileAtPosition(ushort streamNo, DateTime position, bool loadNextAvailable, out string videoUrl, out bool nextLoaded)
        {
            // StreamNo on the cached sync info is shared mutable state. Every lookup sets it first
            // because other methods change it too.
            _VideoSyncInfo.StreamNo = streamNo;

            var vf = _VideoSyncInfo.GetVideoFile(position, false);
            nextLoaded = false;
            if (vf == null && loadNextAvailable)
            {
                vf = _VideoSyncInfo.GetVideoFile(position, false);
                nextLoaded = true;
            }
            // An empty URL goes with a null file. Callers check the file, not the URL.
            videoUrl = string.Empty;
            if (vf != null)
                videoUrl = _VideoSyncInfo.GetVideoSource(vf);
            return vf;
        }


        private void _SeekThreadFunc(object obj)
        {
            try
            {
                while (Interlocked.Read(ref _continueSeekThread) == 1L)
                {
                    try
                    {
                        DateTime position;
                        var next = DateTime.MinValue;
                        // All queued positions are drained and only the last is kept. A queue of
                        // 10:00:01, 10:00:02 and 10:00:03 leads to a single seek to 10:00:03.
                        while (_seekQue.TryDequeue(out position))
                        {
                            next = position;
                        }
                        // DateTime.MinValue means the queue was empty, so the loop polls again
                        // after 50 ms.
                        if (next == DateTime.MinValue)
                        {
                            Thread.Sleep(50);
                            continue;
                        }
                        // The play-timer lock keeps a seek from interleaving with a timer tick, a
                        // step or a playback start.
                        lock (_playTimerLock)
                        {
                            if (!_SeekVideo(next))
                            {
                                Thread.Sleep(100);
                                // A failed seek is re-queued after 100 ms only if no newer
                                // position arrived meanwhile, so a newer request always wins over
                                // the retry.
                                if (_seekQue.Count == 0)
                                {
                                    _seekQue.Enqueue(next);
                                }

                            }
                        }
                        Thread.Sleep(10);
                    }
                    catch (Exception e)
                    {
                        // The inner catch logs and continues, so one failing seek does not end the
                        // thread.
                        _logger.Error(e);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public event EventHandler<PagerEventArgs> PlayerStarted;
        public event EventHandler<PagerEventArgs> PlayerStopped;

        private void _PlayerManagerPlayerStopped(object sender, PagerEventArgs e)
        {
            _logger.Debug("_PlayerManagerPlayerStopped");
            // Only a stop raised by an IReviewDisplay moves the video. Other senders are ignored.
            if (sender is IReviewDisplay && IsVisible)
            {
                SetPosition(_manager.Position);
                return;
            }
        }

        private void _ExamOpened()
        {
            _logger.Debug("_ExamOpened");
            State.ExamOpened -= _ExamOpened;
            // The seek thread starts before the players exist, and it seeks whatever players have
            // been created by the time a position arrives.
            _seekingThread = new Thread(_SeekThreadFunc);
            _seekingThread.Start();
            _RefreshVideoSync();
        }

        protected void _RefreshVideoSync()
        {
            _logger.Debug("_RefreshVideoSync");
            // Dropping the cached copy makes _VideoSyncInfo copy the state's current sync info on
            // its next use.
            _vsi = null;
            var vsi = ((ReaderStateManager) State).VideoSyncInfo;
            if (vsi == null)
                return;
            // Collects the distinct stream numbers in ascending order. For example, files on
            // streams 2, 1 and 2 give [1, 2].
            ushort[] streams = vsi.VideoFiles.Select(s => s.StreamNo).Distinct().OrderBy(o => o).ToArray();
            // Only counts are compared: when there are as many players as distinct streams, no
            // player is added.
            if (streams.Length == VideoPlayers.Count())
            {
                return;
            }
            // Players are created and the collection is changed asynchronously on the application
            // dispatcher, because VideoPlayers is bound to the UI.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int c = 0; c < streams.Length; c++)
                {

                    // An existing player for a stream is kept. A new one gets all six handlers
                    // that route its events back into this class.
                    if (VideoPlayers.Count(x => x.StreamNo == streams[c]) == 0)
                    {
                        var vpl = _CreateVideoPlayViewModel(streams[c]);
                        vpl.VideoFilePlaybackStarted += _VideoFilePlaybackStarted;
                        vpl.VideoFileEnded += _VideoFileEnded;
                        vpl.VideoFileOpened += _VideoFileOpened;
                        vpl.StartPlay += _StartPlay;
                        vpl.Stepping += _Stepping;
                        vpl.Paused += _PlayerPaused;
                        VideoPlayers.Add(vpl);
                    }
                    // Sorting is done in place with Move so bound views see moves rather than a
                    // reset. Players [3, 1] become [1, 3] by moving index 1 to index 0.
                    var ordered = VideoPlayers.OrderBy(v => v.StreamNo).ToList();
                    for (int i = 0; i < ordered.Count; i++)
                    {
                        VideoPlayers.Move(VideoPlayers.IndexOf(ordered[i]), i);
                    }
                }
            }));
        }

        private void _Stepping(object sender, StepEventArgs e)
        {
            _logger.Debug("_Stepping");
            // Stepping runs under the same lock as the timer tick and the seek thread.
            lock (_playTimerLock)
            {
                _Step(sender as VideoPlayViewModel, e.Units);
            }
        }


        /// <summary>
        /// A pause from any single player pauses all streams and the timer, and announces a stop to
        /// listeners.
        /// </summary>
        private void _PlayerPaused(object sender, EventArgs e)
        {
            _logger.Debug("_PlayerPaused");
            _StopPlayTimer();
            foreach (var player in VideoPlayers)
            {
                player.Pause();
            }
            _SendPlayerStopped();
        }

        private void _SendPlayerStopped()
        {
            _logger.Debug("_SendPlayerStopped");
            if (PlayerStopped != null)
                PlayerStopped(this, null);
        }

        /// <summary>
        /// Handles a player's StartPlay request and serves Play. A null position means the
        /// manager's current position is used.
        /// </summary>
        private void _StartPlay(object sender, EventArgs e)
        {
            lock (_playTimerLock)
            {
                _StartPlay2(sender, null);
            }
        }

        /// <summary>
        /// Pauses everything, finds the sender's file at the position, and starts only the sender
        /// playing. The other streams just get their availability set here; the next timer tick
        /// starts or seeks them.
        /// </summary>
        private void _StartPlay2(object sender, DateTime? pos)
        {
            _logger.Debug("_StartPlay");
            Pause();
            foreach (var player in VideoPlayers)
            {
                player.Pause();
            }
            var senderPlayer = sender as VideoPlayViewModel;
            var pos2 = pos.HasValue ? pos.Value : _manager.Position;
            _VideoSyncInfo.StreamNo = senderPlayer.StreamNo;
            var v = _VideoSyncInfo.GetVideoFile(pos2);
            if (v == null)
            {
                // With no file at the position, the next file on the sender's stream is used and
                // playback begins at that file's FENVEZA start.
                v = _SkipToPosition(pos2, streamNo: senderPlayer.StreamNo);
                if (v != null)
                    pos2 = v.FENVEZAStart;
            }

            // With no file at or after the position, everything stays paused and the
            // playback-started event never fires, so the timer is not restarted.
            if (v == null)
            {
                _logger.Debug("NOTE: What happended?");
                return;
            }
            // The sender becomes the leading stream, and its file becomes the reference for the
            // position sync and the end-of-file check.
            _activePlayer = senderPlayer.StreamNo;
            var url = _VideoSyncInfo.GetVideoSource(v);

            senderPlayer.IsVideoAvailable = true;
            _currentVideoFile = v;
            _StartVideoPlayback(senderPlayer, v, url, senderPlayer.PlaySpeed, pos2);


            foreach (var player in VideoPlayers)
            {
                if (player != (sender as VideoPlayViewModel))
                {
                    _VideoSyncInfo.StreamNo = player.StreamNo;
                    var v1 = _VideoSyncInfo.GetVideoFile(pos2);
                    if (v1 == null)
                    {
                        player.IsVideoAvailable = false;
                    }
                    else
                    {
                        player.IsVideoAvailable = true;
                        var url1 = _VideoSyncInfo.GetVideoSource(v1);
                    }
                }
            }
        }

        /// <summary>
        /// A position outside the file starts the video at time zero. The speed is also stored as
        /// this instance's PlaySpeed, which _SkipToVideoFile reuses.
        /// </summary>
        private void _StartVideoPlayback(VideoPlayViewModel player, VideoFile videoFile, string videoFileUrl, double speed, DateTime position)
        {
            var newTime = DateTime.MinValue;
            TimeSpan videoTime = TimeSpan.Zero;
            if (videoFile.IsDateTimeWithin(position))
            {
                videoTime = videoFile.FENVEZAPosToVideoPos(position, ref newTime);
            }
            PlaySpeed = speed;
            player.Play(videoFileUrl, videoTime);
        }

        private void _VideoFilePlaybackStarted(object sender, VideoPlayViewModel.VideoEventArgs e)
        {
            _logger.Debug("_VideoFilePlaybackStarted");
            var streamNo = (sender as VideoPlayViewModel).StreamNo;
            // The timer is restarted and the start announced only when the leading stream started,
            // or when the leading stream is not playing.
            if (streamNo != _activePlayer && _ActivePlayer != null && _ActivePlayer.IsPlaying)
            {
                _logger.Debug("Player already playing, no need to restart the playback timer");
                return;
            }
            _RestartPlayTimer();
            _SendPlayerStarted();
        }

        private void _SendPlayerStarted()
        {
            _logger.Debug("_SendPlayerStarted");
            if (PlayerStarted != null)
                PlayerStarted(this, null);
        }

        private void _RestartPlayTimer()
        {
            _logger.Debug("_RestartPlayTimer");
            // Stopping first ensures only one timer ticks at a time, since each start creates a
            // new one.
            _StopPlayTimer();
            _StartPlayTimer();
        }

        private void _VideoFileOpened(object sender, VideoPlayViewModel.VideoEventArgs e)
        {
            var streamNo = (sender as VideoPlayViewModel).StreamNo;
            if (streamNo == _activePlayer)
            {
            }
        }

        private void _VideoFileEnded(object sender, VideoPlayViewModel.VideoEventArgs e)
        {
            var videoPlayerViewModel = sender as VideoPlayViewModel;
            if (videoPlayerViewModel == null)
            {
                _logger.Warn("Video file ended from a wrong sender!");
                return;
            }
            var streamNo = videoPlayerViewModel.StreamNo;
            _logger.Debug($"_VideoFileEnded: stream={streamNo}, active={_activePlayer}");
            // A non-leading stream that reaches its end is just paused and marked unavailable.
            // Only the leading stream can trigger a file switch.
            if (streamNo != _activePlayer)
            {
                videoPlayerViewModel.Pause();
                videoPlayerViewModel.IsVideoAvailable = false;
                return;
            }
            lock (_checkNextFile)
            {
                // The tick sets this flag while it is already switching files, so the ended event
                // of the old file is ignored.
                if (_ignoreFileEnded)
                {
                    _logger.Info("Next video file has already been loaded.");
                    return;
                }
                var mediaElementSource = e.VideoUrl;
                _VideoSyncInfo.StreamNo = null;

                // An ended event whose source differs from the current file's source is stale and
                // ignored.
                if (_currentVideoFile == null || mediaElementSource != _VideoSyncInfo.GetVideoSource(_currentVideoFile))
                {
                    return;
                }

                // Records which stream ended. The next tick's _CheckSkipToNextVideo consumes this
                // value and loads that stream's next file.
                _skipToNextVideo = streamNo;
            }
        }

        /// <summary>
        /// Converts the leading stream's video time to a FENVEZA time and pushes it to the manager
        /// as the new target, unless the video is playing slightly behind the target.
        /// </summary>
        private void _SynchronizeFENVEZAPositionWithVideoPosition()
        {

            if (_currentVideoFile == null || _manager == null)
                return;
            // While a skip to the next file is pending, the active player's position belongs to
            // the old file and would map to a wrong FENVEZA time.
            if (_skipToNextVideo > -1)
                return;
            var videoPlayer = this._ActivePlayer;
            if (videoPlayer == null)
                return;
            var videoPos = videoPlayer.CurrentVideoPosition;
            if (videoPos.TotalSeconds < 0)
                return;
            var converting_datetime = DateTime.MinValue;
            var fenveza_pos = _currentVideoFile.VideoPosToFENVEZAPos(videoPos, ref converting_datetime);
            // The converted time is passed through the segments' recorded-seconds conversion and
            // back before it is compared and published.
            var fenveza_seconds = State.Segments.DateTime2RecordedSeconds(fenveza_pos);
            fenveza_pos = State.Segments.RecordedSeconds2DateTime(fenveza_seconds);
            var diff = _targetPosition - fenveza_pos;
            // Example: target 10:00:05 and video at 10:00:02 while playing gives a 3 s difference,
            // so nothing is pushed and a fresh seek target is not pulled back. A difference of 12
            // s, or a video ahead of the target, overwrites the target.
            if (diff > TimeSpan.Zero && diff < TimeSpan.FromSeconds(10) && videoPlayer.IsPlaying)
            {
                //We are ahead so do not sync;
            }
            else
            {
                _targetPosition = fenveza_pos;
                _manager.SetPosition(fenveza_pos, this, true);
            }
        }

        private VideoPlayViewModel _CreateVideoPlayViewModel(ushort streamNo)
        {
            // VideoPlayerVersion chooses the player class. Values other than 1 and 2 throw, and
            // that throw happens inside the dispatcher action of _RefreshVideoSync.
            var primaryVideoPlayerVersion = ((ReaderStateManager) State).VideoPlayerVersion;
            switch (primaryVideoPlayerVersion)
            {
                case 1:
                    return new VideoPlayViewModel((ReaderStateManager) State, _PatientState, streamNo);
                case 2:
                    return new FenmerioVideoPlayViewModel((ReaderStateManager) State, _PatientState, streamNo);
                default:
                    throw new NotSupportedException();
            }
        }


        private void _StartPlayTimer()
        {
            _logger.Debug("_StartPlayTimer");
            lock (_playTimerLock)
            {
                // A new DispatcherTimer is bound to the dispatcher of the calling thread, so its
                // ticks run there.
                _playTimer = new DispatcherTimer();
                _playTimer.Tick += _OnPlayTimer;
                _playTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);
                _playTimer.Start();
            }
        }

        private void _StopPlayTimer()
        {
            _logger.Debug("_StopPlayTimer");
            lock (_playTimerLock)
            {
                if (_playTimer != null)
                {
                    _playTimer.Stop();
                    // Nulling the field is what the tick's finally block checks before restarting,
                    // so a stop made during a tick sticks.
                    _playTimer = null;
                }
            }
        }

        /// <summary>
        /// Runs every 30 ms during playback: syncs the FENVEZA position, handles file and segment
        /// changes, and starts or seeks the other streams to the target position.
        /// </summary>
        private void _OnPlayTimer(object sender, EventArgs e)
        {
            lock (_playTimerLock)
            {
                var timer = (DispatcherTimer) sender;
                // The timer is stopped for the length of the tick so ticks never overlap. The
                // finally block decides whether it runs again.
                timer.Stop();
                var skipped = false;
                try
                {
                    _SynchronizeFENVEZAPositionWithVideoPosition();
                    // A file switch takes precedence. Segment gaps are checked only when no file
                    // switch happened.
                    var skippedVideo = _CheckSkipToNextVideo();
                    var skippedSegment = false;
                    if (!skippedVideo)
                    {
                        skippedSegment = _CheckSkipToNextSegment();
                    }
                    skipped = skippedVideo || skippedSegment;
                    var playerStepping = this._ActivePlayer;
                    // Returning here still runs the finally block, which restarts the timer.
                    if (playerStepping == null)
                        return;
                    if (skipped)
                    {
                        _logger.Debug("Skipped == true, Starting Play Again");
                        if (skippedVideo)
                        {
                            // After a file change playback restarts at the new file's FENVEZA start,
                            // not at the manager position.
                            _StartPlay2(playerStepping, _currentVideoFile.FENVEZAStart);
                        }
                        else
                        {
                            _StartPlay(playerStepping, EventArgs.Empty);
                        }

                    }
                    else
                    {
                        // No skip happened. The leading stream is left alone if it is playing.
                        // Every stream that is not playing and has a file at the target is
                        // handled: the leading one is started there, and the others are seeked to
                        // the matching video time.
                        foreach (
                            var player in
                                VideoPlayers)
                        {
                            if (player == playerStepping)
                            {
                                player.IsVideoAvailable = true;
                                if (player.IsPlaying)
                                    continue;
                            }
                            if (!player.IsPlaying)
                            {
                                _VideoSyncInfo.StreamNo = player.StreamNo;
                                var vf = _VideoSyncInfo.GetVideoFile(_targetPosition);
                                if (vf == null)
                                {
                                    player.IsVideoAvailable = false;
                                }
                                else
                                {
                                    player.IsVideoAvailable = true;
                                    var url = _VideoSyncInfo.GetVideoSource(vf);
                                    DateTime pcPosition = DateTime.Now;
                                    var pos = vf.FENVEZAPosToVideoPos(_targetPosition, ref pcPosition);
                                    // Only the leading stream updates the current file, and only
                                    // when one is already set.
                                    if (_currentVideoFile != null && player == playerStepping)
                                        _currentVideoFile = vf;
                                    if (player == playerStepping)
                                    {
                                        _StartVideoPlayback(player, vf, url, playerStepping.PlaySpeed, _targetPosition);
                                    }
                                    else
                                    {
                                        player.SeekVideo(url, pos);
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception eONPlayTimer)
                {
                    _logger.Error(eONPlayTimer);
                    State.Error = eONPlayTimer;
                }
                finally
                {
                    // The timer resumes only when nothing skipped and no stop happened during the
                    // tick. Otherwise, if the manager still reports this class playing, a fresh
                    // timer is created.
                    if (!skipped && _playTimer != null)
                    {
                        _playTimer.Start();
                    }
                    else if (_manager.CurrentPlayer is MultiVideoPlayViewModel && _manager.IsPlaying)
                    {
                        _logger.Debug("Need to restart the playback timer");
                        _RestartPlayTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether to move to the leading stream's next file. This happens when its video
        /// time has left the current file's range, or when a file-ended event left a pending skip.
        /// With no next file, all streams pause and false is returned.
        /// </summary>
        private bool _CheckSkipToNextVideo()
        {
            if (_currentVideoFile == null && _ActivePlayer != null)
            {
                _VideoSyncInfo.StreamNo = _ActivePlayer.StreamNo;
                var currentFile = _VideoSyncInfo.GetVideoFile(_targetPosition);
                _currentVideoFile = currentFile;
            }
            VideoFile next = null;
            lock (_checkNextFile)
            {
                if (_skipToNextVideo == -1)
                {
                    var player = _ActivePlayer;
                    if (player != null && _currentVideoFile != null)
                    {
                        var videoPosition = player.CurrentVideoPosition;
                        if (videoPosition.TotalSeconds < 0)
                            return false;
                        // Inside the range there is no skip. With a first position of 0 s and a
                        // last of 600 s, a video time of 601 s triggers a skip.
                        if ((_currentVideoFile.FirstVideoPosition <= videoPosition) &&
                            _currentVideoFile.LastVideoPosition >= videoPosition)
                        {
                            return false;

                        }
                        // Suppresses the ended event that the old file may raise while the switch
                        // is in progress.
                        _ignoreFileEnded = true;
                        _skipToNextVideo = player.StreamNo;
                    }
                    else
                    {
                        //Nothing to skip
                        return false;
                    }
                }
                var videoSyncInfo = this._VideoSyncInfo;
                videoSyncInfo.StreamNo = (ushort)_skipToNextVideo;
                // Resetting to -1 before the lookup means each pending skip is consumed once, even
                // when no next file exists.
                _skipToNextVideo = -1;

                if (!videoSyncInfo.GetNextVideoFile(_currentVideoFile, out next))
                {
                    _ignoreFileEnded = false;
                    _PlayerPaused(this, null);
                    return false;
                }
                _logger.Debug("Skipping to next video");
            }
            // The switch runs outside _checkNextFile because it sleeps 100 ms per player.
            _SkipToVideoFile(next);
            lock (_checkNextFile)
            {
                _ignoreFileEnded = false;
            }
            return true;
        }

        /// <summary>
        /// Pauses and hides every stream, then makes the file's stream the leading one. Without
        /// pauseImmediately it plays from the file's start, or from its end when end is true. With
        /// pauseImmediately it seeks all streams to that start or end and leaves them paused.
        /// </summary>
        private void _SkipToVideoFile(VideoFile next, bool end = false, bool pauseImmediately = false)
        {
            if (next == null)
                return;
            _logger.Debug($"_SkipToVideoFile , start = {next.FENVEZAStart}");
            var url = _VideoSyncInfo.GetVideoSource(next);
            foreach (var player in VideoPlayers)
            {
                player.IsVideoAvailable = false;
                player.Pause();
                // The 100 ms sleep per player adds up, for example to 300 ms for three streams,
                // while the caller holds its lock.
                Thread.Sleep(100);
            }
            _activePlayer = next.StreamNo;
            _currentVideoFile = next;
            if (!pauseImmediately)
            {
                _StartVideoPlayback(_ActivePlayer, next, url, PlaySpeed, (end) ? next.FENVEZAEnd : next.FENVEZAStart);

                _targetPosition = next.FENVEZAStart;
            }
            else
            {
                if (end)
                {
                    _SeekVideo(_currentVideoFile.FENVEZAEnd);
                    _ActivePlayer.Pause();
                }
                else
                {
                    _SeekVideo(_currentVideoFile.FENVEZAStart);
                    _ActivePlayer.Pause();
                }
            }
        }

        private bool _CheckSkipToNextSegment(bool pauseImmediately = false)
        {
            var segments = State.Segments;
            if (segments == null)
                return false;
            int current_segment;
            bool isEndOfSegments;
            // GetLastSegment sets the flag while the position lies inside a segment (end included),
            // which stops any skip; in a gap all players pause before moving to the next segment's
            // start.
            segments.GetLastSegment(_manager.Position, out current_segment, out isEndOfSegments);
            if (isEndOfSegments)
                return false;
            foreach (var player in VideoPlayers)
            {
                player.Pause();
            }
            // Example: with three segments and the position after segment index 2, the next index
            // 3 is not below the count, so the timer stops and no skip is reported.
            var next_segment = current_segment + 1;
            if (next_segment >= segments.Count)
            {
                _logger.Debug("PlayBack has reached the end of the FENVEZA segments");
                _StopPlayTimer();
                return false;

            }
            _logger.Debug("_CheckSkipToNextSegment");
            var next_video_file = segments.GetStartTime(next_segment);
            // True is returned so the tick restarts playback with _StartPlay. That uses the
            // manager's position, and _StartPlay2 then falls forward to the next file.
            _SkipToPosition(next_video_file, pauseImmediately: pauseImmediately);
            return true;
        }
/// <summary>
        /// Gets the active player from the VideoPlayers list, returns null if none.
        /// The property redirects to VideoPlayers.
        /// </summary>
        private VideoPlayViewModel _ActivePlayer
        {
            get
            {
                // SingleOrDefault throws if two players share a stream number. _RefreshVideoSync
                // adds at most one player per stream.
                return VideoPlayers.SingleOrDefault(s => s.StreamNo == _activePlayer);
            }
        }

        /// <summary>
        /// Only looks up a file near the position on the given stream, without moving any player.
        /// Backwards it uses the previous file and clamps the position to that file's end; forwards
        /// it uses the next file. Returns null when no file is found.
        /// </summary>
        private VideoFile _SkipToPosition(DateTime position, bool backwards = false, bool pauseImmediately = false, ushort? streamNo = null)
        {
            _logger.Debug($"SkipToPosition  {position}");
            var vsync = this._VideoSyncInfo;
            vsync.StreamNo = streamNo;
            VideoFile vf;
            if (backwards)
            {
                if (vsync.GetPreviousVideoFile(position, out vf) &&
                    (position > vf.FENVEZAEnd))
                {
                    position = vf.FENVEZAEnd;
                }

            }
            else
            {
                vf = vsync.GetNextVideoFile(position);
            }
            if (vf == null)
                return null;
            var url = vsync.GetVideoSource(vf);
            return vf;
        }

        private ralvaTra.Signum.Data.VideoSyncInfo _VideoSyncInfo
        {
            get
            {
                // The copy stays cached until _RefreshVideoSync clears it. When the state has no
                // sync info, a new empty instance is returned on every call and not cached.
                if (_vsi != null)
                    return _vsi;
                if (State.VideoSyncInfo == null)
                    return new VideoSyncInfo();
                _vsi = State.VideoSyncInfo.Copy();
                return _vsi;
            }
        }

        /// <summary>
        /// Unlike _ActivePlayer, this reports the stream that is actually playing, or null when
        /// none is.
        /// </summary>
        public ushort? ActivePlayer { get { return VideoPlayers.SingleOrDefault(w => w.IsPlaying)?.StreamNo; } }

        /// <summary>
        /// Reports the target position rather than a video's live time. The tick keeps the target
        /// current while playing.
        /// </summary>
        public DateTime Position { get { return _targetPosition; } }

        public Guid PlayerId
        {
            get { return PlayerTypes.VideoPlayerId; }
        }

        public double PlaySpeed { get; set; }
        public double RealPlaySpeed
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Reports Pause when there is no leading player or it is not playing.
        /// </summary>
        public PlayStatus PlayStatus { get { return (_ActivePlayer == null) ? PlayStatus.Pause : _ActivePlayer.IsPlaying ? PlayStatus.Play : PlayStatus.Pause; } }

        public bool IsVisible
        {
            get { return true; }
        }

        public bool IsVideoPanelVisible { get { return _isVideoPanelVisible; } set { _isVideoPanelVisible = value; _SendPropertyChanged("IsVideoPanelVisible"); } }
        public void Step(int units)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The last FENVEZA time requested through SetPosition or published by the position sync.
        /// </summary>
        private DateTime _targetPosition;
        private ObservableCollection<VideoPlayViewModel> _videoPlayers;
        private DateTime _lastUpdated;
        private bool _isVideoPanelVisible = true;
        private PlayerManager _manager;
        /// <summary>
        /// -1 means no pending switch. Any other value is the stream number whose file ended or ran
        /// out of range.
        /// </summary>
        private int _skipToNextVideo = -1;
        private DispatcherTimer _playTimer;
        private readonly object _playTimerLock = new object();
        /// <summary>
        /// Stream number of the leading stream that drives sync and file switching, or null when
        /// there is none.
        /// </summary>
        private ushort? _activePlayer;
        private VideoFile _currentVideoFile;
        private VideoSyncInfo _vsi;
        private Thread _seekingThread;
        private ConcurrentQueue<DateTime> _seekQue;
        private object _checkNextFile = new object();
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MultiVideoPlayViewModel));
        private bool _ignoreFileEnded;
        /// <summary>
        /// 1 keeps the seek loop running and 0 stops it. It is read and written through Interlocked
        /// because two threads use it.
        /// </summary>
        private long _continueSeekThread = 1L;
    }
}
