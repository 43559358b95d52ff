using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;
using Toolbox.PellaNix;
using Toolbox.Utils;

namespace ralvaTra.Signum.Server
{
    /// <summary>
    /// Exam wrapper that merges shared config labels and event types with the exam's own. Event
    /// edits are queued and only reach the data access on SaveInfoChanges.
    /// </summary>
    public class FENVEZAExam : AEEGExamBase
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FENVEZAExam));
        #region Fields
        protected IConfigCache _configCache;
        /// <summary>
        /// Pending event edits in arrival order. Every access locks on this queue, and
        /// SaveInfoChanges replays it in FIFO order so a later edit overwrites an earlier one.
        /// </summary>
        private Queue<InfoChangeItem> _changeQueue = new Queue<InfoChangeItem>();
        #endregion //Fields

        #region Constructors

        public FENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName, IConfigCache config)
            : base(instanceId, assemblyName, dataAccessClassName)
        {
            try
            {
                // Subscribing here means config edits reach this exam for its whole life. Dispose
                // unsubscribes so the cache does not keep the exam alive.
                _SetAndSubscribeConfig(config);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }
        protected void _SetAndSubscribeConfig(IConfigCache config)
        {
            _configCache = config;
            _configCache.ConfigCacheChanged += _ConfigCacheChanged;
        }
        

        #endregion //Constructors

        #region Methods

        /// <summary>
        /// A changed label replaces its entry in the merged labels straight away. A changed event
        /// type triggers _WriteEventTypes instead; no other info type is handled.
        /// </summary>
        protected virtual void _ConfigCacheChanged(object sender, ConfigCacheChangedEventArgs e)
        {
            if (e.InfoChanged.InfoType == InfoTypes.LabelInfo)
            {
                var label = e.InfoChanged as Label;
                _mergedLabels.AddOrReplace(label);
                return;
            }

            if (e.InfoChanged.InfoType == InfoTypes.EventTypeInfo)
            {
                _WriteEventTypes();
            }
        }

        /// <summary>
        /// Config labels come first, so a config label shadows an exam label with the same name.
        /// Only names missing from config are added, and those are reported as exam-exclusive.
        /// </summary>
        protected override void _MergeLabels()
        {
            //all local labels are inclusive
            _mergedLabels = new LabelCollection(_configCache.GetConfigInfo(InfoTypes.LabelInfo).Select(l => (l as Label).GetLabel()));

            //get the exam labels, these can be exclusive
            LabelCollection examLabels = null;
            var exclusiveExamLabels = new LabelCollection();
            // The exam labels are cloned under the data access lock so the loop below never runs
            // over a collection another thread may change.
            lock (_dataAccess)
            {
                examLabels = _dataAccess.Labels.Clone() as LabelCollection;
            }

            foreach (var el in examLabels)
            {
                //find the label in the merged
                var lbl = _mergedLabels.FindLabel(el.Name);
                if (lbl == null)
                {
                    var narrowedLabel = el.GetLabel();
                    _mergedLabels.Add(narrowedLabel);
                    exclusiveExamLabels.Add(narrowedLabel);
                }
            }

            // Exclusive labels are handed on only when the cache is the concrete ConfigCache;
            // other IConfigCache implementations never receive them.
            _SetExclusiveExamLabels(exclusiveExamLabels);

            // Clients are told to refresh everything because the merged label set may have changed
            // completely.
            _SendRefreshDataAccess(RefreshTypes.All);
            return;
        }

        private void _SetExclusiveExamLabels(LabelCollection exclusiveExamLabels)
        {
            if (_configCache is ConfigCache)
            {
                (_configCache as ConfigCache).SetExclusiveExamLabels(exclusiveExamLabels);
            }
        }

        /// <summary>
        /// Config event types take precedence. A server event type is added only when no config
        /// type has the same EventTypeId. The server types are cloned so the merged set does not
        /// share instances with the data access.
        /// </summary>
        protected override void _MergeEventTypes()
        {
            _mergedEventTypes = new EventTypes(_configCache.GetConfigInfo(InfoTypes.EventTypeInfo).Cast<EventType>());

            lock (_dataAccess)
            {
                var serverEventTypes = _dataAccess.ReadInfo(InfoTypes.EventTypeCollectionInfo, Guid.Empty) as EventTypes;
                if (serverEventTypes != null)
                    _mergedEventTypes.AddRange(serverEventTypes.Select(ft => ft.Clone() as EventType).
                        Where(ft => _mergedEventTypes.Count(mt => mt.EventTypeId == ft.EventTypeId) == 0).ToArray());
            }
        }
        protected override AsRecordedMontageCollection _GetAsRecordedMontageCollection(Guid displayId)
        {
            var montages = base._GetAsRecordedMontageCollection(displayId);
            return montages;
        }

        /// <summary>
        /// True while edits are queued and not yet written. Locking keeps the count consistent with
        /// concurrent enqueues.
        /// </summary>
        public bool PendingChanges
        {
            get
            {
                lock (_changeQueue) return _changeQueue.Count > 0;
            }
        }

        /// <summary>
        /// Writes queued edits to the data access in order. On a read-only exam it returns early
        /// and the queue is left untouched, so PendingChanges stays true.
        /// </summary>
        public void SaveInfoChanges()
        {
            lock (_dataAccess)
            {
                if (_dataAccess.IsReadOnly)
                    return;
            }
            // The queue lock is held for the whole drain, so any edit made during a save waits and
            // is written by the next save. The data access is locked per item, always nested
            // inside the queue lock.
            lock (_changeQueue)
            {
                while (_changeQueue.Count > 0)
                {
                    var info = _changeQueue.Dequeue();

                    // A null item is dequeued and dropped without error.
                    if (info != null)
                    {
                        switch (info.ChangeType)
                        {
                            case InfoChangeType.Add:
                                lock (_dataAccess)
                                {
                                    _dataAccess.WriteInfo(info.TimeStamp, info.NewInfo);
                                }
                                break;
                            // Replace goes through WriteInfo just like Add; the stored OldInfo is
                            // not used here.
                            case InfoChangeType.Update:
                                {
                                    lock (_dataAccess)
                                    {
                                        _dataAccess.WriteInfo(info.TimeStamp, info.NewInfo);
                                    }
                                }
                                break;
                            case InfoChangeType.Delete:
                                {
                                    lock (_dataAccess)
                                    {
                                        _dataAccess.DeleteInfo(info.NewInfo);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overviews are applied in memory at once and never queued. Every other info is queued as
        /// an Add, or as a Replace when it is an EventMarker that already exists in storage.
        /// </summary>
        public override void WriteInfo(DateTime createDateTime, IInfoBase settings)
        {
            if (settings.InfoType == InfoTypes.OverviewInfo)
            {
                Overview overview = settings as Overview;
                var exoverview = _overviews.FirstOrDefault(x => (x.OverviewId == overview.OverviewId));
                // Overviews are unique by OverviewId, so an existing one with the same id is
                // replaced.
                if (exoverview != null)
                    _overviews.Remove(exoverview);
                _overviews.Add(overview);
                // Each overview has a transformation label named after its id. It is created only
                // if missing, so writing the same overview twice does not add a duplicate label.
                var label = _mergedLabels.FirstOrDefault(x => (x.Name == overview.OverviewId.ToString()));
                if (label == null)
                {
                    label = new Label(overview.OverviewId.ToString(), SeriesDescriptions.Transformation);
                    _mergedLabels.Add(label);
                }
                lock (_transformations)
                {
                    List<TrendSerie> series = new List<TrendSerie>();
                    // The overview's trend series are reset to an empty list every time it is
                    // written, discarding earlier series under that id.
                    _transformations[overview.OverviewId.ToString()] = series;
                }
            }
            else
            {
                lock (_changeQueue)
                {
                    InfoChangeItem infoChange = new InfoChangeItem()
                    {
                        ChangeType = InfoChangeType.Add,
                        TimeStamp = createDateTime,
                        NewInfo = settings
                    };

                    if (settings is EventMarker)
                    {
                        lock (_dataAccess)
                        {
                            // The existence check reads stored data only. A marker that is still
                            // queued as an Add and gets written again is queued as a second Add.
                            var existing = _dataAccess.ReadInfo(InfoTypes.EventInfo, new Guid(settings.UniqueId));
                            if (existing != null)
                            {
                                // Only replaced markers get a new LastUpdated; newly added markers
                                // keep the value they arrived with.
                                _SetEventMarkerLastUpdated(settings as EventMarker);
                                infoChange.ChangeType = InfoChangeType.Update;
                                infoChange.OldInfo = existing;
                            }
                        }
                    }
                    _changeQueue.Enqueue(infoChange);
                }
            }
        }

        private void _SetEventMarkerLastUpdated(EventMarker marker)
        {
            //DateTime kind must be unspecified for it to be local and not converted by WCF
            marker.LastUpdated = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Deletes are queued too. They take effect in ReadInfo at once and in storage on the next
        /// save.
        /// </summary>
        public override void DeleteInfo(IInfoBase settings)
        {
            lock (_changeQueue)
            {
                _changeQueue.Enqueue(new InfoChangeItem() { ChangeType = InfoChangeType.Delete, NewInfo = settings });
            }
        }

        /// <summary>
        /// For event collections, queued edits are replayed on top of the stored events, so callers
        /// see unsaved changes. Other info types return storage as it is.
        /// </summary>
        public override IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            var info = base.ReadInfo(infoType, uniqueId);

            if (infoType == InfoTypes.EventCollectionInfo)
            {
                lock (_changeQueue)
                {
                    var el = info as EventCollection;
                    // The replay follows queue order, so an Add followed by a Delete of the same
                    // event leaves it absent.
                    foreach (var item in _changeQueue)
                    {
                        switch (item.ChangeType)
                        {
                            case InfoChangeType.Add:
                                el.Add(item.NewInfo as EventMarker);
                                break;
                            case InfoChangeType.Update:
                                {
                                    // SingleOrDefault throws if two events share the id. If none
                                    // matches, IndexOf returns -1 and the indexer assignment
                                    // throws.
                                    var prevevent = el.SingleOrDefault(m => m.EventId == Guid.Parse(item.NewInfo.UniqueId));
                                    el[el.IndexOf(prevevent)] = item.NewInfo as EventMarker;
                                }
                                break;
                            case InfoChangeType.Delete:
                                {
                                    var prevevent = el.SingleOrDefault(m => m.EventId == Guid.Parse(item.NewInfo.UniqueId));
                                    el.Remove(prevevent);
                                }
                                break;
                        }
                    }
                }
            }
            return info;
        }
        #endregion //Methods
        
        #region Properties

        public override IConfigCache Config
        {
            get { return _configCache; }
            set
            {
                base.Config = value;
            }
        }


        /// <summary>
        /// The handler is detached before base disposal so no config event reaches a half-disposed
        /// exam.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_configCache != null)
            {
                _configCache.ConfigCacheChanged -= _ConfigCacheChanged;
            }
            base.Dispose(disposing);
            if (disposing)
            {
                _changeQueue = null;
                _configCache = null;
            }
        }
        #endregion //Properties
    }
    /// <summary>
    /// Export variant. It can hide video sync data, and it supplies a no-notch default where the
    /// exam stores none.
    /// </summary>
    public class ExportFENVEZAExam : FENVEZAExam
    {
        public bool IncludeVideo
        {
            get;
            set;
        }
        public Tuple<string, string>[] Attachments
        {
            get;
            set;
        }
        public ExportFENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName, IConfigCache config)
            : base(instanceId, assemblyName, dataAccessClassName, config)
        { }
        public override ralvaTra.Patient.Extensions.IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            // Without video, an empty VideoSyncInfo is returned rather than null, and storage is
            // not read at all.
            if (infoType == ralvaTra.Signum.Data.InfoTypes.VideoSyncInfo && !IncludeVideo)
            {
                return new ralvaTra.Signum.Data.VideoSyncInfo();
            }
            var info = base.ReadInfo(infoType, uniqueId);
            if (infoType == ralvaTra.Patient.Extensions.ExtensionInfoTypes.NotchFrequencyInfo && info == null)
            {
                //if notchfilter info, but not found, then give an empty response, since Unity will create a default notchfreq.
                info = new NotchFrequencyInfo() { NotchFrequency = NotchFrequency.NotSpecified };
            }
            return info;
        }
    }

    /// <summary>
    /// Runs the external Patient.PSSpikeAndSeizure.exe on a recording. Progress is polled from a
    /// temp file and the detected events are read from another temp file keyed by exam id.
    /// </summary>
    public class PersystClassifyHelper : IDataBlockClassifier
    {
        private IDataAccess _source;
        private List<EventMarker> _detectedEvents;
        /// <summary>
        /// Volatile because Progress is written by the detection thread and may be read from
        /// others.
        /// </summary>
        private volatile int _progress;
        private Process _process;
        private string _error;

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(PersystClassifyHelper));

        public event EventHandler<DetectionProgressArgs> ProgressChanged;


        /// <summary>
        /// Setting raises ProgressChanged on the setting thread every time, even when the value has
        /// not changed.
        /// </summary>
        public virtual int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                if (ProgressChanged != null)
                    ProgressChanged(this, new DetectionProgressArgs(_progress, _error));
            }
        }

        public PersystClassifyHelper()
        {
            _detectedEvents = new List<EventMarker>();
        }

        public PersystClassifyHelper(IDataAccess source)
            : this()
        {
            _source = source;
        }

        public IDataAccess2 Source
        {
            set { _source = value; }
        }

        public Guid LicensedOperationId => ralvaTra.Patient.Data.LicensedOperations.PersystSeizureDetection;

        public string ClassifierName => "Persyst spike and seizure detection";

        /// <summary>Persyst runs on the whole exam file, not on single series.</summary>
        public double Classify(DataSerie serie, bool useblocksize = true)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// start and recSecs are ignored; the whole file at _source.FilePath is always analysed.
        /// </summary>
        public void Classify(DateTime start, TimeSpan recSecs)
        {
            StartPersystDetection(_source.ExamId.ToString(), _source.FilePath);
        }

        public void StartPersystDetection(string examId, string source)
        {
            // Old error files are removed first so the error text read after a failure comes from
            // this run.
            _CleanupErrorCodeFiles();
            try
            {
                try
                {
                    _process = new Process();
                    // The path is quoted so a source path with spaces reaches the tool as one
                    // argument.
                    string arguments = examId + " \"" + source + "\"";
                    _process.StartInfo = new ProcessStartInfo("Patient.PSSpikeAndSeizure.exe", arguments);
                    _process.StartInfo.CreateNoWindow = true;
                    _process.StartInfo.UseShellExecute = false;
                    _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    if (!_process.Start())
                        throw new Exception("Spike and Seizure detection did not start successfully");
                    // The initial wait gives the tool time before polling starts.
                    Thread.Sleep(5000);

                    // The 60 minutes is an inactivity limit, not a total limit. The stopwatch
                    // restarts whenever reported progress rises.
                    TimeSpan waitTime = TimeSpan.FromMinutes(60);
                    var activeStopWatch = Stopwatch.StartNew();
                    do
                    {
                        if (_process.HasExited)
                            break;

                        if (activeStopWatch.Elapsed > waitTime)
                        {
                            _logger.Info("Killing Patient.PSSpikeAndSeizure.exe due to inactivity");
                            _process.Kill();
                            break;
                        }

                        try
                        {
                            string progressFile = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizureProgress.txt");

                            if (File.Exists(progressFile))
                            {
                                string sizeStr = File.ReadAllText(progressFile);
                                // The file holds a fraction from 0 to 1, and it is scaled to 0–99
                                // so that 100 is never reported here. For example, 0.5 gives 49.
                                // Parse errors, such as a partly written file, are logged and
                                // retried on the next poll.
                                var sizeNumerical = double.Parse(sizeStr, CultureInfo.InvariantCulture);
                                if (sizeNumerical * 99 > Progress)
                                {
                                    _logger.DebugFormat("Progress increased ({0:P1})", sizeNumerical);
                                    activeStopWatch.Restart();
                                }
                                else
                                {
                                    _logger.DebugFormat("Patient.PSSpikeAndSeizure.exe has been inactive for {0:t}", activeStopWatch.Elapsed);
                                }
                                Progress = (int)(sizeNumerical * 99);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }
                    while (!_process.WaitForExit(3000));
                    activeStopWatch.Stop();
                    string progressFileName = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizureProgress.txt");
                    _tryToDeleteFile(progressFileName);

                    while (!_process.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                    // The extra wait gives the tool time to finish writing its result and error
                    // files after exit.
                    Thread.Sleep(1000);
                    if (_process.ExitCode != 0)
                    {
                        _logger.Error("PSSpikeAndSeizure failed. Exit code: " + _process.ExitCode);
                        string errorFilePath = Path.Combine(Path.GetTempPath(), "PersystError.error");
                        string errorCodePath = Path.Combine(Path.GetTempPath(), "PersystErrorCode.err");
                        if (File.Exists(errorFilePath))
                        {
                            string err = File.ReadAllText(errorFilePath);
                            // The text of the tool's error file becomes the exception message and
                            // ends up in Error.
                            throw new Exception(err);
                        }

                        throw new Exception("Persyst detection did not run successfully, check install & licenses");
                    }
                }
                finally
                {
                    _process.Dispose();
                }

                try
                {
                    // 99 marks detection finished while the results are being read. This setter
                    // never reports 100.
                    Progress = 99;
                    string spikeFile = Path.Combine(Path.GetTempPath(), examId + "SpikeSeizure.txt");
                    _logger.Info("Reading detection file: " + spikeFile);

                    if (File.Exists(spikeFile))
                    {
                        byte[] fileData = File.ReadAllBytes(spikeFile);

                        // The result file holds a data-contract-serialized EventMarker array.
                        // Events add to any from earlier runs on this instance.
                        var spikes = fileData.DataContractDeserialize<EventMarker[]>();
                        _detectedEvents.AddRange(spikes);
                        _logger.DebugFormat("Successfully read {0} detected events", _detectedEvents.Count);
                        _tryToDeleteFile(spikeFile);
                    }
                    else
                    {
                        _logger.Error("Detection file doesn't exist");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                finally
                {
                    // The intermediate files the tool leaves next to the source are removed
                    // whatever the outcome.
                    _DeletePersystFiles(source);
                }
            }
            catch (Exception ex)
            {
                // The message is kept for callers polling Error, and the exception still
                // propagates.
                Error = ex.Message;
                throw;
            }
        }

        private static void _CleanupErrorCodeFiles()
        {
            try
            {
                string errorFilePath = Path.Combine(Path.GetTempPath(), "PersystError.error");
                if (File.Exists(errorFilePath))
                {
                    File.Delete(errorFilePath);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error cleaning up persyst error file.", ex);
            }
            try
            {
                string errorFilePath = Path.Combine(Path.GetTempPath(), "PersystErrorCode.err");
                if (File.Exists(errorFilePath))
                {
                    File.Delete(errorFilePath);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error cleaning up persyst error code file.", ex);
            }
        }

        private static void _DeletePersystFiles(string source)
        {
            try
            {
                string dir = Path.GetDirectoryName(source);
                string name = Path.GetFileNameWithoutExtension(source);
                string file = Path.Combine(dir, name + ".lay");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".mg2");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".mg2.indx");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".mg2.xml");
                _tryToDeleteFile(file);
                file = Path.Combine(dir, name + ".sd4");
                _tryToDeleteFile(file);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Deletion failures are logged and swallowed so cleanup never stops detection. File.Delete
        /// does not throw when the file is missing.
        /// </summary>
        private static void _tryToDeleteFile(string deleteFile)
        {
            try
            {
                File.Delete(deleteFile);
            }
            catch (Exception ex)
            {
                _logger.Error("Deleting file failed", ex);
            }
        }

        /// <summary>
        /// Closes and releases the source; afterwards Classify cannot be called, and
        /// IsDataAccessClosed becomes true.
        /// </summary>
        public void CloseDataAccess()
        {
            _source.Close();
            _source = null;
        }

        public List<EventMarker> DetectedEvents
        {
            get { return _detectedEvents; }
        }

        public bool IsDataAccessClosed
        {
            get { return _source == null; }
        }

        public string Error
        {
            get { return _error; }
            private set { _error = value; }
        }

        public class DetectionProgressArgs : EventArgs
        {
            public DetectionProgressArgs(int progress, string error)
            {
                Progress = progress;
                Error = error;
            }
            public int Progress { get; private set; }
            public string Error { get; private set; }
        }
    }
}
