/*
 * Data contract describing an online import: access code, exam id, recorded duration, compression
 * mode, chunk size, a from-file flag and the list of video files with their sizes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class OnlineImportInfo
	{
		/// <summary>
		/// Starts VideoFiles as an empty list; the parameterized constructor chains here first.
		/// </summary>
		public OnlineImportInfo()
		{
			VideoFiles = new List<OnlineVideoFile>();
		}
		/// <summary>
		/// RecordedSeconds is not set here and stays 0 until assigned.
		/// </summary>
		public OnlineImportInfo(Guid accessCode, Guid examId, byte compression, int chunksize, bool isDataGenerated = false)
			: this()
		{
			AccessCode = accessCode;
			// CompressionMode and ChunkSize are stored unchecked.
			examID = examId;
			CompressionMode = compression;
			ChunkSize = chunksize;
			IsDataGeneratedFromFile = isDataGenerated;
		}

		/// <summary>
		/// DataContractSerializer runs no constructor when deserializing, so VideoFiles is non-null
		/// afterwards only if the payload holds it.
		/// </summary>
		[DataMember]
		public Guid AccessCode { get; set; }
		[DataMember]
		public Guid examID { get; set; }
		[DataMember]
		public long RecordedSeconds { get; set; }
		[DataMember]
		public List<OnlineVideoFile> VideoFiles { get; set; }
		[DataMember]
		public byte CompressionMode { get; set; }
		[DataMember]
		public int ChunkSize { get; set; }
		[DataMember]
		public bool IsDataGeneratedFromFile { get; set; }
	}
}
