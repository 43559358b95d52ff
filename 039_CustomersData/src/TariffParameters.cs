/*
 * A flat DataContract of int settings with no logic or validation. Members follow a naming pattern
 * of base price, extra time unit and extra time unit price, plus switch thresholds, seizure
 * detection tiers and one HIS interaction price. No member is marked IsRequired, so one missing
 * from incoming data stays 0.
 */
using System.Runtime.Serialization;

namespace Customers.Data
{
    [DataContract]
    public class TariffParameters
    {
        /// <summary>
        /// First of eight triples covering Import or Acquire, Routine or Ambulatory FENVEZA, and
        /// with or without video. Each triple is a BasePrice, an ExtraTimeUnit and an
        /// ExtraTimeUnitPrice. The names match TariffItem's BasePrice, ExtraTime and
        /// ExtraTimePrice, but nothing in this class links the two.
        /// </summary>
        [DataMember]
        public int ImportRoutineFENVEZAWithVideoBasePrice { get; set; }

        [DataMember]
        public int ImportRoutineFENVEZAWithVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int ImportRoutineFENVEZAWithVideoExtraTimeUnitPrice { get; set; }

        [DataMember]
        public int AcquireRoutineFENVEZAWithVideoBasePrice { get; set; }

        [DataMember]
        public int AcquireRoutineFENVEZAWithVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int AcquireRoutineFENVEZAWithVideoExtraTimeUnitPrice { get; set; }

        /// <summary>
        /// The without-video triples use the same layout and are independent values, so nothing
        /// here ties them to their with-video counterparts.
        /// </summary>
        [DataMember]
        public int ImportRoutineFENVEZAWithoutVideoBasePrice { get; set; }

        [DataMember]
        public int ImportRoutineFENVEZAWithoutVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int ImportRoutineFENVEZAWithoutVideoExtraTimeUnitPrice { get; set; }

        [DataMember]
        public int AcquireRoutineFENVEZAWithoutVideoBasePrice { get; set; }

        [DataMember]
        public int AcquireRoutineFENVEZAWithoutVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int AcquireRoutineFENVEZAWithoutVideoExtraTimeUnitPrice { get; set; }

        [DataMember]
        public int ImportAmbulatoryFENVEZAWithVideoBasePrice { get; set; }

        [DataMember]
        public int ImportAmbulatoryFENVEZAWithVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int ImportAmbulatoryFENVEZAWithVideoExtraTimeUnitPrice { get; set; }

        [DataMember]
        public int AcquireAmbulatoryFENVEZAWithVideoBasePrice { get; set; }

        [DataMember]
        public int AcquireAmbulatoryFENVEZAWithVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int AcquireAmbulatoryFENVEZAWithVideoExtraTimeUnitPrice { get; set; }

        [DataMember]
        public int ImportAmbulatoryFENVEZAWithoutVideoBasePrice { get; set; }

        [DataMember]
        public int ImportAmbulatoryFENVEZAWithoutVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int ImportAmbulatoryFENVEZAWithoutVideoExtraTimeUnitPrice { get; set; }

        [DataMember]
        public int AcquireAmbulatoryFENVEZAWithoutVideoBasePrice { get; set; }

        [DataMember]
        public int AcquireAmbulatoryFENVEZAWithoutVideoExtraTimeUnit { get; set; }

        [DataMember]
        public int AcquireAmbulatoryFENVEZAWithoutVideoExtraTimeUnitPrice { get; set; }

        /// <summary>
        /// LTMEEG has no video split: there is one Import triple and one Acquire triple.
        /// </summary>
        [DataMember]
        public int ImportLTMEEGBasePrice { get; set; }

        [DataMember]
        public int ImportLTMEEGExtraTimeUnit { get; set; }

        [DataMember]
        public int ImportLTMEEGExtraTimeUnitPrice { get; set; }

        [DataMember]
        public int AcquireLTMEEGBasePrice { get; set; }

        [DataMember]
        public int AcquireLTMEEGExtraTimeUnit { get; set; }

        [DataMember]
        public int AcquireLTMEEGExtraTimeUnitPrice { get; set; }

        /// <summary>
        /// Two switch times split by video, then a channel-count threshold. The class stores these
        /// thresholds without applying them.
        /// </summary>
        [DataMember]
        public int RoutineToAmbulatorySwitchTimeWithVideo { get; set; }

        [DataMember]
        public int RoutineToAmbulatorySwitchTimeWithoutVideo { get; set; }

        [DataMember]
        public int AmbulatoryToLtmSwitchChannelCount { get; set; }

        /// <summary>
        /// Seizure detection settings: a channel cap, three hour tiers (Short, Mid, Long) each with
        /// its own price, and an extra time unit with its price. Nothing checks that the tiers
        /// ascend.
        /// </summary>
        [DataMember]
        public int SeizureDetectionMaxChannels { get; set; }

        [DataMember]
        public int SeizureDetectionShortNoHours { get; set; }

        [DataMember]
        public int SeizureDetectionShortPrice { get; set; }

        [DataMember]
        public int SeizureDetectionMidNoHours { get; set; }

        [DataMember]
        public int SeizureDetectionMidPrice { get; set; }

        [DataMember]
        public int SeizureDetectionLongNoHours { get; set; }

        [DataMember]
        public int SeizureDetectionLongPrice { get; set; }

        [DataMember]
        public int SeizureDetectionExtraTimeUnit { get; set; }

        [DataMember]
        public int SeizureDetectionExtraTimeUnitPrice { get; set; }

        /// <summary>
        /// A single price with no duration or video parts, unlike the triples above.
        /// </summary>
        [DataMember]
        public int HISInteractionPrice { get; set; }
    }
}
