/*
 * Contract for a transfer job identified by an access code and a target id. It exposes status,
 * messages, sizes, bit rate and time left, and raises progress and completion events. Stop, Resume
 * and Cancel control it, files are added through the AddFile overloads, and FinalizeJob or FailJob
 * end it.
 */
using System;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Data;

namespace Toolbox.Utils.FileTransferManagement.Interfaces
{
	public interface ITransferJob : ITransferItem
	{
		Guid AccessCode { get; }
		TaskStatus JobStatus { get; }
		string ErrorMessage { get; }
		string Message { get; }
		string MessageKey { get; }
		string[] MessageParams { get; }
		FileTransferJobType JobType { get; }
		bool Cancelled { get; }
		double BitRate { get; }
		int EstimatedTimeLeft { get; }
		double Progress { get; }
		Guid TargetId { get; }
		int TotalNumberOfFiles { get; }
		long TotalFilesSize { get; }
		long TransferredBytes { get; }
		bool IsFinalized { get; }
		string InitialFilePath { get; }

		event EventHandler<FileTransferJobProgressChangedEventArgs> JobProgressChanged;
		event EventHandler<FileTransferJobCompletedEventArgs> JobCompleted;

		void Stop();
		void Resume();
		void Cancel();
		ITransferFile AddFile(string path);
		ITransferFile AddFile(string path, Guid fileId, bool serverSupportsKEEG);
		void AddFile(ITransferFile file);
		void FinalizeJob();
		void FailJob();
	}
}
