/*
 * Uploads an exam's files through an IFileStream proxy by handing them to a TransferManager. One
 * manager is shared by all monitors with the same connection id and kept in a static dictionary.
 * _OnTransferFile builds the resilient proxy, gets or creates the manager and subscribes to its
 * progress and completion events. It then either resumes a job the manager can resume, or
 * optionally waits for the recorder to release the file and then creates and finalizes a new
 * upload job. The event handlers copy the manager's reports into the job status and close the
 * monitor on completion. Closing drops the shared manager once it has no running or pending jobs
 * and releases server access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using System.ServiceModel;
using System.Threading;
using System.Xml;

using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using ralvaTra.Signum.LittleHelper.Proxies;

using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.NicOne32;
using ralvaTra.Signum.FileFormats.Signum;
using Toolbox.Utils.FileTransferManagement;
using Toolbox.Utils.CustomEventArgs;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    public class FENVEZAFileMonitorFileStream : FENVEZAFileMonitor
    {
		private static readonly ILog _logger = LogManager.GetLogger(typeof(FENVEZAFileMonitorFileStream));

        private TransferManager _transferManager;
        private Guid _connectionId;

        private IFileStream _proxy;
        private static readonly object _transferManagersLock = new object();
        /// <summary>
        /// One TransferManager per connection id, shared by monitors with different access codes;
        /// every access happens under _transferManagersLock.
        /// </summary>
        private static readonly Dictionary<Guid, TransferManager> _transferManagers = new Dictionary<Guid, TransferManager>();

        public FENVEZAFileMonitorFileStream(Guid accessCode, string fileTransferManagerFilePath)
            : base(accessCode) {
            // Writes the static path declared in the base class, so the value from the latest
            // instance applies to all monitors.
            _fileTransferManagerFilePath = fileTransferManagerFilePath;
        }

        #region Private Methods

        protected override void _OnTransferFile(string serverAddress, string serverIdentity)
        {
            // The server is addressed with a DNS identity, the access code and certificate
            // thumbprint travel in the proxy parameters, and the timeout comes from the base class
            // setting.
            var proxy = new FileStreamResilientProxy(
                new EndpointAddress(
                    new Uri(serverAddress),
                    new DnsEndpointIdentity(serverIdentity)
            ),
                new ProxyParameters {
                    AccessCode = _accessCode,
                    ServerCertificateThumbprint = _importInfo.ServerCertificateThumbprint
                }, _resilientProxyTimeoutSecs);

            _OnTransferFile(proxy);
        }

        protected void _OnTransferFile(IFileStream proxy)
        {
            _InitiateTransfer(proxy);
            // If the shared manager is already running this access code, the event subscription
            // made in _InitiateTransfer is enough and no new job is started.
            if (_transferManager.IsWorking(_accessCode))
                return;
            _StartTransfer();
        }

		/// <summary>
		/// Initiates the transfer, either by resuming existing job or starting a new one
		/// </summary>
		/// <param name="proxy"></param>
		private void _InitiateTransfer(IFileStream proxy)
		{
			// The access codes must match, because the event handlers filter the shared manager's
			// events by _accessCode.
			if (_importInfo.AccessCode != _accessCode)
				throw new ArgumentException("Invalid access code");

			_proxy = proxy;
			// May throw XmlException, which also sets _retryOnFail; TransferFile then fails the
			// job, Close queues a retry, and the exception is not rethrown.
			_transferManager = _GetTransferManager(_importInfo.ConnectionId, proxy);
			_SubscribeTransferManager();

			_connectionId = _importInfo.ConnectionId;
			_allowCancel = _importInfo.AllowCancel;
			_localFilePath = _importInfo.ExamDataFileLocalPath;
		}

		/// <summary>
		/// Starts the actual transfer
		/// </summary>
		private void _StartTransfer()
		{
			// A resumable job is only resumed after the server agrees through RetryTransfer; a
			// refusal fails and closes the monitor.
			if (_transferManager.CanResume(_accessCode))
			{
				if (!_proxy.RetryTransfer(_accessCode, _importInfo.ExamId))
				{
					_FailAndClose("Failed to resume import.");
					return;
				}

				_transferManager.ResumeTransferJob(_accessCode);
				return;
			}
			
			bool fileInUse = false;

			if (_importInfo.WaitForRecorder)
			{
				// wait while the file is still being written to (NOMC file)
				fileInUse = true;
				_logger.Info(string.Format("Checking if file '{0}' has a write lock",_localFilePath));

				// Polls every 3 seconds with an exclusive read-write open; an IOException means
				// another process still holds the file, and a successful open ends the wait.
				do
				{
					// exam was cancelled
					if (!File.Exists(_localFilePath))
					{
						var error = string.Format("The transfer job cannot continue because the file '{0}' no longer exists.", _localFilePath);
						_logger.Info(error);
						// Access is released first, and _allowCancel is forced on so that the base
						// Cancel does not throw. Cancel sets Cancelling, which the lines after it
						// replace with Cancelled.
						_transferManager.FileTransferService.ReleaseAccess(_accessCode);
						_jobStatus.DetailedDescription = error;

						_allowCancel = true;
						Cancel();

						_jobStatus.Status = TaskStatus.Cancelled;
						_jobStatus.ShortDescriptionResourceKey = "TransferCancelledMessageString";
						_jobStatus.ShortDescriptionParams = new[] { _localFilePath, "Exam import job", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString() };
						_UpdateStatus();

						return;
					}

					try
					{
						using (File.Open(_localFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
						{
							fileInUse = false;
						}
					}
					catch (IOException)
					{
						Thread.Sleep(3000); // try to open after a pause
					}
					catch (UnauthorizedAccessException)
					{
						var unauthorizedAccessError = string.Format(
                            "Unable to complete transfer of file '{0}' due to insufficient access rights to it. Make sure that '{1}\\{2}' has both read and write access to the file.",
							_localFilePath,
							Environment.UserDomainName,
							Environment.UserName);
						_logger.Error(unauthorizedAccessError);
                        // Propagates to TransferFile, which fails and closes the job.
                        throw new Exception(unauthorizedAccessError);
					}
				}
				while (fileInUse);
				_logger.Info(string.Format("File '{0}' is ready to be transferred", _localFilePath));
				// Refreshes the file list only after the recorder has released the file, so chunks
				// written during the wait are included.
				_UpdateFiles();
            }


			_CheckHasReadAccess();
            _transferManager.CreateFileTransferJob(_accessCode, _importInfo.ExamId, FileTransferJobType.UploadExam, _importInfo.Compress, _importInfo.ZipFileId, _importInfo.DoThreadedStreaming);
            // Throws ArgumentException if two entries share a FileId.
            var files = _importInfo.Files.ToDictionary(fileInfo => fileInfo.FileId, fileInfo => fileInfo.FilePath);
            _transferManager.SetTransferJobFilesAndFinalizeAsync(_accessCode, files);
        }

		// check we can read from the directory containing the file we want to upload
		private void _CheckHasReadAccess()
		{
			// Only a permission error stops the job; an IOException, such as a file opened
			// elsewhere, is ignored here.
			try
			{
				// try to open the file
				using(File.Open(_localFilePath, FileMode.Open, FileAccess.Read)){}
			}
			catch (UnauthorizedAccessException)
			{
				throw new Exception("The iFENVEZA.Streaming.Server Windows service doesn't have permission to read from the path " + Path.GetDirectoryName(_localFilePath));
			}
			catch (IOException){}
		}

		private void _UpdateFiles()
		{
			IExamInfoProvider fenvezaFile;
			var fileExtension = Path.GetExtension(_importInfo.ExamDataFileLocalPath);
            // The extension is compared in lower case, so .EDF and .edf choose the same reader;
            // any other extension throws before a reader is opened.
            switch (fileExtension.ToLower())
            {
                case ".edf":
                    fenvezaFile = new EdfFile();
                    break;
                case ".e":
                    fenvezaFile = new NicOne32DataAccess();
                    break;
                case ".ieeg":
                    fenvezaFile = new ExamInfoProvider();
                    break;
                default:
                    throw new NotSupportedException("Invalid exam data file extension");
            }
			try {
				// the recorder file may be updated during the import, so we scan it and make sure we have the most up-to-date list of data chunks.
				if (fenvezaFile.Open(_importInfo.ExamDataFileLocalPath)) {
					var list = fenvezaFile.FileList;
                    _importInfo.AddFiles(list);
				}
                else
                {
                    _logger.Error("Failed to obtain an updated file list. Meta files such as video or events will not be imported.");
                }
			}
			finally {
                // The reader is closed even when Open returns false or throws.
                fenvezaFile.Close();
			}
		}

        protected override void _OnResumeTransfer()
        {
            throw new NotSupportedException("Resuming a transfer is not supported by this transfer method.");
        }

        protected override void _OnClose()
        {
			lock (_transferManagersLock) {

				_UnsubscribeTransferManager();

				if (_transferManager != null) {
					// if no jobs in transfer manager - remove it.
					if (_transferManager.RunningPlusPendingJobsCount == 0) {
						_transferManagers.Remove(_connectionId);
						_transferManager.Stop();
						_transferManager.ClearSubscribers();
					}
				}
			}

            if (_proxy != null) {
				try {
					// Release failures are only logged, so the base cleanup below still runs.
					_proxy.ReleaseAccess(_accessCode);
				}
				catch(Exception e) {
					_logger.Error("Failed to release access for file " + _localFilePath, e);
				}
                _proxy = null;
            }

            // Runs last, so the base class's retry and source-file deletion happen after the
            // manager and proxy are released.
            base._OnClose();
        }

        protected override void _OnCancel()
        {
            // Runs under the base class's _lock; the status is set to Cancelling, but no status
            // update is pushed here.
            _transferManager.CancelFileTransferJob(_accessCode);
            _jobStatus.Status = TaskStatus.Cancelling;
            _jobStatus.ShortDescriptionResourceKey = "TransferCancelling2MessageString";
            _jobStatus.ShortDescriptionParams = new[] { FileName };
            base._OnCancel();
        }

        protected override void _OnTogglePause()
        {
            // Follows the _paused value that TogglePause has just flipped.
            if(_paused)
                _transferManager.Pause();
            else _transferManager.Resume();
            base._OnTogglePause();
        }


        private TransferManager _GetTransferManager(Guid connectionId, IFileStream proxy)
        {
            lock (_transferManagersLock)
            {
                if (!_transferManagers.ContainsKey(connectionId))
                {
					try {
						// The new manager is stored only after StartWithoutPopulatingQueue
						// returns, so a failed start leaves no entry in the dictionary.
						var transferManager = new TransferManager(proxy, connectionId, _fileTransferManagerFilePath, 0);
						transferManager.StartWithoutPopulatingQueue();
						_transferManagers[connectionId] = transferManager;
					}
					catch (XmlException) {
						// corrupt settings file
						_retryOnFail = true;
						throw;
					}
                }
                return _transferManagers[connectionId];
            }
        }


        private void _JobCompleted(object sender, FileTransferJobCompletedEventArgs e)
        {
            try {
				// The shared manager raises events for every job on the connection, so events for
				// other access codes are ignored.
				if (e.JobId != this._accessCode)
					return;

				this._jobStatus.ShortDescriptionResourceKey = e.MessageResourceKey;
				// The first message parameter is replaced with the exam's display name; if the
				// event has no parameters, the indexer throws and the error is only logged.
				e.MessageParams[0] = this.ExamDisplayName;
				this._jobStatus.ShortDescriptionParams = e.MessageParams;
				this._jobStatus.DetailedDescription = e.Details;

				this._jobStatus.Status = e.JobStatus;
				this._jobStatus.Progress = e.Progress;
				// Completion is always pushed to the manager, unlike progress events, which are
				// pushed only when the status changes.
				this._UpdateStatus();
				_OnJobCompleted(e);
			}
			catch(Exception Ex) {
				_logger.Error("ERROR in FENVEZAFileMonitorFileStream._JobCompleted", Ex);
			}
        }
        
		protected virtual void _OnJobCompleted (FileTransferJobCompletedEventArgs e)
		{
			// Marking a failed job for retry makes base _OnClose, reached through Close, queue it
			// again.
			if (e.JobStatus == TaskStatus.Fail)
				_retryOnFail = true;

			Close();
		}

        private void _JobProgressChanged(object sender, FileTransferJobProgressChangedEventArgs e)
        {
			try {
				if (e.JobId != this._accessCode)
					return;

				// Computed before the status is overwritten; only a change of status is pushed, so
				// progress and bitrate updates stay in _jobStatus.
				var needsUpdate = this._jobStatus.Status != e.TaskStatus;
				e.MessageParams[0] = this.ExamDisplayName;

				this._jobStatus.Bitrate = e.BitRate;
				this._jobStatus.ShortDescriptionResourceKey = e.MessageResourceKey;
				this._jobStatus.ShortDescriptionParams = e.MessageParams;
				this._jobStatus.DetailedDescription = e.Details;
				this._jobStatus.Progress = e.Progress;
				this._jobStatus.Status = e.TaskStatus;
				if (needsUpdate)
					this._UpdateStatus();
			}
			catch(Exception Ex) {
				_logger.Error("ERROR in FENVEZAFileMonitorFileStream._JobProgressChanged", Ex);
			}
        }

        private void _UnsubscribeTransferManager()
        {
            lock(_transferManagersLock)
            {
                if (_transferManager == null) return;
                _transferManager.JobProgressChanged -= _JobProgressChanged;
                _transferManager.JobCompleted -= _JobCompleted;
            }
        }

        private void _SubscribeTransferManager()
        {
            lock (_transferManagersLock)
            {
                if (_transferManager == null) return;
                // Removing the handlers first keeps each one attached only once when a monitor
                // subscribes again to the same manager; the nested lock is re-entrant.
                _UnsubscribeTransferManager();
                _transferManager.JobProgressChanged += _JobProgressChanged;
                _transferManager.JobCompleted += _JobCompleted;
            }
        }


        #endregion
    }
}
