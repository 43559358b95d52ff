/*
 * Holds a computed hypnogram for one analysis session as a list of sleep epochs with a name and
 * index, identified to the info framework by its session id.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    //
    // holds computed analysis data and session information
    //
    [DataContract]
    public class HypnogramAnalysisSession : IInfoBase
    {
        [DataMember]
        public Guid AnalysisSessionId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public long Index { get; set; }

        /// <summary>
        /// Starts as an empty list on construction, so epochs can be added without creating it
        /// first.
        /// </summary>
        [DataMember]
        public List<SleepEpoch> SleepEpochs { get; set; } = new List<SleepEpoch>();

        #region IInfoBase Members

        public Guid InfoType
        {
            get { return InfoTypes.AnalysisSessionInfo; }
        }

        public string UniqueId
        {
            get { return AnalysisSessionId.ToString(); }
        }

        #endregion


    }
}
