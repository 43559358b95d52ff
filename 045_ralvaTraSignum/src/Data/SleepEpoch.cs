/*
 * A serializable record of one sleep stage over a recording interval, tied to an analysis session.
 * Its UniqueId is the session GUID in the "d" format, with hyphens, so all epochs of one session
 * share the same id.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class SleepEpoch : IInfoBase
    {
        [DataMember]
        public Guid AnalysisSessionId { get; set; }

        [DataMember]
        public DateTime RecordingStart { get; set; }

        [DataMember]
        public DateTime RecordingEnd { get; set; }

        [DataMember]
        public SleepStageReview SleepStage { get; set; }

        public SleepEpoch()
        {
        }

        public SleepEpoch(Guid analysisSessionId, DateTime recordingStart, DateTime recordingEnd, SleepStageReview sleepStage)
        {
            AnalysisSessionId = analysisSessionId;
            RecordingStart = recordingStart;
            RecordingEnd = recordingEnd;
            SleepStage = sleepStage;
        }

        public Guid InfoType
        {
            get { return InfoTypes.SleepEpochInfo; }
        }

        public string UniqueId
        {
            get { return AnalysisSessionId.ToString("d"); }
        }
    }
}
