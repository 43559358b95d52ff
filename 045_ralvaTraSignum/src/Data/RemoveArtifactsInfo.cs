using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Artifact removal settings of a review display: on or off, which artifact kinds to remove
    /// and the classification model that finds them.
    /// </summary>
    [DataContract]
    public class RemoveArtifactsInfo : SignumDataBase, ISettingsInfo
    {
        [DataMember] public bool On { get; set; }
        [DataMember] public bool RemoveECG { get; set; }
        [DataMember] public bool RemoveHz50 { get; set; }
        [DataMember] public bool RemoveSlowWave { get; set; }
        [DataMember] public bool RemoveTransient { get; set; }
        [DataMember] public Guid ModelId { get; set; }
        /// <summary>The loaded classification model (a MachineLearning.Data Model) of ModelId; not sent.</summary>
        public object Model { get; set; }

        public string Name
        {
            get { return null; }
        }

        public Guid InfoType
        {
            get { return InfoTypes.RemoveArtifactInfo; }
        }

        public string UniqueId
        {
            get { return InfoType.ToString(); }
        }

        public void PreApply() { }
    }
}
