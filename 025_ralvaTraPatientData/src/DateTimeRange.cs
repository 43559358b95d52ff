/*
 * Serializable pair of DateTime values for start and end, with value equality, a derived Duration
 * and an inclusive containment test.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class DateTimeRange : IRange<DateTime>
    {
        /// <summary>
        /// DataContractSerializer restores these fields directly, without running the constructor
        /// or the virtual setters.
        /// </summary>
        [DataMember]
        protected DateTime
            _startTime;

        [DataMember]
        protected DateTime
            _endTime;

        #region IRange<DateTime> Members

        public virtual DateTime Start {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public virtual DateTime End {
            get { return _endTime; }
            set { _endTime = value; }
        }

        #endregion

        public TimeSpan Duration {
            // Negative when End comes before Start; the constructor does not reorder the two
            // values.
            get { return End - Start; }
        }

        public DateTimeRange(DateTime start, DateTime end) {
            Start = start;
            End = end;
        }

        public override bool Equals(object obj) {
            var d = obj as DateTimeRange;
            if (d == null) return false;
            return Start == d.Start && End == d.End;
        }

        public override int GetHashCode() {
            // XOR of both hashes, which stays consistent with Equals; a range whose Start equals
            // its End hashes to 0.
            return Start.GetHashCode() ^ End.GetHashCode();
        }

        public bool Includes(DateTime value) {
            // Both ends count, so a value equal to Start or to End is included.
            return Start <= value && value <= End;
        }
    }
}
