/*
 * Holds the analysis sessions of one assessment as a settings info item with its own GUID. Only
 * that GUID is marked DataMember here, and deserialization does not run the constructor, so a
 * loaded collection keeps its stored id. Clone deep-copies each session through that session's own
 * Clone into a new collection, which gets a fresh GUID rather than the source's.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Wrapper class for a analysis session collection. Keeps all analysis session of an assessment plus some meta information.
    /// </summary>
    [DataContract]
    public class AnalysisSessions : ACollectionBase<AnalysisSession>, ISettingsInfo
    {
        [DataMember]
        private Guid _uniqueId;

        public AnalysisSessions() : base()
        {
            _uniqueId = Guid.NewGuid();
        }

        /// <summary>
        /// The sequence is copied into an array before the id is set; a null argument throws from
        /// ToArray.
        /// </summary>
        public AnalysisSessions(IEnumerable<AnalysisSession> elements) : base(elements.ToArray())
        {
            _uniqueId = Guid.NewGuid();
        }


        public Guid InfoType
        {
            get { return InfoTypes.AnalysisSessionsInfo; }
        }

        public string Name => null;

        public string UniqueId
        {
            get
            {
                return _uniqueId.ToString();
            }
        }

        public void SubscribeToChange()
        {
        }

        public void PreApply()
        {

        }

        /// <summary>
        /// Handlers are accepted and then dropped, so subscribers never receive a notification from
        /// this collection.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }

        public object Clone()
        {
            AnalysisSessions analysisSessions = new AnalysisSessions();

            foreach (var analysisSession in this._elements)
            {
                analysisSessions.Add(analysisSession.Clone() as AnalysisSession);
            }

            return analysisSessions;
        }
    }

}
