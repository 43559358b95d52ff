/*
 * Keeps one transfer monitor per access code in a static registry guarded by _lock. It creates the
 * subclass that matches the transfer method and removes the monitor again on Cancel or Close.
 * TransferFile copies the import settings and hands off to the subclass's _OnTransferFile. If that
 * fails, the job status is set to Fail, pushed to FENVEZATransferInfoManager, and the monitor is
 * closed. Close runs _OnClose, which queues a delayed retry when the job failed and _retryOnFail
 * is set, and deletes the source files after a successful job when the import asks for it.
 * Initialize must be called before GetInstance can create a monitor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils.CustomEventArgs;
using Toolbox.Utils.FileTransferManagement;
using Toolbox.Utils.Interfaces;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using TaskStatus = Toolbox.Utils.Interfaces.TaskStatus;
using Task = System.Threading.Tasks.Task;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    public abstract class FENVEZAFileMonitor
    {
		private static readonly ILog _logger = LogManager.GetLogger(typeof(FENVEZAFileMonitor));

        /// <summary>
        /// Status saved by TogglePause when pausing; it is stored as an int so that -1 can mean no
        /// saved status.
        /// </summary>
        private int _previousStatus = -1;

        protected static string _fileTransferManagerFilePath;

        protected static readonly object _lock = new object();
        private static readonly object _cleanupLock = new object();
        /// <summary>
        /// Registry of live monitors keyed by access code; every read and change happens under
        /// _lock.
        /// </summary>
        private static Dictionary<Guid, FENVEZAFileMonitor> _instances = new Dictionary<Guid, FENVEZAFileMonitor>();
        protected readonly ExamDataStreamerJobStatus _jobStatus;

        private readonly object _cancelLock = new object();

        protected ExamDataImportInfo _importInfo;
        protected string _localFilePath;
        protected volatile bool _paused;


        protected Guid _accessCode;
        protected Stopwatch _stopwatch;
        protected bool _allowCancel;
        private bool _cancelled;
        protected int _resilientProxyTimeoutSecs = 15;

        /// <summary>
        /// Set by subclasses on failures worth retrying; when it is true, TransferFile swallows its
        /// exception and _OnClose queues a retry.
        /// </summary>
        protected bool _retryOnFail;

        #region Public Methods

        public static void Initialize(string fileTransferManagerPath)
        {
            _fileTransferManagerFilePath = fileTransferManagerPath;
        }

		/// <summary>
		/// Holds _lock until the returned object is disposed; Monitor.Exit must run on the thread
		/// that entered, so dispose it on the same thread, for example with using.
		/// </summary>
		internal static IDisposable AcquireLock()
		{
			Monitor.Enter(_lock);
			return new FileMonitorLocker();
		}

		internal class FileMonitorLocker : IDisposable
		{
			public void Dispose () {
				Monitor.Exit(_lock);
			}
		}

        public static int NumberOfInstances {
			get {
	            lock(_lock)
					return _instances.Count;
			}
        }

        public static void Stop()
        {
            // Polls every 500 ms until each monitor has removed itself through Cancel or Close; it
            // does not stop them itself.
            while (NumberOfInstances > 0)
                Thread.Sleep(500);
        }

        public static bool IsWorking(Guid accessCode)
        {
			lock(_lock)
            	return _instances.ContainsKey(accessCode);
        }

        public static FENVEZAFileMonitor GetInstance(Guid accessCode, TransferMethod transferMethod)
        {
            if (String.IsNullOrEmpty(_fileTransferManagerFilePath))
                throw new InvalidOperationException("file transfer manager path hasn't been set. use the Initialize method to set it.");

            lock (_lock)
            {

                // An existing monitor is returned as it is, even if transferMethod differs from
                // the one it was created with. Only FENVEZAStreamer and FileStream add an entry;
                // for any other method the indexer below throws KeyNotFoundException.
                if (!_instances.ContainsKey(accessCode))
                {
                    switch (transferMethod)
                    {
                        case TransferMethod.FENVEZAStreamer:
                            _instances[accessCode] = new FENVEZAFileMonitorRecorder(accessCode);
                            break;

                        case TransferMethod.FileStream:
                            _instances[accessCode] = new FENVEZAFileMonitorFileStream(accessCode, _fileTransferManagerFilePath);
                            break;
                    }
                }

                return _instances[accessCode];
            }
        }

        /// <summary>
        /// The queue's newer methods EDF and File upload the exam file through IFileStream.
        /// </summary>
        public static FENVEZAFileMonitor GetInstance(FENVEZATransferInfo info)
        {
            // For example, EDF maps to FileStream and so to FENVEZAFileMonitorFileStream, while
            // FENVEZAStreamer passes through unchanged.
            var transferMethod = info.TransferMethod == TransferMethod.EDF || info.TransferMethod == TransferMethod.File ? TransferMethod.FileStream : info.TransferMethod;
            return GetInstance(info.AccessCode, transferMethod);
        }

        public static FENVEZAFileMonitor GetInstance(Guid accessCode)
        {
            lock (_lock)
            {
                // IsWorking takes _lock again, which does not block because Monitor locks are
                // re-entrant on the same thread.
                if (!IsWorking(accessCode))
                    throw new InvalidOperationException("Must call GetInstance with transfer method parameter if not working");

                return _instances[accessCode];
            }
        }

        public static void Reset()
        {
            lock (_lock)
            {
                // Copied to an array first because Cancel removes each monitor from _instances
                // while the loop runs.
                foreach (var instance in _instances.Values.ToArray())
                    instance.Cancel();

                _instances.Clear();

                File.Delete(_fileTransferManagerFilePath);
            }
        }

        protected bool _Cancelled {
            get {
                lock (_cancelLock)
                    return _cancelled;
            }
            private set {
                lock (_cancelLock)
                    _cancelled = value;
            }
        }

        #endregion


        internal FENVEZAFileMonitor(Guid accessCode)
        {
            // A missing or non-numeric ResilientProxyTimeoutSeconds setting leaves the 15-second
            // default.
            if (Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["ResilientProxyTimeoutSeconds"], out int timeout))
            {
                _resilientProxyTimeoutSecs = timeout;
            }
            _accessCode = accessCode;
            _jobStatus = new ExamDataStreamerJobStatus(accessCode);
        }


        #region Public Properties

        public ExamDataStreamerJobStatus JobStatus {
            get { return _jobStatus; }
        }

        internal string ExamDisplayName { get; private set; }

        internal string FileName {
            get {
                // Empty until a subclass sets _localFilePath during the transfer.
                return String.IsNullOrEmpty(_localFilePath)
                    ? String.Empty
                    : Path.GetFileName(_localFilePath);
            }
        }

        #endregion


        #region Protected properties

        protected bool _IsImportingVideo {
            // Reads _importInfo, so it only has a value after TransferFile has set it.
            get { return _importInfo.ImportBehavior == ImportBehavior.ImportWithVideo; }
        }

        #endregion

        
        #region Public Methods

        public void TransferFile(Logs.FENVEZATransferInfo info)
        {
            try
            {
				_logger.Info(string.Format("Started transferring exam '{0}' to server '{1}' with identity '{2}'", info.FENVEZAFilePath, info.ServerAddress, info.ServerIdentity));
                _importInfo = info.ImportInfo;
                _jobStatus.ExamId = info.ImportInfo.ExamId;
                _allowCancel = _importInfo.AllowCancel;
                // Falls back to the data file's name when no display name is given; for example,
                // C:\data\exam.edf gives exam.edf.
                ExamDisplayName = _importInfo.ExamDisplayName ?? Path.GetFileName(_importInfo.ExamDataFileLocalPath);

				// Checked after the status fields are filled, so the failure report below still
				// carries the exam id.
				if (_importInfo.ImportBehavior == ImportBehavior.Off)
					throw new ArgumentException("The specified import behavior is 'Off'");

                _OnTransferFile(info.ServerAddress, info.ServerIdentity);
            }
            catch (Exception e) {
				_logger.Error(string.Format("An unexpected exception occurred while starting transfer of file '{0}'", _localFilePath), e);
                _FailAndClose(e.Message);
                // When a subclass has set _retryOnFail, for example after a corrupt transfer
                // manager file, the exception is swallowed because Close has already queued a
                // retry.
                if (!_retryOnFail)
                    throw;
            }
        }

        protected void _FailAndClose(string message)
        {
            var resourceKey = "TransferFailed4MessageString";
            // The first parameter is the local file path, which is still null if the failure came
            // before the subclass set it.
            var shortDescriptionParams = new[] { _localFilePath, DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString() };
            _jobStatus.ShortDescriptionResourceKey = resourceKey;
            _jobStatus.ShortDescriptionParams = shortDescriptionParams;
            _jobStatus.DetailedDescription = message;
            _jobStatus.Status = TaskStatus.Fail;
            // The status is pushed before Close, because Close removes the monitor from the
            // registry and may start a retry.
            _UpdateStatus();
            Close();
        }

        internal void ResumeTransfer(Guid accessCode)
        {
            _OnResumeTransfer();
        }


        internal void TogglePause()
        {
            lock (_lock)
            {
                _paused = !_paused;
                if (!_paused) {
					// A saved status of 0 or below counts as absent and resumes as Transferring;
					// the saved value is then reset to -1.
					if (_previousStatus > 0) {
	                    _jobStatus.Status = (TaskStatus)_previousStatus;
					} else
	                    _jobStatus.Status = TaskStatus.Transferring;
                    _previousStatus = -1;
                } else {
					_previousStatus = (int)_jobStatus.Status;
					_jobStatus.Status = TaskStatus.Pausing;
					_jobStatus.ShortDescriptionResourceKey = "TransferPausing2MessageString";
					_jobStatus.ShortDescriptionParams = new[] { FileName };
				}
                // Called while _lock is still held, so the subclass sees the new _paused value
                // together with the status change.
                _OnTogglePause();
            }
        }

        public void Cancel()
        {
            if(_importInfo!=null)
                _logger.Info(string.Format("Cancelling transfer of '{0}'",_importInfo.ExamDataFileLocalPath));

            lock (_lock)
            {
                // Checked before anything changes, so a refused cancel leaves the monitor
                // registered.
                if (!_allowCancel)
                    throw new InvalidOperationException("this transfer is not cancellable");

                _Cancelled = true;
                _instances.Remove(_accessCode);
                _OnCancel();
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                try
                {
					_logger.Info(string.Format("Finished transferring exam '{0}' with status '{1}', retryOnFail = {2}", _localFilePath, _jobStatus.Status, _retryOnFail));

					// Entering _lock again on the same thread does not block, because Monitor
					// locks are re-entrant.
					lock (_lock)
						_instances.Remove(_accessCode);

					// perfrom operation specific clean up
                    _OnClose();
                }
                catch (Exception e) {
                    _logger.Error("Error closing FENVEZAFileMonitor instance", e);
                }
            }
        }

        #endregion

        #region Protected Methods

        protected abstract void _OnTransferFile(string serverAddress, string serverIdentity);

        protected abstract void _OnResumeTransfer();

        protected virtual void _OnTogglePause() { }

        protected virtual void _OnCancel() { }

        protected virtual void _OnClose()
        {
            // Only a failed job with _retryOnFail set is retried, and the retry starts after Close
            // has already removed this monitor from the registry.
            if (_retryOnFail && JobStatus.Status == TaskStatus.Fail)
            {
                _RetryJobAsync();
            }

            _CleanupOriginals();
        }

        private void _RetryJobAsync()
        {
            _logger.InfoFormat("Transfer of file '{0}' will be retried",_localFilePath);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Waits one second before asking the manager to retry; errors are only logged
                    // because nothing awaits this task.
                    Thread.Sleep(1000);
                    FENVEZATransferInfoManager.Current.Retry(_accessCode);
                }
                catch(Exception e)
                {
                    _logger.Error("Failed to retry transfer",e);
                }

            });
        }

        private void _CleanupOriginals()
        {
            if (JobStatus.Status == TaskStatus.Success && _importInfo.DeleteSourceFilesOnSuccess)
            {
                var exceptions = new List<Exception>();
                // Files are deleted in parallel, and failures are collected instead of stopping
                // early, so one locked file does not block the rest. The list is locked because
                // List is not thread-safe.
                Parallel.ForEach(_importInfo.OriginalFiles, file => {
                    try
                    {
                        File.Delete(file.FilePath);
                    }
                    catch (Exception e)
                    {
                        lock (exceptions)
                            exceptions.Add(e);
                    }
                });

                if(exceptions.Count > 0)
                    throw new AggregateException("Unable to delete all source files",exceptions.ToArray());
            }
        }

        protected virtual void _UpdateStatus()
        {
            // Progress is sent as a whole percentage and truncated, so 0.256 becomes 25.
            FENVEZATransferInfoManager.Current.UpdateStatus(
                _accessCode,
                (int)_jobStatus.Status,
                (int)(_jobStatus.Progress * 100),
                _jobStatus.ShortDescriptionResourceKey,
                _jobStatus.ShortDescriptionParams,
                _jobStatus.DetailedDescription);
        }

        #endregion
    }
}
