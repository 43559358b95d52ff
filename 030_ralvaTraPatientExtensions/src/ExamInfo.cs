/*
 * A data-contract class that holds an exam's record as plain properties so WCF's
 * DataContractSerializer can send it. The copy constructor fills it from any IExamInfo, one field
 * at a time. InfoType and UniqueId are computed and not serialized, so a receiver gets them from
 * the constant and from ExamId. Each property is a DataMember under its own name, so renaming one
 * changes the wire format.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Serializable copy of an <see cref="IExamInfo"/>, as sent to recorders, file formats and the
	/// patient service.
	/// </summary>
	[DataContract]
	public class ExamInfo : IExamInfo
	{
		/// <summary>
		/// Leaves every member at its default: empty Guids, null strings and nullables,
		/// DateTime.MinValue, false and 0.
		/// </summary>
		public ExamInfo() { }

		/// <summary>
		/// Copies every <see cref="IExamInfo"/> value; ChannelCount is not part of the interface
		/// and is copied only from another ExamInfo.
		/// </summary>
		public ExamInfo(IExamInfo exam)
		{
			// exam must not be null; this first property read dereferences it.
			ExamId = exam.ExamId;
			VisitId = exam.VisitId;
			Id = exam.Id;
			Archived = exam.Archived;
			AssignedTo = exam.AssignedTo;
			BedId = exam.BedId;
			ExamTypeId = exam.ExamTypeId;
			WorkflowStateId = exam.WorkflowStateId;
			ScheduledDate = exam.ScheduledDate;
			Path = exam.Path;
			CreatedBy = exam.CreatedBy;
			RecordedBy = exam.RecordedBy;
			RecordedDate = exam.RecordedDate;
			RecordedDateUTC = exam.RecordedDateUTC;
			RecordingStopTime = exam.RecordingStopTime;
			Duration = exam.Duration;
			OriginalDuration = exam.OriginalDuration;
			Physician = exam.Physician;
			Surgeon = exam.Surgeon;
			Anesthesiologist = exam.Anesthesiologist;
			Neurophysiologist = exam.Neurophysiologist;
			Notes = exam.Notes;
			Diagnosis = exam.Diagnosis;
			RequestedBy = exam.RequestedBy;
			Secretary = exam.Secretary;
			ClinicalReason = exam.ClinicalReason;
			HoursSinceLastMeal = exam.HoursSinceLastMeal;
			PatientState = exam.PatientState;
			Medication = exam.Medication;
			HasVideo = exam.HasVideo;
			CreatedDate = exam.CreatedDate;
			ArchiveName = exam.ArchiveName;
			WorkareaId = exam.WorkareaId;
			ServerId = exam.ServerId;
			LastUpdated = exam.LastUpdated;
			RecordedPath = exam.RecordedPath;
			NoFENVEZAData = exam.NoFENVEZAData;
			OnlineTransfer = exam.OnlineTransfer;
			ImportedDate = exam.ImportedDate;
			RecordingMode = exam.RecordingMode;
			IsDataGenertedFromFile = exam.IsDataGenertedFromFile;
			VerificationStatus = exam.VerificationStatus;
			MonitoringGroupId = exam.MonitoringGroupId;
			HasSleepLicense = exam.HasSleepLicense;
			VerificationFlags = exam.VerificationFlags;
			CounterAtStart = exam.CounterAtStart;
			// For example, copying an ExamInfo whose ChannelCount is 32 gives 32, while any other
			// IExamInfo implementation gives 0.
			ChannelCount = (exam as ExamInfo)?.ChannelCount ?? 0;
		}

		/// <summary>
		/// Get-only and without DataMember, so the serializer skips it; the value comes from
		/// ExtensionInfoTypes on each side.
		/// </summary>
		public Guid InfoType { get { return ExtensionInfoTypes.ExamInfo; } }

		/// <summary>
		/// ExamId in Guid's default text form (32 hex digits in hyphenated groups); it follows
		/// ExamId and is not stored separately.
		/// </summary>
		public string UniqueId { get { return ExamId.ToString(); } }

		/// <summary>
		/// No Name or Order is given, so the serializer uses the property name and sorts members
		/// alphabetically; renaming a property changes the contract both ends must share.
		/// </summary>
		[DataMember]
		public Guid ExamId { get; set; }

		[DataMember]
		public Guid VisitId { get; set; }

		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public bool Archived { get; set; }

		[DataMember]
		public string AssignedTo { get; set; }

		[DataMember]
		public Guid BedId { get; set; }

		[DataMember]
		public Guid ExamTypeId { get; set; }

		[DataMember]
		public Guid WorkflowStateId { get; set; }

		[DataMember]
		public DateTime ScheduledDate { get; set; }

		[DataMember]
		public string Path { get; set; }

		[DataMember]
		public string CreatedBy { get; set; }

		[DataMember]
		public string RecordedBy { get; set; }

		[DataMember]
		public DateTime RecordedDate { get; set; }

		/// <summary>
		/// Nullable dates can carry "unknown" as null, unlike RecordedDate, where the interface
		/// uses DateTime.MinValue for not set.
		/// </summary>
		[DataMember]
		public DateTime? RecordedDateUTC { get; set; }

		[DataMember]
		public DateTime? RecordingStopTime { get; set; }

		[DataMember]
		public double Duration { get; set; }

		[DataMember]
		public double OriginalDuration { get; set; }

		[DataMember]
		public string Physician { get; set; }

		[DataMember]
		public string Surgeon { get; set; }

		[DataMember]
		public string Anesthesiologist { get; set; }

		[DataMember]
		public string Neurophysiologist { get; set; }

		[DataMember]
		public string Notes { get; set; }

		[DataMember]
		public string Diagnosis { get; set; }

		[DataMember]
		public string RequestedBy { get; set; }

		[DataMember]
		public string Secretary { get; set; }

		[DataMember]
		public string ClinicalReason { get; set; }

		[DataMember]
		public double HoursSinceLastMeal { get; set; }

		[DataMember]
		public string PatientState { get; set; }

		[DataMember]
		public string Medication { get; set; }

		[DataMember]
		public bool? HasVideo { get; set; }

		[DataMember]
		public DateTime? CreatedDate { get; set; }

		[DataMember]
		public string ArchiveName { get; set; }

		[DataMember]
		public Guid WorkareaId { get; set; }

		[DataMember]
		public Guid ServerId { get; set; }

		[DataMember]
		public DateTime? LastUpdated { get; set; }

		[DataMember]
		public string RecordedPath { get; set; }

		/// <summary>
		/// bool? lets a sender leave the value unset as null instead of false.
		/// </summary>
		[DataMember]
		public bool? NoFENVEZAData { get; set; }

		[DataMember]
		public bool? OnlineTransfer { get; set; }

		[DataMember]
		public DateTime? ImportedDate { get; set; }

		[DataMember]
		public int? RecordingMode { get; set; }

		[DataMember]
		public bool IsDataGenertedFromFile { get; set; }

		[DataMember]
		public int? VerificationStatus { get; set; }

		[DataMember]
		public Guid? MonitoringGroupId { get; set; }

		[DataMember]
		public bool HasSleepLicense { get; set; }

		[DataMember]
		public int? VerificationFlags { get; set; }

		[DataMember]
		public ulong CounterAtStart { get; set; }

		/// <summary>
		/// Serialized like the others, so a receiver gets it even though IExamInfo has no such
		/// member.
		/// </summary>
		[DataMember]
		public int ChannelCount { get; set; }
	}
}
