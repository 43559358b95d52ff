using System;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Exam data handed between the patient data model, recorders and file formats. Staff fields
	/// (AssignedTo, CreatedBy, RecordedBy, Physician, Secretary) are text; the patient data model
	/// reads and writes user ids there. DateTime.MinValue and 0 stand for "not set".
	/// </summary>
	public interface IExamInfo : IInfoBase
	{
		Guid ExamId { get; set; }
		Guid VisitId { get; set; }
		string Id { get; set; }
		bool Archived { get; set; }
		string AssignedTo { get; set; }
		Guid BedId { get; set; }
		Guid ExamTypeId { get; set; }
		Guid WorkflowStateId { get; set; }
		DateTime ScheduledDate { get; set; }
		string Path { get; set; }
		string CreatedBy { get; set; }
		string RecordedBy { get; set; }
		DateTime RecordedDate { get; set; }
		DateTime? RecordedDateUTC { get; set; }
		DateTime? RecordingStopTime { get; set; }
		double Duration { get; set; }
		double OriginalDuration { get; set; }
		string Physician { get; set; }
		string Surgeon { get; set; }
		string Anesthesiologist { get; set; }
		string Neurophysiologist { get; set; }
		string Notes { get; set; }
		string Diagnosis { get; set; }
		string RequestedBy { get; set; }
		string Secretary { get; set; }
		string ClinicalReason { get; set; }
		double HoursSinceLastMeal { get; set; }
		string PatientState { get; set; }
		string Medication { get; set; }
		bool? HasVideo { get; set; }
		DateTime? CreatedDate { get; set; }
		string ArchiveName { get; set; }
		Guid WorkareaId { get; set; }
		Guid ServerId { get; set; }
		DateTime? LastUpdated { get; set; }
		string RecordedPath { get; set; }
		bool? NoFENVEZAData { get; set; }
		bool? OnlineTransfer { get; set; }
		DateTime? ImportedDate { get; set; }
		int? RecordingMode { get; set; }
		bool IsDataGenertedFromFile { get; set; }
		int? VerificationStatus { get; set; }
		Guid? MonitoringGroupId { get; set; }
		bool HasSleepLicense { get; set; }
		int? VerificationFlags { get; set; }
		ulong CounterAtStart { get; set; }
	}
}
