/*
 * VerificationStatus is the byte-sized answer of IFileStream.GetVerifyStatus: busy, succeeded or
 * failed. IFileTransferManager coordinates transfer jobs by access code. It holds the IFileStream
 * service and creates jobs. It adds files one at a time, or sets all of them and finalizes in one
 * call. It cancels or resumes single jobs, starts, pauses and stops processing as a whole, and
 * reports added, progressing and completed jobs through events.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Patient.Data;
using Toolbox.Utils.FileTransferManagement.Interfaces;

namespace Toolbox.Utils.Interfaces
{
	public enum VerificationStatus : byte
	{
		Busy = 1,
		Succeeded = 2,
		Failed = 3
	}

	public interface IFileTransferManager
	{
		IFileStream FileTransferService { get; }
		int RunningPlusPendingJobsCount { get; }

		event EventHandler<FileTransferJobCompletedEventArgs> JobCompleted;
		event EventHandler<FileTransferJobAddedEventArgs> JobAdded;
		event EventHandler<FileTransferJobProgressChangedEventArgs> JobProgressChanged;

		void CreateFileTransferJob(Guid accessCode, Guid examId, FileTransferJobType type, bool compress, Guid? zipFileId,
			bool candoThreadedStreaming);

		void AddFileToFileTransferJob(Guid accessCode, string path, Guid fileId);
		void AddFileToFileTransferJob(Guid accessCode, ITransferFile file);

		void SetTransferJobFilesAndFinalizeAsync(Guid accessCode, Dictionary<Guid, string> fileIdsAndPaths,
			bool serverSupportsKEEG);

		void CancelFileTransferJob(Guid accessCode);
		void FinalizeTransferJob(Guid accessCode);
		void ResumeTransferJob(Guid accessCode);
		void Start();
		void StartWithoutPopulatingQueue();
		void Stop();
		void Pause();
		void Resume();
		void ClearSubscribers();
		bool IsWorking(Guid accessCode);
		bool CanResume(Guid accessCode);
	}
}
