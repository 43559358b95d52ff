/*
 * Serializable status snapshot of a data-streaming job: its ids, task status, rate, progress and a
 * short description stored as a resource key plus format parameters. The description is localized
 * only when read, through LocalizableMessage, so the key and parameters travel over the wire
 * rather than translated text.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class ExamDataStreamerJobStatus
	{
		/// <summary>
		/// Starts the job as Pending with zero rate and progress and an empty parameter array;
		/// ExamId and DetailedDescription keep their defaults.
		/// </summary>
		public ExamDataStreamerJobStatus(Guid jobId)
		{
			JobId = jobId;
			Status = TaskStatus.Pending;
			ShortDescriptionResourceKey = "TransferPending2MessageString";
			ShortDescriptionParams = new string[] {};
			Bitrate = 0;
			Progress = 0;
		}

		public ExamDataStreamerJobStatus(Guid jobId, Guid examId, int bitrate, double progress, TaskStatus status, 
			string shortDescriptionResourceKey, string[] shortDescriptionParams, string detailedDescription)
		{
			JobId = jobId;
			ExamId = examId;
			Bitrate = bitrate;
			Progress = progress;
			Status = status;
			ShortDescriptionResourceKey = shortDescriptionResourceKey;
			ShortDescriptionParams = shortDescriptionParams;
			DetailedDescription = detailedDescription;
		}

		[DataMember]
		public Guid JobId { get; set; }

		[DataMember]
		public Guid ExamId { get; set; }

		[DataMember]
		public String ShortDescriptionResourceKey { get; set; }

		[DataMember] 
		public String[] ShortDescriptionParams { get; set; }

		[DataMember]
		public String DetailedDescription { get; set; }

		[DataMember]
		public TaskStatus Status { get; set; }

		[DataMember]
		public double Bitrate { get; set; }

		[DataMember]
		public double Progress { get; set; }

		/// <summary>
		/// Divides Bitrate by 2^20, e.g. a Bitrate of 2097152 gives 2.0.
		/// </summary>
		public double BitrateMBPS { get { return (Bitrate / 1048576.0); } }

		/// <summary>
		/// Builds a new LocalizableMessage on every read; a null resource key yields null.
		/// </summary>
		public String ShortDescriptionLocalized { get { return new LocalizableMessage(ShortDescriptionResourceKey, ShortDescriptionParams).LocalizedMessage; } }
	}
}
