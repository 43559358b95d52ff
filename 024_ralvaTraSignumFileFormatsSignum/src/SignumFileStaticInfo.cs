/*
 * Groups patient, exam, visit, notch-frequency and license details plus a finalized flag as
 * data-contract members.
 */
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;


namespace ralvaTra.Signum.FileFormats.Signum
{


    [DataContract]
    internal class SignumFileStaticInfo
    {
        /// <summary>
        /// Notch and license objects start non-null; patient, exam and visit stay null until
        /// assigned.
        /// </summary>
        public SignumFileStaticInfo()
        {
            NotchFrequency = new NotchFrequencyInfo();
            License        = new LicenseInfo();
            IsFinalized = false;
        }


        [DataMember]
        public PatientInfo PatientInfo { get; set; }        
        [DataMember]
        public ExamInfo ExamInfo       { get; set; }
        

        [DataMember]
        public VisitInfo VisitInfo { get; set; }
        [DataMember]
        public NotchFrequencyInfo NotchFrequency { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public LicenseInfo License { get; set; }

        /// <summary>
        /// EmitDefaultValue false omits only null here; the constructor's false is not null, so it
        /// is still written.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool? IsFinalized { get; set; }
    }
}
