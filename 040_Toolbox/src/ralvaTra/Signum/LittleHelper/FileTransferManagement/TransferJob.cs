using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using ralvaTra.Patient.Data;
using Toolbox.Utils.FileTransferManagement.Interfaces;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils.FileTransferManagement
{
	/// <summary>
	/// Uploads its files one after the other in chunks through the manager's IFileStream, then has the
	/// server verify each by its MD5. The job id is the access code. Before each chunk upload the
	/// server is asked how many bytes of the file it already holds, so a job run again continues
	/// where the last run was cut. Built in ralvaTra.Signum.LittleHelper; the namespace is the one of
	/// the transfer interfaces its users import.
	/// </summary>
	public class TransferJob : ITransferJob
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(TransferJob));

		private readonly List<ITransferFile> _files = new List<ITransferFile>();
		private int _nextFileIndex;
		private volatile bool _stopped;
		private bool _ended;
		private readonly Stopwatch _watch = new Stopwatch();
		private long _bytesThisRun;

		protected readonly List<ITransferFile> _completedFiles = new List<ITransferFile>();
		protected long _transferredBytes;

		public TransferJob(FileTransferJobType type, Guid accessCode, Guid targetId, TransferManager manager, bool resumable = true)
		{
			JobType = type;
			AccessCode = accessCode;
			TargetId = targetId;
			TransferManager = manager;
			Resumable = resumable;
			JobStatus = TaskStatus.Pending;
		}

		#region ITransferJob

		public Guid ID { get { return AccessCode; } }
		public Guid AccessCode { get; private set; }
		public TaskStatus JobStatus { get; protected set; }
		public string ErrorMessage { get; private set; }
		public string Message { get; private set; }
		public string MessageKey { get; private set; }
		public string[] MessageParams { get; private set; }
		public FileTransferJobType JobType { get; private set; }
		public bool Cancelled { get; private set; }
		public Guid TargetId { get; private set; }
		public int TotalNumberOfFiles { get { lock (_files) return _files.Count; } }
		public long TotalFilesSize { get; protected set; }
		public long TransferredBytes { get { return _transferredBytes; } }
		public bool IsFinalized { get; private set; }
		public string InitialFilePath { get { lock (_files) return _files.Select(f => f.Path).FirstOrDefault(); } }

		public double Progress
		{
			get { return TotalFilesSize > 0 ? Math.Min(100.0, 100.0 * _transferredBytes / TotalFilesSize) : 0; }
		}

		/// <summary>
		/// Bits per second over this run.
		/// </summary>
		public double BitRate
		{
			get { return _watch.Elapsed.TotalSeconds > 0 ? _bytesThisRun * 8 / _watch.Elapsed.TotalSeconds : 0; }
		}

		/// <summary>
		/// Seconds left at the bit rate of this run; -1 while unknown.
		/// </summary>
		public int EstimatedTimeLeft
		{
			get { return BitRate > 0 ? (int)((TotalFilesSize - _transferredBytes) * 8 / BitRate) : -1; }
		}

		public event EventHandler<FileTransferJobProgressChangedEventArgs> JobProgressChanged;
		public event EventHandler<FileTransferJobCompletedEventArgs> JobCompleted;

		public void Stop()
		{
			_stopped = true;
			JobStatus = TaskStatus.Paused;
			_OnJobProgressChanged(CurrentPath, CurrentFile == null ? Guid.Empty : CurrentFile.FileId, CurrentFile == null ? 0 : CurrentFile.ChunksSuccessfullyRead, TransferFileStatus.Stopped);
		}

		public void Resume()
		{
			_stopped = false;
			if (JobStatus == TaskStatus.Paused)
				JobStatus = TaskStatus.Processing;
		}

		public void Cancel()
		{
			Cancelled = true;
			_CancelJob();
		}

		public ITransferFile AddFile(string path)
		{
			return AddFile(path, Guid.NewGuid(), true);
		}

		public ITransferFile AddFile(string path, Guid fileId, bool serverSupportsKEEG)
		{
			var file = new TransferFile(path, fileId, TransferManager.ChunkSize) { NoServerKEEGSupport = !serverSupportsKEEG };
			AddFile(file);
			return file;
		}

		public virtual void AddFile(ITransferFile file)
		{
			if (IsFinalized)
			{
				throw new NotSupportedException("Job has already been finalized!");
			}
			_OnAddFile(file);
			TransferManager.AddFileToTransferJobOnClient(AccessCode, file);
		}

		public void FinalizeJob()
		{
			IsFinalized = true;
		}

		/// <summary>
		/// Ends the job as failed with the error message set last; it stays resumable.
		/// </summary>
		public void FailJob()
		{
			JobStatus = TaskStatus.Failed;
			_End("TransferFailed2MessageString");
		}

		#endregion

		public TransferManager TransferManager { get; private set; }

		/// <summary>
		/// False for jobs that cannot be run again after a cut (the file comes from a device).
		/// </summary>
		public bool Resumable { get; private set; }

		protected ITransferFile CurrentFile { get; set; }

		protected string CurrentPath { get { return CurrentFile == null ? InitialFilePath : CurrentFile.Path; } }

		/// <summary>
		/// Transfers the files until the job is finalized and all are done, or it fails or is cancelled.
		/// Runs on the manager's worker thread.
		/// </summary>
		internal void Run()
		{
			_watch.Restart();
			_bytesThisRun = 0;
			JobStatus = TaskStatus.Processing;
			try
			{
				while (!Cancelled && !_ended)
				{
					if (_GetNumberOfFilesRemaining() == 0)
					{
						if (IsFinalized)
							break;
						Thread.Sleep(100);
						continue;
					}
					_TransferNextFile();
				}
			}
			catch (Exception e)
			{
				_log.Error("Transfer job " + AccessCode + " failed", e);
				_CompleteWithErrors(e.Message);
				FailJob();
			}
			finally
			{
				_watch.Stop();
				if (CurrentFile != null)
					CurrentFile.Close(CurrentFile.FileStatus);
			}

			if (_ended)
				return;
			if (Cancelled)
			{
				JobStatus = TaskStatus.Cancelled;
				_End("TransferCancelled2MessageString");
			}
			else if (ErrorMessage != null)
			{
				JobStatus = TaskStatus.Error;
				_End("TransferCompletedWithErrorsMessageString");
			}
			else
			{
				JobStatus = TaskStatus.Completed;
				_End("TransferSuccess2MessageString");
			}
		}

		protected internal void _OnAddFile(ITransferFile file)
		{
			lock (_files)
			{
				_files.Add(file);
			}
			TotalFilesSize += file.FileSize;
		}

		protected int _GetNumberOfFilesRemaining()
		{
			lock (_files) return _files.Count - _nextFileIndex;
		}

		protected ITransferFile _GetNextFile()
		{
			lock (_files) return _files[_nextFileIndex++];
		}

		/// <summary>
		/// Gets the file ready before it is sent; nothing to do for files already on disk.
		/// </summary>
		protected virtual void _FetchFromAmpIfNeeded(ITransferFile file)
		{
		}

		protected virtual void _TransferNextFile()
		{
			CurrentFile = _GetNextFile();
			_FetchFromAmpIfNeeded(CurrentFile);
			if (_ended || Cancelled)
				return;

			var service = TransferManager.FileTransferService;
			var file = CurrentFile;
			file.Open();
			long alreadySent = service.GetTransferredBytes(AccessCode, file.FileId);
			file.SetTransferredBytes(alreadySent);
			Interlocked.Add(ref _transferredBytes, (long)file.ChunksSuccessfullyRead * file.ChunkSize);
			_OnJobProgressChanged(file.Path, file.FileId, file.ChunksSuccessfullyRead, TransferFileStatus.Transferring);

			FileChunk chunk;
			while (!Cancelled && (chunk = file.GetNextChunk()) != null)
			{
				while (_stopped && !Cancelled)
					Thread.Sleep(100);
				service.UploadFileChunk(AccessCode, file.FileId, chunk.ChunkNumber, chunk.Data);
				_UpdateProgress(chunk.Data.Length);
				_OnJobProgressChanged(file.Path, file.FileId, file.ChunksSuccessfullyRead, TransferFileStatus.Transferring);
			}
			if (Cancelled)
				return;

			file.Close(TransferFileStatus.Verifying);
			if (!_FinishAndVerify(file))
				FailJob();
		}

		/// <summary>
		/// Asks the server to check the uploaded file against its MD5 and waits for the answer.
		/// </summary>
		protected virtual bool _FinishAndVerify(ITransferFile file)
		{
			string nameToUse = file.Path;
			// A server without KEEG support only accepts .ieeg
			if (file.NoServerKEEGSupport && FixedFileformats.IsFenmerioFENVEZA(Path.GetExtension(nameToUse)))
			{
				nameToUse = Path.ChangeExtension(nameToUse, ".ieeg");
			}
			TransferManager.FileTransferService.FinishUploadAndVerify(AccessCode, file.FileId, file.GetCheckSum(FileShare.Read), Path.GetFileName(nameToUse));

			JobStatus = TaskStatus.Verifying;
			_OnJobProgressChanged(file.Path, file.FileId, file.ChunksSuccessfullyRead, TransferFileStatus.Verifying);

			VerificationStatus status;
			while ((status = TransferManager.FileTransferService.GetVerifyStatus(AccessCode, file.FileId)) == VerificationStatus.Busy)
			{
				Thread.Sleep(200);
			}
			if (status == VerificationStatus.Failed)
			{
				file.Close(TransferFileStatus.Failed);
				_CompleteWithErrors(string.Format("Failed to verify file '{0}'", file.Path));
				return false;
			}
			file.Close(TransferFileStatus.Succeeded);
			_completedFiles.Add(file);
			JobStatus = TaskStatus.Processing;
			_OnJobProgressChanged(file.Path, file.FileId, file.ChunksSuccessfullyRead, file.FileStatus);
			return true;
		}

		protected virtual void _CancelJob()
		{
			JobStatus = TaskStatus.Canceling;
			TransferManager.FileTransferService.CancelTransferJob(AccessCode);
		}

		protected void _CompleteWithErrors(string message)
		{
			_log.Warn("Transfer job " + AccessCode + ": " + message);
			ErrorMessage = message;
		}

		protected void _UpdateProgress(Int64 bytesDiff)
		{
			Interlocked.Add(ref _transferredBytes, bytesDiff);
			Interlocked.Add(ref _bytesThisRun, bytesDiff);
		}

		/// <summary>
		/// Timer callback: tells the listeners that the file (the state) is being opened, until the
		/// job has started on a file.
		/// </summary>
		protected void _SendOpeningMessage(object state)
		{
			var file = (ITransferFile)state;
			if (CurrentFile == null && !_ended)
				_OnJobProgressChanged(file.Path, file.FileId, 0, TransferFileStatus.Opening);
		}

		protected internal void _OnJobProgressChanged(string path, Guid fileId, int chunksTransferred, TransferFileStatus fileStatus)
		{
			MessageKey = "Transferring2MessageString";
			MessageParams = new[] { Path.GetFileName(path ?? string.Empty) };
			Message = fileStatus.ToString();
			var handler = JobProgressChanged;
			if (handler != null)
				handler(this, new FileTransferJobProgressChangedEventArgs(ID, Progress, BitRate, JobStatus, path, fileId,
					chunksTransferred, fileStatus, TransferredBytes, Message, TargetId, MessageKey, MessageParams, ErrorMessage));
		}

		/// <summary>
		/// Raises JobCompleted once.
		/// </summary>
		private void _End(string messageKey)
		{
			lock (_files)
			{
				if (_ended)
					return;
				_ended = true;
			}
			MessageKey = messageKey;
			MessageParams = new[] { Path.GetFileName(CurrentPath ?? string.Empty) };
			Message = ErrorMessage ?? JobStatus.ToString();
			var handler = JobCompleted;
			if (handler != null)
				handler(this, new FileTransferJobCompletedEventArgs(TargetId, ID, JobStatus, Progress, CurrentPath, Message, JobType, MessageKey, MessageParams, ErrorMessage));
		}
	}
}
