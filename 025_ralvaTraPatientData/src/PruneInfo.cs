using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Prune around the events of one type: keeps SecondsBefore/SecondsAfter around each event.
    /// PruneType holds a PruneTypes value.
    /// </summary>
    [DataContract]
    public class PruneInfo
    {
        [DataMember]
        public Guid EventTypeId { get; set; }

        [DataMember]
        public int PruneType { get; set; }

        [DataMember]
        public double? SecondsBefore { get; set; }

        [DataMember]
        public double? SecondsAfter { get; set; }
    }

    /// <summary>
    /// A time range of an exam to keep, and whether its video is kept.
    /// </summary>
    [DataContract]
    public class PruneInfo2 : DateTimeRange
    {
        [DataMember]
        public PruneTypes PruneType { get; set; }

        public PruneInfo2(DateTime start, DateTime end, PruneTypes pruneType)
            : base(start, end)
        {
            PruneType = pruneType;
        }
    }

    /// <summary>
    /// As PruneInfo2, plus which video streams are kept; null keeps both.
    /// </summary>
    [DataContract]
    public class PruneInfo3 : DateTimeRange, IPruneInfo
    {
        [DataMember]
        public PruneTypes PruneType { get; set; }

        [DataMember]
        public PruneVideoTypes? PruneVideoType { get; set; }

        public PruneInfo3(DateTime start, DateTime end, PruneTypes pruneType, PruneVideoTypes? pruneVideoType)
            : base(start, end)
        {
            PruneType = pruneType;
            PruneVideoType = pruneVideoType;
        }

        public PruneInfo3(PruneInfo2 pruneInfo)
            : this(pruneInfo.Start, pruneInfo.End, pruneInfo.PruneType, null)
        {
        }
    }

    /// <summary>
    /// Converts between the prune video types and the flags of the kept video streams.
    /// </summary>
    public static class PruneTypesConvert
    {
        /// <summary>
        /// Null keeps both streams.
        /// </summary>
        public static VideoStreamFlags ToVideoStreamFlags(this PruneVideoTypes? pruneVideoType)
        {
            switch (pruneVideoType.GetValueOrDefault(PruneVideoTypes.KeepVideoBoth))
            {
                case PruneVideoTypes.KeepOnlyVideo1:
                    return VideoStreamFlags.KeepVideo1;
                case PruneVideoTypes.KeepOnlyVideo2:
                    return VideoStreamFlags.KeepVideo2;
                case PruneVideoTypes.KeepNoVideo:
                    return VideoStreamFlags.KeepNoVideo;
                default:
                    return VideoStreamFlags.KeepBothVideos;
            }
        }

        public static PruneVideoTypes ToPruneVideoTypes(VideoStreamFlags flags)
        {
            switch (flags)
            {
                case VideoStreamFlags.KeepVideo1:
                    return PruneVideoTypes.KeepOnlyVideo1;
                case VideoStreamFlags.KeepVideo2:
                    return PruneVideoTypes.KeepOnlyVideo2;
                case VideoStreamFlags.KeepNoVideo:
                    return PruneVideoTypes.KeepNoVideo;
                default:
                    return PruneVideoTypes.KeepVideoBoth;
            }
        }
    }
}
