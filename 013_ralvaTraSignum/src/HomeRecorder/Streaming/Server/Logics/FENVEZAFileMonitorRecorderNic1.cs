/*
 * Uploads a recording that is still being written, with its video files, to a remote recorder
 * service. A data worker opens the local exam, sends its metadata, then reads fixed time steps
 * kept a lead time behind the end of the file and writes them as packets. A video worker, started
 * by the data worker, sends video files in chunks, throttled against data progress, and asks the
 * server to verify each file. Both threads read segments, the finalized flag and video sync info,
 * which _RefreshAllNic1 replaces under _lock_fenvezaExam. _OnTransferFile starts a run;
 * _TransferFileCompleted waits for the video worker, sets the final status and closes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Server.Logics;
using ralvaTra.Server.Logics.Common;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.HomeRecorder.Streaming.Common;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using ralvaTra.Signum.LittleHelper;
using ralvaTra.Signum.LittleHelper.Proxies;
using log4net;
using System.Security.Cryptography;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Security;
using Toolbox.Utils;
using Toolbox.Utils.Compression;
using Toolbox.Utils.Interfaces;
using File = System.IO.File;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    /// <summary>
    /// Holds the state of one transfer run. The constructor reads tuning settings from the app
    /// config and wires both workers, _OnTransferFile opens the exam and starts the data worker,
    /// and the data worker starts the video worker only after the server side has been opened.
    /// </summary>
    public class FENVEZAFileMonitorRecorderNic1 : FENVEZAFileMonitor
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof (FENVEZAFileMonitorRecorderNic1));
        /// <summary>
        /// Static, so exam opening is serialized across every instance in the process, not just
        /// within one transfer; _OnClose also takes it before _lock_fenvezaExam when closing the
        /// exam.
        /// </summary>
        private static readonly object _dataAccessLock = new object();

        /// <summary>
        /// Bytes per video chunk. It is also the unit for resuming: server byte counts are divided
        /// by it to get a chunk index, and the file is reopened at that index times this size, so
        /// both sides of a resume must use the same value.
        /// </summary>
        private readonly int CHUNKSIZE = 1048576; //Size of chunk to transfer. default 1048576 (1M)
        /// <summary>
        /// Monitor object for pausing: _CheckPaused waits on it while paused and _OnTogglePause
        /// pulses it.
        /// </summary>
        private readonly object _pauseLock = new object();

        /// <summary>
        /// Shared by both workers: the data worker records seconds sent, the video worker records
        /// bytes sent, and _WaitForFENVEZA and the progress handler read the totals back.
        /// </summary>
        private readonly OnlineTransferProgress _onlineTransferProgress = new OnlineTransferProgress();

        /// <summary>
        /// Guards every call into _fenvezaExam and the fields _RefreshAllNic1 replaces, so the
        /// video thread never sees a half-updated set of segments and sync info.
        /// </summary>
        protected object _lock_fenvezaExam = new object();
        protected StreamingNic1FENVEZAExam _fenvezaExam;
        protected IRecorder _recorder;
        private BackgroundWorker _fenvezaWorker;
        /// <summary>
        /// Starts unsignaled and is set only near the end of _TransferFileCompleted, which lets
        /// _CancelWorkers block until both workers are done, for at most 30 s.
        /// </summary>
        private AutoResetEvent _resetEvent = new AutoResetEvent(false);
        private BackgroundWorker _videoWorker;
        /// <summary>
        /// Length of recording sent per packet; the constructor always replaces this initializer,
        /// with the configured block size or 10 s.
        /// </summary>
        private TimeSpan _desiredStep = Tools.FromSeconds(30); // one fenveza file segment step size in seconds to transfer
        /// <summary>
        /// Seconds the data worker keeps behind the end of the growing file, and the gap at which
        /// the video worker waits. The constructor always overwrites this 60: a failed TryParse
        /// writes 0 and the fallback then sets 20.
        /// </summary>
        private int _leadSeconds = 60; // The value for which the file monitor waits for the FENVEZA data before transferring
        /// <summary>
        /// True from the start of the data loop until _TransferFileCompleted clears it. It is
        /// volatile because the video worker reads it both to decide when to stop and to leave
        /// _WaitForFENVEZA.
        /// </summary>
        private volatile bool _isTransferring;
        private readonly CompressionLogics _compressionLogics;

        /// <summary>
        /// Sync points already sent. Only the video thread touches it, so the final
        /// _WriteNewVideoSync pass sends just what is left.
        /// </summary>
        private readonly List<VideoFENVEZASyncPoint> _writtenSyncPoints = new List<VideoFENVEZASyncPoint>();
        private VideoSyncInfo _videoSyncInfo = new VideoSyncInfo();
        /// <summary>
        /// Set by the video worker on a fatal error. The data loop polls it on each step and turns
        /// it into an exception, and _videoError carries the original for the status message.
        /// </summary>
        private volatile bool _errorInVideoTransfer;
        private Exception _videoError;

        protected PacketCompression _compression = PacketCompression.BZip2;
        /// <summary>
        /// Whether the recording is finalized, as last seen by _RefreshAllNic1; while it is false,
        /// the transfer keeps waiting for more data instead of finishing.
        /// </summary>
        private bool _fileComplete;
        private Segments _fenvezaExamSegments;

        /// <summary>
        /// Created per run in _TransferFile and disposed in its finally; only _ReadNic1Packet on
        /// the data thread uses it.
        /// </summary>
        private SHA256Managed _hashProviderE;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Reads the chunk size, lead time and block size from appSettings, with fallbacks of 1
        /// MiB, 20 s and 10 s, then wires the workers.
        /// </summary>
        public FENVEZAFileMonitorRecorderNic1(Guid accessCode) : base(accessCode)
        {
            // Set before anything can fail, so _OnClose skips Close2 on the recorder for a run
            // that ends in Failed.
            _retryOnFail = true;

            // TryParse writes into the readonly field directly, which is allowed inside a
            // constructor; a missing or non-numeric setting leaves 0 and is replaced by 1 MiB.
            if (!int.TryParse(ConfigurationManager.AppSettings["OnlineTransferVideoChunkSize"], out CHUNKSIZE))
                CHUNKSIZE = 1048576;

            if (!int.TryParse(ConfigurationManager.AppSettings["Nic1OnlineTransfer_leadTimeSeconds"], out _leadSeconds))
                _leadSeconds = 20;

            int transferBlockSize;
            if (!int.TryParse(ConfigurationManager.AppSettings["Nic1OnlineTransfer_transferBlockSizeSeconds"], out transferBlockSize))
                transferBlockSize = 10;

            // Example: a setting of 15 sends 15 s of recording per packet; without the setting
            // each packet covers 10 s.
            _desiredStep = Tools.FromSeconds(transferBlockSize);

            _logger.Info($"Starting transfer - AccessCode: {accessCode} - Nic1OnlineTransfer_leadTimeSeconds: {_leadSeconds} - Nic1OnlineTransfer_transferBlockSizeSeconds: {transferBlockSize}");

            // The workers must exist before _OnTransferFile runs, since _Initialize checks
            // _fenvezaWorker.IsBusy.
            _SetupWorkers();
            _compressionLogics = new CompressionLogics(10);
        }
        #endregion Constructors

        #region EventHandlers

        /// <summary>
        /// Runs once the data worker's DoWork has returned or thrown. It stops the video worker on
        /// a data failure, waits for it, then picks Failed, Complete or Cancelled in that priority
        /// and closes the transfer.
        /// </summary>
        private void _TransferFileCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first because the video worker only exits, and _WaitForFENVEZA only stops
            // blocking, once this is false; without it the wait on the video worker below could
            // last for ever on a successful run.
            _isTransferring = false;

            try
            {
                if (e.Error != null)
                {
                    // An FENVEZA failure also stops the video worker. Its busy state is awaited next
                    // so both threads are done before status and Close.
                    _videoWorker.CancelAsync();
                }

                _logger.Debug("Waiting for _videoWorker to finish.");
                while (_videoWorker.IsBusy) Thread.Sleep(100);
                _logger.Debug("_videoWorker finished.");

                // Releases a caller blocked in _CancelWorkers now that both workers have stopped.
                _resetEvent.Set();

                var now        = DateTime.Now;
                var success    = string.Empty;
                var successMsg = new List<string>();
                var errString  = string.Empty;
                TaskStatus status;

                // FENVEZA errors take priority over video errors in the reported message.
                if (e.Error != null || _videoError != null)
                {
                    status = TaskStatus.Failed;
                    success = "TransferFailedMessageString";
                    successMsg.Add(ExamDisplayName);
                    successMsg.Add(now.ToShortDateString());
                    successMsg.Add(now.ToShortTimeString());
                    var emsg = e.Error != null ? e.Error.Message : _videoError.Message;
                    //Max displayed error message length = 40 characters.
                    const int maxMsgLength   = 40;
                    // Example: a 55-character message shows its first 40 characters plus "..."; a
                    // 12-character one is shown whole. A message of exactly 40 characters also
                    // gets the suffix, since maxDisplayLen then equals the limit.
                    var       maxDisplayLen  = Math.Min(maxMsgLength, emsg.Length);
                    successMsg.Add(emsg.Substring(0, maxDisplayLen) + (maxDisplayLen == maxMsgLength ? "..." : string.Empty));
                    // The detailed description keeps the full exception text, stack included, from
                    // the same source chosen for the short message.
                    if (e.Error != null)
                    {
                        errString = e.Error.ToString();
                    }
                    else
                    {
                        errString = _videoError.ToString();
                    }
                }
                else if (!_Cancelled)
                {
                    // Whole seconds since _InitiateTransfer started the stopwatch; example: 3725 s
                    // is shown by the "c" format as 01:02:05.
                    var time = (int) (_stopwatch.ElapsedMilliseconds / 1000);
                    successMsg.Add(ExamDisplayName);
                    successMsg.Add(now.ToShortDateString());
                    successMsg.Add(now.ToShortTimeString());
                    successMsg.Add(TimeSpan.FromSeconds(time).ToString("c"));
                    status = TaskStatus.Complete;
                    success = "TransferSuccess2MessageString";
                    _jobStatus.Progress = 1; // Fill the status bar
                }
                else
                {
                    // Reached when neither worker reported an error but the cancel flag is set.
                    status = TaskStatus.Cancelled;
                    success = "TransferCancelled2MessageString";
                    successMsg.Add(ExamDisplayName);
                    successMsg.Add(now.ToShortDateString());
                    successMsg.Add(now.ToShortTimeString());
                }
                // Status and message parameters are set before Close, so _OnClose sees Complete,
                // Failed or Cancelled when it decides how to close the recorder.
                _jobStatus.Status = status;
                _jobStatus.ShortDescriptionParams = successMsg.ToArray();
                _jobStatus.DetailedDescription = errString;
                _jobStatus.ShortDescriptionResourceKey = success;
                Close();
                _stopwatch.Stop();
                _UpdateStatus();
            }
            catch (Exception ex)
            {
                // Any error while finishing is logged and not rethrown, so the job status may stay
                // at its last published value.
                _logger.Error(ex);
            }
        }

        #endregion EventHandlers

        #region Methods
        /// <summary>
        /// Starts a run: builds the proxy, opens the local exam and launches the data worker.
        /// Throws if no transfer info is queued for the access code.
        /// </summary>
        protected override void _OnTransferFile(string recorderServerAddress, string recorderServerIdentity)
        {
            _retryOnFail = true;
            // The proxy targets the given address with a DNS identity and carries the access code
            // and the expected server certificate thumbprint; _Initialize stores it as _recorder.
            var proxy = new RecorderResilientProxy(
                new EndpointAddress(
                    new Uri(recorderServerAddress), 
                    new DnsEndpointIdentity(recorderServerIdentity)), 
                new ProxyParameters
                {
                    AccessCode                  = _accessCode,
                    ServerCertificateThumbprint = _importInfo.ServerCertificateThumbprint,
                }, 
                _resilientProxyTimeoutSecs);

            lock (_lock)
            {
                _jobStatus.ShortDescriptionResourceKey = "TransferPending3MessageString";
                _jobStatus.ShortDescriptionParams = new[] {ExamDisplayName};
                // Each progress report from _onlineTransferProgress refreshes the bitrate, the
                // time left and the status text.
                _onlineTransferProgress.ProgressChanged += _OnlineTransferProgressChanged;

                // Checked before the exam is opened, so a missing entry fails fast with no file
                // opened and no worker started.
                if (FENVEZATransferInfoManager.Current.GetTransferInfo(_accessCode) == null)
                    throw new InvalidOperationException("No transfer info exists. Call FENVEZATransferInfoManager.Current.Enqueue() first!");

                _Initialize(_importInfo.ExamDataFileLocalPath, proxy);
                // Returns at once; the transfer runs in _TransferFile on a worker thread, and its
                // outcome reaches _TransferFileCompleted.
                _fenvezaWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Prepares a run by opening the exam at localFilePath and storing the proxy. Throws while
        /// a previous run's data worker is still busy.
        /// </summary>
        protected void _Initialize(string localFilePath, RecorderResilientProxy proxy)
        {
            if (_fenvezaWorker.IsBusy)
                throw new InvalidOperationException("This instance is already transferring file");

            // Set before _SetupDataAccess, which waits for this path and opens it.
            _localFilePath = localFilePath;

            _logger.Info("_Initialize Online file transfer: " + _localFilePath);

            _jobStatus.ShortDescriptionResourceKey = "TransferInitiating2MessageString";
            _jobStatus.ShortDescriptionParams      = new[] { ExamDisplayName };
            _jobStatus.Status                      = TaskStatus.Initializing;

            _SetupDataAccess();

            // Assigned only after the exam opened, so if opening throws, _recorder keeps its
            // previous value and a null recorder makes _OnClose skip the recorder steps.
            _recorder = proxy;
        }

        /// <summary>
        /// Only the data worker reports completion; _TransferFileCompleted awaits the video
        /// worker's end by polling IsBusy.
        /// </summary>
        private void _SetupWorkers()
        {
            _fenvezaWorker = new BackgroundWorker();
            _fenvezaWorker.DoWork += _TransferFile;
            _fenvezaWorker.RunWorkerCompleted += _TransferFileCompleted;
            // Cancellation support is required, since CancelAsync throws InvalidOperationException
            // on a worker without it.
            _fenvezaWorker.WorkerSupportsCancellation = true;

            _videoWorker = new BackgroundWorker();
            _videoWorker.DoWork += _MonitorVideo;
            _videoWorker.WorkerSupportsCancellation = true;
        }

        private void _SetupDataAccess()
        {
            lock (_dataAccessLock) // Locked because this doesn't need to run at the same time
            {
                var nic1EEGfileDataAccessAssemblyName = Assembly.GetAssembly(typeof (ralvaTra.Signum.FileFormats.NicOne32.NicOne32DataAccess)).FullName;
                var nic1EEGfileDataAccessClassName    = typeof (ralvaTra.Signum.FileFormats.NicOne32.NicOne32DataAccess).FullName;

                _fenvezaExam = new StreamingNic1FENVEZAExam(_accessCode, nic1EEGfileDataAccessAssemblyName, nic1EEGfileDataAccessClassName);

                int count = 0;
                // Waits up to about 10 s, one second at a time, for the file to appear. Open is
                // tried even if the file never appears, and a false result is turned into an
                // exception.
                while (!File.Exists(_localFilePath) && count++ < 10)
                {
                    Thread.Sleep(1000);
                }

                if (!_fenvezaExam.Open(_importInfo.ExamId, _localFilePath, true))
                    throw new Exception("can't open the file, it may be corrupt " + _localFilePath);
            }
        }

        /// <summary>
        /// Turns the shared progress into status text; the bitrate is averaged over the whole run,
        /// not over the last interval.
        /// </summary>
        private void _OnlineTransferProgressChanged()
        {
            var elapsedMs        = _stopwatch.ElapsedMilliseconds;
            long  bytesTransferred;
            long  totalBytes;
            // GetProgress returns the progress value, where 1 means a full bar as set on success,
            // plus the byte counts it is based on.
            _jobStatus.Progress       = _onlineTransferProgress.GetProgress(_fenvezaExam.FilePath, out bytesTransferred, out totalBytes);

            // Example: 5,000,000 bytes after 10,000 ms gives 500,000 bytes per second.
            var bytesPerSecond  = bytesTransferred*1000/(double) elapsedMs;
            _jobStatus.Bitrate  = bytesPerSecond;
            // Continuing the example with 20,000,000 bytes in total, 15,000,000 are left, so 30 s
            // remain. A zero rate gives 0 instead of dividing by zero, and Math.Max keeps the
            // result from going negative.
            var timeLeftSecs    = Math.Max(0,bytesPerSecond == 0 ? 0 : (int) ((totalBytes - bytesTransferred)/(bytesPerSecond)));
            _jobStatus.ShortDescriptionResourceKey = "Transferring2MessageString";
            var v = new List<string>{ExamDisplayName, _jobStatus.BitrateMBPS.ToString("n2")};
            // Before any byte is sent, the time left shows TimeSpan.MaxValue in "c" format as the
            // unknown estimate.
            v.Add(bytesTransferred== 0 ? TimeSpan.MaxValue.ToString("c") :  TimeSpan.FromSeconds(timeLeftSecs).ToString("c"));
            _jobStatus.ShortDescriptionParams = v.ToArray();

            _UpdateStatus();
        }

        /// <summary>
        /// Always throws; a run that stops is started again through _OnTransferFile, which resumes
        /// from the position the server reports.
        /// </summary>
        protected override void _OnResumeTransfer()
        {
            throw new NotSupportedException();
        }

        protected override void _OnCancel()
        {
            // True when the status holds no flags besides Initializing and Pending; such a job is
            // finished right here, without cancelling or waiting for the workers.
            if ((_jobStatus.Status & (TaskStatus.Initializing | TaskStatus.Pending)) == _jobStatus.Status)
            {
                _jobStatus.Status = TaskStatus.Cancelled;
                var now = DateTime.Now;
                _jobStatus.ShortDescriptionResourceKey = "TransferCancelled2MessageString";
                var v = new List<string>{ExamDisplayName, now.ToShortDateString(), now.ToShortTimeString()};
                _jobStatus.ShortDescriptionParams = v.ToArray();

                Close();
                if (_stopwatch != null) _stopwatch.Stop();
                _UpdateStatus();
            }
            else
            {
                // Otherwise the workers are asked to stop, and this call blocks in _CancelWorkers
                // until _TransferFileCompleted has run or 30 s pass.
                _jobStatus.Status = TaskStatus.Cancelling;
                _jobStatus.ShortDescriptionResourceKey = "TransferCancelling2MessageString";
                _jobStatus.ShortDescriptionParams = new[] {ExamDisplayName};
                _CancelWorkers();
            }

            base._OnCancel();
        }

        /// <summary>
        /// Requests cancellation of both workers, then waits on _resetEvent. If the data worker
        /// never ran, nothing sets the event and the wait lasts the full 30 s.
        /// </summary>
        private void _CancelWorkers()
        {
            _logger.Debug("_CancelWorkers");
            if (_fenvezaWorker != null)
            {
                _fenvezaWorker.CancelAsync();
            }

            if (_videoWorker != null)
            {
                _videoWorker.CancelAsync();
            }

            _resetEvent.WaitOne(30000);
            _logger.Debug("_CancelWorkers complete");
        }
        protected override void _OnTogglePause()
        {
            // Pulses only when _paused reads false at this point, before the base toggle runs. The
            // pulse wakes any thread in the Monitor.Wait of _CheckPaused so it re-reads _paused.
            if (!_paused)
            {
                _logger.Debug("_OnTogglePause");
                lock(_pauseLock)
                    Monitor.PulseAll(_pauseLock);
            }
            base._OnTogglePause();
        }

        /// <summary>
        /// Blocks the calling worker while _paused is true and shows the paused text. The loop
        /// re-checks after each wake-up, so a pulse while still paused just waits again; the return
        /// value is always true.
        /// </summary>
        protected bool _CheckPaused()
        {
            lock (_pauseLock)
            {
                while (_paused)
                {
                    _logger.Debug("Waiting for un-pause");
                    _jobStatus.ShortDescriptionResourceKey = "TransferPaused2MessageString";
                    _jobStatus.ShortDescriptionParams = new [] {ExamDisplayName};
                    Monitor.Wait(_pauseLock);
                }
            }
            return true;
        }

        /// <summary>
        /// Closes the local exam, then the recorder session, then disposes the proxy. Failures are
        /// logged rather than thrown, and base._OnClose runs in every case.
        /// </summary>
        protected override void _OnClose()
        {
            try
            {
                _logger.Debug("_OnClose");
                try
                {
                    // _dataAccessLock keeps this close from overlapping an exam open in
                    // _SetupDataAccess, and _lock_fenvezaExam keeps it from overlapping a read by
                    // either worker.
                    lock(_dataAccessLock)
                    {
                        lock(_lock_fenvezaExam)
                        {
                            _logger.Debug("Closing exam.");
                            _fenvezaExam.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to close data access", ex);
                }
                // Null when the exam never opened, since _Initialize assigns it last.
                if (_recorder == null)
                    return;

                var failed = _jobStatus.Status == TaskStatus.Failed;
                var cancelled = _jobStatus.Status == TaskStatus.Cancelled;

                // A failed run with retry enabled skips Close2, so only the proxy is disposed.
                // Every other outcome ends the server session, passing true unless the status is
                // Cancelled or Failed.
                if (!failed || !_retryOnFail)
                {
                    try
                    {
                        _logger.Info("Closing Recorder for ExamId: " + _importInfo?.ExamId + ", Cancelled = " + cancelled + ", Failed = " + failed);
                        _recorder.Close2(!cancelled && !failed);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Failed to close IRecorder", ex);
                        // When Close2 fails on a Complete run, the job is downgraded to Failed and
                        // published, and the proxy is not disposed. A "User is not logged!"
                        // message is exempt, and the status stays Complete.
                        var notLoggedInExc = ex.Message.Contains("User is not logged!");
                        if (_jobStatus.Status == TaskStatus.Complete && !notLoggedInExc)
                        {
                            _jobStatus.Status = TaskStatus.Failed;
                            _UpdateStatus();
                            return;
                        }
                    }
                }
                try
                {
                    _recorder.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to dispose IRecorder", ex);
                }
            }
            finally
            {
                base._OnClose();
            }
        }

        /// <summary>
        /// Re-reads the whole exam and replaces the cached segments, finalized flag and video sync
        /// info in one locked step, so other readers see them change together.
        /// </summary>
        private void _RefreshAllNic1()
        {
            lock (_lock_fenvezaExam)
            {
                _logger.Debug("_RefreshAllNic1 - ExamId: " + _fenvezaExam.ExamId.ToString());
                _fenvezaExam.Refresh(RefreshTypes.All);
                _fileComplete = _fenvezaExam.IsRecordingFinalized;
                _fenvezaExamSegments = _fenvezaExam.Segments;
                
                // VideoSyncInfo is replaced on every refresh, so readers take their reference
                // under _lock_fenvezaExam and keep using that one object.
                _videoSyncInfo = _fenvezaExam.ReadInfo(InfoTypes.VideoSyncInfo) as VideoSyncInfo;
                // OnlyReady is the opposite of the finalized flag: true while recording, false
                // once the file is finalized.
                _videoSyncInfo.OnlyReady = !_fileComplete;
                _videoSyncInfo.IsOnWeb = false; // Set to false to make VideoSyncInfo calculate paths correctly
                _videoSyncInfo.VideoPath = Path.GetDirectoryName(_localFilePath);// The transfer task has access to the local path, use it
            }
        }

        /// <summary>
        ///     Opens connection to fenveza file, sends fenveza file meta data and prepares server side recorder
        /// </summary>
        private void _InitiateTransfer()
        {
            try
            {
                // The stopwatch starts here, so elapsed time and bitrate include the wait for the
                // first segment.
                _stopwatch = Stopwatch.StartNew();

                int retryCount = 0;
                while (true)
                {
                    _RefreshAllNic1();
                    if (_fenvezaExamSegments.Count > 0  || _fileComplete) break;
                    // Polls every 2 s until a segment exists or the file is finalized. The counter
                    // check throws on the 122nd pass, after 121 sleeps, or about 4 minutes.
                    if (retryCount++ > 120)
                        throw new Exception("Exam has no segments, the file has probably not started recording or the file is empty");
                    Thread.Sleep(2000);
                }

                // Fallback for a finalized file with no segments, in which case metadata is
                // stamped with the current local time.
                var startTime = DateTime.Now;
                double examLengthInSeconds;

                NotchFrequencyInfo notchFrequencyInfo;
                LicenseInfo licenseInfo;
                LabelCollection labelCollection;
                EventTypes eventTypeCollection;
                SoftwareVersionInfo examSoftwareVersionInfo;
                
                // The start time, duration and all metadata are read in one locked step, so they
                // come from the same refresh state.
                lock (_lock_fenvezaExam)
                {
                    if (_fenvezaExamSegments.Count > 0)
                        startTime = _fenvezaExamSegments.ExamStartTime;
                    examLengthInSeconds = _fenvezaExamSegments.ExamDuration.TotalSeconds;

                    notchFrequencyInfo = _fenvezaExam.ReadInfo(ExtensionInfoTypes.NotchFrequencyInfo) as NotchFrequencyInfo;
                    licenseInfo = _fenvezaExam.ReadInfo(InfoTypes.LicenseInfo) as LicenseInfo;
                    labelCollection = _fenvezaExam.ReadInfo(InfoTypes.LabelCollectionInfo) as LabelCollection;
                    eventTypeCollection = _fenvezaExam.ReadInfo(InfoTypes.EventTypeCollectionInfo) as EventTypes;
                    examSoftwareVersionInfo = _fenvezaExam.ReadInfo(InfoTypes.SoftwareVersionInfo) as SoftwareVersionInfo;
                }

                // Describes this session to the server: access code, exam, packet compression and
                // chunk size.
                var importFENVEZA = new OnlineImportInfo(_accessCode, _fenvezaExam.ExamId, (byte) _compression, CHUNKSIZE);

                // Open2 returns how much the server already holds, which is used as the resume
                // point for both FENVEZA seconds and progress.
                var onlineImportInfo = _recorder.Open2(importFENVEZA);
                // Seeds progress with the seconds the server already holds; _TransferFile reads
                // this value back as its start point.
                _onlineTransferProgress.SetTotalTransferredFENVEZA(onlineImportInfo.RecordedSeconds, (long) examLengthInSeconds);

                // All metadata is stamped with the exam start time; only the software version info
                // is skipped when absent.
                _recorder.WriteInfo(ExtensionInfoTypes.NotchFrequencyInfo, startTime,
                                    Tools.DataContractSerialize(notchFrequencyInfo));
                _recorder.WriteInfo(InfoTypes.LicenseInfo, startTime, Tools.DataContractSerialize(licenseInfo));
                _recorder.WriteInfo(InfoTypes.LabelCollectionInfo, startTime, Tools.DataContractSerialize(labelCollection));
                _recorder.WriteInfo(InfoTypes.EventTypeCollectionInfo, startTime, Tools.DataContractSerialize(eventTypeCollection));
                if(examSoftwareVersionInfo != null)
                {
                    var serializedVersionInfo = Tools.DataContractSerialize(examSoftwareVersionInfo);
                    _recorder.WriteInfo(InfoTypes.SoftwareVersionInfo, startTime, serializedVersionInfo);
                }
            }
            catch (Exception ex)
            {
                _logger.Info($"Failed to initiate online transfer: ", ex);
                // On failure the status drops back to Initialized with retry enabled before
                // rethrowing, so the exception reaches _TransferFileCompleted through e.Error.
                _jobStatus.Status = TaskStatus.Initialized;
                _retryOnFail = true;
                throw;
            }
        }

        /// <summary>
        /// Runs on the FENVEZA worker thread. It sends metadata, then FENVEZA in steps that lag the
        /// recording by the lead time, then the FENVEZA video sync points. Exceptions surface in
        /// _TransferFileCompleted through e.Error.
        /// </summary>
        private void _TransferFile(object sender, DoWorkEventArgs e)
        {
            _logger.Info("Starting transfer of NicoletOne FENVEZA file " + _localFilePath);
            _InitiateTransfer(); // Send file meta data and prepare server side to receive

            try
            {
                _jobStatus.Status = TaskStatus.Transferring;
                // A finalized file with no segments has nothing to send. The video worker is never
                // started, and returning still runs the outer finally, which stops the recorder.
                if (_fenvezaExamSegments.Count == 0 && _fileComplete)
                {
                    _logger.Info($"The exam with id = {_fenvezaExam.ExamId} has no segments. Don't need to transfer any data");
                    return;
                }

                var      currentTime         = _fenvezaExamSegments.ExamStartTime;
                DateTime nextTime;
                // True whenever the next packet must open a new recording on the server with Start
                // rather than WritePacket: at first and after each discontinuity.
                var firstPacketInRecordingSent = true;

                // -1 means no segment has been seen yet, so the first step never counts as a
                // discontinuity.
                var currentSegment = -1;
                _isTransferring = true;

                // The video worker runs in parallel from here; _WaitForFENVEZA throttles it against
                // FENVEZA progress.
                if (_IsImportingVideo)
                    _videoWorker.RunWorkerAsync();

                // Resume point: the recorded seconds the server already holds, converted to an
                // exam time by the segments; this overwrites the exam start just set.
                var transferredSeconds = _onlineTransferProgress.GetTotalTransferredFENVEZASeconds();
                currentTime = _fenvezaExamSegments.RecordedSeconds2DateTime(Tools.FromSeconds(transferredSeconds));

                if (transferredSeconds > 0)
                {
                    bool timeExceedsLastSegmentEndTime;
                    // On a resume, the segment that holds the resume point becomes currentSegment,
                    // so continuing in it is not taken for a new segment.
                    _fenvezaExamSegments.GetLastSegment(currentTime, out currentSegment, out timeExceedsLastSegmentEndTime);
                }

                // Collects details for each sent packet and is disposed when the loop ends.
                var fileMonitorInfo = new FENVEZAFileTransferInfo(_fenvezaExam.ExamId, _localFilePath);

                try
                {
                    _hashProviderE = new SHA256Managed();

                    // Sends every event from the earliest possible time up to the resume point
                    // once, before the loop; later events go out step by step through
                    // _SendNewAndModifiedEvents.
                    _SendEvents(DateTime.MinValue, currentTime);
                    var byteCount = 0;

                    while (true)
                    {
                        // Blocks until the file extends at least _leadSeconds past currentTime,
                        // the file is finalized, or cancellation is seen; cancellation is then
                        // acted on just below.
                        _waitForEEGdata(currentTime);

                        if (_Cancelled || _fenvezaWorker.CancellationPending)
                        {
                            _logger.Info("Transfer cancelled. ExamId: " + _fenvezaExam.ExamId.ToString());
                            return;
                        }

                        // The video worker cannot fail the task itself; its error is raised here
                        // so it reaches _TransferFileCompleted as e.Error.
                        if (_errorInVideoTransfer)
                        {
                            throw new Exception("Error in transferring video");
                        }

                        _CheckPaused();

                        {
                            TimeSpan length;
                            int segmentNo;

                            // Gets the next step from the segments: the data length up to
                            // _desiredStep, its segment number and nextTime. currentTime is also
                            // replaced through an out parameter, so everything below uses the
                            // start that this call returns.
                            nextTime = _fenvezaExamSegments.ContinuousStep(currentTime, _desiredStep, out length, out segmentNo, out currentTime);

                            // Ends only when the step is empty and the file is finalized.
                            if (length == TimeSpan.Zero && _fileComplete)
                            {
                                _logger.Info("Filetransfer is complete. ExamId: " + _fenvezaExam.ExamId.ToString());
                                break;
                            }

                            if (segmentNo > currentSegment)
                            {
                                // Entering a higher segment counts as a discontinuity when the
                                // amplifier setup changes exactly at the new start, or when the
                                // new start lies past the previous segment's end. The server
                                // recording is then stopped, and the next packet starts it again.
                                if (_IsSetupChange(currentTime, currentSegment) || (currentSegment >= 0 && currentTime > _fenvezaExamSegments.GetEndTime(currentSegment)))
                                {
                                    _logger.Info("Discontinuity detected!");
                                    _recorder.Stop();
                                    firstPacketInRecordingSent = true;
                                }
                                currentSegment = segmentNo;
                            }

                            // Montages changed in the range from currentTime up to nextTime go out
                            // before the packet that covers them.
                            _SendMontage(currentTime, nextTime);
                            // Events are sent up to the end of this step's data, which is
                            // currentTime plus length.
                            _SendNewAndModifiedEvents(currentTime + length);

                            IPacket packet = null;
                            // Takes at least 2.5 s, since the same span is read twice to check
                            // that it is stable.
                            _ReadNic1Packet(currentTime, length.TotalSeconds, out packet);

                            // The packet is serialized once with the run's compression, and the
                            // same bytes go to either Start or WritePacket.
                            var  serializedBytes = PacketSerializer.Serialize(packet, _compression);

                            // Start carries the amplifier setup in force at currentTime along with
                            // the first packet; Stop is called right before it, so any previous
                            // recording is closed first.
                            if (firstPacketInRecordingSent)
                            {
                                AmplifierSetup amplifierSetup = null;
                                lock (_lock_fenvezaExam)
                                {
                                    amplifierSetup = _fenvezaExam.GetAsRecordedAmplifierSetupCollection().GetAmplifierSetup(currentTime);
                                }
                                _recorder.Stop();
                                _recorder.Start(Tools.DataContractSerialize(amplifierSetup), serializedBytes, (byte)_compression);
                                _logger.Debug("Starting exam writing on server. ExamId: " + _fenvezaExam.ExamId.ToString() + " - data bytes: " + serializedBytes.Length);

                                firstPacketInRecordingSent = false;
                            }
                            else
                            {
                                _recorder.WritePacket(packet.PacketHeader.PacketType, serializedBytes);
                                _logger.Debug("Write exam data on server. ExamId: " + _fenvezaExam.ExamId.ToString() + " - data bytes: " + serializedBytes.Length);
                            }
                            
                            byteCount += serializedBytes.Length;

                            var storagePacket = packet as StoragePacket;
                            // The as-cast yields null for packets that are not a StoragePacket.
                            fileMonitorInfo.AddPacketDetailInfo(storagePacket, serializedBytes);

                            currentTime = nextTime;

                            // Progress is updated in whole recorded seconds. When the sent count
                            // equals the exam length, the previous value is kept, and the success
                            // handler fills the bar instead.
                            var sentSeconds = (long) _fenvezaExamSegments.DateTime2RecordedSeconds(currentTime).TotalSeconds;
                            var totalSeconds = (long) _fenvezaExamSegments.ExamDuration.TotalSeconds;

                            if (sentSeconds != totalSeconds)
                            {
                                _onlineTransferProgress.SetTotalTransferredFENVEZA(sentSeconds, totalSeconds);
                            }
                            // Refreshed on every step so the segments, length and finalized flag
                            // track the growing file.
                            _RefreshAllNic1();
                        }
                    }
                    // Indicate that all data has been transferred
                    _logger.Info("_TransferFile complete - ExamId: " + _fenvezaExam.ExamId.ToString() + " - Total byte count sent: " + byteCount.ToString());

                    // Runs only after the loop breaks at the end of a finalized file, not on
                    // cancellation.
                    _WriteFENVEZASync();
                }
                catch (Exception ex)
                {
                    _retryOnFail = true;
                    _logger.Error("Error while transferring file " + _localFilePath, ex);
                    throw;
                }
                finally
                {
                    // Disposed on every exit from the loop, including cancellation returns and
                    // errors.
                    fileMonitorInfo.Dispose();
                    _hashProviderE.Dispose();
                }
            }
            catch (MessageSecurityException ex) 
            {
                // A security fault from the send loop becomes a generic exception with a fixed
                // message, and the original is dropped. Faults from _InitiateTransfer are outside
                // this try and pass through unchanged.
                throw new Exception("Access to the exam has been revoked on the server. The exam data must be imported manually.");
            }
            finally
            {
                try
                {
                    // Stops the server recording on every exit, including the early return and
                    // errors; a TimeoutException from Stop is ignored.
                    _recorder.Stop();
                }
                catch(System.TimeoutException ex)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Polls the growing file in 5 s sleeps until it reaches _leadSeconds beyond currentTime.
        /// Example: with a 20 s lead and 7 s left, loops is (int)(13000/5000)+1 = 3, so up to 15 s
        /// of sleeping, with a refresh after each sleep, before the distance is checked again.
        /// </summary>
        private void _waitForEEGdata(DateTime currentTime)
        {
            do
            {
                // ExamEndTime comes from the segments cached by the last refresh, so it advances
                // only through _RefreshAllNic1.
                var durationLeft = _fenvezaExamSegments.ExamEndTime - currentTime;
                if (durationLeft.TotalSeconds >= _leadSeconds) break;

                //We need to sleep the given amount of time so that the eegrecorder (file not yet finished) has more data in its file
                //that we sent. Only then we can take that data without exceeding end time of the file.

                const int      sleepTime      = 5000;
                var            loops          = (int) (((_leadSeconds - durationLeft.TotalSeconds)*1000.0)/sleepTime) + 1;

                _logger.Debug($"Waiting ({loops * sleepTime} mS) for more data. leadTime: {durationLeft} - currentTime: {currentTime} - ExamEndTime: {_fenvezaExamSegments.ExamEndTime}");

                do
                {
                    Thread.Sleep(sleepTime);
                    // A finalized file ends the wait at once, and the outer loop also ends on it,
                    // since no more data will arrive.
                    if (_fileComplete) break;
                    // Cancellation returns without a refresh; the caller then checks the same
                    // flags and exits.
                    if (_Cancelled || _fenvezaWorker.CancellationPending) return;
                    _RefreshAllNic1();
                } while (--loops > 0);
            } while (!_fileComplete);
        }

        /// <summary>
        /// Reads duration seconds of FENVEZA starting at dateTime and returns the second of two
        /// matching reads. Throws when the data keeps changing between reads.
        /// </summary>
        private void _ReadNic1Packet(DateTime dateTime, double duration, out IPacket packet)
        {
            _logger.Debug("_ReadNic1Packet - At: " + dateTime.ToString() + " - Dur: " + duration.ToString());
            packet = null;
            var check = false;
            // Each attempt costs two reads and a 2.5 s pause, so a span that keeps changing fails
            // after six reads and 7.5 s of sleeping.
            for (int i = 0; i < 3; i++)
            {
                lock (_lock_fenvezaExam)
                {
                    _fenvezaExam.Read(dateTime, duration, null, out packet);
                }

                // Only SerializedData is hashed, so other parts of the packet are not compared.
                var computedHash = _hashProviderE.ComputeHash(packet.SerializedData);
                Thread.Sleep(2500);

                lock (_lock_fenvezaExam)
                {
                    _fenvezaExam.Read(dateTime, duration, null, out packet);
                }
                var computedHash2      = _hashProviderE.ComputeHash(packet.SerializedData);
                // SequenceEqual compares the two 32-byte SHA-256 digests byte by byte.
                check = computedHash.SequenceEqual(computedHash2);
                if (check)
                    break;
                _logger.Warn("Packet hash mismatch after reading same packet two times. ExamTime: " + dateTime.ToString() + " - Length seconds: " + duration.ToString() + " - ExamId: " + _fenvezaExam.ExamId.ToString());
            }
            // After three failed attempts the task fails; the exception reaches
            // _TransferFileCompleted as e.Error.
            if (!check)
            {
                _logger.Error("Packet hash mismatch after three times reading same packet twice. Failing task. - ExamId: " + _fenvezaExam.ExamId.ToString());
                throw new Exception("Error in reading (Nic1) fenveza data.");
            }
        }

        /// <summary>
        /// True only when a segment was already seen and the amplifier setup in force at
        /// currentTime has a change time exactly equal to currentTime. Any exception is logged and
        /// treated as no change.
        /// </summary>
        private bool _IsSetupChange(DateTime currentTime, int lastSegment)
        {
            try
            {
                if (lastSegment >= 0)
                {
                    lock (_lock_fenvezaExam)
                    {
                        var amplitudeSetup = _fenvezaExam.GetAsRecordedAmplifierSetupCollection().GetAmplifierSetup(currentTime);
                        if (amplitudeSetup != null)
                        {
                            if (amplitudeSetup.ChangeTime != null)
                            {
                                if (amplitudeSetup.ChangeTime.Value.Equals(currentTime))
                                {
                                    _logger.Info("Amplifier setup change detected at: " + currentTime.ToString() + " - ExamId: " + _fenvezaExam.ExamId.ToString());
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return false;
        }

        
        /// <summary>
        /// Sends each review montage whose change time falls from the start up to, but not
        /// including, nextTime. At the exam start the lower bound becomes DateTime.MinValue, so
        /// montages stamped before the first sample also go out once.
        /// </summary>
        protected void _SendMontage(DateTime currentTime, DateTime nextTime)
        {
            var startTime = currentTime;
            var examStartTime = _fenvezaExamSegments.ExamStartTime;
            if (startTime.Equals(examStartTime))
                startTime = DateTime.MinValue;

            AsRecordedMontageCollection montagesToSend;
            lock (_lock_fenvezaExam)
            {
                montagesToSend = _fenvezaExam.GetAsRecordedMontageCollection(ContextTypes.MontageTypeId.ReviewMontage);
            }
            foreach (var mt in montagesToSend.Where(x => x.ChangeTime >= startTime && x.ChangeTime < nextTime))
            {
                _recorder.WriteInfo(mt.InfoType, mt.ChangeTime, Tools.DataContractSerialize(mt));
            }
        }

        /// <summary>
        /// Sends the events in the range, each one preceded by its event type when that type is
        /// missing from the exam's event type collection.
        /// </summary>
        private void _SendEvents(DateTime timeFrom, DateTime timeTo)
        {
            IEnumerable<EventMarker> eventMarkers;
            EventTypes knownEventTypes;
            lock (_lock_fenvezaExam)
            {
                eventMarkers = _fenvezaExam.GetEvents(timeFrom, timeTo, 2);
                knownEventTypes = _fenvezaExam.ReadInfo(InfoTypes.EventTypeCollectionInfo) as EventTypes;
            }

            foreach (var eventMarker in eventMarkers)
            {
                _SendEventTypeIfNeeded(eventMarker, knownEventTypes);
                _recorder.WriteInfo(eventMarker.InfoType, eventMarker.StartTime, Tools.DataContractSerialize(eventMarker));
            }
        }

        /// <summary>
        /// Sends the new and updated events that GetModifiedEvents reports up to currentTime, then
        /// reports deletions as one compressed message. Nothing is sent when it returns false.
        /// </summary>
        private void _SendNewAndModifiedEvents(DateTime currentTime)
        {
            _logger.Debug("_SendNewAndModifiedEvents - up until: " + currentTime.ToString());
            List<EventMarker> newSaves = null;
            List<EventMarker> updatedSaves = null;
            List<EventMarker> deleted = null;
            EventTypes knownEventTypes = null;
            bool didGetModifiedEvents;
            lock (_lock_fenvezaExam)
            {
                didGetModifiedEvents = _fenvezaExam.GetModifiedEvents(currentTime, ref newSaves, ref updatedSaves, ref deleted);
                if (didGetModifiedEvents)
                {
                    knownEventTypes = _fenvezaExam.ReadInfo(ralvaTra.Signum.Data.InfoTypes.EventTypeCollectionInfo) as EventTypes;
                }
            }
            if (didGetModifiedEvents)
            {
                // New saves go before updates in one pass, each sent after its event type if
                // needed.
                var modifiedSaves = newSaves.ToList();
                modifiedSaves.AddRange(updatedSaves);
                foreach (var item in modifiedSaves)
                {
                    _SendEventTypeIfNeeded(item, knownEventTypes);
                    _recorder.WriteInfo(item.InfoType, item.StartTime, Tools.DataContractSerialize(item));
                }
                if (deleted.Count > 0)
                {
                    List<byte> uncompressed = new List<byte>();
                    foreach(var eventMarker in deleted)
                    {
                        // Each Guid adds 16 bytes, so three deleted events give 48 bytes before
                        // compression.
                        uncompressed.AddRange(eventMarker.EventId.ToByteArray());
                    }
                    {
                        // Stamped with the current local time rather than an exam time.
                        var compressedDelete = new CompressedDeleteEventGuids(_compressionLogics.Compress(uncompressed.ToArray()));
                        _recorder.WriteInfo(compressedDelete.InfoType, DateTime.Now, Tools.DataContractSerialize(compressedDelete));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the marker's type in the merged types only when the known collection is null or
        /// lacks it, and writes that type if found. Failures are logged, so a missing type never
        /// stops the event itself from being sent.
        /// </summary>
        private void _SendEventTypeIfNeeded(EventMarker eventMarker, EventTypes knownEventTypes)
        {
            try
            {
                EventType eventType = null;
                if (knownEventTypes?.FirstOrDefault(x => x.EventTypeId == eventMarker.EventTypeId) == null)
                {
                    eventType = _fenvezaExam.GetMergedEventTypes().FirstOrDefault(x => x.EventTypeId == eventMarker.EventTypeId);
                }
                if (eventType != null)
                {
                    _recorder.WriteInfo(eventType.InfoType, DateTime.Now, Tools.DataContractSerialize(eventType));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to send missing event type.", ex);
            }
        }

        /// <summary>
        /// Sends the sync points for both stream types at the end of the data transfer.
        /// </summary>
        private void _WriteFENVEZASync()
        {
            _WriteFENVEZASync(VideoStreamType.MultiStreaming);
            _WriteFENVEZASync(VideoStreamType.Stationary);
        }

        private void _WriteFENVEZASync(VideoStreamType type)
        {
            VideoSyncInfo syncInfo;
            lock (_lock_fenvezaExam)
            {
                // A stream type with no sync info is skipped.
                syncInfo = _fenvezaExam.ReadVideoSyncInfo((int) type);
                if (syncInfo == null)
                {
                    return;
                }
            }

            var syncPoints = syncInfo.VideoFiles.SelectMany(f => f.VideoSyncPoints).ToList();

            if (syncPoints != null && syncPoints.Any())
            {
                // set stream type
                foreach (var p in syncPoints)
                {
                    // Each point is stamped with the stream type it was read for.
                    p.StreamType = (int) type;
                }
                // Written directly, so these points are not added to _writtenSyncPoints.
                _OnWriteVideoSyncPoints(syncPoints);
            }
        }

        /// <summary>
        /// Video worker loop. Each pass snapshots the sync info, works out which files the server
        /// lacks, and sends each one with retries until it is verified, then sleeps 10 s. The loop
        /// ends on cancellation, on an error, or when nothing is left after the data transfer has
        /// ended.
        /// </summary>
        private void _MonitorVideo(object sender, DoWorkEventArgs e)
        {
            _logger.Info("Video transfer thread starting. ExamId: " + _fenvezaExam.ExamId.ToString());
            try
            {
                OnlineImportInfo onlineImportInfoFromServer = null;
                OnlineImportInfo onlineImportInfoToSend = null;
                while (true)
                {
                    if (_Cancelled || _videoWorker.CancellationPending)
                    {
                        _logger.Info("Transfer cancelled. ExamId: " + _fenvezaExam.ExamId.ToString());
                        return;
                    }

                    string currentVideoPath = string.Empty;

                    // Pausing blocks here, and again before each chunk.
                    _CheckPaused();

                    try
                    {
                        // The FENVEZA thread's state is captured at the start of each pass. The exit
                        // check below relies on the FENVEZA transfer having already stopped at that
                        // point.
                        var thisIsTheLastTransfer = _isTransferring;

                        bool fenvezaFileIsComplete;
                        VideoSyncInfo vsi;
                        // Both values come from the same refresh because they are read in one
                        // locked step.
                        lock (_lock_fenvezaExam)
                        {
                            fenvezaFileIsComplete = _fileComplete;
                            vsi = _videoSyncInfo;
                        }

                        // Set up a list of all videofiles in VideoSyncInfo
                        onlineImportInfoToSend = new OnlineImportInfo(_accessCode, _fenvezaExam.ExamId, (byte) _compression, CHUNKSIZE);
                        // Copied to a list, so the pass works on a fixed set of files.
                        var videoFiles = vsi.VideoFiles.ToList();
                        foreach (var vf in videoFiles)
                        {
                            // Files are announced by bare name with 0 bytes; the server's answer
                            // gives the real byte counts.
                            onlineImportInfoToSend.VideoFiles.Add(new OnlineVideoFile(Path.GetFileName(vf.VideoFileName), 0));
                        }

                        // Open2 is called on the first pass only; after that, the server state is
                        // refreshed after each verification attempt.
                        if (onlineImportInfoFromServer == null)
                        {
                            onlineImportInfoFromServer = _recorder.Open2(onlineImportInfoToSend);
                        }

                        // Set amount of video bytes transferred in trasnfer progress
                        _onlineTransferProgress.SetTransferredVideoBytes(
                            onlineImportInfoFromServer.VideoFiles.Sum(x => x.VideoBytes),
                            vsi.TotalVideoBytesInDirectory); // Early in the transfer, there will be files that do not exist in the imported info, but there will then also be zero imported bytes, so the situation will resolve itself

                        var transferredFiles = new List<string>();
                        // transferredFiles gets the names whose server byte count equals the local
                        // size and that can be opened.
                        _GetTransferredFiles(vsi, videoFiles, onlineImportInfoFromServer, transferredFiles);
                        
                        var filesToTransfer = videoFiles.Where(f => !transferredFiles.Contains(f.VideoFileName)).Distinct(new VideoFileComparer()).ToList();
                        // The worker stops only when nothing is left, the FENVEZA file is finalized,
                        // and the FENVEZA thread is no longer transferring. Otherwise it polls again
                        // after the 10 s sleep.
                        if(filesToTransfer.Count == 0 & fenvezaFileIsComplete && !thisIsTheLastTransfer)
                        {
                            _logger.Info("Transfer complete. Video worker thread ending. ExamId: " + _fenvezaExam.ExamId.ToString());
                            return;
                        }

                        foreach (var file in filesToTransfer)
                        {
                            var success = false;
                            // Each file is retried until it is verified; a failed verification
                            // sends the file again under a new file id, resuming from the chunk
                            // count the server reports.
                            do
                            {
                                _logger.Info("Starting the online transfer of video file: " + file.VideoFileName);

                                if (_Cancelled || _videoWorker.CancellationPending)
                                {
                                    _logger.Info("Transfer cancelled. ExamId: " + _fenvezaExam.ExamId.ToString());
                                    return;
                                }

                                // The source path of the file as VideoSyncInfo resolves it; this
                                // path, not the bare name, is opened and sent.
                                currentVideoPath = vsi.GetVideoSource(file);

                                //Get guid to use for file transfer
                                var currentVideoFileId = Guid.NewGuid();

                                int chunksTransferred;
                                // Resume point for this file, taken from the server's last answer.
                                _GetChunksTransferred(onlineImportInfoFromServer, file, out chunksTransferred);

                                var fileHasBeenTransfered = false;
                                // This branch only records the file's sync points as written,
                                // without sending them.
                                if (transferredFiles.Contains(currentVideoPath))
                                {
                                    _logger.Info("File has already been transferred " + file.VideoFileName);
                                    foreach (var point in file.VideoSyncPoints)
                                    {
                                        if (!_writtenSyncPoints.Contains(point))
                                        {
                                            _writtenSyncPoints.Add(point);
                                        }
                                    }
                                    success = true;
                                }
                                else
                                {
                                    try
                                    {
                                        // A false return means cancellation was seen mid-file, so
                                        // the worker ends.
                                        if (!_TransferVideoFile(currentVideoPath, currentVideoFileId, chunksTransferred, file))
                                        {
                                            _logger.Info("Transfer cancelled. ExamId: " + _fenvezaExam.ExamId.ToString());
                                            return;
                                        }
                                        else
                                        {
                                            fileHasBeenTransfered = true;
                                        }
                                    }
                                    catch (FileNotFoundException ex)
                                    {
                                        // If the file doesn't exist we don't crash the transfer.
                                        // The outer loop reads the file list once more and sees if a file was deleted.
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Other errors leave this pass through the outer catch,
                                        // which stops the worker.
                                        _logger.Error("Error in transfer video file " + currentVideoPath, ex);
                                        throw;
                                    }


                                    if (fileHasBeenTransfered)
                                    {
                                        //make fake packet for verification
                                        var fileLength = Tools.GetFileLength(currentVideoPath);
                                        // Sentinel packet: chunk number -1, with a checksum field
                                        // built from the length prefix and the local file length,
                                        // sent uncompressed under this file id.
                                        var packet = new VideoPacket()
                                        {
                                            ChunkNo = -1,
                                            FileId = currentVideoFileId,
                                            FileName = Path.GetFileName(currentVideoPath),
                                            CheckSum = VideoPacket.FileLengthString + fileLength.ToString() //Set checksum to file size
                                        };

                                        try
                                        {
                                            _logger.InfoFormat("Starting Verification of file {0}", currentVideoPath);

                                            _recorder.WritePacket(PacketTypes.VideoPacket, PacketSerializer.Serialize(packet, PacketCompression.None));

                                            // The same file id as the chunks links this query to
                                            // the upload just sent.
                                            var verificationStatus = _recorder.GetVerificationStatus(currentVideoFileId);

                                            // Polls every 2 s, with no upper limit, until the
                                            // state is no longer Unverified.
                                            while (verificationStatus == (int) VideoFileVerificationState.Unverified)
                                            {
                                                Thread.Sleep(2000);
                                                verificationStatus = _recorder.GetVerificationStatus(currentVideoFileId);
                                                _logger.Debug("Waiting for verification status from server");
                                            }

                                            if (verificationStatus == (int) VideoFileVerificationState.Verified)
                                            {

                                                // Only points not already written are sent; they
                                                // come from the current sync info while it still
                                                // lists the file.
                                                var syncPointsCollection = _RefreshSyncPoints(file).Where(p => !_writtenSyncPoints.Contains(p)).ToList();

                                                _WriteVideoSyncPoints(syncPointsCollection);

                                                _logger.InfoFormat("Successfully verified the file {0}", currentVideoPath);

                                                success = true;
                                            }
                                            else
                                            {
                                                // Any other state leaves success false, so the
                                                // do-while sends the file again.
                                                success = false;
                                                _logger.InfoFormat("Error in verifying the file {0}", currentVideoPath);
                                                currentVideoPath = null;
                                            }


                                        }
                                        catch (Exception iex)
                                        {
                                            // A FileNotUploading fault code is treated like a
                                            // failed verification and retried; any other error
                                            // ends the worker.
                                            if ((iex.InnerException as FaultException)?.Code?.Name == "FileNotUploading")
                                            {
                                                _logger.InfoFormat("FileNotUploading, Error in verifying the file {0}", currentVideoPath);
                                                success = false;
                                                currentVideoPath = null;
                                            }
                                            else
                                            {
                                                throw; //rethrow if some other error
                                            }
                                        }
                                        finally
                                        {
                                            // Refreshed in every outcome, so the next attempt or
                                            // the next file resumes from the server's current byte
                                            // counts.
                                            onlineImportInfoFromServer = _recorder.Open2(onlineImportInfoToSend);
                                        }
                                    }
                                }

                                Thread.Sleep(5);

                            } while (!success);
                        }
                        // continue still runs the finally below, so every pass waits 10 s,
                        // including passes that return.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // The error is kept for _TransferFileCompleted, which uses its message
                        // only when the data worker has no error of its own.
                        _errorInVideoTransfer = true;
                        _videoError = ex;
                        _logger.Error(string.Format("Error transferring video file {0} for exam data file {1}", currentVideoPath, _localFilePath), ex);
                        // Any other error ends the video worker. The FENVEZA loop sees
                        // _errorInVideoTransfer and fails the task.
                        break;
                    }
                    finally
                    {
                        // Wait a bit so that we don't constantly pound the server if something is wrong with exam
                        Thread.Sleep(10000);
                    }
                } // while true
            }
            finally
            {
                // Leftover sync points are written only after a clean finish; an error or
                // cancellation skips them.
                if(!_errorInVideoTransfer && !_Cancelled && !_videoWorker.CancellationPending)
                {
                    _WriteNewVideoSync();
                }
            }
            _logger.Info("Transfer complete. Video transfer thread ending. ExamId: " + _fenvezaExam.ExamId.ToString());
        }

        /// <summary>
        /// Sends one file in CHUNKSIZE pieces from startChunkNumber on, returning false on
        /// cancellation and true once a short read marks the end. Example: startChunkNumber 3 with
        /// 1 MiB chunks starts reading at byte 3,145,728.
        /// </summary>
        private bool _TransferVideoFile(string currentVideoPath, Guid currentVideoFileId, int startChunkNumber, VideoFile file)
        {
            _logger.InfoFormat("Starting transfer of file {0}", currentVideoPath);
            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            using (var fs = new FileStream(currentVideoPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var chunkNumber = startChunkNumber;
                var chunkLength = 0;
                var chunk = new byte[CHUNKSIZE];
                // The long cast keeps the offset from overflowing int for large files; 3000 chunks
                // of 1 MiB are already past int.MaxValue.
                fs.Position = (long) chunkNumber * CHUNKSIZE;

                var bytesRead = fs.Read(chunk, 0, CHUNKSIZE);

                while (bytesRead > 0)
                {
                    // Pause and cancellation are checked before each chunk, so a cancel takes
                    // effect within one chunk.
                    _CheckPaused();

                    if (_Cancelled || _videoWorker.CancellationPending)
                    {
                        return false;
                    }

                    //Wait for the fenveza to catch up
                    _WaitForFENVEZA();

                    // A final short read is copied into an exactly sized array, so the packet does
                    // not carry the unused tail of the buffer.
                    if (bytesRead < CHUNKSIZE)
                    {
                        var savedChunk = new byte[bytesRead];
                        Buffer.BlockCopy(chunk, 0, savedChunk, 0, bytesRead);
                        chunk = savedChunk;
                    }
                    // Chunks are serialized without compression, unlike data packets.
                    var videoData = PacketSerializer.Serialize(new VideoPacket
                    {
                        ChunkNo  = chunkNumber,
                        FileId   = currentVideoFileId,
                        FileName = file.VideoFileName,
                        Chunk    = chunk,
                        
                    }, PacketCompression.None);
                    _recorder.WritePacket(PacketTypes.VideoPacket, videoData);
                    
                    _logger.Debug("WritePacket: " + chunk.Length.ToString() + " Data bytes for: " + file.VideoFileName);

                    chunkLength += chunk.Length;

                    _onlineTransferProgress.AddVideoBytes(chunk.Length);
                   
                    // A read shorter than CHUNKSIZE is treated as the end of the file, even if the
                    // file is still growing.
                    if (bytesRead < CHUNKSIZE)
                        break;

                    chunkNumber++;
                   // A fresh buffer for each chunk, so an array already handed to a packet is not
                   // filled again.
                   chunk = new byte[CHUNKSIZE];
                    bytesRead = fs.Read(chunk, 0, CHUNKSIZE);
                }
                _logger.InfoFormat("Transfer of file {0} finished - total bytes sent: {1}", currentVideoPath, chunkLength);
            }
            return true;
        }

        /// <summary>
        /// Adds a file's name only when the server byte count equals the local file length and the
        /// file can be opened for reading with write sharing. A server count larger than the local
        /// size is never added, and an open failure is logged and skipped.
        /// </summary>
        private static void _GetTransferredFiles(VideoSyncInfo vsi, List<VideoFile> videofiles, OnlineImportInfo importedOnServer, List<string> transferredFiles)
        {
            foreach (var videofile in videofiles)
            {
                OnlineVideoFile onlineVideoFile = importedOnServer.VideoFiles.FirstOrDefault(x => x.VideoFileName == videofile.VideoFileName);
                if (onlineVideoFile != null)
                {
                    // The local size is read from the source path that VideoSyncInfo gives for the
                    // file.
                    FileInfo fileInfo = new FileInfo(vsi.GetVideoSource(videofile));

                    //check if already copied
                    if (onlineVideoFile.VideoBytes >= fileInfo.Length) // File may have been closed, and then appended by the camera issuing an error and cutting transfer...
                    {
                        if (onlineVideoFile.VideoBytes == fileInfo.Length) // Right now there is not a way to handle filesizes larger than expected, so transfer will fail. Not a big deal, as we can't handle that condition properly in other places
                        {
							try
							{
								// The open is only a probe: a file that cannot be opened this way
								// is not yet counted as sent.
								using (File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
								{
									transferredFiles.Add(videofile.VideoFileName);
								}
							}
							catch
							{
                                _logger.DebugFormat("Could not open video file, video file probably being recorded, {0}", fileInfo.Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Whole chunks the server holds for the file, matched by bare file name. Example:
        /// 2,500,000 bytes with 1,048,576-byte chunks gives 2, so sending restarts at byte
        /// 2,097,152 and repeats the partial third chunk.
        /// </summary>
        protected void _GetChunksTransferred(OnlineImportInfo imported, VideoFile file, out int chunksTransferred)
        {
            chunksTransferred = 0;

            var onlineVideoFile = imported.VideoFiles.FirstOrDefault(x => x.VideoFileName == Path.GetFileName(file.VideoFileName));
            if (onlineVideoFile != null)
            {
                chunksTransferred = (int)(onlineVideoFile.VideoBytes / CHUNKSIZE);
            }
        }

        /// <summary>
        /// Returns the file's sync points from the latest cached sync info. When the file is no
        /// longer listed, it falls back to the caller's copy and logs all segments.
        /// </summary>
        private IEnumerable<VideoFENVEZASyncPoint> _RefreshSyncPoints(VideoFile file)
        {
            VideoSyncInfo vsi;
            Segments fenvezaExamSegments;

            lock (_lock_fenvezaExam)
            {
                vsi = _videoSyncInfo;
                fenvezaExamSegments = _fenvezaExamSegments;
            }
            var updatedFile = vsi.GetVideoFile(file.VideoFileName);

            if (updatedFile == null)
            {
                _logger.InfoFormat("Unable to get updated video sync points for video file {0}. Using current values.", file.VideoFileName);
                // This could have occured if a file is removed during a transfer
                var segmentLog = new StringBuilder();
                foreach (Segment segment in fenvezaExamSegments)
                {
                    segmentLog.AppendLine(segment.ToString());
                }
                segmentLog.AppendLine();
                _logger.InfoFormat("Segments:\n{0}Current video file:\n{1}", segmentLog, file);


                return file.VideoSyncPoints;
            }
            return updatedFile.VideoSyncPoints;
        }

        /// <summary>
        ///     Blocks while the FENVEZA not yet transferred to the Server is at least the lead time.
        ///     Except when cancelled or when the FENVEZA transfer has ended
        /// </summary>
        private void _WaitForFENVEZA()
        {
            long transferredSeconds;
            long leadSeconds;
            do
            {
                transferredSeconds = _onlineTransferProgress.GetTotalTransferredFENVEZASeconds();
                leadSeconds = _onlineTransferProgress.GetTotalFENVEZASeconds() - transferredSeconds;
                _logger.Debug("_WaitForFENVEZA - leadSeconds = " + leadSeconds.ToString());
                // Sleeps 2 s before the first check, so every chunk costs at least 2 s. Example:
                // 300 s recorded, 250 s sent and a 20 s lead give 50 s, so it keeps waiting.
                Thread.Sleep(2000);
            } while (leadSeconds >= _leadSeconds && !_Cancelled && !_videoWorker.CancellationPending && _isTransferring);
        }

        /// <summary>
        /// Final pass after the video loop: reads the sync info straight from the exam rather than
        /// the cached copy, and sends every point not yet written.
        /// </summary>
        private void _WriteNewVideoSync()
        {
            VideoSyncInfo videoSyncInfo;
            lock (_lock_fenvezaExam)
            {
                videoSyncInfo = _fenvezaExam.ReadInfo(InfoTypes.VideoSyncInfo) as VideoSyncInfo;
            }

            var syncPointsToWrite = videoSyncInfo.VideoFiles.SelectMany(f => f.VideoSyncPoints)
                                                 .Where(p => !_writtenSyncPoints.Contains(p)).ToList();
            _WriteVideoSyncPoints(syncPointsToWrite);
        }

        private void _WriteVideoSyncPoints(List<VideoFENVEZASyncPoint> syncPointsToWrite)
        {
            if(syncPointsToWrite == null || !syncPointsToWrite.Any())
            {
                return;
            }
            _OnWriteVideoSyncPoints(syncPointsToWrite);
            // Points are recorded as written only after the write returns, so a failed write
            // leaves them unrecorded.
            _writtenSyncPoints.AddRange(syncPointsToWrite);
        }

        /// <summary>
        /// Wraps the points in a new VideoSyncInfo inside an info packet, compressed with the run's
        /// compression, and writes it under the VideoSyncInfo info type.
        /// </summary>
        protected void _OnWriteVideoSyncPoints(List<VideoFENVEZASyncPoint> syncPointsToWrite)
        {
            var onlineVideoSyncInfo = PacketSerializer.Serialize(new InfoPacket(new VideoSyncInfo(syncPointsToWrite.ToArray())), _compression);
            _recorder.WritePacket(InfoTypes.VideoSyncInfo, onlineVideoSyncInfo);
        }

        #endregion
    }
}
