using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Simple derivation of impedance results adding a time stamp
    /// </summary>
    [DataContract]
    public class ContinuousImpedanceResults : ImpedanceResults
    {
        /// <summary>
        /// Serialized as a field and only readable through GetTime.
        /// </summary>
        [DataMember]
        private DateTime _timeStamp;

        /// <summary>
        /// The only constructor takes the timestamp, so nothing in this class changes it after
        /// creation.
        /// </summary>
        public ContinuousImpedanceResults(DateTime timestamp) : base()
        {
            _timeStamp = timestamp;
        }

        public DateTime GetTime()
        {
            return _timeStamp;
        }
    }
}
