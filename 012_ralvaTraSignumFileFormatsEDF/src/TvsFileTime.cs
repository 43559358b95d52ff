/*
 * Reads a binary sync file of two fixed-size headers followed by fixed-size records, each holding
 * millisecond offsets for FENVEZA time, PC time and video position, and builds a VideoFile of sync
 * points from them; it can also overwrite those records. The constructor parses the file once.
 * While parsing it drops out-of-order records and keeps FENVEZA times strictly increasing.
 * GetVideoFile then scales video positions, drops FENVEZA times that lie too far from PC time, and
 * adds start and end points. The static helpers walk a list of files in order and hand each new
 * TvsFile the previous one, so the FENVEZA high-water mark carries across files. They yield only
 * files that fall near the requested FENVEZA window.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.LittleHelper.Video;
using log4net;
using System;
using System.Configuration;
using System.Globalization;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// Reads a .tvs sync file and turns its sync points into a VideoFile that links video position,
    /// PC clock time and FENVEZA time.
    /// </summary>
    public class TvsFile
    {
        /// <summary>
        /// Largest gap allowed between an FENVEZA time and its PC time before the FENVEZA time is
        /// discarded.
        /// </summary>
        private static readonly TimeSpan _maxFENVEZAOffset;

        private TvsFile _previous;
        private static ILog _logger;

        private VideoSyncPointFactory _syncFactory;

        private VideoHelper _videoHelper;

        static TvsFile()
        {
            _logger = log4net.LogManager.GetLogger(typeof(TvsFile));
            int maxFENVEZAOffset;
            // The allowed FENVEZA-to-PC gap is shared by every instance. It is read in seconds
            // from the TvsFileMaxFENVEZAOffset app setting and falls back to 3600 seconds when the
            // setting is missing or not an integer.
            if (!int.TryParse(ConfigurationManager.AppSettings["TvsFileMaxFENVEZAOffset"], out maxFENVEZAOffset))
            {
                maxFENVEZAOffset = 3600;
            }
            _maxFENVEZAOffset = TimeSpan.FromSeconds(maxFENVEZAOffset);
        }

        internal string Path { get; private set; }
        internal HeaderA HeaderA { get; private set; }
        internal HeaderB HeaderB { get; private set; }
        internal IEnumerable<TrackitVideoSync> SyncPoints { get; private set; }
        internal DateTime FENVEZAStartTime { get; private set; }
        /// <summary>
        /// Holds midnight of the header's start date. Every record's PCTimems is an offset from it,
        /// both when reading and in UpdateFile.
        /// </summary>
        internal DateTime PCStartTime { get; private set; }


        /// <summary>
        /// Set when parsing the file or building the VideoFile throws; ErrorMessage then holds the
        /// reason.
        /// </summary>
        internal bool Corrupt { get; private set; }
        internal string ErrorMessage { get; private set; }
        internal string VideoExtension { get; private set; }
        internal string VideoFileName { get; private set; }
        internal string VideoFilePath { get; private set; }
        /// <summary>
        /// The last non-zero ms EDF+ time position of a Sync Point previously read
        /// </summary>
        public int LastEdfms { get; private set; }
        /// <summary>
        /// The last ms PC Time position of a Sync Point previously read
        /// </summary>
        public int LastPCTimems { get; private set; }

        /// <param name="path"></param>
        /// <param name="fenvezaStartTime"></param>
        /// <param name="previous"> used to keep track of high-water LastEdfms</param>
        public TvsFile(string path, DateTime fenvezaStartTime, TvsFile previous, string videoExtension = null)
        {
            // -1 means nothing has been read yet, so a first record with PCTimems 0, or with Edfms
            // above 0, still counts as newer.
            LastEdfms = -1;
            LastPCTimems = -1;
            if (previous != null)
            {
                // Only the EDF high-water mark carries over from the previous file, so FENVEZA times
                // keep increasing across files. The PC time mark starts fresh for each file.
                this.LastEdfms = previous.LastEdfms;
            }
            this.FENVEZAStartTime = fenvezaStartTime;

            HeaderA headerA;
            HeaderB headerB;

            // Parsing runs before Path is assigned and uses the path argument. On failure it still
            // returns the records read so far and leaves Corrupt set.
            SyncPoints = _GetSyncFromFile(path, out headerA, out headerB);
            this.HeaderA = headerA;
            this.HeaderB = headerB;


            Path = path;
            // determine the full path to video file from file name
            VideoExtension = videoExtension;
            // The video is expected beside the sync file under the same name. When the caller
            // gives no extension, ".avi" is used.
            VideoFilePath = System.IO.Path.ChangeExtension(this.Path, VideoExtension ?? ".avi");
            VideoFileName = System.IO.Path.GetFileName(VideoFilePath);
            _syncFactory = new VideoSyncPointFactory(VideoFileName);

            _videoHelper = new VideoHelper();
        }

        public VideoFile GetVideoFile()
        {
            try
            {
                var videoFile = new VideoFile(this.VideoFileName);
                string sFileName = System.IO.Path.GetFileNameWithoutExtension(this.VideoFileName);
                // The video's first PC position is parsed from the text after the last underscore
                // in the video file name, as 12 digits in yyMMddHHmmss order. With no underscore,
                // LastIndexOf gives -1 and the whole name is parsed. Any other shape throws and
                // ends in the catch below.
                int nDaySeparator = sFileName.LastIndexOf('_');

                DateTime firstPCPos;
                if (DateTime.TryParseExact(sFileName.Substring(nDaySeparator + 1), "yyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstPCPos))
                {
                    videoFile.FirstPCPosition = firstPCPos;
                }
                else
                {
                    throw new FormatException("the name of the tvs file is invalid: " + this.VideoFilePath);
                }

                videoFile.VideoDurationInPCTime = this.HeaderA.VideoDurationFromMS;

                // The header duration and the duration measured from the video each fill in for
                // the other when one of them is zero. A measured 0 seconds means the video is
                // missing or could not be measured.
                var videoDurationInSeconds = _GetVideoDurationFromFile();

                if (videoFile.VideoDurationInPCTime == TimeSpan.Zero && videoDurationInSeconds > 0)
                {
                    videoFile.VideoDurationInPCTime = TimeSpan.FromSeconds(videoDurationInSeconds);
                }
                if (videoDurationInSeconds == 0 && videoFile.VideoDurationInPCTime > TimeSpan.Zero)
                {
                    videoDurationInSeconds = videoFile.VideoDurationInPCTime.TotalSeconds;
                }
                if (videoDurationInSeconds > 0)
                {
                    videoFile.VideoDuration = Toolbox.Utils.Tools.FromSeconds(videoDurationInSeconds);
                }

                // Scale stretches record video positions to the measured video length. It applies
                // only when the header has a duration, all TotalSyncEvents records survived
                // parsing, and a measured duration exists. Example: a measured 610 s against a
                // header 600 s gives 1.01667, so a record at 300000 ms maps to 305000 ms. When the
                // measured duration was only copied from the header, scale works out to 1.
                double scale = 1.0;
                
                if (this.HeaderA.VideoDurationFromMS > TimeSpan.Zero)
                {
                    if( this.HeaderA.TotalSyncEvents == SyncPoints.Count() && 
                        videoDurationInSeconds > 0)
                    {
                        scale = (double)(videoDurationInSeconds / this.HeaderA.VideoDurationFromMS.TotalSeconds);
                    }
                }

                foreach (var syncEvent in this.SyncPoints)
                {
                    if (syncEvent.Edfms >= 0 && syncEvent.Videoms >= 0)
                    {
                        var fenvezaTimeAlreadyKnown = DateTime.MinValue;
                        // The TimeSpan constructor takes whole milliseconds, so the scaled value
                        // is truncated toward zero.
                        var videoIndexedTime = new TimeSpan(0, 0, 0, 0, (int)(syncEvent.Videoms * scale));
                        // PCTimems counts from midnight of the header date, so a record at
                        // 37800000 ms maps to 10:30 that day.
                        var pcTime = this.PCStartTime + TimeSpan.FromMilliseconds(syncEvent.PCTimems);
                        // An Edfms of 0 means there is no FENVEZA time, either because the file had
                        // none or because the reader cleared it as a repeat.
                        if (syncEvent.Edfms > 0)
                        {
                            var offset = new TimeSpan(0, 0, 0, 0, syncEvent.Edfms);
                            fenvezaTimeAlreadyKnown = (this.FENVEZAStartTime + offset);

                            // If there's an offset > _maxFENVEZAOffset between the FENVEZA we've computed and
                            // the PC time we have, something's wrong. Throw away the FENVEZA time we computed.
                            if ((fenvezaTimeAlreadyKnown - pcTime).Duration() > _maxFENVEZAOffset)
                            {
                                fenvezaTimeAlreadyKnown = DateTime.MinValue;
                            }
                        }
                        // Points with negative FENVEZA or video values are left out altogether.
                        videoFile.Add(this._syncFactory.Create(fenvezaTimeAlreadyKnown, pcTime, videoIndexedTime));
                    }
                }

                // The added start and end points need at least one raw record with all three times
                // above zero.
                if (SyncPoints.Count(s => s.Edfms > 0 && s.Videoms > 0 && s.PCTimems > 0) > 0)
                {
                    // Picks the first complete point whose next point's FENVEZA time is more than 10
                    // ms later, which passes over bunched or duplicated points.
                    var firstSyncWithTimes = videoFile.VideoSyncPoints.Where((s, i) =>
                        s.FENVEZAPosition > DateTime.MinValue &&
                        i < videoFile.SyncCount - 1 && videoFile.VideoSyncPoints[i + 1].FENVEZAPosition - s.FENVEZAPosition > TimeSpan.FromMilliseconds(10d) &&
                        s.VideoPosition > TimeSpan.Zero &&
                        s.PcPosition > DateTime.MinValue).FirstOrDefault();
                    if (firstSyncWithTimes != null)
                    {
                        var pcPosition = firstSyncWithTimes.PcPosition;
                        // Steps back from the reference point's PC time by its video position in
                        // unscaled seconds. For a PC time of 10:00:30, a video position of 30 s
                        // and scale 1, this gives 10:00:00.
                        var fenvezaPosition = pcPosition.AddSeconds(-firstSyncWithTimes.VideoPosition.TotalSeconds / scale);
                        var scaled = _GetVideoStartShift();
                        // Adds a point for the video start, shifted by _GetVideoStartShift, with
                        // its FENVEZA time offset by the reference point's PC-to-FENVEZA offset.
                        videoFile.Add(_syncFactory.Create(fenvezaPosition - firstSyncWithTimes.Offset, fenvezaPosition, scaled));
                    }
                    if (videoDurationInSeconds > 0)
                    {
                        // Mirrors the start search from the other end: it takes the last complete
                        // point whose FENVEZA time is more than 10 ms after the previous point's.
                        var lastSyncWithTimes = videoFile.VideoSyncPoints.Where((s, i) =>
                            s.FENVEZAPosition > DateTime.MinValue &&
                            i > 0 && s.FENVEZAPosition - videoFile.VideoSyncPoints[i - 1].FENVEZAPosition > TimeSpan.FromMilliseconds(10d) &&
                            s.VideoPosition > TimeSpan.Zero &&
                            s.PcPosition > DateTime.MinValue).LastOrDefault();
                        if (lastSyncWithTimes != null)
                        {
                            var pcPosition = lastSyncWithTimes.PcPosition;
                            // Steps forward from that point's PC time by the remaining video
                            // length. With the video at 580 s of 600 s and scale 1, it adds 20 s.
                            // VideoDuration is only set when a duration is known, which the
                            // enclosing check guarantees.
                            var fenvezaPosition = pcPosition.AddSeconds((videoFile.VideoDuration - lastSyncWithTimes.VideoPosition).TotalSeconds / scale);
                            videoFile.Add(_syncFactory.Create(fenvezaPosition - lastSyncWithTimes.Offset, fenvezaPosition, videoFile.VideoDuration));
                        }
                    }
                }

                // When the first video position is not zero, anchors position zero to the PC time
                // parsed from the file name, with no FENVEZA time.
                if (videoFile.FirstVideoPosition != TimeSpan.Zero)
                {
                    //add sync point at beginning of video
                    videoFile.Add(_syncFactory.Create(
                        DateTime.MinValue,
                        videoFile.FirstPCPosition,
                        TimeSpan.Zero));
                }
                // An end point is added only when two things hold. The last point must be more
                // than 100 ms short of the video end. The last PC position must also miss the
                // expected end (first PC position plus duration in PC time) by more than 1 s in
                // either direction.
                if (videoFile.SyncCount > 0 && videoFile.VideoDuration - videoFile.LastVideoPosition > TimeSpan.FromMilliseconds(100d))
                {
                    if ((videoFile.LastPCPosition - (videoFile.FirstPCPosition + videoFile.VideoDurationInPCTime)).Duration() > TimeSpan.FromSeconds(1d))
                    {
                        //add sync point at end of video
                        videoFile.Add(_syncFactory.Create(
                            DateTime.MinValue,
                            videoFile.FirstPCPosition + videoFile.VideoDurationInPCTime,
                            videoFile.VideoDuration));
                    }
                }
                return videoFile;
            }
            catch (Exception exc)
            {
                // Any failure here marks the file corrupt and logs the error along with the file's
                // whole contents read as ASCII. The method then returns null, which _GetVideoFiles
                // skips.
                this.Corrupt = true;
                ErrorMessage = $"Error getting video sync info (tvs file {System.IO.Path.GetFileName(this.Path)}): {exc.Message}";
                _logger.Error(ErrorMessage);
                try
                {
                    // The empty catch keeps a failure to read the file for logging from hiding the
                    // error already logged.
                    _logger.Error("### Contents of corrupt tvs file: " + File.ReadAllText(this.Path, System.Text.Encoding.ASCII));
                }
                catch { } // intentional - we've already logged the original exception 
            }
            return null;

        }

        private double _GetVideoDurationFromFile()
        {
            // Returns 0 both when the video file is absent and when the helper throws;
            // GetVideoFile treats 0 as an unknown duration.
            if (File.Exists(VideoFilePath))
            {
                try
                {
                    return _videoHelper.GetDurationSeconds(this.VideoFilePath);
                }
                catch (Exception exc)
                {
                    _logger.Error("Failed to get video duration - TVS sync points will not be scaled", exc);
                }
            }
            return 0d;
        }

        private TimeSpan _GetVideoStartShift()
        {
            // The values below are taken from the first complete point.
            if (SyncPoints.Count(s => s.Edfms > 0 && s.Videoms > 0 && s.PCTimems > 0) > 0)
            {
                // Works on the raw parsed records, so the video offset here is unscaled.
                var sync = SyncPoints.FirstOrDefault(s => s.Edfms > 0 && s.Videoms > 0 && s.PCTimems > 0);
                // When the first point's FENVEZA time is later than the header start by more than its
                // video offset, the difference becomes the start shift. Otherwise the shift is 0.
                var delta = FENVEZAStartTime.AddMilliseconds(sync.Edfms) - this.HeaderA.StartTime;
                var vidOffset = TimeSpan.FromMilliseconds(sync.Videoms);
                // Example: the first point's FENVEZA time lies 12 s after the header start and its
                // video offset is 10 s, so the shift is 2 s. With a video offset of 15 s, the
                // shift is 0.
                if (delta > vidOffset)
                {
                    return delta - vidOffset;
                }
            }
            return TimeSpan.Zero;
        }


        public void UpdateFile(IEnumerable<VideoFENVEZASyncPoint> newSyncPoints)
        {
            // Opened write-only with no sharing, so no other handle may hold the file.
            // FileMode.Open requires the file to exist already.
            using (var reader = File.Open(this.Path, FileMode.Open, FileAccess.Write, FileShare.None))
            {
                int len = (int)reader.Length;
                reader.Position = 0;

                var bytesFromFile = new byte[len];

                int headerSize = 0;
                headerSize += Marshal.SizeOf(typeof(HeaderA));
                headerSize += Marshal.SizeOf(typeof(HeaderB));
                // Each record is encoded relative to this file's FENVEZA and PC start times, so those
                // have to be the same as when the file was read.
                var syncSize = Marshal.SizeOf(typeof(TrackitVideoSync));

                // The headers, including the record count, are left as they are. Records are
                // written one after another from the first record slot, in enumeration order. The
                // file is not truncated, so any old records past the last one written stay in
                // place.
                reader.Position = headerSize;

                foreach (var newSyncPoint in newSyncPoints)
                {
                    var newBytes = BinarySerializer.Serialize<TrackitVideoSync>(
                        new TrackitVideoSync()
                        {
                            Edfms = newSyncPoint.FENVEZAPosition == DateTime.MinValue ? 0 : (int)(newSyncPoint.FENVEZAPosition - this.FENVEZAStartTime).TotalMilliseconds,
                            PCTimems = (int)(newSyncPoint.PcPosition - this.PCStartTime).TotalMilliseconds,
                            Videoms = (int)newSyncPoint.VideoPosition.TotalMilliseconds

                        });
                    reader.Write(newBytes, 0, newBytes.Length);
                }
            }
        }


        public static IEnumerable<VideoFile> GetVideoFilesFromTvsFiles(IEnumerable<string> tvsPaths, DateTime fenvezaStartTime, DateTime fenvezaEndTime)
        {
            // Each path is used as given, so videos are expected to have the default ".avi"
            // extension.
            return _GetVideoFiles(tvsPaths, null, fenvezaStartTime, fenvezaEndTime); ;
        }

        public static IEnumerable<VideoFile> GetVideoFiles(IEnumerable<string> videoPaths, DateTime fenvezaStartTime, DateTime fenvezaEndTime)
        {
            //Make sure to order by name (hopefully alph and date order are the same)
            var tvsPaths = videoPaths.OrderBy(t => t, StringComparer.OrdinalIgnoreCase)
                .Select(t => System.IO.Path.ChangeExtension(t, ".tvs"))
                .Where(t => File.Exists(t));

            return _GetVideoFiles(tvsPaths, videoPaths, fenvezaStartTime, fenvezaEndTime);
        }


        private static IEnumerable<VideoFile> _GetVideoFiles(IEnumerable<string> tvsPaths, IEnumerable<string> videoPaths, DateTime fenvezaStartTime, DateTime fenvezaEndTime)
        {
            // As an iterator, this reads each file only when the caller asks for the next result.
            TvsFile prevTvsFile = null;
            foreach (var tvsPath in tvsPaths)
            {

                string extension = null;
                if (videoPaths != null)
                {
                    // SingleOrDefault throws if two video paths share the sync file's base name,
                    // such as one name with two extensions. When nothing matches, the default
                    // extension is used.
                    var match = videoPaths.SingleOrDefault(v =>
                                 System.IO.Path.GetFileNameWithoutExtension(v).Equals(
                                     System.IO.Path.GetFileNameWithoutExtension(tvsPath), StringComparison.OrdinalIgnoreCase));
                    if (match != null)
                    {
                        extension = System.IO.Path.GetExtension(match);
                    }

                }
                // Every file, including corrupt and skipped ones, becomes the previous file for
                // the next. This keeps the FENVEZA high-water mark rising across the whole list in
                // the given order.
                var tvsFile = new TvsFile(tvsPath, fenvezaStartTime, prevTvsFile, extension);
                prevTvsFile = tvsFile;
                // Corrupt files bypass the time window check and go straight to GetVideoFile.
                if (!tvsFile.Corrupt)
                {
                    // skip videos that definitely belong to a different FENVEZA
                    if (!((tvsFile.HeaderA.StartTime >= fenvezaStartTime &&
                        tvsFile.HeaderA.StartTime <= fenvezaEndTime) || // tvsFile starts within this FENVEZA
                        (tvsFile.HeaderA.StartTime < fenvezaStartTime && // tvsFile starts before this FENVEZA...
                        tvsFile.HeaderA.StartTime.AddMilliseconds(tvsFile.HeaderA.VideoDurationFromMS.TotalMilliseconds) >= fenvezaStartTime && // ...but doesn't end before it
                        tvsFile.HeaderA.StartTime.Add(new TimeSpan(0, 1, 0)) > fenvezaStartTime))) // tvsFile didn't start earlier than 1 minute ago
                        continue;
                }
                var videoFile = tvsFile.GetVideoFile();
                // Files whose VideoFile failed or has no sync points are not returned.
                if (videoFile != null && videoFile.SyncCount > 0)
                    yield return videoFile;
            }

        }

        List<TrackitVideoSync> _GetSyncFromFile(string tvsFile, out HeaderA headerA, out HeaderB headerB)
        {
            List<TrackitVideoSync> syncs = new List<TrackitVideoSync>();
            // The out headers start as defaults, so callers still get values when parsing throws.
            headerA = new HeaderA();
            headerB = new HeaderB();

            try
            {
                using (var reader = File.Open(tvsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    int len = (int)reader.Length;
                    reader.Position = 0;

                    var bytesFromFile = new byte[len];

                    // The whole file is read into memory, and records are cut from it by the
                    // marshalled struct sizes. The byte layout must therefore match those structs.
                    reader.Read(bytesFromFile, 0, len);
                    int index = 0;

                    int size = Marshal.SizeOf(typeof(HeaderA));
                    var allBytes = new List<byte>(bytesFromFile);

                    var curBytes = allBytes.GetRange(0, len).ToArray();
                    // HeaderA is given the whole buffer rather than a slice of its own size.
                    headerA = BinarySerializer.Deserialize<HeaderA>(curBytes);
                    index += Marshal.SizeOf(typeof(HeaderA));

                    size = Marshal.SizeOf(typeof(HeaderB));
                    headerB = BinarySerializer.Deserialize<HeaderB>(allBytes.GetRange(index, size).ToArray());
                    index += Marshal.SizeOf(typeof(HeaderB));

                    var syncSize = Marshal.SizeOf(typeof(TrackitVideoSync));

                    // PC times are measured from midnight of the header's start date; the time of
                    // day is dropped.
                    this.PCStartTime = new DateTime(headerA.StartTime.Year, headerA.StartTime.Month, headerA.StartTime.Day);
                    bool badSync = false;
                    // Reading stops at the header's TotalSyncEvents, or when the next full record
                    // would run past the end of the file, so a trailing partial record is ignored.
                    while (index + syncSize <= len && syncs.Count < headerA.TotalSyncEvents)
                    {
                        var sync = BinarySerializer.Deserialize<TrackitVideoSync>(allBytes.GetRange(index, syncSize).ToArray());
                        index += Marshal.SizeOf(typeof(TrackitVideoSync));

                        // A video position that goes backward against the last kept record drops
                        // that record and flags the file. A zero video position never triggers
                        // this.
                        if (syncs.Count > 0 && sync.Videoms > 0 && sync.Videoms < syncs.Last().Videoms)
                        {
                            _logger.Warn($"Bad Sync Event Detected");
                            // ignore this inconsistent sync point
                            badSync = true;
                        }
                        else
                        {
                            // in other cases, ignore the event that is out of order
                            // usually if sync.PCTimems < LastPCTimems
                            if (sync.PCTimems > this.LastPCTimems)
                            {
                                // Records whose PC time does not rise above the last kept one are
                                // dropped without a warning, so PCTimems of 100, 100, 90 keeps
                                // only the first.
                                this.LastPCTimems = sync.PCTimems;

                                if (sync.Edfms > 0)
                                {
                                    // A FENVEZA time not above the high-water mark, which may come
                                    // from the previous file, is cleared to 0, but the record is
                                    // kept. With a mark of 5000, values 4000 and 5000 become 0,
                                    // and 6000 raises the mark.
                                    if (sync.Edfms <= this.LastEdfms)
                                    {
                                        sync.Edfms = 0;
                                    }
                                    else
                                    {
                                        this.LastEdfms = sync.Edfms;
                                    }
                                }
                                syncs.Add(sync);
                            }
                        }
                    }
                    if (badSync)
                    {
                        // Last() cannot fail here, because the flag is only set after at least one
                        // record was kept. The header's vidSyncLengthms becomes that record's
                        // video ms as text.
                        var last = syncs.Last();
                        headerA.vidSyncLengthms = last.Videoms.ToString();
                    }
                }
            }
            catch (Exception exc)
            {
                // A short or unreadable file lands here; the records parsed before the failure are
                // still returned.
                this.Corrupt = true;
                ErrorMessage = $"Error parsing sync info from tvs file {System.IO.Path.GetFileName(tvsFile)}: {exc.Message}";
                _logger.Error($"Error parsing sync info from tvs file {tvsFile}", exc);
            }

            return syncs;
        }
    }
}
