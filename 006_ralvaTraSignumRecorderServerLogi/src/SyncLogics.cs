using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Pair of points of corresponding FENVEZA and PC time
    /// </summary>
    internal class FenveZaSyncPair
    {
        public DateTime FENVEZATime;
        public DateTime PCTime;

        public FenveZaSyncPair(DateTime fenvezaTim, DateTime pcTim)
        {
            FENVEZATime = fenvezaTim;
            PCTime = pcTim;
        }
    }

    /// <summary>
    /// Keep track of pairs of FENVEZA and PC time
    /// Receive FENVEZA and Video points and store sync points that interpolate FENVEZA time
    /// </summary>
    public class SyncLogics
    {
        /// <summary>
        /// Stored pairs of FENVEZA and PC time
        /// </summary>
        private LinkedList<FenveZaSyncPair> _syncPairs;

        /// <summary>
        /// Store up to 1000 sync pairs to find a point to interpolate
        /// </summary>
        private const int _maxSyncPairsLength = 1000;

        /// <summary>
        /// Video points store
        /// </summary>
        private ConcurrentQueue<VideoPCSyncPoint> _storedPoints = new ConcurrentQueue<VideoPCSyncPoint>();

        /// <summary>
        /// Timespan for storing FENVEZA/PC pairs
        /// </summary>
        private readonly TimeSpan _storageInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Time of last stored FENVEZA/PC pair
        /// </summary>
        private DateTime _lastStorageTime;

        /// <summary>
        /// Time of last non-filtered stored FENVEZA/PC pair
        /// </summary>
        private DateTime _lastFENVEZATimeNF;
        private DateTime _lastPCTimeNF;

        internal FENVEZATimeFilter Filter { get; set; }

        private Dictionary<int, VideoPCSyncPoint> _lastVideoSideSyncInfo = new Dictionary<int, VideoPCSyncPoint>();
        
        public SyncLogics()
        {
            _InitSyncPairs();
        }

        /// <summary>
        /// Guards access to the stored sync pairs
        /// </summary>
        protected readonly object _syncPairLock = new object();

        private void _InitSyncPairs()
        {
            lock (_syncPairLock)
            {
                _syncPairs = new LinkedList<FenveZaSyncPair>();
            }
        }

        /// <summary>
        /// Attempt to store an FENVEZA sync point.
        /// </summary>
        /// <param name="fenvezaTime"></param>
        /// <param name="pcTime"></param>
        /// <param name="logsOn"></param>
        /// <returns></returns>
        public bool StoreFENVEZASyncpoint(DateTime fenvezaTime, DateTime pcTime, bool logsOn = true)
        {
            // Only one pair is considered per two-second window; calls inside the window return
            // false without checking or storing anything, and the window restarts even if the pair
            // below is then rejected.
            if ((DateTime.Now - _lastStorageTime) >= _storageInterval)
            {
                _lastStorageTime = DateTime.Now;

                if (logsOn)
                    _logger.InfoFormat($"Storing timing info: FENVEZA time = {fenvezaTime:o}\tPC time = {pcTime:o}");

                // A pair whose FENVEZA or PC time equals the last accepted one is rejected, because
                // two equal PC times would give a zero PC span and no slope for interpolation.
                // Only equality is caught here; an earlier time still passes.
                if (Math.Abs((fenvezaTime - _lastFENVEZATimeNF).TotalSeconds) < float.Epsilon || Math.Abs((pcTime - _lastPCTimeNF).TotalSeconds) < float.Epsilon)
                {
                    _logger.InfoFormat($"FENVEZA (new = {fenvezaTime:HH:mm:ss.fff}, last = {_lastFENVEZATimeNF:HH:mm:ss.fff}) or "+
                                       $"PC (new = {pcTime:HH:mm:ss.fff}, last = {_lastPCTimeNF:HH:mm:ss.fff}) "+
                                       "time not strictly increasing. Ignoring points.");

                    return false;
                }

                // These hold the raw, unfiltered times, so the duplicate check above compares raw
                // input even when the filter alters what is stored.
                _lastFENVEZATimeNF = fenvezaTime;
                _lastPCTimeNF = pcTime;

                DateTime estimatedFENVEZATime = fenvezaTime;
                if (Filter != null)
                {
                    // The smoothed FENVEZA time is stored with the raw PC time; without a filter the
                    // raw FENVEZA time is used.
                    estimatedFENVEZATime = Filter.SmoothFENVEZATime(fenvezaTime, pcTime);
                }

                return _UpdateSyncPair(estimatedFENVEZATime, pcTime);
            }

            return false;
        }

        /// <summary>
        /// Update the tracking queue for the most recent sync pair
        /// </summary>
        /// <param name="fenvezaTime"></param>
        /// <param name="pcTime"></param>
        /// <returns></returns>
        private bool _UpdateSyncPair(DateTime fenvezaTime, DateTime pcTime)
        {
            lock (_syncPairLock)
            {
                _syncPairs.AddLast(new FenveZaSyncPair(fenvezaTime, pcTime));

                // Trimming stops while any stored video point is earlier than the first or second
                // pair, so those pairs stay until the point is interpolated; the list can then
                // grow past 1000. The check needs at least two nodes, which always holds once
                // Count exceeds 1000.
                while (_syncPairs.Count > _maxSyncPairsLength)
                {
                    // Check if we have any stored points that need to be sync points
                    if (_storedPoints.Count(p =>
                            p.PCtime < _syncPairs.First.Value.PCTime || p.PCtime < _syncPairs.First.Next.Value.PCTime) > 0)
                    {
                        break;
                    }
                    else
                    {
                        _syncPairs.RemoveFirst();
                    }
                }

                
            }

            return true;
        }

        /// <summary>
        /// Never fails: with fewer than two pairs or a zero PC span, the PC time itself is returned
        /// as the FENVEZA time.
        /// </summary>
        public DateTime EstimateFENVEZATime(DateTime pcTime, bool logsOn = false)
        {
            DateTime fenvezaTime;
            // The out value is MinValue or the next pair's FENVEZA time on failure, so it must be
            // replaced before use.
            if (!_TryGetFENVEZATimeFromPCTime(pcTime, out fenvezaTime, logsOn))
            {
                if (logsOn) _logger.InfoFormat("Unable to estimate FENVEZA time. Using PC time");
                fenvezaTime = pcTime;
            }
            return fenvezaTime;
        }

        // returns true if existentFile is "newer" than newFile
        // meaning existentFile is not "new"
        private bool _NewerVideoFileExists(string existentFile, string newFile)
        {
            // file format: "VD_filename.avi" + "_dd-MM-yy_HH-mm-ss"
            return (string.Compare(existentFile, newFile, StringComparison.OrdinalIgnoreCase) > 0);
        }

        /// <summary>
        /// returns a sync point if possible, FenvezaTime == DateTime.MinValue if impossible
        /// </summary>
        /// <param name="videoSideSyncInfo"></param>
        /// <returns></returns>
        public IEnumerable<VideoFENVEZASyncPoint> GenerateVideoSyncPoints(VideoPCSyncPoint videoSideSyncInfo)
        {
            DateTime fenvezaTime;
            bool placedBeforeNewFile = false;

            // File names end in a dd-MM-yy_HH-mm-ss stamp, so an ordinal comparison orders files
            // by start time only within one day; across a month or year boundary the order can be
            // wrong.
            if (_lastVideoSideSyncInfo.ContainsKey(videoSideSyncInfo.StreamId) &&
                _NewerVideoFileExists(
                    _lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].VideoFileName, 
                    videoSideSyncInfo.VideoFileName))
            {
                // No absolute value here: any point from an older file whose PC time is not more
                // than 10 ms before the last point counts as late, including points far after it.
                if ((_lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].PCtime - videoSideSyncInfo.PCtime).TotalMilliseconds  < 10)
                {
                    _logger.InfoFormat($"Received a new video sync point from an old file: {videoSideSyncInfo.VideoFileName}\t " +
                                       $"with a later or same PC time = {videoSideSyncInfo.PCtime:G}\t" +
                                       $"Video position = {videoSideSyncInfo.VideoTime}, placing point before new file.");

                    // This sync point is from an old file.
                    // Place sync point just before start of new file
                    // Assume PC time from sync point and new file are different by less than the sampling interval, 10ms
                    var videoFileStart = _lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].PCtime.Subtract(_lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].VideoTime);
                    // How far the old file had run when this point was taken, measured from the
                    // start of the newer file. Example: newer file last seen at PC 10:00:05 with
                    // video 00:00:05 starts at 10:00:00; a point at 10:00:07 gives 2 s.
                    var oldFileRunning = videoSideSyncInfo.PCtime.Subtract(videoFileStart);

                    // Create a new point 10ms before recording start
                    videoSideSyncInfo.PCtime = videoFileStart.Subtract(TimeSpan.FromMilliseconds(10));

                    // Set the video time so that it estimates the same FENVEZA time
                    if (TimeSpan.Compare(videoSideSyncInfo.VideoTime, oldFileRunning) >= 0)
                        videoSideSyncInfo.VideoTime = videoSideSyncInfo.VideoTime.Subtract(oldFileRunning);

                    // The moved point is not remembered as the stream's last point, so the newer
                    // file's point is still used for later comparisons.
                    placedBeforeNewFile = true;
                }
            }

            
            if (!placedBeforeNewFile && _lastVideoSideSyncInfo.ContainsKey(videoSideSyncInfo.StreamId))
            {
                // Points from one stream less than 10 ms apart in PC time would give two video
                // positions for almost the same FENVEZA time; a repeat of the same file or video
                // position is dropped, and a different file is moved 10 ms later.
                if ( Math.Abs((_lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].PCtime - videoSideSyncInfo.PCtime).TotalMilliseconds) < 10)
                {
                    if (_lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].VideoTime == videoSideSyncInfo.VideoTime || 
                        _lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].VideoFileName == videoSideSyncInfo.VideoFileName)
                    {
                        _logger.InfoFormat($"Received a new video sync point which has the same PC time as the last one "+ 
                                           $"AND is not a new file: {videoSideSyncInfo.VideoFileName}\t"+
                                           $"PC time = {videoSideSyncInfo.PCtime:G}\t"+
                                           $"Video position = {videoSideSyncInfo.VideoTime}");
                        yield break;
                    }
                    else
                    {
                        _logger.InfoFormat($"Received a sync point ({videoSideSyncInfo.VideoFileName}) with the same PC position ({videoSideSyncInfo.PCtime:G})"+
                                           $" as the last one ({_lastVideoSideSyncInfo[videoSideSyncInfo.StreamId].VideoFileName}). Adding 10ms to the new one.");
                        videoSideSyncInfo.PCtime = videoSideSyncInfo.PCtime.AddMilliseconds(10);
                    }
                }
            }
            if (!placedBeforeNewFile)
                _lastVideoSideSyncInfo[videoSideSyncInfo.StreamId] = videoSideSyncInfo;

            // First check whether we're able to interpolate saved video sync points
            int storedPointCount = _storedPoints.Count;
            // The result is a lazy iterator: nothing here, including the updates above, runs until
            // the caller enumerates it, and stopping early leaves the remaining points stored.
            while (storedPointCount-- > 0 && _storedPoints.TryDequeue(out var storedPoint))
            {
                _logger.DebugFormat($"Attempting to interpolate for stored point {storedPoint.PCtime:HH:mm:ss.ffff}");
                if (_TryGetFENVEZATimeFromPCTime(storedPoint.PCtime, out fenvezaTime, true))
                {
                    // Construct a sync point and place in sync points queue
                    var p = new VideoSyncPointFactory(storedPoint.VideoFileName).Create(fenvezaTime, storedPoint.PCtime, storedPoint.VideoTime);
                    
                    // Proper StreamNo will be set by SignumSyncer after sync pair returned
                    p.StreamNo = (ushort)storedPoint.StreamId;
                    
                    yield return p;
                }
                else
                {
                    // We're not able to interpolate this stored point. Keep it for later
                    _storedPoints.Enqueue(storedPoint);
                }
            }

            // Now try to interpolate current sync point
            _logger.DebugFormat($"Attempting to interpolate for input point {videoSideSyncInfo.PCtime:HH:mm:ss.ffff}");
            if (_TryGetFENVEZATimeFromPCTime(videoSideSyncInfo.PCtime, out fenvezaTime, true))
            {
                // Construct a sync point and place in sync points queue
                VideoFENVEZASyncPoint p = new VideoSyncPointFactory(videoSideSyncInfo.VideoFileName).Create(fenvezaTime, videoSideSyncInfo.PCtime, videoSideSyncInfo.VideoTime);

                // Proper StreamNo will be set by SignumSyncer after sync pair returned
                p.StreamNo = (ushort)videoSideSyncInfo.StreamId;
                
                yield return p;
            }
            else
            {
                // We're not able to interpolate. Store the current point, which clearly can't be used as a sync point
                _logger.DebugFormat($"Storing input point for next time {videoSideSyncInfo.PCtime:HH:mm:ss.ffff}");
                // The point is kept until enough pairs exist; while it waits, it also stops
                // trimming of the oldest pairs.
                _storedPoints.Enqueue(videoSideSyncInfo);
            }
        }

        /// <summary>
        /// Try to output an interpolated FENVEZA time from a PC time
        /// </summary>
        /// <param name="pcTime"></param>
        /// <param name="fenvezaTime"></param>
        /// <param name="logsOn"></param>
        /// <returns>True if successful, false if not</returns>
        private bool _TryGetFENVEZATimeFromPCTime(DateTime pcTime, out DateTime fenvezaTime, bool logsOn = true)
        {
            bool success = false;

            try
            {
                lock (_syncPairLock)
                {
                    // Two pairs are the minimum for a slope; with fewer, the caller falls back to
                    // another time.
                    if (_syncPairs.Count < 2)
                    {
                        if (logsOn) _logger.Debug("No sync pairs available");
                        fenvezaTime = DateTime.MinValue;
                        return false;
                    }

                    if (logsOn)
                        _logger.DebugFormat($"Current sync pair count: {_syncPairs.Count}");

                    LinkedListNode<FenveZaSyncPair> currentNode = _syncPairs.First;
                    FenveZaSyncPair storedPair = currentNode.Value;
                    currentNode = currentNode.Next;
                    FenveZaSyncPair nextPair = currentNode.Value;
                    int storedAndNextIndex = 1;

                    // check bounds, see if extrapolation is needed
                    if (pcTime < storedPair.PCTime)
                    {
                        // requested time is before storedPair
                        if (logsOn)
                            _logger.DebugFormat($"Extrapolating from the right of input time {pcTime:HH:mm:ss.ffff} " +
                                                $"with {storedPair.PCTime:HH:mm:ss.ffff} and {nextPair.PCTime:HH:mm:ss.ffff}");
                    }
                    else
                    {
                        // find pair where storedPair < x <= nextPair
                        while (nextPair.PCTime < pcTime)
                        {
                            // let's move up
                            if (currentNode.Next == null)
                            {
                                // requested time is after nextPair
                                if (logsOn)
                                    _logger.DebugFormat($"Extrapolating from the left of input time {pcTime:HH:mm:ss.ffff} " +
                                                        $"with {storedPair.PCTime:HH:mm:ss.ffff} and {nextPair.PCTime:HH:mm:ss.ffff}");
                                break;
                            }

                            // Both pairs move forward one node, so storedPair and nextPair always
                            // stay neighbors.
                            storedPair = currentNode.Value;
                            currentNode = currentNode.Next;
                            storedAndNextIndex++;
                            nextPair = currentNode.Value;
                        }
                    }
                    if (logsOn)
                        _logger.DebugFormat($"Index of interpolation point = {storedAndNextIndex}");

                    TimeSpan fenvezaDiff = nextPair.FENVEZATime - storedPair.FENVEZATime; // FENVEZA(n+1) - FENVEZA(n)
                    TimeSpan pcDiff = nextPair.PCTime - storedPair.PCTime;    // PC(n+1)  - PC(n)
                    TimeSpan pcFromStored = pcTime - storedPair.PCTime;       // PC(x)    - PC(n)

                    //slope FENVEZA(n+1) - FENVEZA(n)/PC(n+1) - PC(n)
                    if (pcDiff > TimeSpan.Zero)
                    {
                        double fenvezaTimeFromPCSlope = fenvezaDiff.TotalSeconds / pcDiff.TotalSeconds;
                        if (logsOn)
                            _logger.DebugFormat($"FENVEZA vs PC time slope = {fenvezaTimeFromPCSlope:N2}");

                        // calculate FENVEZA time using slope and PC time elapsed since stored pair in pairs
                        // EEGn + EEGdiff*(PC(x) - PC(n))/PCdiff
                        fenvezaTime = storedPair.FENVEZATime + Tools.FromSeconds(fenvezaTimeFromPCSlope * pcFromStored.TotalSeconds);
                        success = true;
                    }
                    else
                    {
                        fenvezaTime = nextPair.FENVEZATime;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                fenvezaTime = DateTime.MinValue;
            }

            return success;
        }

        /// <summary>
        /// The logger
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof (SyncLogics));
    }
}
