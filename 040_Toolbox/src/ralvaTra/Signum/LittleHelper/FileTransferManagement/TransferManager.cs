using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.LittleHelper.FileTransferManagement;
using Toolbox.Utils.FileTransferManagement.Interfaces;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils.FileTransferManagement
{
	/// <summary>
	/// Runs transfer jobs one after the other on a worker thread, uploading through one IFileStream.
	/// Jobs that can run again are kept in the settings file (xml) until they succeed or are
	/// cancelled; a manager built on the same file can resume them after a cut (CanResume,
	/// ResumeTransferJob), or Start queues them all. A corrupt settings file throws XmlException
	/// from the constructor. Built in ralvaTra.Signum.LittleHelper; the namespace is the one of the
	/// transfer interfaces its users import.
	/// </summary>
	public class TransferManager : IFileTransferManager
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(TransferManager));
		private const int DefaultChunkSize = 64 * 1024;

		private readonly Guid _connectionId;
		private readonly string _settingsFilePath;
		private readonly XElement _state;
		private readonly Dictionary<Guid, TransferJob> _jobs = new Dictionary<Guid, TransferJob>();
		private readonly TransferQueue _queue = new TransferQueue();
		private readonly AutoResetEvent _wake = new AutoResetEvent(false);
		private volatile bool _running;
		private volatile bool _paused;
		private volatile TransferJob _currentJob;

		/// <param name="chunkSize">Bytes per uploaded chunk; 0 or less takes 64 KiB.</param>
		public TransferManager(IFileStream fileTransferService, Guid connectionId, string settingsFilePath, int chunkSize)
		{
			FileTransferService = fileTransferService;
			_connectionId = connectionId;
			_settingsFilePath = settingsFilePath;
			ChunkSize = chunkSize > 0 ? chunkSize : DefaultChunkSize;
			_state = !string.IsNullOrEmpty(settingsFilePath) && File.Exists(settingsFilePath)
				? XDocument.Load(settingsFilePath).Root
				: new XElement("TransferJobs");
		}

		public IFileStream FileTransferService { get; private set; }

		public int ChunkSize { get; private set; }

		/// <summary>
		/// The manager that lists the jobs' files to the client side; this one.
		/// </summary>
		public TransferManager XTransferManager { get { return this; } }

		public int RunningPlusPendingJobsCount
		{
			get { lock (_jobs) return _jobs.Count; }
		}

		public event EventHandler<FileTransferJobCompletedEventArgs> JobCompleted;
		public event EventHandler<FileTransferJobAddedEventArgs> JobAdded;
		public event EventHandler<FileTransferJobProgressChangedEventArgs> JobProgressChanged;

		/// <summary>
		/// compress, zipFileId and candoThreadedStreaming are not used: files go as they are, and a job
		/// takes files while it runs until it is finalized.
		/// </summary>
		public void CreateFileTransferJob(Guid accessCode, Guid examId, FileTransferJobType type, bool compress, Guid? zipFileId,
			bool candoThreadedStreaming)
		{
			var job = _CreateJob(type, accessCode, examId);
			if (job.Resumable)
			{
				lock (_state)
				{
					_FindState(accessCode)?.Remove();
					_state.Add(new XElement("Job", new XAttribute("AccessCode", accessCode), new XAttribute("TargetId", examId),
						new XAttribute("Type", type), new XAttribute("Finalized", false)));
					_Save();
				}
			}
			_Enqueue(job);
		}

		public void AddFileToFileTransferJob(Guid accessCode, string path, Guid fileId)
		{
			_GetJob(accessCode).AddFile(path, fileId, true);
		}

		public void AddFileToFileTransferJob(Guid accessCode, ITransferFile file)
		{
			_GetJob(accessCode).AddFile(file);
		}

		/// <summary>
		/// Keeps the file in the job's saved state and tells the listeners it is pending.
		/// </summary>
		public void AddFileToTransferJobOnClient(Guid accessCode, ITransferFile file)
		{
			lock (_state)
			{
				var jobState = _FindState(accessCode);
				if (jobState != null)
				{
					jobState.Add(new XElement("File", new XAttribute("Id", file.FileId), new XAttribute("Path", file.Path),
						new XAttribute("NoServerKEEGSupport", file.NoServerKEEGSupport)));
					_Save();
				}
			}
			_GetJob(accessCode)._OnJobProgressChanged(file.Path, file.FileId, 0, TransferFileStatus.Pending);
		}

		public void SetTransferJobFilesAndFinalizeAsync(Guid accessCode, Dictionary<Guid, string> fileIdsAndPaths,
			bool serverSupportsKEEG = true)
		{
			var job = _GetJob(accessCode);
			ThreadPool.QueueUserWorkItem(_ =>
			{
				try
				{
					foreach (var file in fileIdsAndPaths)
						job.AddFile(file.Value, file.Key, serverSupportsKEEG);
					FinalizeTransferJob(accessCode);
				}
				catch (Exception e)
				{
					_logger.Error("Adding the files of job " + accessCode + " failed", e);
					job.FailJob();
				}
			});
		}

		public void CancelFileTransferJob(Guid accessCode)
		{
			_GetJob(accessCode).Cancel();
		}

		public void FinalizeTransferJob(Guid accessCode)
		{
			_GetJob(accessCode).FinalizeJob();
			lock (_state)
			{
				var jobState = _FindState(accessCode);
				if (jobState != null)
				{
					jobState.SetAttributeValue("Finalized", true);
					_Save();
				}
			}
		}

		/// <summary>
		/// Queues the saved job again; its files continue after what the server already holds.
		/// </summary>
		public void ResumeTransferJob(Guid accessCode)
		{
			XElement jobState;
			lock (_state)
				jobState = _FindState(accessCode);
			if (jobState == null || IsWorking(accessCode))
				throw new InvalidOperationException("No job to resume for " + accessCode);

			var job = _CreateJob((FileTransferJobType)Enum.Parse(typeof(FileTransferJobType), (string)jobState.Attribute("Type")),
				accessCode, (Guid)jobState.Attribute("TargetId"));
			foreach (var file in jobState.Elements("File").ToList())
				job._OnAddFile(new TransferFile((string)file.Attribute("Path"), (Guid)file.Attribute("Id"), ChunkSize)
				{
					NoServerKEEGSupport = (bool)file.Attribute("NoServerKEEGSupport")
				});
			if ((bool)jobState.Attribute("Finalized"))
				job.FinalizeJob();
			_Enqueue(job);
		}

		/// <summary>
		/// Queues every saved job, then starts the worker.
		/// </summary>
		public void Start()
		{
			List<Guid> saved;
			lock (_state)
				saved = _state.Elements("Job").Select(j => (Guid)j.Attribute("AccessCode")).ToList();
			foreach (var accessCode in saved.Where(a => !IsWorking(a)))
				ResumeTransferJob(accessCode);
			StartWithoutPopulatingQueue();
		}

		public void StartWithoutPopulatingQueue()
		{
			if (_running)
				return;
			_running = true;
			new Thread(_Work) { IsBackground = true, Name = "TransferManager " + _connectionId }.Start();
		}

		/// <summary>
		/// The worker takes no further job; a job already running goes on to its end.
		/// </summary>
		public void Stop()
		{
			_running = false;
			_wake.Set();
		}

		public void Pause()
		{
			_paused = true;
			_currentJob?.Stop();
		}

		public void Resume()
		{
			_paused = false;
			_currentJob?.Resume();
			_wake.Set();
		}

		public void ClearSubscribers()
		{
			JobCompleted = null;
			JobAdded = null;
			JobProgressChanged = null;
		}

		/// <summary>
		/// True while the job is queued or running.
		/// </summary>
		public bool IsWorking(Guid accessCode)
		{
			lock (_jobs) return _jobs.ContainsKey(accessCode);
		}

		/// <summary>
		/// True when the job is saved unfinished and not queued or running.
		/// </summary>
		public bool CanResume(Guid accessCode)
		{
			lock (_state)
				return _FindState(accessCode) != null && !IsWorking(accessCode);
		}

		private TransferJob _CreateJob(FileTransferJobType type, Guid accessCode, Guid targetId)
		{
			TransferJob job;
			switch (type)
			{
				case FileTransferJobType.FromStatX24:
					job = new StatX24TransferJob(type, accessCode, targetId, this);
					break;
				case FileTransferJobType.FromStratusAmp:
					job = new StratusTransferJob(type, accessCode, targetId, this);
					break;
				default:
					job = new TransferJob(type, accessCode, targetId, this);
					break;
			}
			job.JobProgressChanged += (s, e) => JobProgressChanged?.Invoke(this, e);
			job.JobCompleted += _OnJobCompleted;
			return job;
		}

		private void _Enqueue(TransferJob job)
		{
			lock (_jobs)
			{
				if (_jobs.ContainsKey(job.AccessCode))
					throw new InvalidOperationException("A job for " + job.AccessCode + " is already running");
				_jobs[job.AccessCode] = job;
			}
			JobAdded?.Invoke(this, new FileTransferJobAddedEventArgs(job.ID));
			_queue.Enqueue(job);
			_wake.Set();
		}

		private TransferJob _GetJob(Guid accessCode)
		{
			lock (_jobs)
			{
				TransferJob job;
				if (!_jobs.TryGetValue(accessCode, out job))
					throw new InvalidOperationException("No transfer job for " + accessCode);
				return job;
			}
		}

		/// <summary>
		/// Succeeded and cancelled jobs leave the saved state; failed ones stay to be resumed.
		/// </summary>
		private void _OnJobCompleted(object sender, FileTransferJobCompletedEventArgs e)
		{
			lock (_jobs)
				_jobs.Remove(e.JobId);
			if (e.JobStatus == TaskStatus.Completed || e.JobStatus == TaskStatus.Cancelled)
			{
				lock (_state)
				{
					_FindState(e.JobId)?.Remove();
					_Save();
				}
			}
			JobCompleted?.Invoke(this, e);
		}

		private void _Work()
		{
			while (_running)
			{
				var job = _paused ? null : _queue.Dequeue() as TransferJob;
				if (job == null)
				{
					_wake.WaitOne(500);
					continue;
				}
				_currentJob = job;
				job.Run();
				_currentJob = null;
			}
		}

		private XElement _FindState(Guid accessCode)
		{
			return _state.Elements("Job").FirstOrDefault(j => (Guid)j.Attribute("AccessCode") == accessCode);
		}

		private void _Save()
		{
			if (!string.IsNullOrEmpty(_settingsFilePath))
				new XDocument(_state).Save(_settingsFilePath);
		}
	}
}
