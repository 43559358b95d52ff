using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.ServiceModel;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs
{
    /// <summary>
    /// Process-wide queue of transfer jobs. _allTransfers holds every job and is the part written
    /// to disk. _transferQueue holds only the jobs still waiting to be handed out, in Order.
    /// </summary>
    public class FENVEZATransferInfoManager
    {
        private const string _fileName = "FENVEZATransferQueue";

        private static ILog _logger = LogManager.GetLogger(typeof(FENVEZATransferInfoManager));

        private static readonly object _staticLock = new object();

        protected static FENVEZATransferInfoManager _instance;

        protected string _filePath;

        /// <summary>
        /// Our collection of FENVEZA transfers
        /// </summary>
        protected FENVEZATransfers _allTransfers;

        #region Init/Close singleton instance
        /// <summary>
        /// With reset, the queue file is deleted before it is reloaded, so every job is dropped.
        /// Each call replaces the instance and rereads the file.
        /// </summary>
        public static void Initialize(bool reset = false)
        {
            lock (_staticLock)
            {
                if (reset)
                {
                    File.Delete(Path.Combine(CommonPaths.CommonAppDataClient, _fileName));
                }
                _instance = new FENVEZATransferInfoManager(Path.Combine(CommonPaths.CommonAppDataClient, _fileName));
            }
        }

        /// <summary>
        /// Only drops the instance. Current throws until Initialize runs again, while callers that
        /// already hold the old instance keep using it.
        /// </summary>
        public static void Close()
        {
            lock (_staticLock)
            {
                try
                {
                    _instance = null;
                }
                catch (Exception e)
                {
                    _logger.Error("### Error closing FENVEZATransferQueueu: " + Environment.NewLine + e.ToString());
                }
            }
        }

        /// <summary>
        /// Thread-safe singleton, assumes Initialize has been called before usage!!!
        /// </summary>
        internal static FENVEZATransferInfoManager Current
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("Must call initialize method before accessing singleton instance");
                }

                return _instance;
            }
        }

        #endregion

        private readonly object _lock = new object();

        /// <summary>
        /// An in-memory priority queue for transferring EEGs, based on Order property of FENVEZATransferInfo
        /// Transfer jobs are stored both on disk and in memory (for improved performance)
        /// </summary>
        protected Queue<FENVEZATransferInfo> _transferQueue = new Queue<FENVEZATransferInfo>();

        protected FENVEZATransferInfoManager(string filePath)
        {
            _InitFile(filePath);
        }

        /// <summary>
        /// UNTESTED, USED FOR RELEASE AND TEST PURPOSES ONLY
        /// </summary>
        /// <param name="filePath"></param>
        protected virtual void _InitFile(string filePath)
        {
            _filePath = filePath;
            _ReadFromFile();
        }

        /// <summary>
        /// An empty or new file starts an empty collection. Content that cannot be deserialized is
        /// logged as UTF-8 text and replaced with an empty collection, so the next write overwrites
        /// it.
        /// </summary>
        protected virtual void _ReadFromFile()
        {
            lock (_lock)
            {
                using (FileStream file = new FileStream(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    Tools.PerformIOActionWithRetry(() =>
                    {
                        byte[] bytes = new byte[file.Length];
                        try
                        {
                            if (bytes.Length > 0)
                            {
                                file.Position = 0;
                                file.Read(bytes, 0, bytes.Length);

                                _allTransfers = Tools.DataContractDeserialize<FENVEZATransfers>(bytes);
                                // A status passes this test only when it has no flags outside the
                                // three waiting ones. Failed or finished jobs stay listed but are
                                // not queued again, and queueing follows ascending Order.
                                foreach (var item in _allTransfers
                                    .Where(t => ((t.Status & (FENVEZATransferStatus.ReadyForTransfer | FENVEZATransferStatus.TransferStarted | FENVEZATransferStatus.Pending)) == t.Status))
                                    .OrderBy(t => t.Order))
                                {
                                    _transferQueue.Enqueue(item);
                                }
                            }
                            else
                            {
                                _allTransfers = new FENVEZATransfers();
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e);
                            _logger.Info(Encoding.UTF8.GetString(bytes));
                            _allTransfers = new FENVEZATransfers();
                        }
                    }
                    , TimeSpan.FromSeconds(20));
                } // using file
            } // lock
        }

        /// <summary>
        /// Callers must hold _lock. The job goes into both collections before the save, so the file
        /// and the memory queue agree.
        /// </summary>
        private void _EnqueueItem(FENVEZATransferInfo item)
        {
            _allTransfers.Add(item);
            _transferQueue.Enqueue(item);
            _WriteToFile();
        }

        /// <summary>
        /// Rewrites the whole collection. The length is truncated to zero first so a shorter
        /// serialization leaves no stale tail, and Flush(true) forces the bytes to disk.
        /// </summary>
        protected virtual void _WriteToFile()
        {
            lock (_lock)
            {
                using (FileStream file = new FileStream(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    var bytes = Tools.DataContractSerialize(_allTransfers);
                    Tools.PerformIOActionWithRetry(() =>
                    {
                        file.Position = 0;
                        file.SetLength(0);
                        file.Write(bytes, 0, bytes.Length);
                        file.Flush(true);
                    }
                    , TimeSpan.FromSeconds(20));
                } // using file
            } // lock
        }

        /// <summary>
        /// Only _allTransfers is cleared here. Jobs already sitting in _transferQueue can still be
        /// returned by GetNext.
        /// </summary>
        internal void Reset()
        {
            lock (_lock)
            {
                _allTransfers = new FENVEZATransfers();
                _WriteToFile();
            }
        }

        /// <summary>
        /// Adds a new FENVEZA transfer entry to the log, also posts it on the internal ordered queue of the running thread.
        /// </summary>
        internal void Enqueue(ExamDataImportInfo info, string serverAddress, string serverIdentity, TransferMethod transferMethod)
        {
            if (info.AccessCode == Guid.Empty)
            {
                throw new ArgumentException("Exam data import info must contain a non-empty access code");
            }

            if (string.IsNullOrEmpty(info.ExamDataFileLocalPath))
            {
                throw new ArgumentException("Exam data import info must contain the local file path of the exam data file to import");
            }

            lock (_lock)
            {
                // Using the count as Order places the new job after the existing ones, since
                // removals renumber the rest from 0 upward.
                FENVEZATransferInfo item = new FENVEZATransferInfo(info, serverAddress, serverIdentity, transferMethod, _allTransfers.Count);
                _EnqueueItem(item);
            }
        }

        /// <summary>
        /// Returns null when nothing is waiting. A returned job leaves the memory queue but stays
        /// in the stored collection.
        /// </summary>
        internal FENVEZATransferInfo GetNext()
        {
            lock (_lock)
            {
                if (_transferQueue.Count > 0)
                {
                    return _transferQueue.Dequeue();
                }
                return null;
            }
        }

        /// <summary>
        /// Keep track of the progression of the thread when idle/transmitting (previously called Ping)
        /// </summary>
        internal void Update(Guid accessCode, DateTime lastSuccessfulPacketTimestamp, TimeSpan lastSuccessfulPacketDuration)
        {
            lock (_lock)
            {
                // SingleOrDefault throws if two jobs share an access code, so access codes must be
                // unique. An unknown code is ignored.
                FENVEZATransferInfo existingItem = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (existingItem == null)
                {
                    return;
                }

                existingItem.LastSuccessfulPacketTimestamp = lastSuccessfulPacketTimestamp;
                existingItem.LastSuccessfulPacketDuration = lastSuccessfulPacketDuration;
                _WriteToFile();
            }
        }

        /// <summary>
        /// Keep track of the status of the thread when converting/idle/transmitting (previously called Status)
        /// </summary>
        /// <param name="shortMessage"> A string that can be used to display in status panel, like "Frames transferred: ..."</param>
        /// <param name="longMessage"> A string that can be used to display in detailed log. Typically contains localization tags eg, "Failure: {0} cannot be converted."</param>
        internal void UpdateStatus(Guid accessCode, int status, int progress, string shortMessageResourceKey, string[] shortMessageParams, string longMessage)
        {
            lock (_lock)
            {
                FENVEZATransferInfo existingItem = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (existingItem == null)
                {
                    return;
                }

                existingItem.Status = status;

                /*
                 * Fix for PS-9715:
                 * Only one (and only the first) pending transfer gets a gray background (there is no red or green
                 * background for some reason, only gray). The gray background occurs on the second transfer that was added,
                 * but not earlier. The third and further transfers has white background, but the second has gray. 
                 * Note that the white background has transfer progress at 0.0% and status Set to ready for transfer,
                 * while the gray background has progress at 0.0% and status set to Transferring.dme
                 * The gray background is a leftover from the Disconnected state, caused by Update(...transferProgress...) being 
                 * called from TransferAndImport(...) in iPatientWindow.cs, which sets these values back to what they were 
                 * before the transfer was ready to be started.
                */                
                if (existingItem.Progress == 0 || progress > 0)
                    existingItem.Progress = progress;
                   
                existingItem.ShortDescriptionResourceKey = shortMessageResourceKey;
                existingItem.ShortDescriptionParams = shortMessageParams;
                existingItem.DetailedDescription = longMessage;
                existingItem.LastUpdated = DateTime.Now;
                _WriteToFile();
            }
        }

        /// <summary>
        /// Unlike the other updates, an unknown access code throws here because Single is used.
        /// </summary>
        internal void SetInitiated(Guid accessCode)
        {
            lock (_lock)
            {
                var initiatedItem = _allTransfers.Single(t => t.AccessCode == accessCode);
                initiatedItem.Initiated = true;
                _WriteToFile();
            }
        }

        /// <summary>
        /// Removes the transfer from the log if the transfer has been completed previously.
        /// </summary>
        internal void Remove(Guid accessCode, int removeAfterSeconds = -1)
        {
            // A positive delay removes the job later on a one-shot timer thread that disposes
            // itself. Zero or a negative value removes it at once.
            if (removeAfterSeconds > 0)
            {
                Timer timer = null;
                timer = new Timer((state) =>
                {
                    _Remove(state);
                    timer.Dispose();
                }, accessCode, removeAfterSeconds * 1000, Timeout.Infinite);
                return;
            }
            _Remove(accessCode);
        }

        private void _Remove(object oAccessCode)
        {
            Guid accessCode = (Guid)oAccessCode;
            lock (_lock)
            {
                var existingItem = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (existingItem == null)
                {
                    return;
                }

                _allTransfers.Remove(existingItem);

                // Update the Order property of each of the remaining entries.
                int index = 0;
                // After a removal, the remaining jobs are renumbered 0..n-1 in their old order.
                // For example, Orders 0, 2, 3 become 0, 1, 2.
                foreach (var item in _allTransfers.OrderBy(f => f.Order).ToList())
                {
                    item.Order = index++;
                }

                _WriteToFile();
            }
        }

        /// <summary>
        /// Checks whether an exam is being imported (TransferToServer methods, is also used from DoImport server method)
        /// </summary>
        internal bool IsTransferringExam(Guid examId)
        {
            // This read takes _lock and uses the first job for the exam only. It goes through
            // JobStatus, which may set the pending message on that job.
            lock (_lock)
            {
                var existingPendingTransfer = _allTransfers.FirstOrDefault(t => t.Info.ExamId == examId);
                return existingPendingTransfer != null && ((int)existingPendingTransfer.JobStatus.Status & (FENVEZATransferStatus.ReadyForTransfer | FENVEZATransferStatus.TransferStarted | FENVEZATransferStatus.Pending)) != 0;
            }
        }

        internal FENVEZATransferInfo GetTransferInfo(Guid accessCode)
        {
            lock (_lock)
            {
                var info = _allTransfers.SingleOrDefault(t => t.AccessCode == accessCode);
                if (info != null)
                {
                    // Callers get a non-null CompletedVideos even for jobs read from files that
                    // lack the field.
                    if (info.CompletedVideos == null)
                        info.CompletedVideos = new string[0];
                }

                return info;

            }
        }

        internal FENVEZATransferInfo[] GetTransferInfos()
        {
            lock (_lock)
            {
                return _allTransfers.ToArray();
            }
        }

        /// <summary>
        /// When frames are transferred properly, saves the location on the server
        /// </summary>
        internal void UpdateSuccessfulVideos(Guid accessCode, string localPath)
        {
            lock (_lock)
            {
                var existingItem = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (existingItem == null)
                {
                    return;
                }
                // A null CompletedVideos, as read from files that lack the field, counts as empty.
                var videos = (existingItem.CompletedVideos ?? new string[0]).ToList();
                videos.Add(localPath);
                existingItem.CompletedVideos = videos.ToArray(); ;
                existingItem.CurrentVideoPath = null;
                _WriteToFile();
            }

        }

        internal void UpdateCurrentVideo(Guid accessCode, string localPath, Guid fileId)
        {
            lock (_lock)
            {
                FENVEZATransferInfo existingItem = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (existingItem == null)
                {
                    return;
                }

                existingItem.CurrentVideoPath = localPath;
                // -1 means no chunk of the new video has been confirmed yet, so a resumed upload
                // starts from the beginning.
                existingItem.LastSuccessfulChunkNo = -1;
                existingItem.CurrentVideoFileId = fileId;
                _WriteToFile();
            }
        }

        /// <summary>
        /// Records chunk progress for resuming the upload and leaves CurrentVideoFileId as it is.
        /// </summary>
        internal void UpdateCurrentVideo(Guid accessCode, string localPath, int chunkNo)
        {
            lock (_lock)
            {
                FENVEZATransferInfo existingItem = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (existingItem == null)
                {
                    return;
                }

                existingItem.CurrentVideoPath = localPath;
                existingItem.LastSuccessfulChunkNo = chunkNo;
                _WriteToFile();
            }
        }
        /// <summary>
        /// Mark an upload that cannot be completed by server
        /// </summary>
        /// <param name="shortMessage"> A string that can be used to display in status panel, like "Upload failed!"</param>
        /// <param name="longMessage"> A string that can be used to display in detailed log. Typically contains localizationtags eg, "Failure: {0} cannot be converted."</param>
        internal void SetFailed(Guid accessCode, string shortMessageResourceKey, string[] shortMessageParams, string longMessage)
        {
            lock (_lock)
            {
                FENVEZATransferInfo existingItem = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (existingItem == null)
                {
                    return;
                }

                // Failed jobs are not re-queued on load. Only Retry puts them back in the queue.
                existingItem.Status = FENVEZATransferStatus.Failed;


                existingItem.ShortDescriptionResourceKey = shortMessageResourceKey;
                existingItem.ShortDescriptionParams = shortMessageParams;
                existingItem.DetailedDescription = longMessage;
                _WriteToFile();

            }
        }

        internal void Retry(Guid accessCode)
        {
            lock (_lock)
            {
                // GetTransferInfo takes _lock again, which is allowed because Monitor locks are
                // re-entrant on the same thread.
                var item = GetTransferInfo(accessCode);
                if (item == null)
                {
                    throw new ArgumentException("Invalid access code");
                }
                item.Status = FENVEZATransferStatus.ReadyForTransfer;
                // Clearing the key lets JobStatus show the pending message again.
                item.ShortDescriptionResourceKey = null;
                _WriteToFile();
                // The job is added to the memory queue only if it is not already there, so it is
                // never handed out twice.
                if (_transferQueue.Count(i => i.AccessCode == accessCode) <= 0)
                {
                    _transferQueue.Enqueue(item);
                }
            }
        }
    } 
}
