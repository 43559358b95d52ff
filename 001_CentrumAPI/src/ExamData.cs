/*
 * Holds one exam record as plain properties, with no behaviour. It carries Guid links to a bed,
 * exam type, server, workflow state, visit and work area, along with timing values, the people
 * involved, free-text clinical fields and flags. ICentrum returns arrays of it from GetExamData
 * and takes it as input when scheduling exams.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;

namespace CentrumAPI
{
    public class ExamData
    {
        public System.Guid ExamId { get; set; }
        public System.Guid ExamBedId { get; set; }
        public System.Guid ExamTypeId { get; set; }

        /// <summary>
        /// A string identifier kept alongside the Guid ExamId; nothing in this class ties the two
        /// together.
        /// </summary>
        public string Id { get; set; }
        public System.DateTime RecordedDateTime { get; set; }
        /// <summary>
        /// Duration is a TimeSpan, but OriginalDuration below is a plain double whose unit this
        /// class does not fix.
        /// </summary>
        public System.TimeSpan Duration { get; set; }
        public System.DateTime ScheduledDate { get; set; }
        public System.Guid ServerId { get; set; }
        public System.Guid WorkflowStateId { get; set; }

        /// <summary>
        /// Staff appear in two forms: as UserData objects, which carry a user id and group ids, or
        /// as plain strings such as RequestedBy and Surgeon.
        /// </summary>
        public UserData RecordedBy { get; set; }
        public UserData Physician { get; set; }
        public string RequestedBy { get; set; }
        public string Anesthesiologist { get; set; }
        public string Surgeon { get; set; }
        public string PatientState { get; set; }
        public string Medication { get; set; }
        public string Notes { get; set; }
        public string ClinicalReason { get; set; }
        public bool Archived { get; set; }
        public UserData AssignedTo { get; set; }
        public UserData CreatedBy { get; set; }
        public string Diagnosis { get; set; }
        public double OriginalDuration { get; set; }
        public string Neurophysiologist { get; set; }
        public string Path { get; set; }
        public UserData Secretary { get; set; }
        public System.Guid VisitId { get; set; }
        /// <summary>
        /// The nullable flags keep null distinct from false; isDataGeneratedFromFile has no null
        /// state and defaults to false.
        /// </summary>
        public bool? hasVideo { get; set; }
        public System.DateTime? CreatedDate { get; set; }
        public System.Guid WorkareaId { get; set; }
        public System.DateTime? LastUpdated { get; set; }
        public string RecordedPath { get; set; }
        public bool? NoFENVEZAData { get; set; }
        public bool? OnlineTransfer { get; set; }
        public System.DateTime? ImportedDate { get; set; }
        public bool isDataGeneratedFromFile { get; set; }
        public int? RecordingMode { get; set; }


    }
}
