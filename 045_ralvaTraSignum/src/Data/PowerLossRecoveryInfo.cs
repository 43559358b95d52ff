/*
 * Serializable record tying an exam id to its path, a start counter, an access string and a file
 * end time.
 */
using System;
using System.Runtime.Serialization;

using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class PowerLossRecoveryInfo : IInfoBase
    {
        [DataMember]
        public Guid ExamId { get; set; }

        [DataMember]
        public string ExamPath { get; set; }

        [DataMember]
        public ulong CounterAtStart { get; set; }

        [DataMember]
        public string Access { get; set; }

        [DataMember]
        public DateTime FileEndTime { get; set; }

        public Guid InfoType
        {
            get { return InfoTypes.PowerLossRecoveryInfo; }
        }

        public string UniqueId
        {
            // Derived from ExamId and not serialized, so records for the same exam share one id.
            get { return ExamId.ToString(); }
        }
    }
}
