using System;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    public class ExamDurationWrapper : IComparable
    {
        public long? Duration;

        public ExamDurationWrapper(long? duration)
        {
            this.Duration = duration;
        }

        #region IComparable Members

        /// <summary>
        /// A missing duration sorts first. The result is -1 when only this lacks a duration, 0 when both
        /// lack one, and 1 whenever obj is null, of another type, or is the only one lacking a duration.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is ExamDurationWrapper))
                return 1;

            if (!(obj as ExamDurationWrapper).Duration.HasValue)
                return Duration.HasValue ? 1 : 0;

            if (!Duration.HasValue)
                return -1;

            ExamDurationWrapper edw = obj as ExamDurationWrapper;

            return Duration.Value.CompareTo(edw.Duration.Value);
        }

        #endregion

        public override string ToString()
        {
            // A missing duration prints as TimeSpan.Zero, which is "00:00:00" in the "c" format.
            if (Duration.HasValue)
                return Tools.FromSeconds(Duration.Value).ToString("c");
            else
                return TimeSpan.Zero.ToString("c");
        }
    }
}
