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
        /// A missing duration sorts first. The result is -1 when only this lacks a duration, and 1
        /// whenever obj is null, of another type, or lacks a duration.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is ExamDurationWrapper) || !(obj as ExamDurationWrapper).Duration.HasValue)
                return 1;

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
