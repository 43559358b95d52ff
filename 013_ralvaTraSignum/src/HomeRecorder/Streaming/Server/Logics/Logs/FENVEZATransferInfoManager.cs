/*
 * Keeps a persistent, process-wide list of transfers plus an in-memory queue of those still
 * waiting to be sent. Initialize builds the single instance, which loads the list from a
 * DataContract file in the common app-data folder and requeues eligible records by Order; Current
 * throws until then. Enqueue, Retry and the load step feed the queue, and GetNext takes from it.
 * The update, set and remove methods change records in the list and rewrite the whole file after
 * each change. List and queue access goes through _lock, while _staticLock guards only the
 * swapping of the instance.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.LittleHelper;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs
{
    public class FENVEZATransferInfoManager
    {
        private static ILog _logger = LogManager.GetLogger(typeof(FENVEZATransferInfoManager));

        /// <summary>
        /// Serializes Initialize and Close; Current reads _instance without taking it.
        /// </summary>
        private static readonly object _staticLock = new object();
        protected static FENVEZATransferInfoManager _instance;
        protected string _filePath;

        /// <summary>
        /// Full persisted list, including records already dequeued or finished. _transferQueue
        /// holds only those still to be handed out, and both refer to the same objects.
        /// </summary>
        protected FENVEZATransfers _allTransfers;
        private const string _fileName = "FENVEZATransferQueue";

        /// <summary>
        /// A Monitor lock, so re-entry from the same thread, as in Reset or UpdateSuccessfulVideos,
        /// does not block.
        /// </summary>
        private readonly object _lock = new object();

        protected Queue<FENVEZATransferInfo> _transferQueue = new Queue<FENVEZATransferInfo>();

        public static void Initialize(bool reset = false)
        {
            lock (_staticLock)
            {
                // With reset, the stored file is deleted first so the new instance starts with an
                // empty list and queue. File.Delete does nothing when the file is absent.
                if (reset)
                {
                    File.Delete(Path.Combine(CommonPaths.CommonAppDataClient, _fileName));
                }
                // Replaces any earlier instance. Its queue is not carried over; only what was
                // written to the file is.
                _instance = new FENVEZATransferInfoManager(Path.Combine(CommonPaths.CommonAppDataClient, _fileName));
            }
        }

        public static void Close()
        {
            lock (_staticLock)
            {
                try
                {
                    // After this, Current throws until Initialize runs again.
                    _instance = null;
                }
                catch (Exception e)
                {
                    _logger.Error("### Error closing FENVEZATransferQueueu: " + Environment.NewLine + e.ToString());
                }
            }
        }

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

        protected FENVEZATransferInfoManager(string filePath)
        {
            _InitFile(filePath);
        }

        /// <summary>
        /// Virtual, so a subclass can override where and how the list is loaded and saved.
        /// </summary>
        protected virtual void _InitFile(string filePath)
        {
            _filePath = filePath;
            _ReadFromFile();
        }

        protected virtual void _ReadFromFile()
        {
            _logger.Info("Reading From File FENVEZATransferQueue");
            lock (_lock)
            {
                // OpenOrCreate creates an empty file on first run, which takes the zero-length
                // branch below. FileShare.Read lets others read the file but not write it while it
                // is open.
                using (FileStream file = new FileStream(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    _logger.Info("succeeded to open the FENVEZATransferQueue file");
                    Tools.PerformIOActionWithRetry(() =>
                    {
                        // Read file contents into a byte array.
                        byte[] bin = new byte[file.Length];
                        try
                        {
                            if (bin.Length > 0)
                            {
                                file.Position = 0;
                                file.Read(bin, 0, bin.Length);
                                _allTransfers = Tools.DataContractDeserialize<FENVEZATransfers>(bin);
                                // Only records whose Status sets no bit outside mask 463 are
                                // queued again, in ascending Order. The rest stay in the list but
                                // are not handed out.
                                foreach (FENVEZATransferInfo info in
                                    _allTransfers
                                        .Where(t => (t.Status & 463) == t.Status)
                                        .OrderBy(t => t.Order))
                                {
                                    if (info != null && info.FENVEZAFilePath != null)
                                    {
                                        _logger.Info("Enqueue trasfer of file:" + info.FENVEZAFilePath);
                                    }
                                    // Records left as Error or Sending are reset to Pending, so a
                                    // transfer that did not finish in the last run is tried again.
                                    if (info.Status == (int)Toolbox.Utils.Interfaces.TaskStatus.Error || info.Status == (int)Toolbox.Utils.Interfaces.TaskStatus.Sending)
                                    {
                                        info.Status = (int)Toolbox.Utils.Interfaces.TaskStatus.Pending;
                                    }
                                    _transferQueue.Enqueue(info);
                                }
                            }
                            else
                            {
                                _allTransfers = new FENVEZATransfers();
                            }
                        }
                        catch (Exception e)
                        {
                            // A file that cannot be deserialized is logged as UTF-8 text and
                            // replaced in memory by an empty list, which the next write stores
                            // over it.
                            _logger.Error(e);
                            _logger.Info(Encoding.UTF8.GetString(bin));
                            _allTransfers = new FENVEZATransfers();
                        }
                    }, TimeSpan.FromSeconds(20));
                }
            }
        }

        private void _EnqueueItem(FENVEZATransferInfo item)
        {
            // Called only under Enqueue's lock. It adds the record to both collections and saves
            // at once, so every queued new record is also on disk.
            _allTransfers.Add(item);
            _transferQueue.Enqueue(item);
            _WriteToFile();
        }

        protected virtual void _WriteToFile()
        {
            lock (_lock)
            {
                using (FileStream file = new FileStream(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    // Serialized once, outside the retried action, so each attempt writes the same
                    // bytes.
                    byte[] bin = Tools.DataContractSerialize<FENVEZATransfers>(_allTransfers);
                    Tools.PerformIOActionWithRetry(() =>
                    {
                        file.Position = 0;
                        // Truncating first leaves no tail of older, longer content. Flush(true)
                        // also flushes the OS buffers to disk.
                        file.SetLength(0);
                        file.Write(bin, 0, bin.Length);
                        file.Flush(true);
                    }, TimeSpan.FromSeconds(20));
                }
            }
        }

        internal void Reset()
        {
            lock (_lock)
            {
                // Empties only the persisted list; _transferQueue keeps its entries.
                _allTransfers = new FENVEZATransfers();
                _WriteToFile();
            }
        }

        internal void Enqueue(ExamDataImportInfo info, string serverAddress, string serverIdentity, TransferMethod transferMethod)
        {
            if (info != null)
            {
                 _logger.Info($"Enque of import examid: {info.ExamId}");
            }
            // AccessCode is the key for every later call, so an empty one is rejected.
            if (info.AccessCode == Guid.Empty)
            {
                throw new ArgumentException("Exam data import info must contain a non-empty access code");
            }
            if (String.IsNullOrEmpty(info.ExamDataFileLocalPath))
            {
                throw new ArgumentException("Exam data import info must contain the local file path of the exam data file to import");
            }

            lock (_lock)
            {
                try
                {
                    // A record with the same access code already exists, so nothing is added.
                    if (_allTransfers.FirstOrDefault(x => x.AccessCode == info.AccessCode) != null)
                    {
                        _logger.Info($"Trying to add a another transfer of the same exam, examId = {info.ExamId}");
                        return; // already enqueued (may happen during download retry)
                    }

                    // A second record with the same exam, exam path, transfer method and import
                    // behavior is also skipped, even under a different access code. ImportInfo
                    // builds Info for records that lack it.
                    if (_allTransfers.FirstOrDefault(x =>
                        x.ImportInfo.ExamId == info.ExamId
                        && x.ImportInfo.ExamPath == info.ExamPath
                        && x.TransferMethod == transferMethod
                        && x.ImportInfo.ImportBehavior == info.ImportBehavior) != null)
                    {
                        _logger.Info($"Trying to add a another transfer of the same exam with different accesscode, examId = {info.ExamId}");
                        return; // already enqueued with a different access code
                    }
                }
                catch (Exception e)
                {
                    // An exception during these checks is only logged, and the record is still
                    // added.
                    _logger.Error(e);
                }

                // Order equals the current count, which is one past the highest order because
                // _Remove keeps orders 0..n-1. With orders 0, 1 and 2, the new record gets 3.
                var item = new FENVEZATransferInfo(info, serverAddress, serverIdentity, transferMethod, _allTransfers.Count);

                _EnqueueItem(item);
            }
        }

        internal FENVEZATransferInfo GetNext()
        {
            lock (_lock)
            {
                if (_transferQueue.Count > 0)
                {
                    // Dequeuing leaves the record in _allTransfers; only Remove or Reset drops it.
                    return _transferQueue.Dequeue();
                }
                return null;
            }
        }

        internal void Update(Guid accessCode, DateTime lastSuccessfulPacketTimestamp, TimeSpan lastSuccessfulPacketDuration)
        {
            lock (_lock)
            {
                // SingleOrDefault throws if two records share the code; Enqueue's first check
                // keeps codes unique.
                FENVEZATransferInfo item = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (item == null)
                {
                    _logger.Info("A transfer with the following accesscode has probably been cancelled?: " + accessCode);
                    return;
                }
                item.LastSuccessfulPacketTimestamp = lastSuccessfulPacketTimestamp;
                item.LastSuccessfulPacketDuration = lastSuccessfulPacketDuration;
                _WriteToFile();
            }
        }

        internal void UpdateStatus(Guid accessCode, int status, int progress, string shortMessageResourceKey, string[] shortMessageParams, string longMessage)
        {
            lock (_lock)
            {
                FENVEZATransferInfo item = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (item == null)
                {
                    _logger.Info("A transfer with the following accesscode has probably been cancelled?: " + accessCode);
                    return;
                }
                item.Status = status;
                // The new progress is taken only when it is positive or nothing is stored yet.
                // With 40 stored, passing 0 keeps 40, while passing 60 stores 60.
                if (item.Progress == 0 || progress > 0)
                {
                    item.Progress = progress;
                }
                item.ShortDescriptionResourceKey = shortMessageResourceKey;
                item.ShortDescriptionParams = shortMessageParams;
                item.DetailedDescription = longMessage;
                item.LastUpdated = DateTime.Now;
                _WriteToFile();
            }
        }

        internal void SetInitiated(Guid accessCode)
        {
            lock (_lock)
            {
                // Unlike the other updaters, Single throws when no record has this code.
                var item = _allTransfers.Single(f => f.AccessCode == accessCode);
                item.Initiated = true;
                _WriteToFile();
            }
        }

        internal void Remove(Guid accessCode, int removeAfterSeconds = -1)
        {
            // A positive delay hands removal to a one-shot timer: 5 seconds gives a 5000 ms due
            // time with period -1, and the callback disposes the timer after removing. Zero or
            // less removes at once on the calling thread.
            if (removeAfterSeconds > 0)
            {
                // Declared before assignment so the callback lambda can refer to the timer.
                Timer timer = null;
                timer = new Timer((state) => { _Remove(state); timer.Dispose(); }, accessCode, removeAfterSeconds * 1000, -1);
            }
            else
            {
                _Remove(accessCode);
            }
        }

        private void _Remove(object oAccessCode)
        {
            // The timer passes the code as its state object, hence the unboxing cast.
            var accessCode = (Guid)oAccessCode;
            lock (_lock)
            {
                var info = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (info == null)
                {
                    return;
                }
                _allTransfers.Remove(info);
                // Remaining records are renumbered by their old Order so orders stay 0..n-1.
                // Removing order 1 from 0, 1 and 2 leaves 0 and 1.
                int i = 0;
                foreach (var item in _allTransfers.OrderBy(f => f.Order).ToList())
                {
                    item.Order = i++;
                }
                _WriteToFile();
            }
        }

        /// <summary>
        /// Reads the list under the lock. Mask 395 picks the status bits treated as still
        /// in progress. Reading JobStatus may set a default message.
        /// </summary>
        internal bool IsTransferringExam(Guid examId)
        {
            lock (_lock)
            {
                // When several records share the exam, the first one in list order decides.
                FENVEZATransferInfo transferInfo = _allTransfers.FirstOrDefault(t => t.Info.ExamId == examId);
                return transferInfo != null && ((int)transferInfo.JobStatus.Status & 395) != 0;
            }
        }

        internal FENVEZATransferInfo GetTransferInfo(Guid accessCode)
        {
            lock (_lock)
            {
                FENVEZATransferInfo info = _allTransfers.SingleOrDefault(t => t.AccessCode == accessCode);
                if (info != null && info.CompletedVideos == null)
                {
                    info.CompletedVideos = new string[] { };
                }
                return info;
            }
        }

        internal FENVEZATransferInfo[] GetTransferInfos()
        {
            lock (_lock)
            {
                // A new array, so later adds or removes do not change it, but its elements are the
                // live records.
                return _allTransfers.ToArray();
            }
        }

        internal void UpdateSuccessfulVideos(Guid accessCode, string localPath)
        {
            lock (_lock)
            {
                // GetTransferInfo takes the same (re-entrant) lock and turns a null CompletedVideos,
                // as read from files that lack the field, into an empty array.
                FENVEZATransferInfo item = GetTransferInfo(accessCode);
                if (item == null)
                {
                    return;
                }
                // Rebuilds the array with the path appended and clears CurrentVideoPath, marking
                // that video as done.
                List<string> successful = item.CompletedVideos.ToList();
                successful.Add(localPath);
                item.CompletedVideos = successful.ToArray();
                item.CurrentVideoPath = null;
                _WriteToFile();
            }
        }

        internal void UpdateCurrentVideo(Guid accessCode, string localPath, Guid fileId)
        {
            lock (_lock)
            {
                FENVEZATransferInfo item = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (item == null)
                {
                    return;
                }
                item.CurrentVideoPath = localPath;
                // A new current video starts at chunk -1. The other overload then records each
                // chunk number without changing CurrentVideoFileId.
                item.LastSuccessfulChunkNo = -1;
                item.CurrentVideoFileId = fileId;
                _WriteToFile();
            }
        }

        internal void UpdateCurrentVideo(Guid accessCode, string localPath, int chunkNo)
        {
            lock (_lock)
            {
                FENVEZATransferInfo item = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (item == null)
                {
                    return;
                }
                item.CurrentVideoPath = localPath;
                item.LastSuccessfulChunkNo = chunkNo;
                _WriteToFile();
            }
        }

        internal void SetFailed(Guid accessCode, string shortMessageResourceKey, string[] shortMessageParams, string longMessage)
        {
            lock (_lock)
            {
                FENVEZATransferInfo item = _allTransfers.SingleOrDefault(f => f.AccessCode == accessCode);
                if (item == null)
                {
                    return;
                }
                // Only the status and messages change, and the queue is not touched; Retry puts
                // the record back in the queue.
                item.Status = (int)Toolbox.Utils.Interfaces.TaskStatus.Error;
                item.ShortDescriptionResourceKey = shortMessageResourceKey;
                item.ShortDescriptionParams = shortMessageParams;
                item.DetailedDescription = longMessage;
                _WriteToFile();
            }
        }

        internal void Retry(Guid accessCode)
        {
            lock (_lock)
            {
                var item = GetTransferInfo(accessCode);
                if (item == null)
                {
                    throw new ArgumentException("Invalid access code");
                }
                // Clearing the resource key lets JobStatus fill in its default pending message.
                item.Status = (int)Toolbox.Utils.Interfaces.TaskStatus.Pending;
                item.ShortDescriptionResourceKey = null;
                _WriteToFile();
                // If the code is already queued, the status change is saved but no second entry is
                // added.
                if (_transferQueue.Count(i => i.AccessCode == accessCode) > 0)
                {
                    // it's already in the queue
                    return;
                }
                if (_transferQueue.Count(i => i.FENVEZAFilePath == item.FENVEZAFilePath) > 0)
                {
                    // shouldn't happen
                    _logger.Warn("Retrying a transfer that is already in the queue for file: " + item.FENVEZAFilePath);
                }
                _transferQueue.Enqueue(item);
            }
        }
    }

    /// <summary>
    /// Root object of the queue file, passed to DataContractSerialize and DataContractDeserialize
    /// as a whole.
    /// </summary>
    [DataContract]
    public class FENVEZATransfers
        : ralvaTra.Signum.Data.ACollectionBase<FENVEZATransferInfo>
    {
        public FENVEZATransfers()
        {
        }

        public FENVEZATransfers(IEnumerable<FENVEZATransferInfo> items) : base(items)
        {
        }
    }
}
