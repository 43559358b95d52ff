/*
 * A serializable list of sleep stages for one analysis session. Each item covers one 30-second
 * epoch counted from RecordingStart. Lookups and updates convert a timestamp to an epoch index.
 * Reading past the end returns the last stage, and writing past the end pads the gap with Unknown.
 * UniqueId is the session GUID, and Equals compares the session, the start time and the full stage
 * sequence.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class SleepStages : ACollectionBase<SleepStage>, IInfoBase
    {
        #region Public Constants

        /// <summary>
        /// Epoch length in seconds; it is used both to compute the index and to compute the epoch
        /// end time.
        /// </summary>
        public const int EpochLength = 30;

        #endregion Public Constants

        #region Public Properties

        [DataMember]
        public Guid AnalysisSessionId { get; set; }

        [DataMember]
        public DateTime RecordingStart { get; set; }

        #endregion Public Properties

        #region Constructors

        public SleepStages(Guid analysisSessionId, DateTime recordingStart)
        {
            AnalysisSessionId = analysisSessionId;
            RecordingStart = recordingStart;
        }

        #endregion Constructors

        #region Public Methods

        public SleepStage GetSleepStage(DateTime timestamp, out DateTime epochEndTime)
        {
            var epoch = _GetEpochFromTimeStamp(timestamp);

            // The end time comes from the requested epoch even when the returned stage is the last
            // stored one. For example, with a start of 22:00:00 and a timestamp of 22:01:15, 75 s
            // / 30 gives epoch 2, ending at 22:01:30.
            epochEndTime = RecordingStart.AddSeconds(EpochLength * (epoch + 1));

            if (epoch >= Count)
            {
                return this.Last();
            }
            return this[epoch];
        }

        public SleepStage GetSleepStage(DateTime timestamp)
        {
            DateTime epochEndTime;

            return GetSleepStage(timestamp, out epochEndTime);
        }

        public virtual void SetSleepStage(DateTime timestamp, SleepStage stage)
        {
            var epoch = _GetEpochFromTimeStamp(timestamp);
            // Pads with Unknown up to and including the target epoch, then overwrites that slot.
            // For example, with Count 3, setting epoch 5 adds Unknown at 3, 4 and 5, then replaces
            // 5.
            for (int i = Count; i <= epoch; i++)
            {
                Add(SleepStage.Unknown);
            }
            _elements[epoch] = stage;
        }

        private int _GetEpochFromTimeStamp(DateTime timestamp)
        {
            // The int cast truncates the fractional part, so any time within an epoch maps to that
            // epoch's index.
            var epoch = (int)((timestamp - RecordingStart).TotalSeconds / EpochLength);
            return epoch;
        }

        #endregion Public Methods

        #region InfoBase Implementation

        public Guid InfoType
        {
            get { return InfoTypes.SleepAnalysisInfo; }
        }

        public string UniqueId
        {
            get
            {
                return AnalysisSessionId.ToString("d");
            }
        }

        #endregion InfoBase Implementation

        #region Overrides

        public override bool Equals(object obj)
        {
            var other = obj as SleepStages;
            if (other == null)
            {
                return false;
            }

            // SequenceEqual compares the stages in order, so the lengths must match as well.
            return AnalysisSessionId == other.AnalysisSessionId && RecordingStart == other.RecordingStart && this.SequenceEqual(other);
        }

        #endregion Overrides

        #region GetHashCode

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion GetHashCode

        #region Static Methods

        /// <summary>
        /// Returns the string annotation for the sleep stage.
        /// </summary>
        public static string GetStageShortName(SleepStage currentStage)
        {
            // Maps each stage to its short label, such as N1 to N3 for stages 1 to 3. Any stage
            // not listed returns an empty string.
            switch (currentStage)
            {
                case SleepStage.Wake:
                    return "W";
                case SleepStage.REM:
                    return "R";
                case SleepStage.Stage1:
                    return "N1";
                case SleepStage.Stage2:
                    return "N2";
                case SleepStage.Stage3:
                    return "N3";
                case SleepStage.Unknown:
                    return "U";
                case SleepStage.Movement:
                    return "M";

                default:
                    return string.Empty;
            }
        }

        #endregion Static Methods
    }
}
