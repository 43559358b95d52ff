/*
 * Converts between three timelines of a recorded video: position inside the video file, PC clock
 * time, and FENVEZA time. VideoFile holds a list of sync points that pair these three values, and
 * it interpolates linearly between neighbouring points. Points arrive through Add, which sorts,
 * skips duplicates and raises CollectionChanged. They can also arrive through Add_sortingAtTheEnd,
 * which should be followed by SortByFENVEZAPosAndRemoveDuplicateSyncPoints. PostProcessSyncPoints
 * then fills in missing FENVEZA times and sets the good flags. The other classes compare files by
 * name, build the named-pipe binding and endpoint for video streaming, and carry the stream
 * numbers of an exam.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.FilteringDomain;
using log4net;
using Toolbox.PellaNix;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Only members marked DataMember are serialized: the segment id, file name, stream number,
    /// subfolder, and the sync points through _VideoSyncPoint. The factory, the PC-position
    /// override, the durations and ErrorMessage are not carried across.
    /// </summary>
    [DataContract]
    public class VideoFile : IComparable<VideoFile>, INotifyCollectionChanged, IRange<DateTime>
    {
        [DataMember]
        private Guid _videoSegmentId;
        [DataMember]
        private string _videoFileName;
        [DataMember]
        private ushort _streamNo;
        [DataMember]
        private string _subfolder;

        /// <summary>
        /// The conversion methods find the neighbour of a match by taking the next index in this
        /// list. Their interpolation is only meaningful if the list is ordered along the timeline
        /// being searched.
        /// </summary>
        private List<VideoFENVEZASyncPoint> _listVideoSync;
        /// <summary>
        /// Built on first use with the file name and stream number current at that moment. Later
        /// changes to VideoFileName or StreamNo do not rebuild it.
        /// </summary>
        private VideoSyncPointFactory _factory;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(VideoFile));
        /// <summary>
        /// An override set through FirstPCPosition. While it is null, the first sync point's PC
        /// time is used instead.
        /// </summary>
        private DateTime? _firstPCPosition;

        /// <summary>
        /// This is the serialization surface for the points. DataContractSerializer does not run
        /// constructors, so the list is still null when the setter is called during deserialization
        /// and is created here. A second set appends to the list rather than replacing it. The
        /// getter returns a new array.
        /// </summary>
        [DataMember]
        private VideoFENVEZASyncPoint[] _VideoSyncPoint
        {
            get { return _listVideoSync.ToArray(); }
            set
            {
                if (_listVideoSync == null)
                    _listVideoSync = new List<VideoFENVEZASyncPoint>();
                _listVideoSync.AddRange(value);
                _listVideoSync.Sort();
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Lazy creation, so files that never call GetSyncPointsInRange never build a factory.
        /// </summary>
        private VideoSyncPointFactory _Factory
        {
            get
            {
                if (_factory == null)
                    _factory = new VideoSyncPointFactory(VideoFileName, StreamNo);
                return _factory;
            }
        }

        /// <summary>
        /// VideoFileName is assigned before the list exists, so SyncPoints is null and the setter's
        /// loop over points is skipped. The stream number goes into the field directly.
        /// </summary>
        public VideoFile(string videoFileName, UInt16 streamNo = 0)
        {
            VideoSegmentId = Guid.NewGuid();
            VideoFileName = videoFileName;
            _listVideoSync = new List<VideoFENVEZASyncPoint>();
            _streamNo = streamNo;
        }

        /// <summary>
        /// Chains with stream number 0. The given points are added without the stream-number check
        /// and without having their file name rewritten, because the name was set while the list
        /// was still empty.
        /// </summary>
        public VideoFile(string videoFileName, VideoFENVEZASyncPoint[] points)
            : this(videoFileName)
        {
            VideoSegmentId = Guid.NewGuid();
            _listVideoSync.AddRange(points);
            _listVideoSync.Sort();
        }
        /// <summary>
        /// Counts every point, whether or not it has a FENVEZA position or is flagged good.
        /// </summary>
        public int SyncCount { get { return _listVideoSync.Count; } }
        /// <summary>
        /// Walks the points in their current list order and keeps only usable ones. A point that
        /// already has an FENVEZA position stays only if that position is later than lastFENVEZAStart, and
        /// it becomes the new anchor. Both ref values carry the last anchor out, so the next file
        /// can continue from it.
        /// </summary>
        public void PostProcessSyncPoints(ref DateTime lastPC, ref DateTime lastFENVEZAStart)
        {
            // Survivors are collected in a new list, so dropped points disappear when it replaces
            // the old one. The original order is kept.
            List<VideoFENVEZASyncPoint> newList = new List<VideoFENVEZASyncPoint>();
            foreach (VideoFENVEZASyncPoint point in _listVideoSync)
            {
                // Cleared first so that dropped points and points with a derived FENVEZA position
                // never keep a stale good flag. Only points with their own FENVEZA position are marked
                // good.
                point.IsGoodSyncPoint = false;

                // A point whose FENVEZA position is already set is treated as an anchor candidate.
                // The video position must not be negative.
                if (point.FENVEZAPosition != DateTime.MinValue && point.VideoPosition >= TimeSpan.Zero)
                {
                    if (point.FENVEZAPosition <= lastFENVEZAStart)
                        continue;//Skip point if fenveza position is less than or equal to lastFENVEZAStart. Point is bad

                    point.IsGoodSyncPoint = true;

                    // Only real anchors move lastPC and lastFENVEZAStart. Derived points below
                    // never update them, so each derived time is measured from the latest real
                    // anchor.
                    lastPC = point.PcPosition;
                    lastFENVEZAStart = point.FENVEZAPosition;
                }

                else if (point.VideoPosition >= TimeSpan.Zero)
                {
                    // Without an earlier anchor, the PC time is taken as the FENVEZA time. With one,
                    // the FENVEZA time is derived from the PC clock gap. Example: anchor PC 10:00:00
                    // and FENVEZA 09:59:58, point PC 10:00:05, gives FENVEZA 10:00:03.
                    if (lastFENVEZAStart != DateTime.MinValue && lastPC > DateTime.MinValue && point.PcPosition > DateTime.MinValue)
                    {
                        TimeSpan calcDifference = point.PcPosition - lastPC;
                        // A point at or before the anchor's PC time would land at or before
                        // lastFENVEZAStart, so it is dropped.
                        if (calcDifference <= TimeSpan.Zero)
                            continue; //Skip point if calculated difference is less than or equal to 0. Point is bad
                        point.FENVEZAPosition = lastFENVEZAStart + calcDifference;
                    }
                    else
                        point.FENVEZAPosition = point.PcPosition;
                }
                else
                {
                    // Points with a negative video position are logged and left out of the new
                    // list.
                    _logger.InfoFormat("Negative video position for video file: {0}", point.VideoFileName);
                    continue;//Skip point with negative video position
                }
                newList.Add(point);//all the points that are not skipped are added here except bad points
            }
            // The new list is not re-sorted. It keeps the order the loop walked in.
            _listVideoSync = newList;
        }

        /// <summary>
        /// Changing the stream number does not re-check the points already held or rebuild
        /// _factory.
        /// </summary>
        public UInt16 StreamNo { get { return _streamNo; } set { _streamNo = value; } }
        public Guid VideoSegmentId { get { return _videoSegmentId; } set { _videoSegmentId = value; } }

        /// <summary>
        /// The setter rewrites the file name of every point already held. This keeps it in line
        /// with Add, which also stamps the name on new points.
        /// </summary>
        public string VideoFileName
        {
            get { return _videoFileName; }
            set
            {
                _videoFileName = value;
                if (SyncPoints != null)
                {
                    foreach (VideoFENVEZASyncPoint point in SyncPoints)
                        point.VideoFileName = value;
                }
            }
        }
        /// <summary>
        /// If specified, the video file is stored in this subfolder of the main video folder (for substring streams).
        /// </summary>
        public string Subfolder { get { return _subfolder ?? ""; } set { _subfolder = value; } }
        /// <summary>
        /// Returns the first point by list position, not the smallest video position. Returns zero
        /// for an empty list.
        /// </summary>
        public TimeSpan FirstVideoPosition
        {
            get
            {
                if (_listVideoSync.Count == 0)
                    return TimeSpan.Zero;
                return _listVideoSync.FirstOrDefault().VideoPosition;
            }
        }
        /// <summary>
        /// Returns the last point by list position. Returns zero for an empty list.
        /// </summary>
        public TimeSpan LastVideoPosition
        {
            get
            {
                if (_listVideoSync.Count == 0)
                    return TimeSpan.Zero;
                return _listVideoSync.LastOrDefault().VideoPosition;
            }
        }

        /// <summary>
        /// With no points, the start time is read from the file name. The text after the last
        /// underscore is tried as yyMMddHHmmss. Then the text after the first underscore is tried
        /// as yyyy-MM-dd_HH_mm_ssZ, which itself contains underscores. Both use the invariant
        /// culture. If the name is empty or neither format parses, MinValue is returned.
        /// </summary>
        public DateTime FENVEZAStart
        {
            get
            {
                var p = _listVideoSync.FirstOrDefault();
                if (p == null)
                {
                    var viFile = Path.GetFileNameWithoutExtension(VideoFileName);
                    DateTime d;

                    if (string.IsNullOrEmpty(VideoFileName) || (!DateTime.TryParseExact(viFile.Substring(viFile.LastIndexOf('_') + 1), "yyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) && !DateTime.TryParseExact(viFile.Substring(viFile.IndexOf('_') + 1), "yyyy-MM-dd_HH_mm_ssZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)))
                        return DateTime.MinValue;
                    else
                        return d;
                }

                // The first point has no FENVEZA position, so its PC time is shifted by the Offset of
                // the first point that has one.
                if (p.FENVEZAPosition == DateTime.MinValue)
                {
                    var firstPosition = p.PcPosition;
                    var firstFENVEZAPosition = _listVideoSync.FirstOrDefault(s => s.FENVEZAPosition > DateTime.MinValue);
                    if (firstFENVEZAPosition != null)
                        firstPosition -= firstFENVEZAPosition.Offset;
                    return firstPosition;
                }

                // Otherwise the first point's own FENVEZA time is the start.
                return p.FENVEZAPosition;
            }
        }

        /// <summary>
        /// Mirrors FENVEZAStart from the end of the list. With no points there is no fallback to
        /// the file name; it returns MinValue.
        /// </summary>
        public DateTime FENVEZAEnd
        {
            get
            {
                var p = _listVideoSync.LastOrDefault();
                if (p == null)
                    return DateTime.MinValue;

                if (p.FENVEZAPosition == DateTime.MinValue)
                {
                    var lastPosition = p.PcPosition;
                    // The last point that has a FENVEZA position supplies the Offset for a
                    // trailing point that has none.
                    var lastFENVEZAPosition = _listVideoSync.LastOrDefault(s => s.FENVEZAPosition > DateTime.MinValue);
                    if (lastFENVEZAPosition != null)
                        lastPosition -= lastFENVEZAPosition.Offset;
                    return lastPosition;
                }

                return p.FENVEZAPosition;
            }
        }

        /// <summary>
        /// Set from outside and not derived from the sync points. CalculatedVideoDuration is the
        /// value derived from them.
        /// </summary>
        public TimeSpan VideoDuration { get; set; }

        public TimeSpan VideoDurationInPCTime { get; set; }

        /// <summary>
        /// With no override and an empty list, First() throws InvalidOperationException. CompareTo
        /// catches that case.
        /// </summary>
        public DateTime FirstPCPosition
        {
            get
            {
                if (_firstPCPosition != null)
                    return _firstPCPosition.Value;
                return _listVideoSync.First().PcPosition;
            }
            set { _firstPCPosition = value; }
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty list, because Last() is used.
        /// </summary>
        public DateTime LastPCPosition { get { return _listVideoSync.Last().PcPosition; } }

        /// <summary>
        /// Takes the last point by list order. Throws on an empty list.
        /// </summary>
        public TimeSpan LastOffset { get { return _listVideoSync.Last().Offset; } }

        /// <summary>
        /// Adds a videoPostion - fenvezaPosition pair to the synchronizingList.
        /// </summary>
        /// <param name="point">The point to add</param>
        public void Add(VideoFENVEZASyncPoint point)
        {
            // Every point in a file must share its stream number. A mismatch throws before
            // anything is changed.
            if (point.StreamNo != StreamNo)
                throw new ArgumentException("The sync point has a different stream number than this file");

            // A point is a duplicate when FENVEZA, video and PC positions all match an existing
            // point. Duplicates are ignored silently, with no event.
            if (_listVideoSync.FirstOrDefault(p => p.FENVEZAPosition == point.FENVEZAPosition && p.VideoPosition == point.VideoPosition && p.PcPosition == point.PcPosition) == null)
            {
                point.VideoFileName = VideoFileName;

                _listVideoSync.Add(point);
                // The list is re-sorted on every add. Add_sortingAtTheEnd skips this for bulk
                // loads.
                _listVideoSync.Sort();
                // The event fires only when a point was actually added, and it carries that single
                // point.
                if (CollectionChanged != null)
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, point));
            }
        }
        /// <summary>
        /// Adds a videoPostion - fenvezaPosition pair to the synchronizingList. No sorting is done here.(Sorting at the end while processing sync points)
        /// </summary>
        /// <param name="point">The point to add</param>
        public void Add_sortingAtTheEnd(VideoFENVEZASyncPoint point)
        {
            // This path makes the same stream-number check as Add, but it skips the duplicate
            // check, the sort and the event.
            if (point.StreamNo != StreamNo)
                throw new ArgumentException("The sync point has a different stream number than this file");

            // The file name is stamped so that the point matches this file, as in Add.
            point.VideoFileName = VideoFileName;
            this._listVideoSync.Add(point);

        }

        /// <summary>
        /// The order matters: RemoveDuplicates only compares neighbours, so sorting by FENVEZA time
        /// first places equal times next to each other.
        /// </summary>
        public void SortByFENVEZAPosAndRemoveDuplicateSyncPoints()
        {
            SortByFENVEZAPosition();
            RemoveDuplicates();
        }

        public void Sort()
        {
            _listVideoSync.Sort();
        }

        public void SortByFENVEZAPosition()
        {
            // Orders by FENVEZA time only. Points whose FENVEZA position is MinValue sort to the
            // front.
            _listVideoSync.Sort(delegate(VideoFENVEZASyncPoint a, VideoFENVEZASyncPoint b) { return a.FENVEZAPosition.CompareTo(b.FENVEZAPosition); });
        }

        public void RemoveDuplicates()
        {
            // Walks from the end so that RemoveAt never shifts an index still to be visited. The
            // first point of each run survives. Example: with [A, A, A], i=1 removes index 2, then
            // i=0 removes index 1.
            for (int i = _listVideoSync.Count - 2; i >= 0; i -= 1)
            {
                if (_listVideoSync[i + 1].FENVEZAPosition == _listVideoSync[i].FENVEZAPosition
                    && _listVideoSync[i + 1].VideoPosition == _listVideoSync[i].VideoPosition
                    && _listVideoSync[i + 1].PcPosition == _listVideoSync[i].PcPosition)
                {
                    _listVideoSync.RemoveAt(i + 1);
                }
            }
        }

        public void Remove(VideoFENVEZASyncPoint point)
        {
            _listVideoSync.Remove(point);

            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, point));
        }

        /// <summary>
        /// Uses only points with an FENVEZA position. Between two points it interpolates linearly.
        /// Example: PC 10:00:00 and 10:00:10 map to FENVEZA 09:59:58 and 10:00:07, so PC 10:00:04 (0.4
        /// of the gap) gives 10:00:01.6. Outside the points it shifts by the nearest end point's
        /// Offset.
        /// </summary>
        public DateTime PCPosToFENVEZAPos(DateTime pcTime)
        {
            // Only points with a FENVEZA position take part, so points that still lack one cannot
            // distort the mapping.
            var syncList = _listVideoSync.Where(s => s.FENVEZAPosition > DateTime.MinValue).ToList();
            if (syncList.Count == 0)
                return new DateTime(pcTime.Ticks);

            // The match is the last point at or before pcTime. This relies on the filtered list
            // being in PC order.
            var last = syncList.LastOrDefault(x => x.PcPosition <= pcTime);
            // A time before every point is shifted by the first point's Offset.
            if (last == null)
                return pcTime - syncList.First().Offset;
            if (last.PcPosition == pcTime)
                return last.FENVEZAPosition;

            int i = syncList.IndexOf(last);
            // A time after the last point is shifted by that point's Offset.
            if (i == syncList.Count - 1)
                return pcTime - last.Offset;

            var next = syncList[i + 1];
            double track = (next.PcPosition - last.PcPosition).TotalSeconds;
            double location = (pcTime - last.PcPosition).TotalSeconds / track;

            return last.FENVEZAPosition + TimeSpan.FromSeconds(location * (next.FENVEZAPosition - last.FENVEZAPosition).TotalSeconds);
        }

        /// <summary>
        /// Uses only points with an FENVEZA position. TimeSpan.MaxValue means no video position exists
        /// for this time, but pcPosition is still set in that case. Only an exact match or
        /// interpolation between two points returns a real video position.
        /// </summary>
        public TimeSpan FENVEZAPosToVideoPos(DateTime FENVEZAPos, ref DateTime pcPosition)
        {
            // As in PCPosToFENVEZAPos, only points with a FENVEZA position are used.
            var syncList = _listVideoSync.Where(s => s.FENVEZAPosition > DateTime.MinValue).ToList();
            if (syncList.Count == 0)
            {
                try
                {
                    // With no usable points, the FENVEZA time is passed through as the PC time and
                    // no video position is reported.
                    pcPosition = new DateTime(FENVEZAPos.Ticks);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    pcPosition = FENVEZAPos;
                }
                return TimeSpan.MaxValue;
            }

            var last = syncList.LastOrDefault(x => x.FENVEZAPosition <= FENVEZAPos);
            if (last == null)
            {
                try
                {
                    // Adding the offset can leave the DateTime range and throw. The FENVEZA time is
                    // then used as the PC time.
                    pcPosition = FENVEZAPos + syncList.First().Offset;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    pcPosition = FENVEZAPos;
                }
                return TimeSpan.MaxValue;
            }
            // An exact match is the only case outside interpolation that returns a real video
            // position.
            if (last.FENVEZAPosition == FENVEZAPos)
            {
                try
                {
                    pcPosition = FENVEZAPos + last.Offset;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    pcPosition = FENVEZAPos;
                }
                return last.VideoPosition;
            }
            // LastIndexOf finds the matched point, and the point after it is the upper neighbour
            // used for interpolation.
            var i = syncList.LastIndexOf(last);
            if (i == syncList.Count - 1)
            {
                try
                {
                    pcPosition = FENVEZAPos + last.Offset;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    pcPosition = FENVEZAPos;
                }
                return TimeSpan.MaxValue;
            }
            // The same ratio drives both outputs. Example: FENVEZA 10:00:00 and 10:00:10 with
            // video 5s and 15s and PC 10:00:02 and 10:00:12. Querying 10:00:04 gives location 0.4,
            // which yields video 9s and PC 10:00:06.
            var next = syncList[i + 1];
            var track = (next.FENVEZAPosition - last.FENVEZAPosition).TotalSeconds;
            var location = (FENVEZAPos - last.FENVEZAPosition).TotalSeconds / track;
            pcPosition = last.PcPosition + TimeSpan.FromSeconds(location * (next.PcPosition - last.PcPosition).TotalSeconds);
            return last.VideoPosition + TimeSpan.FromSeconds(location * (next.VideoPosition - last.VideoPosition).TotalSeconds);
        }

        /// <summary>
        /// Works on all points, including those with no FENVEZA position. Before the first point it
        /// shifts from the first point. After the last point it returns the last FENVEZA position
        /// unchanged. pcPosition is written only when interpolating between two points.
        /// </summary>
        public DateTime VideoPosToFENVEZAPos(TimeSpan videoPos, ref DateTime pcPosition)
        {
            // A negative position returns MinValue and leaves pcPosition unchanged.
            TimeSpan videoDuration = videoPos;
            if (videoDuration < TimeSpan.Zero)
                return DateTime.MinValue;
            // Position zero returns the first point's FENVEZA time. That is MinValue if the first
            // point has none.
            if (videoDuration == TimeSpan.Zero)
                return _listVideoSync.Count == 0 ? DateTime.MinValue : _listVideoSync.First().FENVEZAPosition;

            // Both sides pass through the same Round(3) extension before being compared. The
            // exact-match test below uses the unrounded values.
            VideoFENVEZASyncPoint last = _listVideoSync.LastOrDefault(x => x.VideoPosition.TotalSeconds.Round(3) <= videoDuration.TotalSeconds.Round(3));
            if (last == null)
            {
                // Before the first point, the time is shifted by the distance from it. Example:
                // first point at video 10s and FENVEZA 10:00:10, query 4s. The offset is -6s,
                // giving 10:00:04.
                last = _listVideoSync.FirstOrDefault();
                if (last == null)
                    return DateTime.MinValue;
                var offset = videoDuration - last.VideoPosition;
                return last.FENVEZAPosition + offset;
            }
            if (last.VideoPosition == videoDuration)
                return last.FENVEZAPosition;
            int i = _listVideoSync.LastIndexOf(last);
            if (i == _listVideoSync.Count - 1)
                return last.FENVEZAPosition;

            // The interpolation uses all points, and it is the only branch that writes pcPosition.
            var next = _listVideoSync[i + 1];
            var track = (next.VideoPosition - last.VideoPosition).TotalSeconds;
            var location = (videoDuration - last.VideoPosition).TotalSeconds / track;
            pcPosition = last.PcPosition + TimeSpan.FromSeconds(location * (next.PcPosition - last.PcPosition).TotalSeconds);
            return last.FENVEZAPosition + TimeSpan.FromSeconds(location * (next.FENVEZAPosition - last.FENVEZAPosition).TotalSeconds);
        }

        /// <summary>
        /// Orders by stream number first, then by first PC time. A file whose FirstPCPosition
        /// throws is given MaxValue, so it sorts after the others in its stream.
        /// </summary>
        public int CompareTo(VideoFile other)
        {
            var result = StreamNo.CompareTo(other.StreamNo);
            if (result != 0)
                return result;
            DateTime thisFirstPCPos;
            try { thisFirstPCPos = FirstPCPosition; }
            catch { thisFirstPCPos = DateTime.MaxValue; }
            DateTime otherFirstPCPos;
            try { otherFirstPCPos = other.FirstPCPosition; }
            catch { otherFirstPCPos = DateTime.MaxValue; }

            return thisFirstPCPos.CompareTo(otherFirstPCPos);
        }

        /// <summary>
        /// Returns the end minus the start, as given by FENVEZAEnd and FENVEZAStart.
        /// </summary>
        public TimeSpan FENVEZADuration { get { return FENVEZAEnd - FENVEZAStart; } }

        /// <summary>
        /// A video position counts as in sync when a neighbouring point on either side is good.
        /// Example: points at 5s (good) and 10s (not good), query 7s: returns true. With no points
        /// it returns true. Beyond the last point it returns false.
        /// </summary>
        public bool IsVideoInSync(TimeSpan timeSpan)
        {
            if (_listVideoSync.Count == 0) return true;
            VideoFENVEZASyncPoint firstUpper = _listVideoSync.FirstOrDefault(x => x.VideoPosition >= timeSpan);
            if (firstUpper == null) return false;
            VideoFENVEZASyncPoint lastLower = _listVideoSync.LastOrDefault(x => x.VideoPosition <= timeSpan);
            if (lastLower == null)
                return firstUpper.IsGoodSyncPoint;
            return firstUpper.IsGoodSyncPoint || lastLower.IsGoodSyncPoint;
        }

        /// <summary>
        /// Exposes the live list, not a copy. Changes made through it bypass sorting, the stream
        /// check and CollectionChanged.
        /// </summary>
        internal List<VideoFENVEZASyncPoint> SyncPoints { get { return _listVideoSync; } }

        /// <summary>
        /// Drops every handler at once, for example before the file is discarded, so subscribers no
        /// longer keep receiving events.
        /// </summary>
        public void ClearSubscriptions()
        {
            CollectionChanged = null;
        }



        /// <summary>
        /// As an IRange the file spans FENVEZAStart to FENVEZAEnd and is read-only. Setting either
        /// bound throws.
        /// </summary>
        DateTime IRange<DateTime>.End
        {
            get { return FENVEZAEnd; }
            set { throw new NotSupportedException(); }
        }

        DateTime IRange<DateTime>.Start
        {
            get { return FENVEZAStart; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Returns copies of the points for which Range.Overlap with the range holds. Where these
        /// points do not reach a range boundary, a point is added there by interpolation or
        /// extrapolation through the factory. The neighbours used for that come from the good
        /// points when any exist, otherwise from all points.
        /// </summary>
        public VideoFENVEZASyncPoint[] GetSyncPointsInRange(Range<DateTime> range)
        {
            List<VideoFENVEZASyncPoint> pointsInRange =
                _listVideoSync.Where(p => Range.Overlap(p, range)).Select(
                    p => new VideoFENVEZASyncPoint(p.FENVEZAPosition, p.IsGoodSyncPoint, p.PcPosition, p.VideoPosition, p.VideoFileName, p.StreamNo)).ToList();
            List<VideoFENVEZASyncPoint> items = new List<VideoFENVEZASyncPoint>();

            List<VideoFENVEZASyncPoint> source = _listVideoSync;
            List<VideoFENVEZASyncPoint> good = _listVideoSync.Where(p => p.IsGoodSyncPoint).ToList();
            if (good.Any())
                source = good;

            // When no point lies in the range, both a neighbour before and a neighbour after are
            // needed to interpolate the two ends. If either is missing, the result is empty.
            if (!pointsInRange.Any())
            {
                VideoFENVEZASyncPoint before = source.LastOrDefault(p => p.FENVEZAPosition <= range.Start);
                VideoFENVEZASyncPoint after = source.FirstOrDefault(p => p.FENVEZAPosition >= range.End);
                if (before != null && after != null)
                {
                    items.Add(_Factory.Interpolate(before, after, range.Start));
                    items.Add(_Factory.Interpolate(before, after, range.End));
                }
            }
            else
            {
                // A start point is added only if the first point inside the range lies after
                // range.Start. Interpolation is preferred. Extrapolation from that first point is
                // used when nothing lies before the range.
                if (pointsInRange.First().FENVEZAPosition > range.Start)
                {
                    VideoFENVEZASyncPoint before = source.LastOrDefault(p => p.FENVEZAPosition <= range.Start);
                    VideoFENVEZASyncPoint after = pointsInRange.First();
                    if (before != null)
                    {
                        items.Add(_Factory.Interpolate(before, after, range.Start));
                    }
                    else
                    {
                        items.Add(_Factory.Extrapolate(after, range.Start));
                    }
                }
                items.AddRange(pointsInRange);
                // The same rule applies at the end, using the last point inside the range and the
                // first neighbour at or after range.End.
                if (pointsInRange.Last().FENVEZAPosition < range.End)
                {
                    VideoFENVEZASyncPoint before = pointsInRange.Last();
                    VideoFENVEZASyncPoint after = source.FirstOrDefault(p => p.FENVEZAPosition >= range.End);
                    if (after != null)
                    {
                        items.Add(_Factory.Interpolate(before, after, range.End));
                    }
                    else
                    {
                        items.Add(_Factory.Extrapolate(before, range.End));
                    }
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// StreamNo is assigned after construction. The new points therefore keep their own stream
        /// numbers and file names, without the check that Add makes.
        /// </summary>
        public VideoFile Copy(IEnumerable<VideoFENVEZASyncPoint> newSyncPoints)
        {
            return new VideoFile(VideoFileName, newSyncPoints.ToArray())
            {
                Subfolder = Subfolder,
                VideoSegmentId = VideoSegmentId,
                StreamNo = StreamNo
            };
        }


        /// <summary>
        /// Both ends are inclusive, and the bounds follow FENVEZAStart and FENVEZAEnd, including
        /// the file-name fallback for the start.
        /// </summary>
        public bool IsDateTimeWithin(DateTime _targetPosition)
        {
            return FENVEZAStart <= _targetPosition && _targetPosition <= FENVEZAEnd;
        }

        /// <summary>
        /// Each read builds a new array through _VideoSyncPoint, so callers cannot change the list
        /// through it.
        /// </summary>
        public VideoFENVEZASyncPoint[] VideoSyncPoints
        {
            get
            {
                return _VideoSyncPoint;
            }
        }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The value follows list order, last minus first, not the smallest and largest video
        /// position. It is zero when there are no points.
        /// </summary>
        public TimeSpan CalculatedVideoDuration
        {
            get
            {
                if (VideoSyncPoints.Length == 0)
                    return TimeSpan.Zero;

                return VideoSyncPoints.Last().VideoPosition - VideoSyncPoints.First().VideoPosition;
            }
        }

        /// <summary>
        /// Gets the sync points in the video file that are the two closest to the given time
        /// </summary>
        /// <param name="fenvezaTime">The time for which the closest sync points are to be found</param>
        /// <param name="before">The closest sync points before or at fenvezaTime</param>
        /// <param name="after">The closest sync points after or at fenvezaTime</param>
        public void GetClosestPair(DateTime fenvezaTime, out VideoFENVEZASyncPoint before, out VideoFENVEZASyncPoint after)
        {
            // Both searches assume the points are in FENVEZA order. On an exact match, before and
            // after are the same point. Either is null when no point lies on that side.
            before = VideoSyncPoints.LastOrDefault(s => s.FENVEZAPosition <= fenvezaTime);
            after = VideoSyncPoints.FirstOrDefault(s => s.FENVEZAPosition >= fenvezaTime);
        }

        public override string ToString()
        {
            return $"{FENVEZAStart} - {FENVEZAEnd}. Sync count: {SyncCount}";
        }
    }

    public class VideoFileComparer : IEqualityComparer<VideoFile>
    {
        /// <summary>
        /// Two nulls are equal. Otherwise files match when their names are equal ignoring case.
        /// </summary>
        public bool Equals(VideoFile x, VideoFile y)
        {
            if (x == null && y == null)
                return true;

            if (x == null && y != null)
                return false;

            if (x != null && y == null)
                return false;

            return x.VideoFileName.Equals(y.VideoFileName, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(VideoFile obj)
        {
            if (obj == null)
                return 0;

            // The name is lower-cased so that names differing only in case hash alike, as Equals
            // requires.
            return obj.VideoFileName.ToLower().GetHashCode();
        }
    }

    /// <summary>
    /// Server and client get matching WCF named-pipe settings from here.
    /// </summary>
    public class VideoPipeHelper
    {
        //Create Binding by different settings
        public static System.ServiceModel.Channels.Binding CreateVideoBinding(string name, bool client = false)
        {
            // Transport security on a local named pipe.
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            binding.Name = name;
            // Buffer and message limits are raised close to int.MaxValue so that large messages
            // are not rejected by the default quotas.
            binding.MaxBufferPoolSize = int.MaxValue - 1;
            binding.MaxBufferSize = int.MaxValue - 1;
            binding.MaxReceivedMessageSize = int.MaxValue - 1;
            // Receive timeout of 24 hours so an idle channel is not closed early. Only clients get
            // the 150-second send timeout; the service side keeps the default.
            binding.ReceiveTimeout = TimeSpan.FromHours(24);
            if (client)
                binding.SendTimeout = TimeSpan.FromSeconds(150);
            // Limits how deeply nested a received message may be. The other reader quotas are
            // raised close to the maximum.
            binding.ReaderQuotas.MaxDepth = 11;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue - 1;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue - 1;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue - 1;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue - 1;
            return binding;
        }

        //Create Endpoint by different settings
        public static EndpointAddress GetEndpoint(Guid instanceId)
        {
            // The instance Guid makes the pipe address unique, so a client and a service built
            // with the same Guid meet on the same pipe.
            EndpointAddress endpoint = new EndpointAddress("net.pipe://localhost/VideoStreamHelper/" + instanceId.ToString());
            return endpoint;
        }
    }

    /// <summary>
    /// Reports which video stream numbers exist for an exam. UniqueId is the exam id, and InfoType
    /// is a fixed constant.
    /// </summary>
    public class VideoStreamNumbersInfo : IInfoBase
    {
        [DataMember]
        public Guid ExamId
        {
            get;
            set;
        }

        public Guid InfoType
        {
            get
            {
                return InfoTypes.VideoStreamNumbersInfo;
            }
        }

        public string UniqueId
        {
            get
            {
                return ExamId.ToString();
            }
        }
        /// <summary>
        /// The list starts empty rather than null, so callers can add to it without creating it
        /// first.
        /// </summary>
        [DataMember]
        public List<ushort> VideoStreamNumbers
        {
            get;
            set;
        } = new List<ushort>();
    }
}
