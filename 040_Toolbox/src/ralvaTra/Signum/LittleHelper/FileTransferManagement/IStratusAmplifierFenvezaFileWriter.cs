using System;

namespace ralvaTra.Signum.LittleHelper.FileTransferManagement
{
	/// <summary>
	/// Fetches an exam from a Stratus amplifier into a FENVEZA file. Implemented by
	/// Signum.StratusAmplifierFenvezaFileWriter.StratusAmplifierFenvezaFileWriter in
	/// ralvaTra.Signum.StratusAmplifierFenvezaFileWriter.dll, which StratusTransferJob loads by name.
	/// </summary>
	public interface IStratusAmplifierFenvezaFileWriter : IDisposable
	{
		Guid ExamId { get; set; }
		string DestinationPath { get; set; }
		string AmplifierIpAddress { get; set; }
		int AmplifierIpPort { get; set; }

		/// <summary>
		/// True once the fetch ended, with or without an error.
		/// </summary>
		bool IsFinished { get; }
		UInt64 FetchedSamples { get; }
		UInt64 TotalSamplesToFetch { get; }

		/// <summary>
		/// Null or blank when the fetch succeeded.
		/// </summary>
		string ErrorMessage { get; }
		DateTime ExamStartTime { get; }
		DateTime ExamEndTime { get; }

		void Start();
		void Cancel();
	}
}
