using System;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Factory to create video FENVEZA syncpoints.
    /// </summary>
    public class VideoSyncPointFactory
    {
        /// <summary>
        /// Filename of the video
        /// </summary>
        public string VideoFileName { get; private set; }

        /// <summary>
        /// Video FENVEZA Sync Point with disambiguated StreamNo for synchronization. Used between FENVEZAVideo source
        /// (SignalMaster) and FENVEZA Master and a consuming VideoMux plugin.
        /// </summary>
        public ushort StreamNo { get; set; }

        /// <summary>
        /// Constructor for VideoSyncPointFactory.
        /// </summary>
        /// <param name="videoFileName">Filename to the factory should base generation on.</param>
        public VideoSyncPointFactory(string videoFileName, ushort? streamNo = null)
        {
            // Null and empty names are both rejected, so every point built here carries a file
            // name.
            if (string.IsNullOrEmpty(videoFileName))
                throw new ArgumentNullException("must provide video file name");
            VideoFileName = videoFileName;
            // No stream number means stream 0.
            StreamNo = streamNo ?? 0;
        }

        /// <summary>
        /// Creates a videoFENVEZA syncpoint point based on a specific DateTime (FENVEZA time)
        /// and a PC time.
        /// </summary>
        /// <param name="fenvezaTime">A specific DateTime on the FENVEZA time scale.</param>
        /// <param name="pcTime">The PC Time scale for fenvezaTime.</param>
        /// <param name="videoPos">The video position corresponding to the FENVEZA time.</param>
        /// <returns>A Video-FENVEZA SyncPoint.</returns>
        public VideoFENVEZASyncPoint Create(DateTime fenvezaTime, DateTime pcTime, TimeSpan videoPos)
        {
            // A point is good unless its FENVEZA time is MinValue. A MinValue PC time is replaced by
            // the FENVEZA time in the constructor. The factory's StreamNo overrides the default 0.
            return new VideoFENVEZASyncPoint(fenvezaTime, fenvezaTime != DateTime.MinValue, pcTime, videoPos, VideoFileName) { StreamNo = StreamNo };
        }

        /// <summary>
        /// Creates a VideoPCSyncPoint
        /// </summary>
        /// <param name="pcTime">PC time</param>
        /// <param name="videoTime">Video time</param>
        /// <returns>A VideoPCSyncPoint Sync Point</returns>
        public VideoPCSyncPoint Create(DateTime pcTime, TimeSpan videoTime, bool isGood, int streamId)
        {
            // The stream id is taken from the argument, not from the factory's StreamNo.
            return new VideoPCSyncPoint { VideoFileName = VideoFileName, VideoTime = videoTime, PCtime = pcTime, IsGood = isGood, StreamId = streamId };
        }

        /// <summary>
        /// Constructs a videoFENVEZA SyncPoint based on other video data synchronized with 
        /// an FENVEZA that was not in the desired time.
        /// </summary>
        /// <param name="point">A video FENVEZA SyncPoint SyncPoint</param>
        /// <param name="desiredFENVEZATime">Desired FENVEZA time.</param>
        /// <returns></returns>
        public VideoFENVEZASyncPoint Extrapolate(
            VideoFENVEZASyncPoint point,
            DateTime desiredFENVEZATime)
        {
            // desired + Offset equals point.PcPosition + (desired - point.FENVEZAPosition), so the
            // PC-FENVEZA gap is kept. Example: Offset +2 s and desired 10:00:30 give PC 10:00:32. The
            // file name and stream come from the factory, not from the point.
            return new VideoFENVEZASyncPoint(
                desiredFENVEZATime,
                true,
                (desiredFENVEZATime + point.Offset),
                point.VideoPosition + (desiredFENVEZATime - point.FENVEZAPosition),
                VideoFileName) { StreamNo = StreamNo };

        }

        /// <summary>
        /// From two VideoFENVEZA SyncPoint interpolates a sync point at desired fenveza time.
        /// </summary>
        /// <param name="first">The first sync point.</param>
        /// <param name="second">The second sync point.</param>
        /// <param name="desiredFENVEZATime">Desired FENVEZA time.</param>
        /// <returns>An interpolated Video-FENVEZA SyncPoint.</returns>
        /// <exception cref="ArgumentException">Throws an argument exception if the desired do not overlap with the sync</exception>
        public VideoFENVEZASyncPoint Interpolate(
            VideoFENVEZASyncPoint first,
            VideoFENVEZASyncPoint second,
            DateTime desiredFENVEZATime)
        {
            // An exact match returns the endpoint via Tools.Clone, keeping its IsGoodSyncPoint and
            // PC time. Only the file name and stream are replaced with the factory's. These checks
            // also cover a zero-length span before any division.
            if (desiredFENVEZATime == first.FENVEZAPosition)
            {
                var point = Tools.Clone(first);
                point.VideoFileName = VideoFileName;
                point.StreamNo = StreamNo;
                return point;
            }
            // Same rule for the second endpoint. This branch is reached only when the time differs
            // from the first.
            if (desiredFENVEZATime == second.FENVEZAPosition)
            {
                var point = Tools.Clone(second);
                point.VideoFileName = VideoFileName;
                point.StreamNo = StreamNo;
                return point;
            }

            // Same arithmetic as the static Interpolate. Example: points at FENVEZA 10:00:00 and
            // 10:00:10 with PC times 10:00:01 and 10:00:11; asking for 10:00:04 gives fraction 0.4
            // and PC 10:00:05.
            TimeSpan total = second.FENVEZAPosition - first.FENVEZAPosition;
            TimeSpan videoTotal = second.PcPosition - first.PcPosition;
            TimeSpan videoOffset = second.VideoPosition - first.VideoPosition;
            Range<DateTime> trangePos = new Range<DateTime>(first.FENVEZAPosition, second.FENVEZAPosition);
            if (!Range.Overlap(trangePos, new Range<DateTime>(desiredFENVEZATime, desiredFENVEZATime)))
                throw new ArgumentException("Desired time must be between first and second");

            TimeSpan desiredOffset = desiredFENVEZATime.Subtract(first.FENVEZAPosition);
            double fraction = 0;
            // After the endpoint checks, only times strictly between the points reach here, so the
            // fraction lies between 0 and 1.
            if (desiredOffset > TimeSpan.Zero)
            {
                fraction = (desiredOffset.TotalSeconds / total.TotalSeconds);
                if (fraction > 1)
                    fraction = 1;
            }
            double pcTimeInterpolated = fraction * videoTotal.TotalSeconds;
            double videoOffsetInterpolated = fraction * videoOffset.TotalSeconds;

            // The result is always marked good and carries the factory's file name and stream,
            // whatever the inputs carried.
            return new VideoFENVEZASyncPoint(
                desiredFENVEZATime,
                true,
                (first.PcPosition + Tools.FromSeconds(pcTimeInterpolated)),
                (first.VideoPosition + Tools.FromSeconds(videoOffsetInterpolated)),
                VideoFileName) { StreamNo = StreamNo };
        }
    }

}
