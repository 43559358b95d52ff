/*
 * A serializable info record carrying an optional patient video coverage percentage. Its UniqueId
 * is its own info type GUID as a string, so every instance shares that id.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class PatientVideoCoverageInfo : IInfoBase
    {
        public PatientVideoCoverageInfo(double? pvcPercentage)
        {
            PVCPercentage = pvcPercentage;
        }

        [DataMember]
        public double? PVCPercentage { get; set; }

        public Guid InfoType
        {
            get { return InfoTypes.PatientVideoCoverageInfo; }
        }

        public string UniqueId
        {
            get { return InfoTypes.PatientVideoCoverageInfo.ToString(); }
        }
    }
}
