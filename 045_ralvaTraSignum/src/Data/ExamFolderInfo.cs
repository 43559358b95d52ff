using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Signum.VitalSigns;

namespace ralvaTra.Signum.Data
{
    #region Exam Folder Info
    /// <summary>
    /// Exam folder (root) location (filepath) on <see cref="MachineInfo"/>
    /// using <see cref="ExamInfo"/>.
    /// </summary>
    [DataContract]
    public class ExamFolderInfo : SignumDataBase, ISettingsInfo
    {
        /// <summary>
        /// Unique ID for exam folder.
        /// </summary>
        [DataMember]
        private Guid _examFolderInfoId { get; set; }


        /// <summary>
        /// Exam location properties.
        /// </summary>
        [DataMember]
        public ExamFolderProperties ExamFolderProperties { get; set; }

        /// <summary>
        /// Constructor creating a new guid.
        /// </summary>
        public ExamFolderInfo()
        {
            // Each instance gets a fresh ID, and UniqueId is derived from it. The field is a data
            // member, so a deserialized copy carries the sender's ID rather than a new one.
            _examFolderInfoId = Guid.NewGuid();
        }

        /// <summary>
        /// Name of the exam.
        /// </summary>
        public string Name { get; }

        /// <inheritdoc />
        public Guid InfoType
        {
            // Every exam folder record reports the same type key, so a consumer tells records of
            // this type apart only by UniqueId.
            get { return InfoTypes.ExamFolderInfo; }
        }

        /// <inheritdoc />
        public string UniqueId { get { return _examFolderInfoId.ToString(); } }

        /// <inheritdoc />
        public void PreApply()
        {

        }
    }

    #endregion // Exam Folder Info

}
