using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Toolbox.Utils;
using Newtonsoft.Json;

namespace ralvaTra.Signum.Data
{
	/// <summary>
	/// ADataAccess is the abstract base class for all DataAccess classes. It envelopes the current data provider
	/// for internal or external users. For example, by exposing a simple _Create method to create a new file it
	/// hides the private parameters for encoding and such. For these two purposes there exist two versions of some methods:
	/// _MethodName is internal, and MethodName (no underscore) is external.
	/// </summary>
	public abstract class ADataAccessBase : IDataAccess2
	{
		#region Protected fields
		/// <summary>
		/// <para>Keeps track of the currently recording amplifier setup if any. A null value means that we are in file mode / not recording.</para>
		/// </summary>
		protected AmplifierSetup _amplifierSetup;

		/// <summary>
		/// Variable representing the current buffered packet for live recording.
		/// </summary>
		protected StoragePacketBuffer _buffer;

		/// <summary>
		/// Flag to indicate when we are actively processing incoming data.
		/// </summary>
		protected bool _isProcessingBuffer;

		/// <summary>
		/// Current exam Guid or Guid.Empty.
		/// </summary>
		protected Guid _examId;

		/// <summary>
		/// logger for all data providers
		/// </summary>
		protected ILog _logger;

		/// <summary>
		/// Desired duration between packets, should be gotten from configuration.
		/// </summary>
		private double _desiredPacketDurationForConvertSecs;

		/// <summary>
		/// flag indicating if a new datablock should be forced after writing.
		/// </summary>
		protected bool _forceNewDataBlock;

		/// <summary>
		/// Private member to keep the segment info in.
		/// </summary>
		private Segments _segments;

		/// <summary>
		/// Private member to keep the labels info in.
		/// </summary>
		protected LabelCollection _labels;

		/// <summary>
		/// Flag that indicates that we are actively recording.
		/// </summary>
		private bool _isRecording;

		/// <summary>
		/// Cached amplifier setups
		/// </summary>
		private AsRecordedAmplifierSetupCollection _cachedAmplifierSetups;

		public abstract int ChannelCount { get; }
		#endregion Protected fields

		#region Abstract methods
		/// <summary>
		/// Should fill _segments
		/// </summary>
		protected abstract Segments _GetSegments();
		/// <summary>
		/// Should read the segments.
		/// </summary>
		protected abstract Segments _ReadSegments();

		/// <summary>
		/// Should create _labels.
		/// </summary>
		protected abstract LabelCollection _ReadLabels();

		/// <summary>
		/// Returns the file path of the current data provider.
		/// </summary>
		public abstract string FilePath { get; }

		/// <summary>
		/// Private interface to open a file for read/write
		/// </summary>
		/// <param name="path">the path of the file</param>
		/// <param name="readOnly"></param>
		/// <returns>False if the file DNE, true if it is opened properly. Throws an exception when something goes wrong.</returns>
		protected abstract bool _Open(Guid examId, string path, bool readOnly, FileOptions? fileOptions = null);

		/// <summary>
		/// Indicates whether a file is opened for read only
		/// </summary>
		public abstract bool IsReadOnly { get; }

		/// <summary>
		/// Close the file and free data resources.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Returns the file extension for the current provider type
		/// </summary>
		protected abstract string _GetFileExtension();

		/// <summary>
		/// Internal interface to get packets queued
		/// </summary>
		/// <param name="packet">the packet to write</param>
		protected abstract void _OnWrite(IPacket packet);

		/// <summary>
		/// Internal interface to get packets written to file by force.
		/// </summary>
		/// <param name="packet">the packet to write</param>
		protected abstract void _OnWriteSynchronusly(IPacket packet);

		/// <summary>
		/// Append a packet.
		/// </summary>
		/// <param name="packet">the packet to write</param>
		public abstract void Append(IPacket packet);


		/// <summary>
		/// Private _Read method to read data. The public interface is used to verify the input before calling this.
		/// </summary>
		/// <param name="dateTime">The datetime to start at. Shall be truncated to whole seconds.</param>
		/// <param name="duration">The time range that shall be read. Reads all labels if labels == null.</param>
		/// <param name="labels">The labels to read, or null to read all labels</param>
		/// <param name="packet">return packet</param>
		/// <returns>If it is possible to read data, return true with a valid packet, otherwise return false.</returns>
		protected abstract void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket packet);

