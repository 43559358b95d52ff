/*
 * A serializable collection of hypnogram analysis sessions that reports the hypnogram info type.
 * Its unique id is a random GUID created per instance and stored in a private data member.
 * DataContractSerializer does not run the constructor when deserializing, so a deserialized copy
 * keeps the serialized id.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class Hypnograms : ACollectionBase<HypnogramAnalysisSession>, IInfoBase
    {
        [DataMember]
        private Guid _uniqueId;
        public Guid InfoType
        {
            get { return InfoTypes.HypnogramInfo; }
        }

        public string UniqueId
        {
            get { return _uniqueId.ToString(); }
        }

        public Hypnograms()
        {
            _uniqueId = Guid.NewGuid();
        }
    }
}
