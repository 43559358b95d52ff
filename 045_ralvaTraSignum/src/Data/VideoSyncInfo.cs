/*
 * Keeps a set of video clips, each tied to a FENVEZA timeline and to PC time through sync points,
 * and answers questions about them: which clip covers a moment, which clip comes next or before,
 * how to convert between FENVEZA and PC time, and how much time and disk space the clips take.
 * Clips come from sync points (AddSync, InitFromSyncPoints), from a given list, or from Add. Each
 * clip's CollectionChanged is forwarded as this object's own event. Most public queries read the
 * VideoFiles view, which is filtered by OnlyReady and StreamNo, so those two settings change
 * lookups, counts and totals. PostProcessSyncInfo builds a new instance whose clips have checked
 * bounds and are cut to prune ranges.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Only members marked DataMember are serialized: the clip list, VideoHost, IsOnWeb, VideoPath,
    /// ServerVideoPath and AccessCode. StreamNo and OnlyReady are not, so a deserialized instance
    /// has StreamNo null and OnlyReady false.
    /// </summary>
    [DataContract]
    public class VideoSyncInfo : IInfoBase, INotifyCollectionChanged
    {
        private static ILog _logger = LogManager.GetLogger(typeof(VideoSyncInfo));

        /// <summary>
        /// Holds every clip, unfiltered. Internal edits work on this list directly, while lookups
        /// mostly go through the filtered VideoFiles view.
        /// </summary>
        [DataMember] 
        private List<VideoFile> _videoFiles;

        private string _videoPath;
        
        private string _serverVideoPath;

        [DataMember] public string VideoHost { get; set; }
        [DataMember] public bool IsOnWeb { get; set; }

        [DataMember]
        public string VideoPath
        {
            get
            {
                return _videoPath;
            }
            set
            {
                _videoPath = value;
            }
        }

        [DataMember]
        public string ServerVideoPath
        {
            get
            {
                return _serverVideoPath;
            }
            set
            {
                _serverVideoPath = value;
            }
        }

        [DataMember]
        public string AccessCode { get; set; }
        /// <summary>
        /// When set, VideoFiles and _OrderedVideoFiles keep only clips of this stream. Null means
        /// all streams.
        /// </summary>
        public ushort? StreamNo { get; set; }
        /// <summary>
        /// When true, VideoFiles touches the file system on every read to keep only clips that are
        /// ready.
        /// </summary>
        public bool OnlyReady { get; set; }

        /// <summary>
        /// Builds a new list on every read, so changing the returned list does not change this
        /// instance. The OnlyReady filter runs first, then the StreamNo filter.
        /// </summary>
        public IList<VideoFile> VideoFiles
        {
            get
            {
                IEnumerable<VideoFile> files = _videoFiles;
                if (OnlyReady)
                {
                    // A clip passes if its local file can be opened for read/write, or if a
                    // ".ready" marker sits beside it; for example, "a.avi" is accepted when
                    // "a.ready" exists in the same folder.
                    files = files.Where(f => _VideoFileExistsAndCanBeOpened(f) || _VideoFileReady(f, ".ready"));
                }

                if (StreamNo.HasValue)
                {
                    files = files.Where(f => f.StreamNo == StreamNo);
                }

                return files.ToList();
            }
        }

        /// <summary>
        /// Ignores both OnlyReady and StreamNo. It keeps clips whose local file exists together
        /// with a ".mp4ready" marker of the same base name.
        /// </summary>
        public IList<VideoFile> VideoFilesMp4
        {
            get
            {
                return _videoFiles.Where(f => _VideoFileReady(f, ".mp4ready")).ToList();
            }
        }

        /// <summary>
        /// A file that another process still holds open usually fails this read/write open with an
        /// IOException and counts as not ready. Other exception types, such as access denied, are
        /// not caught and reach the caller.
        /// </summary>
        private bool _VideoFileExistsAndCanBeOpened(VideoFile currentVideoFile)
        {
            {
                var file = _GetLocalVideoSource(currentVideoFile);

                if (!File.Exists(file))
                {
                    return false;
                }

                try
                {
                    // The stream is disposed at once; only whether the open succeeds matters.
                    using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite)) { }
                }
                catch (IOException)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Both the clip and its marker must exist. Path.ChangeExtension swaps the clip's
        /// extension, so "D:\video\s1\a.avi" with ".ready" is checked as "D:\video\s1\a.ready".
        /// </summary>
        private bool _VideoFileReady(VideoFile currentVideoFile, string readyExt)
        {
            {
                var realFile = _GetLocalVideoSource(currentVideoFile);
                var existingFile = File.Exists(realFile);
                var existingReadyFile = File.Exists(Path.ChangeExtension(realFile, readyExt));
                return (existingFile && existingReadyFile);
            }
        }

        public double VideoTotalLength
        {
            get
            {
                return _CalculateVideoTotalLength();
            }
        }

        /// <summary>
        /// Makes one range per filtered clip from its FENVEZA start and end, passes them to
        /// GetOverlappingChunks, and adds up the duration in seconds of the range each chunk
        /// reports. On any error it logs the exception and rethrows it with its original stack
        /// trace.
        /// </summary>
        private double _CalculateVideoTotalLength()
        {
            try
            {
                var ranges = new List<DateTimeRange>();
                foreach (VideoFile file in VideoFiles)
                {
                    var range = new DateTimeRange(file.FENVEZAStart, file.FENVEZAEnd);
                    ranges.Add(range);
                }
                var overlapping = ranges.GetOverlappingChunks();
                double total = 0;
                foreach (var chunk in overlapping)
                {
                    var range = chunk.GetRange();
                    var cascade = new DateTimeRange(range.Start, range.End);
                    total += cascade.Duration.TotalSeconds;
                }
                return total;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Adds up the sizes of the local files of the filtered clips. A file that cannot be read,
        /// such as a missing one, adds nothing, and its error is swallowed.
        /// </summary>
        public long VideoTotalBytes
        {
            get
            {
                long total = 0;
                foreach (VideoFile file in VideoFiles)
                {
                    try
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(_GetLocalVideoSource(file));
                        total += fi.Length;
                    }
                    catch
                    {
                    }
                }
                return total;
            }

        }

        /// <summary>
        /// Counts files in VideoPath itself, not in clip subfolders or ServerVideoPath, and does
        /// not depend on the clip list. Extensions are matched with exact case, so "a.AVI" is not
        /// counted. Errors from listing the directory happen outside the try and propagate.
        /// </summary>
        public long TotalVideoBytesInDirectory
        {
            get
            {
                long total = 0;
                string[] normalExtensions = new string[] {".avi", ".mp4", ".mkv", ".wmv",".mpg",".mpeg",
                ".flv",".webm"};

                var defiFiles = GetFilesByExtensions(this.VideoPath, normalExtensions).ToList();

                foreach (string file in defiFiles)
                {
                    try
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(Path.Combine(file));
                        total += fi.Length;
                    }
                    catch
                    {
                    }
                }
                return total;
            }

        }

        /// <summary>
        /// Searches only the top level of path. Each extension must include its leading dot and
        /// match exactly, because Contains uses default string equality. Null extensions throws.
        /// </summary>
        public IEnumerable<string> GetFilesByExtensions(string path, params string[] extensions)
        {
            if (extensions == null)
                throw new ArgumentNullException("extensions");
            return Directory.EnumerateFiles(path).Where(f => extensions.Contains(Path.GetExtension(f)));
        }

        /// <summary>
        /// Runs the VideoFiles filters again on each read.
        /// </summary>
        public int VideoFileCount
        {
            get
            {
                return VideoFiles.Count;
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Sends each sync point through AddSync, which groups them into clips by file name and
        /// stream. The clip list is not sorted afterwards.
        /// </summary>
        public VideoSyncInfo(VideoFENVEZASyncPoint[] syncpoints)
        {
            _videoFiles = new List<VideoFile>();
            foreach (var syncpoint in syncpoints)
            {
                AddSync(syncpoint);
            }
        }

        public VideoSyncInfo()
        {
            _videoFiles =new List<VideoFile>();
        }

        /// <summary>
        /// Subscribes to each given clip and sorts the list using VideoFile's own ordering. files
        /// is read twice, once by AddRange and once by the loop.
        /// </summary>
        public VideoSyncInfo(IEnumerable<VideoFile> files)
        {
            _videoFiles = new List<VideoFile>();
            _videoFiles.AddRange(files);
            foreach (var f in files)
            {
                f.CollectionChanged += _FileCollectionChanged;
            }
            _videoFiles.Sort();
        }

        /// <summary>
        /// Passes on the clip's event with the clip as sender, so listeners can tell clip-level
        /// changes from this instance's own Add, Remove and Reset events.
        /// </summary>
        private void _FileCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Sorts the whole list on every call. For bulk inserts, Add_NoSort followed by a single
        /// SortVideoFiles avoids this, as _MatchVideoFilesWithSegments does.
        /// </summary>
        public void Add(VideoFile file)
        {
            _videoFiles.Add(file);
            _videoFiles.Sort();
            file.CollectionChanged += _FileCollectionChanged;
            
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, file));
            }
        }

        public void Add_NoSort(VideoFile file)
        {
            _videoFiles.Add(file);
            file.CollectionChanged += _FileCollectionChanged;
             
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, file));
            }
        }
        public void SortVideoFiles()
        {
            _videoFiles.Sort();
        }

        /// <summary>
        /// Looks up a clip by exact, case-sensitive name and by stream number. If none exists, it
        /// makes one with a new VideoSegmentId and the given subfolder. An existing clip keeps its
        /// subfolder. Neither the list is sorted nor CollectionChanged raised here.
        /// </summary>
        public void AddSync(VideoFENVEZASyncPoint syncpoint, string videoSubfolder = null)
        {
            if (String.IsNullOrEmpty(syncpoint.VideoFileName))
            {
                throw new Exception("Video File Name Not Set on Sync Point");
            }
            var fileName = _videoFiles.Find(x => x.VideoFileName == syncpoint.VideoFileName && x.StreamNo==syncpoint.StreamNo);
            if (fileName == null)
            {
                fileName = new VideoFile(syncpoint.VideoFileName, syncpoint.StreamNo);
                if (videoSubfolder != null)
                    fileName.Subfolder = videoSubfolder;
                fileName.CollectionChanged += _FileCollectionChanged;
                fileName.VideoSegmentId = Guid.NewGuid();
                _videoFiles.Add(fileName);
            }
            fileName.Add(syncpoint);
        }

        /// <summary>
        /// Sorts and removes duplicates among the sync points inside each clip; the order of clips
        /// in the list is not changed. It differs from SortAndRemoveDuplicates only in which
        /// VideoFile sort it calls.
        /// </summary>
        public void SortByFENVEZAPosAndRemoveDuplicates()
        {
            if (_videoFiles.Count() == 0)
                return;
            foreach (var vf in _videoFiles)
            {
                vf.SortByFENVEZAPosition();
                vf.RemoveDuplicates();
            }
        }

        public void SortAndRemoveDuplicates()
        {
            if (_videoFiles.Count() == 0)
                return;
            foreach (var vf in _videoFiles)
            {
                vf.Sort();
                vf.RemoveDuplicates();
            }
        }

        /// <summary>
        /// Works like the sync-point overload, but builds the sync point from the given positions
        /// and the fixed arguments shown. subfolder is applied only when a new clip is created, and
        /// streamNo defaults to 0.
        /// </summary>
        public void AddSync(DateTime fenvezaPosition, TimeSpan videoPosition, string videoFileName, string subfolder, ushort streamNo = 0)
        {
            var file = _videoFiles.Find(x => x.VideoFileName == videoFileName && x.StreamNo == streamNo);
            if (file == null)
            {
                file = new VideoFile(videoFileName, streamNo);
                file.CollectionChanged += _FileCollectionChanged;
                file.VideoSegmentId = Guid.NewGuid();
                file.Subfolder = subfolder;
                _videoFiles.Add(file);
            }
            var syncpoint = new VideoFENVEZASyncPoint(fenvezaPosition, true, DateTime.MinValue, videoPosition, videoFileName, streamNo);
            file.Add(syncpoint);
        }

        /// <summary>
        /// The Remove event is raised whether or not the clip was in the list.
        /// </summary>
        public void Remove(VideoFile file)
        {
            _videoFiles.Remove(file);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, file));
            }
        }

        /// <summary>
        /// Searches the full, unfiltered list by exact, case-sensitive name and returns the first
        /// match from any stream. FindVideoFile, by contrast, ignores case and reads the filtered
        /// view.
        /// </summary>
        public VideoFile GetVideoFile(string videoFile)
        {
            return _videoFiles.Where(x => x.VideoFileName == videoFile).FirstOrDefault();
        }

        /// <summary>
        /// With StreamNo set, only one stream remains, so the result is ordered by FENVEZA start
        /// alone.
        /// </summary>
        private IList<VideoFile> _OrderedVideoFiles
        {
            get
            {
                // Ordered by FENVEZA start, with stream number breaking ties.
                var ordered = VideoFiles.OrderBy(o => o.FENVEZAStart).ThenBy(o => o.StreamNo).ToList();
                if (StreamNo.HasValue)
                {
                    ordered = ordered.Where(o => o.StreamNo == StreamNo).OrderBy(o => o.FENVEZAStart).ToList();
                }
                return ordered;
            }
        }

        /// <summary>
        /// Returns the first clip, in list order, whose PC span contains pcPos, with both ends
        /// included. With returnClosest, it chooses between the last earlier clip and the first
        /// later clip by the smaller gap; a tie goes to the later clip.
        /// </summary>
        private VideoFile _GetVideoFileByPcPos(DateTime pcPos, bool returnClosest = false)
        {
            var videoFile =
                    (
                        from x in this.VideoFiles
                        where x.FirstPCPosition <= pcPos && x.LastPCPosition >= pcPos
                        select x
                        ).FirstOrDefault();
            if (videoFile == null && returnClosest && this.VideoFiles.Count > 0)
            {
                var previous =
                    (from x in this.VideoFiles
                     where x.LastPCPosition < pcPos
                     select x).LastOrDefault();
                var next =
                    (from x in this.VideoFiles
                     where x.FirstPCPosition > pcPos
                     select x).FirstOrDefault();

                if (previous == null && next != null) return next;
                if (next == null && previous != null) return previous;
                if ((pcPos - previous.LastPCPosition) < (next.FirstPCPosition - pcPos)) return previous;
                else return next;
            }
            return videoFile;
        }

        /// <summary>
        /// Clip spans are half-open: FENVEZAEnd is excluded. With clip A from 09:50 to 10:00 and
        /// clip B from 10:00 to 10:10, the time 10:00 matches B directly. When nothing contains the
        /// time, the closest-match search counts a clip starting exactly at fenvezaPos as next.
        /// </summary>
        public VideoFile GetVideoFile(DateTime fenvezaPos, bool returnClosest = false)
        {
            if (VideoFiles == null)
            {
                return null;
            }

            var videoFile =
                (
                    from x in this.VideoFiles
                    where x.FENVEZAStart <= fenvezaPos && x.FENVEZAEnd > fenvezaPos
                    select x
                    ).FirstOrDefault();
            if (videoFile == null && returnClosest && this.VideoFileCount > 0)
            {
                var previous =
                    (from x in this.VideoFiles
                     where x.FENVEZAEnd < fenvezaPos
                     select x).LastOrDefault();
                var next =
                    (from x in this.VideoFiles
                     where x.FENVEZAStart >= fenvezaPos
                     select x).FirstOrDefault();
                if (previous == null && next == null) return null;
                if (previous == null && next != null) return next;
                if (next == null && previous != null) return previous;
                // A tie goes to the next clip. With fenvezaPos at 10:00:05, previous ending at
                // 10:00:00 and next starting at 10:00:10, both gaps are 5 s and next is returned.
                if ((fenvezaPos - previous.FENVEZAEnd) < (next.FENVEZAStart - fenvezaPos)) return previous;
                else return next;
            }
            return videoFile;
        }

        public VideoFile GetNextVideoFile(DateTime fenvezaPosition)
        {
            // Returns the first clip in start order that ends after the position, which includes a
            // clip that contains it. With A from 10:00 to 10:10 and B from 10:10 to 10:20, the
            // position 10:05 gives A and 10:10 gives B.
            var nextVideoFile = this._OrderedVideoFiles.FirstOrDefault(x => x.FENVEZAEnd > fenvezaPosition);
            return nextVideoFile;
        }

        /// <summary>
        /// Get the previous one
        /// </summary>
        /// <param name="fenvezaPosition"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public bool GetPreviousVideoFile(DateTime fenvezaPosition, out VideoFile next)
        {
            // Takes the last clip in start order that starts strictly before the position, so a
            // clip containing the position counts. Using the same A and B, 10:15 gives B and 10:10
            // gives A. The out parameter named next holds that earlier clip.
            var orderedVideoFiles = this._OrderedVideoFiles;
            var videoFiles = orderedVideoFiles;
            next = videoFiles.LastOrDefault(x => x.FENVEZAStart < fenvezaPosition);            
            return next!=null;
        }

        public bool GetNextVideoFile(VideoFile current, out VideoFile next)
        {
            // The current clip's end is used as the position. A clip must end after it to qualify,
            // so the current clip is never returned; a clip ending at 10:10 leads to the first
            // clip ending after 10:10.
            DateTime fenvezaPosition = current.FENVEZAEnd;
            next = GetNextVideoFile(fenvezaPosition);
            return next!=null;
        }

        public System.Guid InfoType
        {
            // The same constant identity is used for every instance, as required by IInfoBase.
            get { return InfoTypes.VideoSyncInfo; }
        }

        public string UniqueId
        {
            get { return InfoTypes.VideoSyncInfo.ToString(); }
        }

        public string Name
        {
            get { return "VideoSyncInfo"; }
        }

        public VideoSyncInfo Copy()
        {
            // Built from the unfiltered list, so clips filtered out of VideoFiles are kept too.
            // StreamNo and OnlyReady are not copied. The new instance holds the same clip items
            // and subscribes to their events; it does not duplicate them.
            return new VideoSyncInfo(_videoFiles) {AccessCode = this.AccessCode, IsOnWeb = this.IsOnWeb, VideoHost = this.VideoHost, VideoPath = this.VideoPath, ServerVideoPath=this.ServerVideoPath };
        }

        //IInfoBase

        public void SubscribeToChange()
        {
            // No work is needed here; clip events are wired up when clips are added.
            return;
        }

        public void PreApply()
        {
            return;
        }

        /// <summary>
        /// Prune Method of VideoSyncInfo
        /// </summary>
        /// <param name="pruneInfos"></param>
        /// <returns></returns>
        public VideoSyncInfo Prune(IEnumerable<IPruneInfo> pruneInfos)
        {
            // Returns a new instance. The clips it processes are the same objects this instance
            // holds, so clearing and post-processing their sync points also changes them here.
            return PostProcessSyncInfo(pruneInfos);
        }

        /// <summary>
        /// Unhooks the old clips through their ClearSubscriptions before dropping them. files is
        /// read only after the Clear, so it must not be a lazy query over this instance's own list.
        /// </summary>
        public void Reset(IEnumerable<VideoFile> files)
        {
            foreach (var f in _videoFiles)
            {
                f.ClearSubscriptions();
            }

            _videoFiles.Clear();
            _videoFiles.AddRange(files);
            _videoFiles.Sort();
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Run through Sync Info and check for bounds (must be sorted be FENVEZAPosition) 
        /// </summary>
        /// <returns>SyncInfo</returns>
        public VideoSyncInfo PostProcessSyncInfo(IEnumerable<IPruneInfo> segments)
        {
            // Starts from the filtered view, so StreamNo and OnlyReady decide which clips take
            // part. Only VideoPath is carried over; ServerVideoPath, VideoHost, IsOnWeb and
            // AccessCode stay at their defaults on the result.
            VideoSyncInfo result = new VideoSyncInfo(VideoFiles);
            result.VideoPath = VideoPath;

            // These bounds carry from one clip to the next within a pass.
            DateTime previousPcPos, previousFENVEZAPos;
            previousFENVEZAPos = DateTime.MinValue;
            previousPcPos = DateTime.MinValue;

            ushort currentStreamNo = 0;
            
            // The first pass handles stream 0 only, in the result's sorted order.
            foreach (VideoFile vf in result.VideoFiles.Where(x => x.StreamNo == 0))
            {
                if (vf.CalculatedVideoDuration > TimeSpan.Zero)
                {
                    // A sync whose FENVEZA span is at least ten times the clip's computed length is
                    // treated as invalid and its points are dropped. For example, a 60 s clip
                    // synced across 600 s of FENVEZA is skipped. The guard above keeps clips whose
                    // computed length is zero or unknown out of this test.
                    if (vf.FENVEZADuration >= TimeSpan.FromSeconds(10 * vf.CalculatedVideoDuration.TotalSeconds))
                    {
                        _logger.Info("Skipping Video file, invalid sync = " + vf.VideoFileName);
                        vf.SyncPoints.Clear();
                        continue;
                    }
                }

                if (currentStreamNo != vf.StreamNo)
                {
                    currentStreamNo = vf.StreamNo;
                    previousFENVEZAPos = DateTime.MinValue;
                    previousPcPos = DateTime.MinValue;
                }

                // The previous PC and FENVEZA positions are passed by ref from one file to the next,
                // so each clip is bounded by the one before it in the same stream.
                vf.PostProcessSyncPoints(ref previousPcPos, ref previousFENVEZAPos);
            }

            // The bounds are reset so that stream 1 clips are not limited by the last stream 0
            // clip. Clips of streams other than 0 and 1 are not post-processed, but they still go
            // through segment matching.
            previousFENVEZAPos = DateTime.MinValue;
            previousPcPos = DateTime.MinValue;

            currentStreamNo = 1;
            var vfs = result.VideoFiles.Where(x => x.StreamNo == 1).ToArray();
            foreach (var vf in vfs)
            {
                // Unlike the stream 0 pass, a clip skipped here is not passed over.
                // PostProcessSyncPoints still runs on it, with its sync points already cleared.
                if (vf.CalculatedVideoDuration > TimeSpan.Zero &&
                    vf.FENVEZADuration >= TimeSpan.FromSeconds(10 * vf.CalculatedVideoDuration.TotalSeconds))
                {
                    _logger.Info("Skipping Video file, invalid sync = " + vf.VideoFileName);
                    vf.SyncPoints.Clear();
                }
                else if (currentStreamNo != vf.StreamNo)
                {
                    currentStreamNo = vf.StreamNo;
                    previousFENVEZAPos = DateTime.MinValue;
                    previousPcPos = DateTime.MinValue;
                }

                vf.PostProcessSyncPoints(ref previousPcPos, ref previousFENVEZAPos);
            }
            // Each clip is cut down to the prune ranges of its stream, and the pieces then replace
            // the result's list.
            var newVideoFiles = _MatchVideoFilesWithSegments(result.VideoFiles, segments);

            result.Reset(newVideoFiles);

            return result;
        }

        /// <summary>
        /// Handles streams in ascending order. Each range where a clip meets a merged prune range
        /// becomes a new clip with the same name, stream and subfolder, a new VideoSegmentId, and
        /// only the sync points that fall inside the range. The returned list comes from an
        /// instance whose StreamNo is null and OnlyReady is false, so it is not filtered.
        /// </summary>
        private IEnumerable<VideoFile> _MatchVideoFilesWithSegments(IList<VideoFile> videoFiles, IEnumerable<IPruneInfo> segments)
        {
            VideoSyncInfo result = new VideoSyncInfo();
            // grouping everything by stream no
            var streams = videoFiles.Select(v => v.StreamNo).Distinct().ToList();
            streams.Sort();

            // Turns segments into a list once, because it is filtered again for each stream.
            var pruneInfos = segments as IList<IPruneInfo> ?? segments.ToList();

            foreach (var streamNo in streams)
            {
                // The stream number is shifted by one before the cast, so stream 0 is matched
                // against flag value 1 and stream 1 against flag value 2.
                VideoStreamFlags pruneStream = (VideoStreamFlags)(streamNo + 1);

                var videoSegments = videoFiles.Where(v => v.StreamNo == streamNo);
                // merging the prunes by flag
                // multiple Ranges are missing Flag and StreamNo, so we need for all effect to
                // consider them part of this stream
                var prunes = pruneInfos
                    .Where(p =>
                        p.PruneVideoType.ToVideoStreamFlags().HasFlag(pruneStream)
                    )
                    .Merge((x, y) => true);

                // Clips are passed as the left side of the intersection, which is why each range's
                // Left is cast back to VideoFile below.
                var ranges = RangeExtensions.Intersect<DateTime>(videoSegments, prunes).ToList();

                foreach (Toolbox.Utils.IntersectRange<DateTime> range in ranges)
                {
                    VideoFile sync = (VideoFile)range.Left;
                    VideoFile videoS = new VideoFile(sync.VideoFileName, sync.StreamNo) { VideoSegmentId = Guid.NewGuid(), Subfolder = sync.Subfolder };
                    foreach (var entry in sync.GetSyncPointsInRange(range))
                    {
                        // since we are looping over a queue, every entry is ordered(just make sure to have the source ordered)
                        // so we can add them at the end without having to resort it again later
                        videoS.Add_sortingAtTheEnd(entry);
                    }
                    // Pieces are appended unsorted, and the whole list is sorted once after the
                    // loop.
                    result.Add_NoSort(videoS);
                }
            }
            result.SortVideoFiles();
            return result.VideoFiles;
        }

        /// <summary>
        /// Returns a path to app video source depending on the settings
        /// </summary>
        /// <param name="currentVideoFile"></param>
        /// <returns></returns>
        public string GetVideoSource(VideoFile currentVideoFile)
        {
            // The setting is read on every call. A missing value, or one bool.TryParse rejects
            // such as "yes", counts as false. When it is true, the local path is used even if
            // IsOnWeb is set.
            bool useAbsoluteVideoPaths = false;
            string useAbsoluteVideoPath = ConfigurationManager.AppSettings["UseAbsoluteVideoPath"];

            if (useAbsoluteVideoPath == null ||
                !bool.TryParse(useAbsoluteVideoPath, out useAbsoluteVideoPaths))
            {
                // Covers the null case; TryParse already leaves false behind when parsing fails.
                useAbsoluteVideoPaths = false;
            }

            if (useAbsoluteVideoPaths)
            {
                return _GetLocalVideoSource(currentVideoFile);
            }

            if (IsOnWeb)
            {
                return _GetWebVideoSource(currentVideoFile);
            }

            return _GetLocalVideoSource(currentVideoFile);
        }

        /// <summary>
        /// A non-empty ServerVideoPath takes precedence over VideoPath. For example, "D:\video"
        /// with Subfolder "s1" and file "a.mp4" gives "D:\video\s1\a.mp4". Path.Combine throws if
        /// Subfolder is null.
        /// </summary>
        private string _GetLocalVideoSource(VideoFile currentVideoFile)
        {
            if (String.IsNullOrEmpty(ServerVideoPath))
                return Path.Combine(VideoPath, currentVideoFile.Subfolder, currentVideoFile.VideoFileName);
            else
                return Path.Combine(ServerVideoPath, currentVideoFile.Subfolder, currentVideoFile.VideoFileName);
        }

        /// <summary>
        /// Appends "/" to VideoHost itself, so the stored property changes on the first call.
        /// VideoPath and Subfolder are each given forward slashes, a trailing slash and no leading
        /// slash. For example, a VideoHost ending in "/" with VideoPath "\videos", Subfolder "s1"
        /// and file "a.mp4" gives the path /videos/s1/a.mp4 with the query a set to AccessCode.
        /// </summary>
        private string _GetWebVideoSource(VideoFile currentVideoFile)
        {
            if (!VideoHost.EndsWith("/") && VideoHost.Length > 0)
            {
                VideoHost += "/";
            }

            string part1 = VideoPath.Replace("\\", "/");
            if (!part1.EndsWith("/") && part1.Length > 0)
            {
                part1 += "/";
            }
            if (part1.StartsWith("/"))
            {
                part1 = part1.Substring(1);
            }

            string part2 = currentVideoFile.Subfolder.Replace("\\", "/");
            if (!part2.EndsWith("/") && part2.Length > 0)
            {
                part2 += "/";
            }
            if (part2.StartsWith("/"))
            {
                part2 = part2.Substring(1);
            }


            Uri url = new Uri(VideoHost + part1 + part2);
            // The Uri is taken apart and rebuilt so that the file name can be added to its path
            // and the access code set as the query.
            UriBuilder builder = new UriBuilder(url.Scheme, url.Host, url.Port, url.PathAndQuery + currentVideoFile.VideoFileName, String.Format("?a={0}", AccessCode));

            return builder.Uri.ToString();
        }

        /// <summary>
        /// DateTime.MinValue is passed back unchanged. Because the closest clip is used, a time
        /// that falls in a gap between clips is still converted through the nearest one. The result
        /// is written by the clip's FENVEZAPosToVideoPos through the ref argument.
        /// </summary>
        public DateTime FENVEZAToPCTime(DateTime fenvezaTime)
        {
            if (fenvezaTime == DateTime.MinValue)
            {
                return fenvezaTime;
            }

            var currentVideoFile = GetVideoFile(fenvezaTime, true);
            // there is no Pc Position so no adjustment can be done
            if (currentVideoFile == null) return fenvezaTime;

            DateTime ret = default(DateTime);
            currentVideoFile.FENVEZAPosToVideoPos(fenvezaTime, ref ret);
            return ret;
        }

        public DateTime PCToFENVEZATime(DateTime pcTime)
        {
            // This overload drops the success flag, so a failed conversion simply returns pcTime
            // unchanged.
            DateTime fenveza = pcTime;
            PCToFENVEZATime(pcTime, out fenveza);
            return fenveza;
        }

        public bool PCToFENVEZATime(DateTime pcTime, out DateTime fenveza)
        {
            // The closest clip is accepted, so PC times between clips are still converted through
            // the nearest one.
            VideoFile file = _GetVideoFileByPcPos(pcTime, true);
            if (file == null)
            {
                // With no clip, the PC time is returned as the FENVEZA time and false reports that
                // nothing was converted.
                fenveza = pcTime;
                return false;
            }
            fenveza = file.PCPosToFENVEZAPos(pcTime);
            return true;
        }

        public IEnumerable<ushort> StreamNos
        {
            get
            {
                // Reads the full list, ignoring StreamNo, and returns each stream number once in
                // ascending order. The query is lazy, so it reflects the list at the moment it is
                // enumerated.
                return _videoFiles.Select(s => s.StreamNo).Distinct().OrderBy(f => f);
            }
        }

        /// <summary>
        /// Dump VideoSyncInfo to Console
        /// </summary>
        public void __dump()
        {
            // For each filtered clip, prints its name, then one tab-separated line per sync point:
            // the FENVEZA and PC positions as times of day with milliseconds, and the video
            // position in seconds.
            foreach( var vf in VideoFiles ) {
                Console.WriteLine(vf.VideoFileName);
                foreach( var sp in vf.SyncPoints ) {
                    Console.WriteLine("{0:HH:mm:ss.fff}\t{1:HH:mm:ss.fff}\t{2}", sp.FENVEZAPosition, sp.PcPosition, sp.VideoPosition.TotalSeconds);
                }
            }
        }

        /// <summary>
        /// Returns true when any filtered clip name here also appears in other's filtered view,
        /// ignoring case. Any exception, including the one thrown when other is null, is logged,
        /// and false is returned.
        /// </summary>
        public bool DetectDuplicateFilename(VideoSyncInfo other)
        {
            try
            {
                foreach (var file in VideoFiles)
                {
                    if (other.FindVideoFile(file.VideoFileName))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return false;
        }

        public bool FindVideoFile(string videoFileName)
        {
            foreach (var file in VideoFiles)
            {
                // Compares with invariant culture and ignores case, so "A.mp4" matches "a.MP4".
                if (String.Equals(file.VideoFileName, videoFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Initialize SyncInfo with SyncPoints
        /// </summary>
        /// <param name="syncPoints"></param>
        public void InitFromSyncPoints(VideoFENVEZASyncPoint[] syncPoints)
        {
            // Every point is checked before anything changes, so one bad point leaves the list
            // untouched.
            if (syncPoints.Any(x => String.IsNullOrEmpty(x.VideoFileName)))
            {
                throw new Exception("Video File Name Not Set on Sync Point");
            }

            // Groups the points by stream and name without looking for existing clips, so calling
            // this on a filled instance can produce a second clip with the same name and stream.
            // The new clips get no Subfolder, and the list is not sorted. GroupBy keeps the
            // array's order within each group, so points are appended in input order without
            // resorting.
            var g = syncPoints.GroupBy(x => new { StreamNumber = x.StreamNo, VideoName = x.VideoFileName });

            foreach (var streamPoints in g)
            {
                var fileName = new VideoFile(streamPoints.Key.VideoName, streamPoints.Key.StreamNumber);
                fileName.CollectionChanged += _FileCollectionChanged;
                fileName.VideoSegmentId = Guid.NewGuid();
                _videoFiles.Add(fileName);
                foreach (var syncPoint in streamPoints)
                    fileName.Add_sortingAtTheEnd(syncPoint);
            }
        }
    }
}
