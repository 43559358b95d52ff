using System;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;


namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Used for VideoFENVEZASync plugin.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "VideoSyncPoint")]
    public class VideoFENVEZASyncPoint : IComparable<VideoFENVEZASyncPoint>, IEquatable<VideoFENVEZASyncPoint>, IRange<DateTime>, ralvaTra.Patient.Extensions.IInfoBase
    {
        [System.Runtime.Serialization.DataMember]
        private TimeSpan _videoPosition;
        [System.Runtime.Serialization.DataMember]
        private DateTime _pcPosition;
        [System.Runtime.Serialization.DataMember]
        private bool _isGoodSyncPoint;
        [System.Runtime.Serialization.DataMember]
        private DateTime _fenvezaStart;
        [System.Runtime.Serialization.DataMember]
        private string _videoFileName;
        [System.Runtime.Serialization.DataMember]
        private ushort _streamNo;
        public Guid InfoType
        {
            get { return InfoTypes.VideoFENVEZASyncPointInfo; }
        }
        public string UniqueId
        {
            // DateTime.ToString uses the current culture and drops sub-second parts. Points within
            // the same second share an id, and the text differs between cultures.
            get { return _fenvezaStart.ToString(); }
        }

        /// <summary>
        /// Constructor of VideoFENVEZASyncPoint
        /// </summary>
        /// <param name="fenvezaPosition">UTREP position.</param>
        /// <param name="isGoodSyncPoint">True is syncpoint is good.</param>
        /// <param name="pcPosition">PC time at this point.</param>
        /// <param name="videoPosition">Position in video file of this point.</param>
        /// <param name="videoFileName">Filename of the video.</param>
        public VideoFENVEZASyncPoint(DateTime fenvezaPosition, bool isGoodSyncPoint, DateTime pcPosition, TimeSpan videoPosition,
            string videoFileName, ushort streamNo = 0)
        {
            FENVEZAPosition = fenvezaPosition;
            IsGoodSyncPoint = isGoodSyncPoint;
            // MinValue means no PC time was given. Falling back to the FENVEZA time makes Offset zero
            // for such points.
            if (pcPosition == DateTime.MinValue)
                PcPosition = fenvezaPosition;
            else
                PcPosition = pcPosition;
            VideoPosition = videoPosition;
            VideoFileName = videoFileName;
            StreamNo = streamNo;
        }

        //---------------- Back to VideoFENVEZASyncPoint properties -------------

        /// <summary>
        /// Identifies a video / FENVEZA sync point unambiguously when multiple video streams are used for
        /// a recording in SignalMaster.
        /// </summary>
        public ushort StreamNo
        {
            get
            {
                return _streamNo;
            }
            set
            {
                _streamNo = value;
            }
        }

        /// <summary>
        /// Assumed to be in seconds. TimeSpan in main video time frame.
        /// </summary>
        public TimeSpan VideoPosition
        {
            get { return _videoPosition; }
            set { _videoPosition = value; }
        }

        /// <summary>
        /// DateTime, in the PC time frame.
        /// </summary>
        public DateTime PcPosition
        {
            get { return _pcPosition; }
            set { _pcPosition = value; }
        }

        /// <summary>
        /// True if SyncPoint is good.
        /// </summary>
        public bool IsGoodSyncPoint
        {
            get { return _isGoodSyncPoint; }
            set { _isGoodSyncPoint = value; }
        }

        /// <summary>
        /// Assumed to be in seconds. DateTime in main UTREP time.
        /// </summary>
        public DateTime FENVEZAPosition
        {
            get { return _fenvezaStart; }
            set { _fenvezaStart = value; }
        }

        #region IComparable<VideoFENVEZASyncPoint> Members

        /// <summary>
        /// Ordering uses the video position alone. Two points at the same video position compare as
        /// 0 even when Equals is false. A null argument throws.
        /// </summary>
        public int CompareTo(VideoFENVEZASyncPoint other)
        {
            return _videoPosition.CompareTo(other.VideoPosition);
        }
        #endregion

        /// <summary>
        /// IsGoodSyncPoint, StreamNo and StreamType are not compared. Points differing only in
        /// those fields are equal. A null argument throws.
        /// </summary>
        public bool Equals(VideoFENVEZASyncPoint other)
        {
            return _videoFileName == other.VideoFileName && _fenvezaStart == other.FENVEZAPosition &&
                _videoPosition == other.VideoPosition && _pcPosition == other.PcPosition;
        }

        public override bool Equals(object obj)
        {
            // The type test rejects null and other types before the typed overload runs.
            if (!(obj is VideoFENVEZASyncPoint))
            {
                return false;
            }
            return Equals(obj as VideoFENVEZASyncPoint);
        }

        /// <summary>
        /// Example: FENVEZA 10:00:00 with PC 10:00:02 gives +2 s. An unset FENVEZA position (MinValue)
        /// gives zero rather than a huge span.
        /// </summary>
        public TimeSpan Offset
        {
            get
            {
                if (FENVEZAPosition == DateTime.MinValue)
                    return TimeSpan.Zero;
                else
                    return PcPosition - FENVEZAPosition;
            }
        }

        /// <summary>
        /// Combines the same four fields as Equals. VideoFileName must be non-null before hashing.
        /// </summary>
        public override int GetHashCode()
        {
            return _videoFileName.GetHashCode() ^ _fenvezaStart.GetHashCode() ^ _videoPosition.GetHashCode() ^ _pcPosition.GetHashCode();
        }

        /// <summary>
        /// Returns or sets the filename of the video.
        /// </summary>
        public string VideoFileName
        {
            get
            {
                return _videoFileName;
            }
            set
            {
                _videoFileName = value;
            }
        }

        /// <summary>
        /// Constructs a videoFENVEZA SyncPoint based on other video data synchronized with 
        /// an FENVEZA that was not in the desired time.
        /// </summary>
        /// <param name="point">A video FENVEZA SyncPoint SyncPoint</param>
        /// <param name="desiredFENVEZATime">Desired FENVEZA time.</param>
        /// <returns></returns>
        public static VideoFENVEZASyncPoint Extrapolate(VideoFENVEZASyncPoint point, DateTime desiredFENVEZATime)
        {
            // Moves PC and video time by the same span as the FENVEZA time, so a 1:1 rate is assumed.
            // Example: a point at FENVEZA 10:00:00 with video 00:05:00, asked for 10:00:30, gives
            // video 00:05:30. StreamNo is reset to 0.
            TimeSpan extrapolatedTime = desiredFENVEZATime - point.FENVEZAPosition;
            return new VideoFENVEZASyncPoint(desiredFENVEZATime, true,
                point.PcPosition + extrapolatedTime, point.VideoPosition + extrapolatedTime, point.VideoFileName, 0);
        }

        /// <summary>
        /// From two VideoFENVEZA SyncPoint interpolates a sync point at desired fenveza time.
        /// </summary>
        /// <param name="first">The first sync point.</param>
        /// <param name="second">The second sync point.</param>
        /// <param name="desiredFENVEZATime">Desired FENVEZA time.</param>
        /// <returns>An interpolated VideoFENVEZASyncPoint Sync Point.</returns>
        /// <exception cref="ArgumentException">Throws an argument exception if the desired do not overlap with the sync</exception>
        public static VideoFENVEZASyncPoint Interpolate(VideoFENVEZASyncPoint first, VideoFENVEZASyncPoint second, DateTime desiredFENVEZATime)
        {
            // Linear interpolation. Example: first at FENVEZA 10:00:00 with video 00:01:00, second at
            // 10:00:10 with video 00:01:20. Asking for 10:00:05 gives a fraction of 0.5 and video
            // 00:01:10. PC time is found the same way.
            TimeSpan total = second.FENVEZAPosition - first.FENVEZAPosition;
            TimeSpan videoTotal = second.PcPosition - first.PcPosition;
            TimeSpan videoOffset = second.VideoPosition - first.VideoPosition;
            Range<DateTime> trangePos = new Range<DateTime>(first.FENVEZAPosition, second.FENVEZAPosition);
            // A desired time outside the span of the two points is rejected with
            // ArgumentException.
            if (!Range.Overlap(trangePos, new Range<DateTime>(desiredFENVEZATime, desiredFENVEZATime)))
                throw new ArgumentException("Desired time must be between first and second");

            TimeSpan desiredOffset = desiredFENVEZATime.Subtract(first.FENVEZAPosition);
            double fraction = 0;
            // At or before the first point the fraction stays 0, and the first point's values are
            // used. The division is then skipped, so two points at the same FENVEZA time never divide
            // by zero.
            if (desiredOffset > TimeSpan.Zero)
            {
                fraction = (desiredOffset.TotalSeconds / total.TotalSeconds);
                // Caps the fraction so the result never passes the second point.
                if (fraction > 1)
                    fraction = 1;
            }
            double pcTimeInterpolated = fraction * videoTotal.TotalSeconds;
            double videoOffsetInterpolated = fraction * videoOffset.TotalSeconds;

            // The file name is taken from the first point, and StreamNo is always 0.
            return new VideoFENVEZASyncPoint(desiredFENVEZATime, true, first.PcPosition + Tools.FromSeconds(pcTimeInterpolated), first.VideoPosition + Tools.FromSeconds(videoOffsetInterpolated), first.VideoFileName, 0);
        }

        //Implements IRange<DateTime>
        #region IRange<DateTime>

        DateTime IRange<DateTime>.End
        {
            get
            {
                return FENVEZAPosition;
            }
            set
            {
                FENVEZAPosition = value;
            }
        }

        DateTime IRange<DateTime>.Start
        {
            get
            {
                return FENVEZAPosition;
            }
            set
            {
                FENVEZAPosition = value;
            }
        }
        #endregion


        //Eliminate serialization error in pseudomultiple stream mode. Fixes Test combination problem for EAV video sources
        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public int StreamType { get; set; }
    }
}
