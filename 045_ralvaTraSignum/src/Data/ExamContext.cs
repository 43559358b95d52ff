/*
 * Serializable snapshot of the viewing state for an exam. Montage, channel control and timebase
 * are fixed at construction, and optional measurement contexts and a body position can be added
 * afterwards.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class ExamContext
    {
        public ExamContext(
            Montage montage,
            AllChannelControl acc,
            Timebase timebase
            )
        {
            Montage = montage;
            AllChannelControl = acc;
            Timebase = timebase;
        }

        [DataMember]
        public Montage Montage { get; private set; }

        [DataMember]
        public AllChannelControl AllChannelControl { get; private set; }

        [DataMember]
        public Timebase Timebase { get; private set; }

        /// <summary>
        /// Omitted from the serialized form when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public AmplitudeMapContext AmplitudeMapContext { get; set; }

        [DataMember]
        public FrequencyMeasurementsContext FrequencyMeasurementsContext { get; set; }

        [DataMember]
        public FenvezaMeasurementsContext FenvezaMeasurementsContext { get; set; }

        [DataMember]
        public int BodyPosition { get; set; }

        /// <summary>
        /// Not a DataMember, so it is lost in a serialization round trip.
        /// </summary>
        public Guid OwnerId { get; set; }

        /// <summary>
        /// True only for the montage, all-channel and display info types.
        /// </summary>
        public static bool IsExamContextInfo(Guid infoType)
        {
            return infoType == InfoTypes.MontageInfo
                || infoType == InfoTypes.AllChannelInfo
                || infoType == InfoTypes.DisplayInfo;
        }
    }
}
