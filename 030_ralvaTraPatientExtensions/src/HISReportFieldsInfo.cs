/*
 * Flat data contract of patient, staff, visit, exam and report fields in which every member is a
 * string, so dates, times, ages and measurements arrive unparsed and unvalidated, and any
 * formatting or conversion is left to the reader.
 */
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class HISReportFieldsInfo
	{
		[DataMember] public string AdmittingDocLast { get; set; }

		[DataMember] public string AttendingDocLast { get; set; }

		/// <summary>
		/// Age is text, not a number; no unit or range is enforced.
		/// </summary>
		[DataMember] public string Age { get; set; }

		[DataMember] public string Anesthesiologist { get; set; }

		[DataMember] public string AssignedTo { get; set; }

		[DataMember] public string BedId { get; set; }

		[DataMember] public string City { get; set; }

		[DataMember] public string Country { get; set; }

		[DataMember] public string DataSource { get; set; }

		/// <summary>
		/// DateOfBirth is free text, unlike the DateTime DOB in RecorderPatientInfo; its format
		/// depends on the sender.
		/// </summary>
		[DataMember] public string DateOfBirth { get; set; }

		[DataMember] public string Duration { get; set; }

		[DataMember] public string Email { get; set; }

		/// <summary>
		/// ExamID is a string, whereas ExamDataStreamerJobStatus and BalloonMessage carry exam ids
		/// as Guid.
		/// </summary>
		[DataMember] public string ExamID { get; set; }

		[DataMember] public string ExamNotes { get; set; }

		[DataMember] public string ExamStartTime { get; set; }

		[DataMember] public string ExamPath { get; set; }

		[DataMember] public string ExamType { get; set; }

		[DataMember] public string FirstName { get; set; }

		/// <summary>
		/// Gender is text here but an int enum value in RecorderPatientInfo.
		/// </summary>
		[DataMember] public string Gender { get; set; }

		[DataMember] public string HandDominance { get; set; }

		/// <summary>
		/// Height and Weight are text without units, unlike the float fields defaulting to negative
		/// infinity in RecorderPatientInfo.
		/// </summary>
		[DataMember] public string Height { get; set; }

		[DataMember] public string LastName { get; set; }

		[DataMember] public string LogId { get; set; }

		[DataMember] public string MaidenName { get; set; }

		[DataMember] public string Medication { get; set; }

		[DataMember] public string MessageTypeId { get; set; }

		[DataMember] public string MessageControlId { get; set; }

		[DataMember] public string MiddleNames { get; set; }

		[DataMember] public string Mobile { get; set; }

		[DataMember] public string Neurophysiologist { get; set; }

		[DataMember] public string OfficePhone { get; set; }

		[DataMember] public string PatientID { get; set; }

		[DataMember] public string PatientNotes { get; set; }

		[DataMember] public string Physician { get; set; }

		[DataMember] public string RecordedBy { get; set; }

		/// <summary>
		/// Recorded date and time are separate strings; joining them is left to the consumer.
		/// </summary>
		[DataMember] public string RecordedDate { get; set; }

		[DataMember] public string RecordedTime { get; set; }

		[DataMember] public string ReportDate { get; set; }

		[DataMember] public string ReportObservations { get; set; }

		[DataMember] public string ReportPath { get; set; }

		[DataMember] public string ReportTitle { get; set; }

		[DataMember] public string RequestedBy { get; set; }

		[DataMember] public string Salutation { get; set; }

		[DataMember] public string ScheduledDate { get; set; }

		[DataMember] public string Secretary { get; set; }

		[DataMember] public string SocialSecurityNumber { get; set; }

		[DataMember] public string StreetAddress { get; set; }

		[DataMember] public string Surgeon { get; set; }

		[DataMember] public string Telephone { get; set; } // this is a string on purpose, since the HIS module posts strings

		[DataMember] public string VisitId { get; set; }

		[DataMember] public string Weight { get; set; }

		[DataMember] public string ZipCode { get; set; } // this is a string on purpose, since the HIS module posts strings

		/// <summary>
		/// AttendingDocId sits beside AttendingDocLast; nothing here keeps the two consistent.
		/// </summary>
		[DataMember]
		public string AttendingDocId { get; set; }
	}
}