		/// <summary>
		/// Read matrix for a point in time.
		/// </summary>
		/// <param name="timestamp">Timestamp to read</param>
		/// <param name="seriesDescriptionId">Series description to read</param>
		/// <returns>The matrix closest to the given timestamp or null if not found.</returns>
		public abstract IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId);

		/// <summary>
		/// Write an info packet to the FENVEZA
		/// </summary>
		/// <param name="createDateTime">the time when the notice was added to the FENVEZA.</param>
		/// <param name="settings">the IInfoBase class containing the data</param>
		public abstract void WriteInfo(DateTime createDateTime, IInfoBase settings);

		public abstract void DeleteInfo(IInfoBase settings);

		public abstract AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId);

		/// <summary>
		/// Ask the DataAccess if it supports a certain packet type. 
		/// </summary>
		/// <param name="packetTypeId"></param>
		/// <param name="canAppend"></param>
		/// <returns></returns>
		public abstract bool SupportsPacket(Guid packetTypeId, out bool canAppend);

		/// <summary>
		/// Returns the duration in seconds of a recording data block.
		/// </summary>
		/// <returns></returns>
		protected abstract TimeSpan _GetDataFrameDuration();

		/// <summary>
		/// Implement in derived classes to flush the buffer, write and clear.
		/// Called from the _DequeueBuffer method.
		/// </summary>
		protected abstract void _OnDequeueBuffer();
		#endregion

		#region Lock objects
		/// <summary>
		/// Reading and writing the data preferring many readers, and providing writing rights when
		/// a new segment is recorded. the <c>ReaderWriterLockSlim</c>class allow many threads to hold reader
		/// locks simultanously, but only one thread at a time can have a write lock or an upgradelable <see cref="ReaderWriterLock.UpgradableReadLock"/>.
		/// Please always use a proper <see cref="IAsyncResult"/>, because a flush operation might take some time.
		/// Prefer time-out based locks over blocking ones.
		/// </summary>
		public ReaderWriterLockSlim GetDataAccessLock()
		{
			return _dataAccessLock;
		}

		/// <summary>
		/// Lock to protect the segments.
		/// </summary>
		private readonly object _segmentsLock = new object();

		/// <summary>
		/// Lock to protect labels.
		/// </summary>
		private readonly object _labelsLock = new object();

		/// <summary>
		/// Lock to protect the packet buffer.
		/// </summary>
		private readonly object _bufferLock = new object();

		/// <summary>
		/// Mutex to avoid simultanous reading (mutex) and writing from multiple threads passing each other.
		/// </summary>
		protected ReaderWriterLockSlim _dataAccessLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		#endregion

		#region Constructors
		/// <summary>
		/// Constructor for the data access base.
		/// </summary>
		public ADataAccessBase()
		{
			_logger = LogManager.GetLogger(GetType());
			// A missing or unparsable setting falls back to 180 second conversion packets.
			if (!Double.TryParse(System.Configuration.ConfigurationManager.AppSettings["DesiredPacketDurationForConvertSeconds"], out _desiredPacketDurationForConvertSecs))
			{
				_desiredPacketDurationForConvertSecs = 180;
			}
		}
		#endregion

		#region Public and virtual methods
		/// <summary>
		/// Gets or sets the current 
		/// </summary>
		public virtual Guid ExamId
		{
			get { return _examId; }
			protected set { _examId = value; }
		}

		/// <summary>
		/// Gets the segments.
		/// </summary>
		/// <value>The segments.</value>
		public Segments Segments
		{
			get
			{
				lock (_segmentsLock)
				{
					// Segments are read the first time only, but _GetSegments runs on every access
					// and replaces the cached value.
					if (_segments == null)
					{
						_RefreshSegments();
					}
					_segments = _GetSegments();
					return _segments;
				}
			}
		}

		public virtual string VideoDirectory
		{
			get { return Path.Combine(Path.GetDirectoryName(FilePath), _VideoSubfolderName); }
		}

		protected string _VideoSubfolderName
		{
			get { return _GetVideoSubfolderName(FilePath); }
		}

		protected virtual string _GetVideoSubfolderName(string fenvezaFilePath)
		{
			return string.Empty;
		}

		/// <summary>
		/// Gets the labels.
		/// </summary>
		/// <value>The labels.</value>
		public LabelCollection Labels
		{
			get
			{
				lock (_labelsLock)
				{
					if (_labels == null)
					{
						_labels = _ReadLabels();
					}
					return _labels;
				}

			}
		}

		public TimeSpan DataRecordDuration
		{
			get
			{
				return _GetDataFrameDuration();
			}
		}

		/// <summary>
		/// Indicates that we are recording live. From DataAccessBase this property is readonly.
		/// </summary>
		public virtual bool IsRecording
		{
			get { return _isRecording; }
			protected set { _isRecording = value; }
		}

		/// <summary>
		/// Initialize after storage plugin instantiation. Indirectly the same as instantiating a storage plugin with a given guid and creating a new file.
		/// </summary>
		/// <param name="instanceId"></param>
		public virtual void Initialize(Guid instanceId)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Create an exam file, and close the current file first if any. The exam id is generated and can be retrieved with the ExamId property and the ExamInfo extension info.
		/// </summary>
		/// <param name="examId">The exam id to record in the new exam file. If Guid.Empty is provided a guid is generated.</param>
		/// <param name="createByUser"></param>
		/// <param name="path">The full path including the kviknaeeg extension.</param>
		/// <returns>the path that the file was created at</returns>
		public string Create(Guid examId, string createByUser, string path)
		{
			// Any open file is closed first. The FileOptions overload of Open does not close.
			Close();
			return _Create(examId, createByUser, path, null, false);
		}

		protected virtual string _Create(Guid examId, string createByUser, string path, FileOptions? fileOptions, bool overwrite)
		{
			_examId = examId;
			// An empty path falls back to the exam id string, with no directory or extension.
			if (string.IsNullOrEmpty(path))
			{
				path = examId.ToString();
			}
			return path;
		}

		public string Create(Guid examId, string createByUser, string path, FileOptions fileOptions)
		{
			Close();
			return _Create(examId, createByUser, path, fileOptions, false);
		}

		public bool Open(Guid examId, string path, bool readOnly)
		{
			Close();
			return _Open(examId, path, readOnly);
		}

		public bool Open(Guid examId, string path, bool readOnly, FileOptions fileOptions)
		{
			return _Open(examId, path, readOnly, fileOptions);
		}

		public virtual string CreateFrom(IDataAccess source, PatientInfo patientInfo, ExamInfo examInfo, VisitInfo visitInfo, string path, TaskProgress progressKeeper, ExamDataVerificationInfo verificationInfo = null, List<EventMarker> dbEvents = null, bool skipPrune = false)
		{
			return CreateFrom(source, patientInfo, examInfo, visitInfo, path, false, progressKeeper, verificationInfo, dbEvents, skipPrune);
		}

		public virtual string CreateFrom(IDataAccess source, PatientInfo patientInfo, ExamInfo examInfo, VisitInfo visitInfo, string path, bool overwrite, TaskProgress progressKeeper, ExamDataVerificationInfo verificationInfo = null, List<EventMarker> dbEvents = null, bool skipPrune = false)
		{
		    try
		    {
		        Close();
                var outputDir = Path.GetDirectoryName(path);
                var targetFenvezaFileName = Path.GetFileName(path);
                var prunePreviewableSource = source as IPrunePreviewableDataAccess;
                // skipPrune ignores virtual pruning only. A physically pruned source still forces
                // the rebuild path.
                var sourceIsVirtuallyPruned = source.IsVirtuallyPruned && !skipPrune;
                var sourceIsPhysicallyPruned = prunePreviewableSource?.IsPruned ?? false;
                var sourceIsPruned = sourceIsVirtuallyPruned || sourceIsPhysicallyPruned;
                // File-level copy is used only when the formats match, no pruning applies and
                // events do not come from the database. Every other case rebuilds the file packet
                // by packet.
                if (!sourceIsPruned && _FileFormatMatches(source) && dbEvents == null)
                {
                    return _CopyFiles(source, outputDir, targetFenvezaFileName);
                }
                // The exam id of the target comes from examInfo, not from the source.
                _Create(examInfo.ExamId, string.Empty, path,null,overwrite);
                _CreateHeader(source, examInfo, patientInfo, visitInfo);
                WriteInfo(source.Segments.ExamStartTime, examInfo);
                WriteInfo(source.Segments.ExamStartTime, patientInfo);
                WriteInfo(source.Segments.ExamStartTime, visitInfo);


                var labels = source.Labels;
                WriteInfo(source.Segments.ExamStartTime, labels);
                if (dbEvents != null) // Events in unprocessed smp file loaded from the database.
                {
                    var eventTypes = new EventTypes(dbEvents
                        .Where(w => w.EventType != null)
                        .Select(s => s.EventType).Distinct());
                    // Some database events have no attached type. Fewer distinct types than
                    // distinct type ids means their types must be looked up in the source file.
                    if (eventTypes.Count < dbEvents.Select(s => s.EventTypeId).Distinct().Count())
                    {
                        var storageEventTypes = source.ReadInfo(InfoTypes.EventTypeCollectionInfo) as EventTypes;
                        var idsToAddFromFile = dbEvents.Where(w => w.EventType == null)
                                                 .Select(s => s.EventTypeId);
                        var typesFromFile = storageEventTypes.Where(w => idsToAddFromFile.Contains(w.EventTypeId))
                                                 .ToArray();
                        eventTypes.AddRange(typesFromFile);
                    }

                    WriteInfo(DateTime.Now, eventTypes);
                    var eventCollection = new EventCollection(dbEvents, false);
                    // The prepare hook runs before the write, so derived classes can adjust events
                    // against the already written types.
                    _PrepareEvents(eventCollection, eventTypes);
                    WriteInfo(source.Segments.ExamStartTime, eventCollection);
                }
                else
                {
                    var eventTypes = source.ReadInfo(InfoTypes.EventTypeCollectionInfo) as EventTypes;
                    WriteInfo(DateTime.Now, eventTypes);
                    var eventCollection = source.ReadInfo(InfoTypes.EventCollectionInfo) as EventCollection;

                    _PrepareEvents(eventCollection, eventTypes);

                    WriteInfo(source.Segments.ExamStartTime, eventCollection);
                }
                // The data copy fills progress up to 0.96. The remaining steps move it to 1.0.
                _CopyData(source, progressKeeper, 0.96);
                foreach (Montage montage in source.GetAsRecordedMontageCollection(ContextTypes.MontageTypeId.ReviewMontage))
                {
                    WriteInfo(montage.ChangeTime, montage);
                }
                progressKeeper.Progress = 0.97;

                var software = source.ReadInfo(InfoTypes.SoftwareVersionInfo);
                WriteInfo(DateTime.Now, software);
                var notching = source.ReadInfo(ExtensionInfoTypes.NotchFrequencyInfo);
                WriteInfo(DateTime.Now, notching);
                var license = source.ReadInfo(InfoTypes.LicenseInfo);
                WriteInfo(DateTime.Now, license);
                var impedance = source.ReadInfo(InfoTypes.ContinuousImpedanceInfo) as ContinuousImpedanceCollection;
                WriteInfo(DateTime.Now, impedance);

                progressKeeper.Progress = 0.98;
                // Video and its sync info are copied only for unpruned sources, because pruned
                // data would not match the video timeline.
                if (!sourceIsPruned)
                {
                    var valueType = source.ReadInfo(InfoTypes.VideoSyncInfo);
                    var syncInfo = valueType as VideoSyncInfo;
                    if (syncInfo != null)
                    {
                        // A video file with one sync point that is not good gives an unreliable
                        // sync. This only sets a message and does not stop the copy.
                        var badlySyncedPointsExist = syncInfo.VideoFiles.Any(f => f.SyncCount == 1 && !f.VideoSyncPoints.First().IsGoodSyncPoint);
                        if (badlySyncedPointsExist)
                        {
                            progressKeeper.ErrorMessage = "Badly formatted sync info - video may not be in optimal sync.";
                        }
                    }
                    WriteInfo(DateTime.Now, syncInfo);
                    _CopyVideoFiles(syncInfo, outputDir, _GetVideoSubfolderName(targetFenvezaFileName), true);
                }

                progressKeeper.Progress = 0.99;
                path = FilePath;
                progressKeeper.Progress = 1.0;        
                // Finalizing comes last, after all info, data and video are written.
                FinalizeRecording();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
            return path;
        }

        public virtual void CopyFrom(IDataAccess source, int streams, TaskProgress progressKeeper)
        {
            try
            {
                _CopyFrom(source, streams, progressKeeper);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// streams is cast to StreamInfoType flags, and each set flag copies one kind of content.
        /// Software, notch and license info are always copied.
        /// </summary>
        public void _CopyFrom(IDataAccess source, int streams, TaskProgress progressKeeper)
        {
            var copyStreams = (StreamInfoType)streams;
            if (copyStreams.HasFlag(StreamInfoType.Labels))
            {
                var labels = source.Labels;
                WriteInfo(DateTime.Now, labels);
            }
            if (copyStreams.HasFlag(StreamInfoType.EventTypes))
            {
                var eventTypes = source.ReadInfo(InfoTypes.EventTypeCollectionInfo) as EventTypes;
                // With both EventTypes and Events set, the event types are read twice, but only
                // the EventTypes flag writes them.
                WriteInfo(DateTime.Now, eventTypes);
            }
            if (copyStreams.HasFlag(StreamInfoType.Events))
            {
                var eventTypes = source.ReadInfo(InfoTypes.EventTypeCollectionInfo) as EventTypes;
                var eventCollection = source.ReadInfo(InfoTypes.EventCollectionInfo) as EventCollection;
                _PrepareEvents(eventCollection, eventTypes);
                WriteInfo(DateTime.Now, eventCollection);
            }
            if (copyStreams.HasFlag(StreamInfoType.FENVEZAData))
            {
                _CopyData(source, progressKeeper, 0.96);
            }
            if (copyStreams.HasFlag(StreamInfoType.Montages))
            {
                foreach (Montage montage in source.GetAsRecordedMontageCollection(ContextTypes.MontageTypeId.ReviewMontage))
                {
                    WriteInfo(montage.ChangeTime, montage);
                }
            }
            progressKeeper.Progress = 0.98;
            if (copyStreams.HasFlag(StreamInfoType.Video))
            {
                var valueType = source.ReadInfo(InfoTypes.VideoSyncInfo);
                var syncInfo = valueType as VideoSyncInfo;
                if (syncInfo != null)
                {
                    var badlySyncedPointsExist = syncInfo.VideoFiles.Any(f => f.SyncCount == 1 && !f.VideoSyncPoints.First().IsGoodSyncPoint);
                    if (badlySyncedPointsExist)
                    {
                        progressKeeper.ErrorMessage = "Badly formatted sync info - video may not be in optimal sync.";
                    }
                }
                WriteInfo(DateTime.Now, syncInfo);
                var path = FilePath;
                var outputDir = Path.GetDirectoryName(path);
                var targetFenvezaFileName = Path.GetFileName(path);

                _CopyVideoFiles(syncInfo, outputDir, _GetVideoSubfolderName(targetFenvezaFileName));
            }
            var software = source.ReadInfo(InfoTypes.SoftwareVersionInfo);
            WriteInfo(DateTime.Now, software);
            var notching = source.ReadInfo(ExtensionInfoTypes.NotchFrequencyInfo);
            WriteInfo(DateTime.Now, notching);
            var license = source.ReadInfo(InfoTypes.LicenseInfo);
            WriteInfo(DateTime.Now, license);

            progressKeeper.Progress = 1.0;        
        }

        /// <summary>
        /// Detects whether the source holds video files whose names already exist in this exam.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        protected bool _IsDuplicateVideoFilenamesDetected(IDataAccess source)
        {
            try
            {
                var existing = ReadInfo(InfoTypes.VideoSyncInfo, Guid.Empty) as VideoSyncInfo;
                var toAdd = source.ReadInfo(InfoTypes.VideoSyncInfo) as VideoSyncInfo;
                // Any failure, including a missing sync info on either side, reports no
                // duplicates.
                if (existing.DetectDuplicateFilename(toAdd)) return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        protected void _CopyDuplicatedVideoFilesForMerge(IDataAccess source, TaskProgress progressKeeper)
        {
            progressKeeper.Progress = 0.98;

            var existing = ReadInfo(InfoTypes.VideoSyncInfo, Guid.Empty) as VideoSyncInfo;
            var toAdd = source.ReadInfo(InfoTypes.VideoSyncInfo) as VideoSyncInfo;

            if (toAdd != null)
            {
                var badlySyncedPointsExist = toAdd.VideoFiles.Any(f => f.SyncCount == 1 && !f.VideoSyncPoints.First().IsGoodSyncPoint);
                if (badlySyncedPointsExist)
                {
                    progressKeeper.ErrorMessage = "Badly formatted sync info - video may not be in optimal sync.";
                }
            }

            var path = FilePath;
            var outputDir = Path.GetDirectoryName(path);
            var targetFenvezaFileName = Path.GetFileName(path);
            toAdd.IsOnWeb = false;
            toAdd.OnlyReady = true;

            // New copies are numbered from the current file count with four digits. For example, 3
            // existing files turn "a.avi" into "a_0003.avi".
            var numberForExtraVideo = existing.VideoFileCount;

            var videoSubfolderName = _GetVideoSubfolderName(targetFenvezaFileName);

            foreach (var videoFile in toAdd.VideoFiles)
            {
                var videoSource = toAdd.GetVideoSource(videoFile);

                // Change file name to avoid duplicates
                var origVideoFilename = videoFile.VideoFileName;
                videoFile.VideoFileName = Path.GetFileNameWithoutExtension(origVideoFilename) + "_" + numberForExtraVideo.ToString("0000") + Path.GetExtension(origVideoFilename);
                var targetVideoFilePath = Path.Combine(outputDir, videoSubfolderName, videoFile.VideoFileName);
                numberForExtraVideo++;

                // Each copy overwrites the target and uses 60 as RobustIO's retry argument, as
                // elsewhere in this file.
                RobustIO.CopyFile(videoSource, targetVideoFilePath, 60, true);

                existing.Add(videoFile);
            }

            // The merged sync info is written once after all files are copied, so a failed copy
            // leaves the stored info unchanged.
            WriteInfo(DateTime.Now, existing);

            progressKeeper.Progress = 1.0;
        }

        public VideoSyncInfo ReadVideoSyncInfo(int streamType)
        {
            return _ReadVideoSyncInfo((VideoStreamType) streamType);
        }

        private string _CopyFiles(IDataAccess source, string targetDir, string targetFENVEZAFileName = null)
        {
            if (!_FileFormatMatches(source))
            {
                throw new ArgumentException(string.Format("The source data access of type {0} cannot be copied on a file level into this data access of type {1}", source.GetType().FullName, this.GetType().FullName), "source");
            }

            var sourceFENVEZAFilePath = source.FilePath;
            var extension = Path.GetExtension(targetFENVEZAFileName);
            // Any Fenmerio FENVEZA extension in the target name is kept, otherwise the provider's own
            // extension is used.
            if (!extension.IsFenmerioFENVEZA())
            {
                extension = _GetFileExtension();
            }
            var targetFENVEZAFilePath = Path.ChangeExtension(Path.Combine(targetDir, targetFENVEZAFileName ?? Path.GetFileName(sourceFENVEZAFilePath)), extension);

            // Copying a file onto itself is skipped. The paths are compared without regard to
            // case.
            if (!sourceFENVEZAFilePath.Equals(targetFENVEZAFilePath, StringComparison.OrdinalIgnoreCase))
            {
                RobustIO.CopyFile(sourceFENVEZAFilePath, targetFENVEZAFilePath, 60, true);
            }
            var videoSyncInfo = (VideoSyncInfo)source.ReadInfo(InfoTypes.VideoSyncInfo);
            var targetVideoSubfolderName = _GetVideoSubfolderName(targetFENVEZAFilePath);
            _CopyVideoFiles(videoSyncInfo, targetDir, targetVideoSubfolderName);

            // "onlineimportfile" is copied only when it sits next to the source file.
            var onlineImportFilePath = Path.Combine(Path.GetDirectoryName(sourceFENVEZAFilePath), "onlineimportfile");
            if (File.Exists(onlineImportFilePath))
            {
                string onlineImportFolder = Path.Combine(Path.GetDirectoryName(targetFENVEZAFilePath), "onlineimportfile");
                RobustIO.CopyFile(onlineImportFilePath, onlineImportFolder, 0, false);
            }
            return targetFENVEZAFilePath;
        }

        /// <summary>
        /// Copy vidoefiles
        /// </summary>
        /// <param name="vsi"></param>
        /// <param name="targetDir"></param>
        /// <param name="videoSubfolder"></param>
        protected virtual void _CopyVideoFiles(VideoSyncInfo vsi, string targetDir, string videoSubfolder, bool convertFile = false)
        {
            if (vsi == null)
            {
                return;
            }

            vsi.IsOnWeb = false;
            vsi.OnlyReady = true;
            foreach (var videoFile in vsi.VideoFiles)
            {
                var videoSource = vsi.GetVideoSource(videoFile);
                var targetVideoFilePath = Path.Combine(targetDir, videoSubfolder, videoFile.VideoFileName);
                // Videos that are already in place are not copied.
                if (!videoSource.Equals(targetVideoFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    RobustIO.CopyFile(videoSource, targetVideoFilePath, 60, true);
                }
            }
        }

        protected bool _FileFormatMatches(IDataAccess source)
        {
            var sourceExtension = Path.GetExtension(source.FilePath);
            // All Fenmerio FENVEZA extensions count as one format for file-level copying.
            if (_GetFileExtension().IsFenmerioFENVEZA() && sourceExtension.IsFenmerioFENVEZA())
            {
                return true;
            }

            return _GetFileExtension().Equals(Path.GetExtension(source.FilePath), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copy data from another IDataAccess.
        /// </summary>
        /// <param name="source">The data source to merge into this file.</param>
        /// <param name="progressKeeper">An observable progress keeper.</param>
        public void CopyData(IDataAccess source, TaskProgress progressKeeper)
        {
            var eventsExisting = ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty) as EventCollection;
            var eventsFrom = source.ReadInfo(InfoTypes.EventCollectionInfo) as EventCollection;
            var eventsToKeep = new EventCollection();
            foreach (var marker in eventsFrom)
            {
                // Incoming events are dropped when an existing event of the same type lies within
                // 2 seconds in either direction. Only the kept events are written before the data.
                if (eventsExisting.Count(e =>
                    e.EventTypeId == marker.EventTypeId && (e.StartTime - marker.StartTime).Duration() < TimeSpan.FromSeconds(2)) > 0)
                {
                    _logger.InfoFormat(
                        "An event of the same type ({0}: {1:o}) exists in this at approximately the same time. Ignoring it.", marker.EventTypeId, marker.StartTime);
                }
                else
                {
                    eventsToKeep.Add(marker);
                }
            }			
            WriteInfo(DateTime.Now, eventsToKeep);
            _CopyData(source, progressKeeper);
        }

        private void _CopyData(IDataAccess source, TaskProgress progressKeeper, double progressModifier = 1)
        {
            var storagePacket = _ReadInitPacket(source, source.Labels);
            // IsRecording is set around the copy because Write rejects storage packets unless
            // recording, and _FillBuffer loops only while it is true.
            IsRecording = true;
            _InitializeBuffer(storagePacket, false);
            _FillBuffer(source, source.Labels.ToArray(), source.Segments.ExamEndTime, source.Segments.ExamStartTime, _desiredPacketDurationForConvertSecs, progressKeeper, progressModifier);
            IsRecording = false;
            
        }

		/// <summary>
		/// Read an initial storage packet to get hold of the amplifier setup.
		/// Can be overridden to customize the reading and packet type.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="labels"></param>
		/// <returns></returns>
		protected virtual StoragePacket _ReadInitPacket(IDataAccess target, LabelCollection labels)
		{
			IPacket initPacket;
			// A zero-length read at exam start is enough to obtain the packet layout for the
			// buffer.
			target.Read(target.Segments.ExamStartTime, 0, labels != null ? labels.ToArray() : null, out initPacket);

			return initPacket as StoragePacket;
		}

        /// <summary>
        /// Override this method to prepare events in the event collection.
        /// </summary>
        /// <param name="events"></param>
        protected virtual void _PrepareEvents(EventCollection events, EventTypes eventTypes)
        {

        }

		/// <summary>
		/// Implement this to write a storage plugin dependent header into the target storage.
		/// </summary>
		/// <param name="target">The target storage.</param>
		/// <param name="examInfo"></param>
		/// <param name="patientInfo"></param>
		/// <param name="visitInfo"></param>
		protected virtual void _CreateHeader(IDataAccess target, ExamInfo examInfo, PatientInfo patientInfo, VisitInfo visitInfo)
		{
		}

		/// <summary>
		/// Start recording live data.
		/// </summary>
		/// <param name="startTime"></param>
		/// <param name="amplifierDescription"></param>
		/// <param name="initialStoragePacket">Because of the amplifier setup we need an initial packet of data as well.</param>
		[Obsolete("Deprecated, use StartRecording2 - amplifierDescription is represented in amplifierSetup for mulitple amplifiers recording. this method is only called from NIprosDa and MonitorDa. used BuildAmplifierSetupForSinglePcStorage extension method if amplifierDescription is available.", true)]
		public void StartRecording(DateTime startTime, AmplifierDescription amplifierDescription, StoragePacket initialStoragePacket)
		{
			throw new InvalidOperationException("This method is deprecated. Use StartRecording2 instead.");
		}

		/// <summary>
		/// Start recording live data.
		/// </summary>
		/// <param name="amplifierSetup"></param>
		/// <param name="initialStoragePacket">Because of the amplifier setup we need an initial packet of data as well.</param>
		public void StartRecording2(AmplifierSetup amplifierSetup, StoragePacket initialStoragePacket)
		{
			// A second start without StopRecording is rejected.
			if (IsRecording)
			{
				throw new NotSupportedException("StartRecording2 cannot be called while IsRecording is true. Did you forget to call StopRecording?");
			}
			if (_amplifierSetup == null && amplifierSetup == null)
			{
				throw new ArgumentNullException("amplifier setup must be set initially.");
			}
			if (IsRecordingFinalized)
			{
				throw new NotSupportedException("Can't start recording after finalizing");
			}
			IsRecording = true;
			// A null setup reuses the previous one, which requires an earlier start.
			amplifierSetup = amplifierSetup ?? _amplifierSetup;
			// Equals is called on the new setup, so a null previous setup counts as a change.
			var amplifierSetupChanged = !amplifierSetup.Equals(_amplifierSetup);
			// The buffer is built before _OnStartRecording stores the new setup, so
			// _amplifierSetup still holds the old value during initialization.
			_InitializeBuffer(initialStoragePacket, amplifierSetupChanged);
			_OnStartRecording(amplifierSetup, initialStoragePacket);
		}

		protected virtual void _OnStartRecording(AmplifierSetup amplifierSetup, StoragePacket initialStoragePacket)
		{
			_amplifierSetup = amplifierSetup;
			_OnWrite(initialStoragePacket);
		}

		/// <summary>
		/// Stop recording. 
		/// </summary>
		public virtual void StopRecording()
		{
			IsRecording = false;
			if (_buffer != null)
			{
				_buffer.Clear();
			}
		}

        /// <summary>
        /// Throws exceptions if the packet type is not correct for the class instance being recording or not
        /// </summary>
        /// <param name="packet"></param>
		private void _VerifyPacketTypeAndIsRecording(IPacket packet)
        {
            // Only storage packets need recording mode. Other packet types can be written at any
            // time.
            if (packet.PacketType == PacketTypes.StoragePacket || packet.PacketType == PacketTypes.StoragePacketSkipLive)
            {
                if (!IsRecording)
                {
                    throw new InvalidOperationException("File isn't in recording mode. Call " +
                                                        "StartRecording or StartRecording2 first.");
                }
            }
        }

		/// <summary>
		/// Write a packet to the file for recording-like append later by Read.
		/// </summary>
		/// <param name="packet"></param>
		public void Write(IPacket packet)
		{
            _VerifyPacketTypeAndIsRecording(packet);
			_OnWrite(packet);
		}

        public virtual void Write(IPacket[] packets)
		{
			foreach (IPacket packet in packets)
			{
				Write(packet);
			}
		}

		/// <summary>
		/// Write a packet synchronusly.
		/// </summary>
		/// <param name="packet"></param>
		public void WriteSynchronusly(IPacket packet)
		{
            _VerifyPacketTypeAndIsRecording(packet);
			_OnWriteSynchronusly(packet);
		}

		/// <summary>
		/// <para>Read storage packet from the file, starting at the specified datetime truncated to whole seconds, in time duration seconds.</para>
		/// <para>When above the segment end returns false, and in duration specified returns no data.</para>
		/// </summary>
		/// <param name="dateTime">The datetime to start at. Shall be truncated to whole seconds.</param>
		/// <param name="duration">Time range to read, in seconds. In time. (Even accross gaps.)</param>
		/// <param name="labels">The labels to read, or null to read all labels</param>
		/// <param name="packet">return StoragePacket</param>
		/// <returns>False when outside a segment.</returns>
		public void Read(DateTime dateTime, double duration, Label[] labels, out IPacket packet)
		{
			// Validate that time starts at a whole second
			if (dateTime.Millisecond != 0)
			{
				throw new ArgumentException("Reading is only supported starting from whole seconds", "dateTime");
			}

			_Read(dateTime, duration, labels, out packet);
		}

        private static VideoSyncInfo FilterVideoSyncPoints(VideoSyncInfo syncInfo)
        {
            if (syncInfo == null) return null;
            bool useFilter = false;
            Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["UseSyncPointFilter"], out useFilter);
            if (!useFilter) return syncInfo;

            double filterValueSec;
            // Intermediate sync points closer than the filter value are dropped, 120 s by default.
            // For example, points at 0, 60, 130, 200 and 250 keep 0, 130 and 250.
            if (!double.TryParse(System.Configuration.ConfigurationManager.AppSettings["SyncPointFilterValue"], out filterValueSec))
                filterValueSec = 120;

            var filteredSyncInfo = new VideoSyncInfo();
            foreach (VideoFile videoFile in syncInfo.VideoFiles)
            {
                if (videoFile.VideoSyncPoints.Length == 0) continue;
                var allSyncPoints = videoFile.VideoSyncPoints;
                VideoFENVEZASyncPoint firstSyncPoint = allSyncPoints.First();
                VideoFENVEZASyncPoint lastSyncPoint = allSyncPoints.Last();
                // The first and last sync points of each file are always kept. Files without
                // points are dropped.
                filteredSyncInfo.AddSync(firstSyncPoint, videoFile.Subfolder);

                double previousAddedSyncPointSec = firstSyncPoint.VideoPosition.TotalSeconds;

                VideoFENVEZASyncPoint previouslyAddedSyncpoint = null;

                foreach (VideoFENVEZASyncPoint syncPoint in allSyncPoints)
                {
                    if (syncPoint == firstSyncPoint) continue;
                    if (syncPoint == lastSyncPoint) continue;

                    if (syncPoint.VideoPosition.TotalSeconds - previousAddedSyncPointSec > filterValueSec)
                    {
                        previouslyAddedSyncpoint = syncPoint;
                        filteredSyncInfo.AddSync(syncPoint, videoFile.Subfolder);
                        previousAddedSyncPointSec = syncPoint.VideoPosition.TotalSeconds;
                    }
                }

                // previouslyAddedSyncpoint never holds the last point, so in practice only the
                // single-point check stops a duplicate.
                if (lastSyncPoint != firstSyncPoint && lastSyncPoint != previouslyAddedSyncpoint)
                {
                    filteredSyncInfo.AddSync(lastSyncPoint, videoFile.Subfolder);
                }

            }
            return filteredSyncInfo;
        }

        public virtual IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            if (infoType == InfoTypes.EventCollectionInfo)
            {
                return _ReadEvents();
            }
            if(infoType == InfoTypes.EventInfo)
            {
                return _ReadEvent(uniqueId);
            }
            if (infoType == InfoTypes.VideoSyncInfo)
            {
                var videoSyncInfo = _ReadVideoSyncInfo(VideoStreamType.NORMAL);
                // A missing sync info returns an empty object instead of null, so callers can
                // enumerate it.
                if (videoSyncInfo == null)
                {
                    return new VideoSyncInfo();
                }
                videoSyncInfo = FilterVideoSyncPoints(videoSyncInfo);
                if (string.IsNullOrEmpty(videoSyncInfo.VideoPath))
                {
                    // Default it is the video folder
                    videoSyncInfo.VideoPath = Path.GetDirectoryName(FilePath);
                }
                return videoSyncInfo;
                
            }
            if (infoType == InfoTypes.VideoStreamNumbersInfo)
            {
                return _ReadVideoStreamNumbers();
            }
            if (infoType == InfoTypes.EventTypeCollectionInfo)
            {
                return _ReadEventTypes();
            }
            if (infoType == ExtensionInfoTypes.ExamInfo)
            {
                return _ReadExamInfo();
            }
            if (infoType == ExtensionInfoTypes.PatientInfo)
            {
                return _ReadPatientInfo();
            }
            if (infoType == ExtensionInfoTypes.VisitInfo)
            {
                return _ReadVisitInfo();
            }
			if (infoType == ExtensionInfoTypes.NotchFrequencyInfo)
			{
				return _ReadNotchFrequencyInfo();
			}
			if (infoType == InfoTypes.LicenseInfo)
			{
				return _ReadLicenseInfo();
			}
	        if (infoType == InfoTypes.ChannelsDescriptionsInfo)
	        {
		        return _ReadChannelDescriptionsInfo();
	        }
			if (infoType == InfoTypes.LabelInfo || infoType == InfoTypes.LabelCollectionInfo)
            {
                return _ReadLabels();
            }
            if (infoType == InfoTypes.HypnogramInfo)
            {
                return _ReadHypmogramsInfo();
            }
            if (infoType == InfoTypes.AmplifierSetup)
            {
                // Only the first recorded setup is returned here.
                return _ReadAmplifierSetups().FirstOrDefault();
            }
            if (infoType == InfoTypes.ConfigMontageCollection)
            {
                return _ReadConfigMontages();
            }
            if (infoType == InfoTypes.Segments)
            {
                return _ReadSegments();
            }
			if (infoType == InfoTypes.SoftwareVersionInfo)
			{
				return _ReadSoftwareVersion();
			}
            if(infoType == InfoTypes.ContinuousImpedanceInfo)
            {
                return _GetContinuousImpedanceCollection();
            }
            return null;
        }

		protected virtual IInfoBase _ReadSoftwareVersion()
		{
			return null;
		}

        protected virtual ConfigMontageCollection _ReadConfigMontages()
        {
            return null;
        }


        public void SetCachedAmplifierSetupCollection(AsRecordedAmplifierSetupCollection collection)
        {
            _cachedAmplifierSetups = collection;
        }

        /// <summary>
        /// NewSegment recognition seems to not work well for monitor. Our temporary monitor solution to NewSegment will look like this.
        /// This method will have an early return if overriden values for _OnReadAmplifierSetups exist.
        /// Data will be read multiple times from file, anyhow.
        /// </summary>
        /// <returns></returns>
        protected virtual AsRecordedAmplifierSetupCollection _ReadAmplifierSetups()
        {
            // A derived class that returns non-null here takes precedence over both the cache and
            // the segment scan.
            var amplifierSetups = _OnReadAmplifierSetups();
            if (amplifierSetups == null)
            {
                if (_cachedAmplifierSetups != null)
                {
                    return _cachedAmplifierSetups;
                }
                amplifierSetups = new AsRecordedAmplifierSetupCollection();
                var lastSetup = new AmplifierSetup();
                foreach (var segment in Segments)
                {
                    // One second is read at each segment start, only to learn the series layout of
                    // that segment.
                    Read(segment.StartTime, 1, null, out var packet);
                    if (!(packet is StoragePacket))
                    {
                        throw new NotImplementedException("Read shall return storage packets");
                    }
                    var amplifierSetup = new AmplifierSetup();
                    var channelDescriptions = new ChannelDescriptions();
                    var storagePacket = packet as StoragePacket;
                    short channelIndex = 0;
                    foreach (AStorageSerie aStorageSerie in storagePacket)
                    {
                        var description = new ChannelDescription();
                        var amplifierInputType = new AmplifierInputType();
                        amplifierInputType.AcdcType = 0;
                        if (SeriesDescriptions.IsFENVEZA(aStorageSerie.SeriesDescriptionId))
                        {
                            amplifierInputType.AmplifierInputTypeId = AmplifierInputTypes.FENVEZA;
                        }
                        else if (SeriesDescriptions.IsOxygenSat(aStorageSerie.SeriesDescriptionId))
                        {
                            amplifierInputType.AmplifierInputTypeId = AmplifierInputTypes.Xpod;
                        }
                        else if (SeriesDescriptions.IsOther(aStorageSerie.SeriesDescriptionId))
                        {
                            amplifierInputType.AmplifierInputTypeId = AmplifierInputTypes.PolyAc;
                        }
                        else
                        {
                            _logger.Warn("Found series description that was not recognized but classified as FENVEZA");
                            amplifierInputType.AmplifierInputTypeId = AmplifierInputTypes.FENVEZA;
                        }
                        description.ChannelIndex = channelIndex;
                        description.LabelName = aStorageSerie.Name;
                        description.On = true;
                        description.Resolution = aStorageSerie.Resolution;
                        description.UseCommonSamplingRate = aStorageSerie.SamplingRate == storagePacket.BaseSamplingRate;
                        description.SamplingRate = aStorageSerie.SamplingRate;
                        description.Offset = aStorageSerie.Offset;
                        description.SeriesDescriptionId = aStorageSerie.SeriesDescriptionId;
                        var channelDescription = description; // Shortens line length
                        // channelIndex is post-incremented here, so AmplifierInputIndex gets the
                        // old value and ToGuid on the next line gets the incremented one. The
                        // first channel therefore has index 0 and an id built from 1.
                        channelDescription.AmplifierInput = new AmplifierInput
                        {
                            AmplifierInputIndex = channelIndex++,
                            AmplifierInputId = ToGuid(channelIndex),
                            InputReference = "Ref",
                            LabelName = aStorageSerie.Name,
                            LabelType = SeriesDescriptions.NameFromGuid(aStorageSerie.SeriesDescriptionId),
                            Type = amplifierInputType
                        };
                        description.AmplifierInputId = description.AmplifierInput.AmplifierInputId;
                        channelDescriptions.Add(description);
                    }
                    amplifierSetup.Channels = channelDescriptions;
                    amplifierSetup.Amplifier = new AmplifierDescription()
                    {
                        AmplifierInputs = channelDescriptions.Select(s => s.AmplifierInput).ToArray()
                    };
                    amplifierSetup.ChangeTime = segment.StartTime;
                    amplifierSetup.CommonSamplingRate = storagePacket.BaseSamplingRate;
                    // Only segments whose layout differs from the previous one are added, so the
                    // collection holds setup changes, not one entry per segment. The initial empty
                    // setup makes the first segment always count as a change.
                    if (!amplifierSetup.Equals(lastSetup))
                    {
                        amplifierSetups.Add(amplifierSetup);
                    }
                    lastSetup = amplifierSetup;
                }
                // The derived collection is cached, and later calls return it without rereading
                // the file. Calling SetCachedAmplifierSetupCollection replaces it.
                _cachedAmplifierSetups = amplifierSetups;
            }
            else
            {
                // When a derived class supplies setups they are never cached. Channels are
                // repopulated with amplifier info on every call.
                foreach (var amplifierSetup in amplifierSetups)
                {
                    amplifierSetup.PopulateChannelsWithAmplifierInfo();
                }
            }
            return amplifierSetups;
        }

        private Guid ToGuid(int value)
        {
            // The int's bytes fill the first four bytes of the Guid and the rest stay zero. Equal
            // ints always give equal Guids.
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            return new Guid(bytes);
        }

        protected virtual AsRecordedAmplifierSetupCollection _OnReadAmplifierSetups()
        {
            return null;
        }

        protected virtual IInfoBase _ReadChannelDescriptionsInfo()
		{
			return null;
		}

	    protected virtual IInfoBase _ReadNotchFrequencyInfo()
	    {
			return null;
	    }

		protected virtual IInfoBase _ReadLicenseInfo()
		{
			return null;
		}

        protected virtual IInfoBase _ReadVisitInfo()
        {
            return null;
        }

        protected virtual IInfoBase _ReadHypmogramsInfo()
        {
            return null;
        }


        protected virtual IInfoBase _ReadPatientInfo()
        {
            return null;
        }

        protected virtual IInfoBase _ReadExamInfo()
        {
            return null;
        }

        protected virtual IInfoBase _ReadEventTypes()
        {
            return null;
        }

        protected virtual VideoSyncInfo _ReadVideoSyncInfo(VideoStreamType streamType)
        {
            return null;
        }
		

        protected virtual IInfoBase _ReadEvent(Guid uniqueId)
        {
            return null;
        }

        protected virtual IInfoBase _ReadEvents()
        {
            return null;
        }

        public AsRecordedAmplifierSetupCollection GetAsRecordedAmplifierSetupCollection()
        {
            return _ReadAmplifierSetups();
        }

        public virtual void Refresh(RefreshTypes refreshType)
		{
			switch (refreshType)
			{
				case RefreshTypes.Segments:
					// Segment and label refreshes take their own locks, so readers of those
					// properties never see a half-updated value.
					lock(_segmentsLock)
						_RefreshSegments();
					break;
				case RefreshTypes.Labels:
                    lock(_labelsLock)
					    _labels = null;
					break;
				case RefreshTypes.All:
				    _RefreshAll();
					break;
				default:
					break;
			}
		}

		protected void _RefreshSegments()
		{
		    _segments = _ReadSegments();
		}

	    protected void _RefreshAll()
	    {
            lock (_labelsLock)
            {
                _labels = null;
            }
            // The derived refresh runs after labels are cleared and before segments are reread.
            _OnRefreshAll();
            lock (_segmentsLock)
            {
                _RefreshSegments();
            }
        }

        protected virtual void _OnRefreshAll()
        {
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Dequeue the current storage buffer
        /// </summary>
        /// <param name="flush">True means that the last packet of the buffer is flushed before dequeuing.</param>
        protected void _DequeueBuffer(bool flush = false)
        {
            lock (_bufferLock)
            {
                // Flushing pushes the partial last packet into the buffer before the derived class
                // writes it out.
                if (flush)
                {
                    _buffer.FlushLastPacket();
                }
                _OnDequeueBuffer();
            }
        }

        protected virtual void _FillBuffer(IDataAccess target, Label[] labels, DateTime endTime, DateTime startTime, double desiredPacketDuration, TaskProgress progressKeeper, double progressPart)
        {
            var startPos = startTime;

            TimeSpan step;
            var desiredStep = Tools.FromSeconds(desiredPacketDuration);

            // The total covers recorded time only, so it matches the per-step progress numerator
            // below and gaps do not stall the progress bar.
            var totalTime = target.Segments.DateTime2RecordedSeconds(endTime) - target.Segments.DateTime2RecordedSeconds(startTime);
            progressKeeper.Progress = 0;
            // Continuous step through the target segments, given a desired step size (it won't read through the segments - it will split continuous segments on smaller steps that are always smaller or equal to the desired step size
            while (startPos < endTime && IsRecording)
            {
                int segmentIndex;
                DateTime postStep;
                // ContinuousStep returns two positions: postStep is where the next read starts and
                // preStep is where the loop resumes afterwards. Reading happens at postStep, then
                // startPos is set back to preStep, so swapping these two assignments reads the
                // wrong window.
                var preStep = target.Segments.ContinuousStep(startPos, desiredStep, out step, out segmentIndex, out postStep);
                startPos = postStep; // Start value to read in next iteration
                _ReadAndWrite(target, labels, startPos, step.TotalSeconds);
                startPos = preStep; // Prepare for writing of not read time
                var timePassed = target.Segments.DateTime2RecordedSeconds(startPos) - target.Segments.DateTime2RecordedSeconds(startTime);
                // Progress is measured in recorded seconds, which excludes gaps between segments.
                // For example, 90 of 180 recorded seconds with progressPart 0.96 reports 0.48. A
                // recording with zero recorded seconds divides by zero and yields NaN or infinity.
                progressKeeper.Progress = (timePassed.TotalSeconds / totalTime.TotalSeconds) * progressPart;
            }

            // This flushes whatever is left in the buffer after the last step, which is usually
            // shorter than a full data frame.
            _buffer.FlushLastPacket();
        }

        /// <summary>
        /// Read and write. Helper function for _FillBuffer
        /// </summary>
        /// <param name="target"></param>
        /// <param name="labels"></param>
        /// <param name="currentTime"></param>
        /// <param name="secondsToRead"></param>
        protected virtual void _ReadAndWrite(IDataAccess target, Label[] labels, DateTime currentTime, double secondsToRead)
        {
            IPacket readPacket;
            target.Read(currentTime, secondsToRead, labels, out readPacket);
            var storagePacket = readPacket as StoragePacket;

            _PostReadPreWrite(target, labels, currentTime, secondsToRead, storagePacket);

            Write(storagePacket);
        }

        /// <summary>
        /// Implement this to do stuff before writing.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="labels"></param>
        /// <param name="currentTime"></param>
        /// <param name="secondsToRead"></param>
        /// <param name="packet"></param>
        protected virtual void _PostReadPreWrite(IDataAccess target, Label[] labels, DateTime currentTime, double secondsToRead, StoragePacket packet)
        {
            // A packet starts a new segment only when its read time is exactly a segment start.
            // ContinuousStep stepping through segment boundaries is what makes this equality hold.
            packet.NewSegment = target.Segments.GetStartTime(currentTime) == currentTime;
            if (packet.NewSegment)
            {
                var oldAmplifierSetup = _amplifierSetup;
                if (target is IDataAccess2)
                {
                    var asRecordedAmplifierSetupCollection =
                        (target as IDataAccess2).GetAsRecordedAmplifierSetupCollection();
                    if (asRecordedAmplifierSetupCollection != null)
                    {
                       _amplifierSetup = asRecordedAmplifierSetupCollection.GetAmplifierSetup(currentTime);
                    }
                }

                // This falls back to a generated setup built from the packet's own series. Its ids
                // are new random Guids on every call, so it never equals an earlier fallback
                // setup.
                if (_amplifierSetup == null)
                {
                    try
                    {
                        _amplifierSetup = new AmplifierSetup()
                        {
                            AmplifierId = Guid.NewGuid(),
                            AmplifierSetupId = Guid.NewGuid(),
                            Channels = _CreateDescriptions(packet, 0, DatasourceTypes.RawData, null)
                        };
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }

				// Any change of setup, including the first one, forces a new data block and
				// rebuilds the buffer with this packet. Samples recorded under different setups
				// then never share a block.
				if (oldAmplifierSetup == null || !_amplifierSetup.Equals(oldAmplifierSetup))
				{
					_forceNewDataBlock = true;
					_InitializeBuffer(packet, true);
				}
            }
        }

        private ChannelDescriptions _CreateDescriptions(StoragePacket packet, short firstChannelIndex, Guid dataSourceType, AmplifierDescription amplifierDescription)
        {
            try
            {
                var descriptions = new ChannelDescriptions();
                for (int i = 0; i < packet.Count; i++)
                {
                    var algorithmDescription = new ChannelDescription
                    {
                        ChannelIndex = Convert.ToInt16(firstChannelIndex + i),
                        Name = packet[i].Name,
                        SeriesDescriptionId = packet[i].SeriesDescriptionId,
                        DatasourceId = dataSourceType,
                        Offset = packet[i].Offset,
                        Resolution = packet[i].Resolution,
                        DataType = packet[i].SampleType.FullName,
                        SamplingRate = packet[i].SamplingRate
                    };

                    // A passed-in amplifier description wins. Otherwise the current setup's
                    // amplifier is used, and it must have exactly one input per packet series.
                    var finalAmplifierDescription = (_amplifierSetup != null) ? _amplifierSetup.Amplifier : null;
                    if (amplifierDescription == null)
                    {
                        amplifierDescription = finalAmplifierDescription;
                    }
                    if (amplifierDescription != null)
                    {
                        if (amplifierDescription.AmplifierInputs.Count() != packet.Count)
                        {
                            throw new ArgumentException("The amplifier input count doesn't match the number of channels in the packet");
                        }

                        algorithmDescription.TransducerType = amplifierDescription.AmplifierInputs[i].Type.TransducerType;
                        algorithmDescription.LabelType = amplifierDescription.AmplifierInputs[i].LabelType;
                        algorithmDescription.TraceName = string.IsNullOrEmpty(amplifierDescription.AmplifierInputs[i].InputReference)
                            ? packet[i].Name
                            : packet[i].Name + "-" + amplifierDescription.AmplifierInputs[i].InputReference;
                        algorithmDescription.PhysicalDimension = amplifierDescription.AmplifierInputs[i].Type.PhysicalDimension;
                        algorithmDescription.PreFilter = amplifierDescription.AmplifierInputs[i].PreFilter;
                    }
                    descriptions.Add(algorithmDescription);
                }
                return descriptions;
            }
            catch (Exception e)
            {
                Trace.WriteLine("### SignumDataAccess._CreateDescriptions Exception: " + e.Message);
                throw;
            }
        }

		/// <summary>
		/// Initialize a ring buffer to the best available size, or given size, and configure the space descriptions in it.
		/// </summary>
		/// <param name="initialPacket"></param>
		/// <param name="force"></param>
		protected virtual void _InitializeBuffer(StoragePacket initialPacket, bool force = false)
        {
            // Pending buffered data is flushed and written out before the buffer is replaced.
            // Without this, samples queued under the old setup would be dropped.
            if (_buffer != null && _buffer.Length > 0)
            {
                _DequeueBuffer(true);
            }
            _buffer = new StoragePacketBuffer(initialPacket);
            // The buffer's frame length follows the derived provider's data frame duration, not
            // the packet length.
            _buffer.Duration = _GetDataFrameDuration();
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Development data access config.
        /// </summary>
        public IConfigCache Config { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
        #endregion

        public string GetExamThumbprint()
        {
            var examInfo = ReadInfo(ExtensionInfoTypes.ExamInfo, Guid.Empty) as ExamInfo;
            if (examInfo != null)
            {
                if (examInfo.RecordedDate <= new DateTime(1980, 1, 1))
                {
                    return null;
                }
                if (string.IsNullOrWhiteSpace(examInfo.Id))
                {
                    return null;
                }

                // The thumbprint is the recorded date in universal sortable format followed by the
                // exam id. It is null when the date is not after 1980-01-01 or the id is blank.
                return string.Format("{0:u}{1}", examInfo.RecordedDate, examInfo.Id);
            }

            // Only a missing ExamInfo throws here. An invalid date or id returns null instead.
            _logger.Error("GetExamThumbprint failed, ExamInfo missing. ExamId: " + ExamId + ", File: " + FilePath);
            throw new FenmerioException("GetExamThumbprint failed");
        }

        public void FinalizeRecording()
        {
            _OnFinalize();
        }

        protected virtual void _OnFinalize()
        {
        }

        public bool IsRecordingFinalized => _GetIsFinalized();

        protected virtual bool _GetIsFinalized()
        {
            try
            {
                // Files that are neither Fenmerio FENVEZA nor ".e" count as finalized.
                if (!Path.GetExtension(FilePath).IsFenmerioFENVEZA() && Path.GetExtension(FilePath) != ".e")
                {
                    // Inte fenmerioFENVEZA, t ex FIF-filer              
                    return true;
                }
                // Other files count as finalized only if they can be opened for read and write,
                // which fails while the file is open elsewhere or read-only.
                using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    return true;
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return false;
        }

        public virtual int SampleSize => sizeof(short);

        public virtual Segments VirtualPrune(VirtualPruneInfo virtualPruneInfo)
        {
            return null;
        }

        public virtual bool IsVirtuallyPruned => false;

        public virtual bool CanVirtualPrune => false;

        public static string ComputeFENVEZAHash(IDataAccess fenvezaExam, TimeSpan blockSize, DateTime startTime, DateTime endTime)
        {
            string str;
            using (var sha256 = new SHA256Managed())
            {
                var labels = (fenvezaExam.ReadInfo(InfoTypes.LabelCollectionInfo) as LabelCollection);
                var segments = fenvezaExam.ReadInfo(InfoTypes.Segments) as Segments;

                var runningPos = segments.DateTime2RecordedSeconds(startTime);
                var endPos = segments.DateTime2RecordedSeconds(endTime);

                // The hash walks recorded seconds, skipping gaps. Each read is capped at the end
                // of the segment that contains the current position. For example, with a 10 s
                // block and 4 s left in the segment, 4 s is read, so no read ever crosses a gap.
                while (runningPos < endPos)
                {
                    DateTime baseSecond = segments.RecordedSeconds2DateTime(runningPos);

                    IPacket packet;
                    int segmentIndex = 0;
                    bool truncated = false;
                    segments.GetLastSegment(baseSecond, out segmentIndex, out truncated);

                    // GetLastSegment gives the index of the segment that holds baseSecond, which
                    // bounds the read length.
                    var segmentEndPos = segments.DateTime2RecordedSeconds(segments[segmentIndex].EndTime);
                    var secondsToRead = Math.Min(blockSize.TotalSeconds, (segmentEndPos - runningPos).TotalSeconds);

                    fenvezaExam.Read(baseSecond, secondsToRead, labels.ToArray(), out packet);

                    runningPos += TimeSpan.FromSeconds(secondsToRead);

                    if (packet is StoragePacket)
                    {
                        var bytes = packet.SerializedData;
                        // Every packet is hashed as a block. Hash is only valid after
                        // TransformFinalBlock, so an empty final block is applied after the loop.
                        sha256.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
                    }
                }

                sha256.TransformFinalBlock(new byte[0], 0, 0);
                str = Convert.ToBase64String(sha256.Hash);
            }
            return str;
        }

        private VideoStreamNumbersInfo _ReadVideoStreamNumbers()
        {
            VideoSyncInfo vsi = _ReadVideoSyncInfo(VideoStreamType.NORMAL);

            VideoStreamNumbersInfo vsni = new VideoStreamNumbersInfo()
            {
                ExamId = ExamId
            };

            if (vsi?.StreamNos != null)
            {
                vsni.VideoStreamNumbers.AddRange(vsi.StreamNos.Distinct().ToList());
            }

            return vsni;
        }

        protected virtual ContinuousImpedanceCollection _GetContinuousImpedanceCollection()
        {
            return null;
        }

        #region SamplingRateChangeHandling

        public void ForceNewDataBlock(AmplifierSetup amplifierSetup, StoragePacket packet)
        {
            // A new block and buffer are made only when the setup differs from the current one.
            if (_ForceNewDataBlock(amplifierSetup))
            {
                _amplifierSetup = amplifierSetup;
                _InitializeBuffer(packet, true);
            }
        }

        protected bool _ForceNewDataBlock(AmplifierSetup amplifierSetup)
        {
            if (!amplifierSetup.Equals(_amplifierSetup))
            {
                _logger.Debug("AmplifierSetup changed, force new datablock");
                _forceNewDataBlock = true;
                return true;
            }
            return false;
        }

        #endregion

        public virtual bool VerifyExamDataIntegrity(StoragePacket packet, out double remainingUnverifiedSeconds)
        {
            remainingUnverifiedSeconds = 0;
            return true;
        }

        /// <summary>
        /// Gets the desired range from verification data given a start time, that is the maximum length of read step as it's pre-verified.
        /// </summary>
        /// <param name="segmentStartTime">The absolute time for the first sample in the segment</param>
        /// <param name="currentTime">The current absolute time of the file</param>
        /// <param name="desiredStep">The desired continuous period</param>
        /// <returns>The smaller of either the desired length or the maximum continuous length</returns>
        public virtual TimeSpan GetDesiredRangeFromVerification(DateTime segmentStartTime, DateTime currentTime, TimeSpan desiredStep)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks if verification data exists for the given segment
        /// </summary>
        /// <param name="segmentStartTime">The absolute time for the first sample in the segment</param>
        /// <returns>True if verification data exists for the segment, otherwise false</returns>
        public virtual bool HasExamDataVerificationInfo(DateTime segmentStartTime)
        {
            return false;
        }
    }
}
