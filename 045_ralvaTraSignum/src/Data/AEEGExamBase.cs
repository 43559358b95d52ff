/*
 * Wraps a storage backend, created by reflection from an assembly and class name, and guards it
 * with the ReaderWriterLockSlim that the backend supplies. The type comes from the constructor
 * arguments, or else from a lookup by file extension on the first Open or by the brand's default
 * extension on the first Create. Most members take the read or write lock and forward to the
 * backend. Local state sits alongside: merged labels and event types from subclass hooks, a
 * per-segment cache of overview series that Append fills and Read serves, and pruned copies of
 * segments, events and video sync that replace backend answers while a prune is active. Call
 * order: construct, Open or Create, then read, write or record, then Close or Dispose.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using System.Diagnostics;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Data;
using System.Threading;
using Toolbox.PellaNix;
using log4net.Config;
using ralvaTra.Branding;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data {
    /// <summary>
    /// Abstract base. Subclasses supply the label and event-type merging, and may override the
    /// creation, refresh, video-sync, thumbprint and Config hooks.
    /// </summary>
    public abstract class AEEGExamBase : IPrunePreviewableDataAccess {
        /// <summary>
        /// The current backend. Open and Create replace it, and Dispose sets it to null. Many
        /// members use it without a null check, so an exam must be opened or created before calling
        /// them.
        /// </summary>
        protected IDataAccess _dataAccess;
        /// <summary>
        /// Comes from the backend through ADataAccessBase.GetDataAccessLock, so the backend and
        /// this wrapper share one lock. It is replaced whenever the backend is replaced.
        /// </summary>
        protected ReaderWriterLockSlim _dataAccessLock;
        /// <summary>
        /// Built lazily by _MergeLabels. Refresh with RefreshTypes.Labels rebuilds it.
        /// </summary>
        protected LabelCollection _mergedLabels;
        Guid _examId;
        protected Guid _instanceId;
        string _examPath;
        protected List<Overview> _overviews;
        /// <summary>
        /// Maps a segment index to a dictionary keyed by overview label name. Each entry holds one
        /// FloatSerie per channel. Append fills it, _GetTransformationData reads it, and Close
        /// clears it.
        /// </summary>
        protected ConcurrentDictionary<int, TransFormationsSegmentDictionary> _transformations;
        /// <summary>
        /// Close writes this back to a writable backend and then clears it, so a later Close does
        /// not write it twice.
        /// </summary>
        protected EventTypes _mergedEventTypes;
        /// <summary>
        /// While true, Segments, GetLastSegment and _ReadInfo answer from the pruned copies instead
        /// of the backend.
        /// </summary>
        bool _isPruned;
        /// <summary>
        /// Resolved once. Later Opens reuse it even if the next file has a different extension.
        /// </summary>
        Type _typeOfDataAccess = null;

        /// <summary>
        /// Expected to leave _mergedLabels non-null. Labels and _UpdateRefLabels dereference it
        /// right after the call.
        /// </summary>
        protected abstract void _MergeLabels();
        protected abstract void _MergeEventTypes();



        /// <summary>
        /// Set by the constructor, or by the first extension or brand lookup in Open or Create.
        /// </summary>
        public string IDataAccessAssemblyName { get; private set; }
        public string IDataAccessClassName { get; private set; }

        /// <summary>
        /// When assemblyName is null, type resolution waits for the first Open or Create.
        /// </summary>
        protected AEEGExamBase( Guid instanceId, string assemblyName, string dataAccessClassName ) {
            _overviews = new List<Overview>();
            _transformations = new ConcurrentDictionary<int, TransFormationsSegmentDictionary>();
            if ( assemblyName != null ) {
                _typeOfDataAccess = AssemblyLoader.GetTypeByAssemblyAndName( assemblyName, dataAccessClassName );
            }
            _instanceId = instanceId;
            IDataAccessAssemblyName = assemblyName;
            IDataAccessClassName = dataAccessClassName;
        }

        /// <summary>
        /// Reports failure as false instead of throwing. The causes are logged or swallowed inside
        /// _Open.
        /// </summary>
        public bool Open( Guid examId, string path, bool readOnly ) {
            return _Open( examId, path, readOnly );
        }

        public bool Open( Guid examId, string path, bool readOnly, FileOptions fileOptions ) {
            return _Open( examId, path, readOnly, fileOptions );
        }

        /// <summary>
        /// Runs Close first, which flushes event types and closes the old backend. It then disposes
        /// the old backend under its own write lock and creates a new instance. Config and
        /// _OnDataAccessCreated run under the new write lock before the file check. A missing file
        /// throws inside the outer try, so it is logged and gives false. An exception from the
        /// backend's Open becomes false without being logged.
        /// </summary>
        bool _Open( Guid examId, string path, bool readOnly, FileOptions? fileOptions = null ) {
            if ( _typeOfDataAccess == null ) {
                // The lookup only happens when neither the constructor nor an earlier Open or
                // Create has resolved a type.
                var info = FileFormats.GetAssemblyAndClassNameByExtension( Path.GetExtension( path ) );
                _typeOfDataAccess = AssemblyLoader.GetTypeByAssemblyAndName( info.Item1, info.Item2 );
                IDataAccessAssemblyName = info.Item1;
                IDataAccessClassName = info.Item2;
            }
            try {
                // Locking on the instance serializes this with Close, Create and Dispose, which
                // take the same monitor.
                lock ( this ) {
                    Close();
                    _examPath = path;
                    _examId = examId;
                    // A backend left from an earlier open is released first, so a new one is
                    // created and opens the new path.
                    if ( _dataAccess != null ) {
                        try {
                            _dataAccessLock.EnterWriteLock();
                            _dataAccess.Dispose();
                        } finally { _dataAccessLock.ExitWriteLock(); }
                        _dataAccess = null;
                    }
                    _dataAccess = Activator.CreateInstance( _typeOfDataAccess ) as IDataAccess;
                    // The new lock belongs to the new backend. Every later lock call goes to this
                    // one, not to the lock of the disposed backend.
                    _dataAccessLock = ( _dataAccess as ADataAccessBase ).GetDataAccessLock();
                    try {
                        _dataAccessLock.EnterWriteLock();
                        // The base Config getter returns null. A backend only receives real
                        // settings when a subclass overrides Config.
                        _dataAccess.Config = Config;
                        _OnDataAccessCreated();

                        if ( !File.Exists( path ) ) {
                            throw new FileNotFoundException( "The file: " + path + "\ncould not be found" );
                        }
                        bool open;
                        try {
                            // FileOptions only reaches backends that implement IDataAccess2.
                            // Otherwise the plain Open runs and the options are dropped.
                            if ( fileOptions != null && _dataAccess is IDataAccess2 ) {
                                open = ( _dataAccess as IDataAccess2 ).Open( examId, path, readOnly, fileOptions.Value );
                            }
                            else {
                                open = _dataAccess.Open( examId, path, readOnly );
                            }
                        } catch {
                            open = false;
                        }
                        return open;

                    } finally { _dataAccessLock.ExitWriteLock(); }
                }
            } catch (Exception ex) {
                _logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Called while the new backend's write lock is held, after Config is set and before the
        /// file is opened.
        /// </summary>
        protected virtual void _OnDataAccessCreated() {
        }

        public Guid ExamId {
            get {
                return _examId;
            }
        }
        public string ExamPath {
            get {
                return _examPath;
            }
        }

        /// <summary>
        /// Clears the overview cache and double buffers before taking the instance lock. Under the
        /// write lock it writes merged event types when the backend is writable, then closes the
        /// backend. Errors in either step are logged and not rethrown.
        /// </summary>
        public void Close() {
            _transformations.Clear();
            DoubleBufferHelper.CleanAvailableBuffers();
            lock ( this ) {
                if ( _dataAccess != null ) {
                    try {
                        _dataAccessLock.EnterWriteLock();
                        try {
                            // A read-only exam never writes event types back. Setting
                            // _mergedEventTypes to null afterwards keeps a second Close from
                            // rewriting them.
                            if ( !_dataAccess.IsReadOnly && _mergedEventTypes != null ) {
                                _dataAccess.WriteInfo( DateTime.Now, _mergedEventTypes );
                                _mergedEventTypes = null;
                            }
                        } catch (Exception ex) {
                            _logger.Error( ex );
                        }
                        // The backend stays allocated after Close. Dispose or the next Open
                        // releases it.
                        _dataAccess.Close();
                    } catch (Exception ex) {
                        _logger.Error( ex );
                    } finally { _dataAccessLock.ExitWriteLock(); }
                }
            }

        }
        /// <summary>
        /// Merges only on first access. SampleSize is copied into the collection on every get, so
        /// it follows the current backend.
        /// </summary>
        public LabelCollection Labels {
            get {
                if ( _mergedLabels == null ) {
                    _MergeLabels();
                }
                _mergedLabels.SampleSize = SampleSize;
                return _mergedLabels;
            }
        }
        /// <summary>
        /// Unlike Labels, this re-merges on every get.
        /// </summary>
        public EventTypes EventTypes {
            get {
                _MergeEventTypes();
                return _mergedEventTypes;
            }
        }
        /// <summary>
        /// Replaces the merged set that Close writes to a writable backend.
        /// </summary>
        public void SetMergedEventTypes( EventTypes eventTypes ) {
            _mergedEventTypes = eventTypes;
        }

        /// <summary>
        /// A null or empty label array always skips the overview cache and goes to the backend.
        /// </summary>
        public void Read(DateTime dateTime, double duration, Label[] rawLabels, out IPacket packet)
        {
            if (rawLabels != null && rawLabels.Length > 0) {
                // Cached overview data is used only when the first label names an overview stored
                // in segment 0. Any other label goes straight to the data access under a read
                // lock, as does any read when segment 0 has no entry.
                if (_transformations.TryGetValue(0, out var segmentZero) && segmentZero.ContainsKey(rawLabels[0].Name)) {
                    //Transformation data
                    _GetTransformationData( dateTime, duration, rawLabels, out packet );
                }
                else
                {
                    try {
                        _dataAccessLock.EnterReadLock();
                        _dataAccess.Read(dateTime, duration, rawLabels, out packet);
                    } finally { _dataAccessLock.ExitReadLock(); }
                }
            }
            else {
                try {
                    _dataAccessLock.EnterReadLock();
                    _dataAccess.Read(dateTime, duration, rawLabels, out packet);
                } finally { _dataAccessLock.ExitReadLock(); }
            }
        }

        /// <summary>
        /// Returns null for a zero duration, an overview id not in _overviews, or a timestamp
        /// outside every segment. Returns an empty StoragePacket when the window passes the segment
        /// end, nothing is cached, or less than one block of samples remains. Otherwise it returns
        /// a FloatDataPacket with one series per cached channel, cut to whole blocks.
        /// </summary>
        void _GetTransformationData( DateTime dateTime, double duration, Label[] rawLabels, out IPacket packet ) {
            if ( duration == 0 ) {
                packet = null;
                return;
            }
            Overview overview = null;
            lock ( _overviews ) {
                // The label name must equal the overview's Guid in string form for it to match.
                overview = _overviews.FirstOrDefault( x => x.OverviewId.ToString() == rawLabels[0].Name );
            }
            Segments segments = Segments;
            int idx;
            bool insegment;
            // The segment index found here selects both the segment bounds and the cache entry in
            // _transformations.
            segments.GetLastSegment( dateTime, out idx, out insegment );
            if ( overview == null || !insegment ) {
                packet = null;
                return;
            }
            // The whole window must end inside the segment. For example, a segment ending at 60 s
            // rejects a request at 58 s lasting 5 s.
            if ( dateTime + TimeSpan.FromSeconds( duration ) > segments[idx].EndTime ) {
                packet = _CreateEmptyPacket( dateTime );
                return;
            }
            if ( !_transformations.ContainsKey( idx ) ) {
                packet = _CreateEmptyPacket( dateTime );
                return;
            }
            _transformations.TryGetValue( idx, out var dictionarySegment );
            if ( dictionarySegment == null || !dictionarySegment.ContainsKey( rawLabels[0].Name ) ) {
                packet = _CreateEmptyPacket( dateTime );
                return;
            }
            // The block step in seconds is BlockSize minus Overlap. For example, BlockSize 4 and
            // Overlap 2 give a step of 2. At 2 Hz that is 4 samples per block.
            double blockstep = overview.Transformation.BlockSize - overview.Transformation.Overlap;
            dictionarySegment.TryGetValue(rawLabels[0].Name, out var transformations );
            // The same list instance that Append locks, so reading and appending cannot
            // interleave.
            lock ( transformations ) {
                if ( transformations.Count == 0 ) {
                    packet = _CreateEmptyPacket( dateTime );
                    return;
                }
                SamplingRate sr = transformations[0].SamplingRate;
                if ( sr == 0 ) {
                    packet = _CreateEmptyPacket( dateTime );
                    return;
                }
                uint idxStartPoint = 0;
                var currentSegment = segments[idx];
                // Seconds from segment start times the sampling rate, rounded to nearest. For
                // example, 10.3 s at 2 Hz gives 20.6 + 0.5, which truncates to 21.
                idxStartPoint += (uint) (( dateTime - currentSegment.StartTime ).TotalSeconds * sr + 0.5);
                // Blocks needed to cover the duration, at least one. For example, duration 5 with
                // step 2 gives ceil(2.5) = 3.
                int count = (int) Math.Max( 1, Math.Ceiling( duration / blockstep ) );
                // Count minus a uint index is computed as a long and floored at 0, so a start
                // index past the end gives 0 instead of wrapping.
                var transformationsLeftInBuffer = (int) Math.Max( 0L, transformations[0].Count - idxStartPoint );
                // At least one full block must remain after the start index in the first series.
                // Otherwise the result is the empty packet.
                if ( transformations[0].Count <= idxStartPoint || transformationsLeftInBuffer < (int) ( blockstep * sr + 0.5 ) ) {
                    //Transformation available is not equal or greater as the requested transformation
                    packet = _CreateEmptyPacket( dateTime );
                    return;
                }
                // For example, 5 samples left with 4 samples per block, when count 3 would need
                // 12, gives count = 5 / 4 = 1.
                if ( transformationsLeftInBuffer < (int) ( count * blockstep * sr + 0.5 ) ) {
                    //Request more transformations than is available, redefines count to be amount of blockstep block that is available.
                    count = transformationsLeftInBuffer / (int) ( blockstep * sr + 0.5 );
                }

                // The packet timestamp is the requested start, not the start index rounded back to
                // time.
                var dp = new FloatDataPacket {
                    Timestamp = dateTime
                };
                packet = dp;
                // Each series is trimmed by its own length, so series that have grown unevenly can
                // return different sample counts.
                foreach ( var serie in transformations ) {
                    transformationsLeftInBuffer = (int) Math.Max( 0L, serie.Count - idxStartPoint );
                    // For example, 12 requested samples with 9 left in this series gives 9.
                    int numSamplesNeeded = Math.Min( transformationsLeftInBuffer, (int) ( count * blockstep * sr + 0.5 ) );


                    // A series that ends before the start index yields no samples. Only the
                    // first series was checked against the start index above.
                    var samples = serie.GetRange( Math.Min( (int) idxStartPoint, serie.Count ), numSamplesNeeded ).ToArray();
                    // Rounded up to whole seconds. For example, 5 samples at 2 Hz give 3 s.
                    var inSeconds = Math.Ceiling( numSamplesNeeded / (double) sr ); // seconds
                    var dataserie = new FloatSerie {
                        Name = rawLabels[0].Name,
                        SamplingRate = sr,
                        Duration = dateTime + TimeSpan.FromSeconds( duration ) >= currentSegment.EndTime
                        ? TimeSpan.FromSeconds( Math.Min( duration, inSeconds ) )
                        : TimeSpan.FromSeconds( inSeconds ),
                        SeriesDescriptionId = SeriesDescriptions.Transformation,
                        FirstX = serie.FirstX
                    };
                    dataserie.Add( samples );
                    dp.Add( dataserie );
                    // The packet takes the duration of the last series added.
                    dp.Duration = dataserie.Duration;
                }
            }
        }

        /// <summary>
        /// A timestamped packet with zero duration and no series. It marks a request that was
        /// understood but has no cached data, as distinct from null.
        /// </summary>
        private static StoragePacket _CreateEmptyPacket(DateTime dateTime)
        {
            return new StoragePacket {Timestamp = dateTime, Duration = TimeSpan.Zero};
        }

        public AsRecordedMontageCollection GetAsRecordedMontageCollection( Guid displayId ) {
            return _GetAsRecordedMontageCollection( displayId );
        }

        /// <summary>
        /// Returns an empty collection when there is no backend or the backend returns null. Labels
        /// are merged before the read lock is taken. Trace indexes are renumbered under the read
        /// lock. After the lock is released, every montage index is set to -1 and each trace's
        /// reference label is updated.
        /// </summary>
        protected virtual AsRecordedMontageCollection _GetAsRecordedMontageCollection(Guid displayId) {
            if ( _dataAccess == null ) {
                return new AsRecordedMontageCollection();
            }
            if ( _mergedLabels == null ) {
                // A fresh collection is assigned before the merge, so _mergedLabels is non-null
                // even if the subclass merge adds nothing.
                _mergedLabels = new LabelCollection();
                _MergeLabels();
            }


            AsRecordedMontageCollection col;
            try {
                _dataAccessLock.EnterReadLock();
                #region universal debug logging for exceptions
                _logger.Debug( $"AEEGExamBase: _GetAsRecordedMontageCollection: _dataAccess locked, _dataAccess is null?: {_dataAccess == null}" );
                #endregion
                col = _dataAccess.GetAsRecordedMontageCollection( displayId );
                #region universal debug logging for exceptions
                if (col == null) {
                    _logger.Debug("AEEGExamBase: _GetAsRecordedMontageCollection: asRecorded is null");
                    return new AsRecordedMontageCollection();
                }
                foreach ( var montage in col ) {
                    _logger.Debug( $"montage is null?: {montage == null}" );
                    var traces = montage.Traces;
                    _logger.Debug( $"traces is null?: {traces == null}" );
                    // Only duplicates trigger renumbering. For example, indexes 0, 0, 2 give 2
                    // distinct values for 3 traces, so they become 0, 1, 2. Gaps such as 0, 2, 5
                    // are kept.
                    if (traces.Select( t => t.Index ).Distinct().Count() != traces.Count ) {
                        _logger.Debug( "Traces are not indexted correctly, re-Index them" );
                        //Traces has weird indexes, fix them
                        int idx = 0;
                        _logger.Debug( $"traces count: {traces.Count}" );
                        foreach ( var trace in traces ) {
                            _logger.Debug( $"trace is null? {trace == null}" );
                            trace.Index = idx++;
                        }
                    }
                }
                #endregion
            } finally { _dataAccessLock.ExitReadLock(); }

            foreach ( var montage in col ) {
                _logger.Debug( $"Montage arm is null? {montage == null}" );
                montage.Index = -1;
            }

            //Update System Label on lead
            _UpdateRefLabels( col.SelectMany( m => m.Traces ) );

            return col;
        }

        /// <summary>
        /// Merges first, then writes the merged set stamped with the current time. With no backend
        /// the merge still runs but nothing is written.
        /// </summary>
        protected void _WriteEventTypes() {
            _MergeEventTypes();
            if ( _dataAccess != null ) {
                try {
                    _dataAccessLock.EnterWriteLock();
                    _dataAccess.WriteInfo( DateTime.Now, _mergedEventTypes );
                } finally { _dataAccessLock.ExitWriteLock(); }
            }
        }

        /// <summary>
        /// Callers invoke this after releasing the write lock, so handlers that read the exam do
        /// not run while the lock is held.
        /// </summary>
        protected void _SendRefreshDataAccess( RefreshTypes refreshType ) {
            if ( RefreshDataAccess != null ) {
                RefreshDataAccess( this, new RefreshExamEventArgs( refreshType ) );
            }
        }

        /// <summary>
        /// Each trace gets its own array copy of the merged labels. A trace with a non-bipolar
        /// active label gets the reference name "Ref" when its reference is blank. A trace whose
        /// active label is null or bipolar has its reference name cleared.
        /// </summary>
        void _UpdateRefLabels( IEnumerable<MontageTrace> montageTraces ) {
            foreach ( var trace in montageTraces ) {
                trace.ActiveLabels = _mergedLabels.ToArray();

                if ( trace.Active != null && !trace.Active.Description.Bipolar ) {
                    if ( string.IsNullOrEmpty( trace.ReferenceName ) ) {
                        trace.ReferenceName = "Ref";
                    }
                }
                else {
                    if ( !string.IsNullOrEmpty( trace.ReferenceName ) ) {
                        trace.ReferenceName = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Unpruned results are clones, so callers cannot change the backend's segments. A pruned
        /// result is the stored instance itself. With no backend, or a backend without segments,
        /// the result is a new empty Segments.
        /// </summary>
        public Segments Segments {
            get {
                if ( _dataAccess == null ) {
                    return new Segments();
                }
                // Checked before the lock, so pruned answers never touch the backend.
                if ( !_isPruned ) {
                    try {
                        _dataAccessLock.EnterReadLock();
                        if ( _dataAccess.Segments == null ) {
                            return new Segments();
                        }
                        return _dataAccess.Segments.Clone();
                    }
                    finally {
                        _dataAccessLock.ExitReadLock();
                    }
                }
                else {
                    return _prunedSegments;
                }
            }
        }
        /// <summary>
        /// Returns 0 when no backend exists.
        /// </summary>
        public int ChannelCount {
            get {
                if ( _dataAccess == null ) {
                    return 0;
                }
                try {
                    _dataAccessLock.EnterReadLock();
                    return _dataAccess.ChannelCount;
                } finally { _dataAccessLock.ExitReadLock(); }
            }
        }

        /// <summary>
        /// Raised by Refresh after the backend refresh and the subclass hook have finished.
        /// </summary>
        public event EventHandler<RefreshExamEventArgs> RefreshDataAccess;

        public string Create(Guid examId, string createByUser, string path, FileOptions fileOptions)
        {
            return _Create(examId, createByUser, path, fileOptions);
        }
        public string Create( Guid examId, string createByUser, string path ) {
            return _Create( examId, createByUser, path, null );
        }

        /// <summary>
        /// With no resolved type, uses the type registered for the brand's default file extension.
        /// Any existing backend is closed but not disposed before a new instance is created. The
        /// returned path is the one the backend reports and may differ from the argument. ExamPath
        /// keeps the argument.
        /// </summary>
        string _Create(Guid examId, string createByUser, string path, FileOptions? fileOptions)
        {
            if ( _typeOfDataAccess == null ) {
                var info = FileFormats.GetAssemblyAndClassNameByExtension(BrandHelper.GetBrand().GetFENVEZAFileExtension());
                _typeOfDataAccess = AssemblyLoader.GetTypeByAssemblyAndName( info.Item1, info.Item2 );
                IDataAccessAssemblyName = info.Item1;
                IDataAccessClassName = info.Item2;
            }
            if ( _dataAccess != null ) {
                Close();
            }
            _examId = examId;
            _examPath = path;
            lock ( this ) {
                _dataAccess = (IDataAccess) Activator.CreateInstance(_typeOfDataAccess);
                _dataAccessLock = ( _dataAccess as ADataAccessBase ).GetDataAccessLock();
                try {
                    _dataAccessLock.EnterWriteLock();
                    // FileOptions only applies to backends implementing IDataAccess2. Other
                    // backends get the plain Create.
                    if ( fileOptions != null && _dataAccess is IDataAccess2 )
                        path = ( (IDataAccess2) _dataAccess ).Create( examId, createByUser, path, fileOptions.Value );
                    else
                        path = _dataAccess.Create( examId, createByUser, path );
                } finally { _dataAccessLock.ExitWriteLock(); }
                return path;
            }
        }
        /// <summary>
        /// Needs an open or created backend. The lock and backend are used without a null check.
        /// </summary>
        public void StartRecording( DateTime startTime, AmplifierDescription amplifierDescription, StoragePacket initialStoragePacket ) {
            try {
                _dataAccessLock.EnterWriteLock();
                _dataAccess.StartRecording( startTime, amplifierDescription, initialStoragePacket );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Needs a backend that implements IDataAccess2, because the cast result is used directly.
        /// </summary>
        public void StartRecording2( AmplifierSetup amplifierSetup, StoragePacket initialStoragePacket )
        {
            try
            {
                _dataAccessLock.EnterWriteLock();
                (_dataAccess as IDataAccess2).StartRecording2(amplifierSetup, initialStoragePacket);
            }
            finally
            {
                _dataAccessLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Like StartRecording2, this needs an IDataAccess2 backend and holds the write lock for
        /// the whole call.
        /// </summary>
        public void ForceNewDataBlock(AmplifierSetup amplifierSetup, StoragePacket packet)
        {
            try
            {
                _dataAccessLock.EnterWriteLock();
                (_dataAccess as IDataAccess2).ForceNewDataBlock(amplifierSetup, packet);
            }
            finally
            {
                _dataAccessLock.ExitWriteLock();
            }
        }

        public void StopRecording() {
            try {
                _dataAccessLock.EnterWriteLock();
                _dataAccess.StopRecording();
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        public bool IsRecording {
            get {
                try {
                    _dataAccessLock.EnterReadLock();
                    return _dataAccess.IsRecording;
                } finally { _dataAccessLock.ExitReadLock(); }
            }
        }
        /// <summary>
        /// Writes take the exclusive lock, so they never overlap reads, prunes or segment queries
        /// on the same backend.
        /// </summary>
        public void Write( IPacket packet ) {
            try {
                _dataAccessLock.EnterWriteLock();
                _dataAccess.Write( packet );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        public void Write( IPacket[] packets ) {
            try {
                _dataAccessLock.EnterWriteLock();
                _dataAccess.Write( packets );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        /// <summary>
        /// The debug line is logged before the backend call, so the log shows an attempt even if
        /// the write then throws.
        /// </summary>
        public void WriteSynchronusly( IPacket packet ) {
            try {
                _dataAccessLock.EnterWriteLock();
                _logger.Debug($"WriteSynchronusly a packet to {_examPath}");
                _dataAccess.WriteSynchronusly( packet );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Virtual so subclasses can change or extend writes of info objects.
        /// </summary>
        public virtual void WriteInfo( DateTime createDateTime, IInfoBase settings ) {
            try {
                _dataAccessLock.EnterWriteLock();
                _dataAccess.WriteInfo( createDateTime, settings );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        public virtual void DeleteInfo( IInfoBase settings ) {
            try {
                _dataAccessLock.EnterWriteLock();
                _dataAccess.DeleteInfo( settings );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Holds the write lock while _ReadInfo enters it again, so the backend's lock must permit
        /// recursion. Without a backend the result is null.
        /// </summary>
        public virtual IInfoBase ReadInfo( Guid infoType, Guid uniqueId ) {
            if ( _dataAccess == null ) {
                return null;
            }
            try {
                _dataAccessLock.EnterWriteLock();
                IInfoBase res = _ReadInfo(infoType, uniqueId);
                if ( infoType == InfoTypes.EventCollectionInfo ) {
                    // Event collections are wrapped in a new EventCollection, so callers never
                    // receive the backend's or the pruned instance directly.
                    res = new EventCollection( res as IEnumerable<EventMarker>, false );
                }
                return res;
            } finally { _dataAccessLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Event types and labels always come from the merged caches, never from the backend. While
        /// pruned, events and video sync come from the pruned copies. Everything else is read from
        /// the backend, and video sync is post-processed against the segments.
        /// </summary>
        IInfoBase _ReadInfo( Guid infoType, Guid uniqueId ) {
            if ( infoType == InfoTypes.EventTypeCollectionInfo ) {
                if ( _mergedEventTypes == null ) {
                    _MergeEventTypes();
                }
                return _mergedEventTypes;
            }
            if ( infoType == InfoTypes.LabelCollectionInfo ) {
                if ( _mergedLabels == null ) {
                    _MergeLabels();
                }
                return _mergedLabels;
            }
            // When the events were null at prune time, _prunedEvents is null, and that null is
            // returned instead of the backend's events.
            if ( _isPruned ) {
                if ( infoType == InfoTypes.EventCollectionInfo ) {
                    return _prunedEvents;
                }
                if ( infoType == InfoTypes.VideoSyncInfo ) {
                    return _prunedVideoSync;
                }
            }
            IInfoBase info = null;
            try {
                _dataAccessLock.EnterWriteLock();
                info = _dataAccess.ReadInfo( infoType, uniqueId );
            } finally { _dataAccessLock.ExitWriteLock(); }
            if ( info != null && info.InfoType == InfoTypes.VideoSyncInfo ) {
                return _ProcessVideoSyncInfo( info as VideoSyncInfo );
            }
            return info;
        }
        /// <summary>
        /// Reads segments through _ReadInfo. Segments are not handled by the pruned branch, so they
        /// come from the backend. Their prune infos then adjust the sync data.
        /// </summary>
        protected virtual VideoSyncInfo _ProcessVideoSyncInfo( VideoSyncInfo videoSync ) {
            var pruneSegments = _ReadInfo( InfoTypes.Segments, Guid.Empty ) as Segments;
            return videoSync.PostProcessSyncInfo( pruneSegments.ToPruneInfos() );
        }

        /// <summary>
        /// A backend that throws NotImplementedException yields null. Other exceptions still
        /// propagate after the lock is released.
        /// </summary>
        public IPacket ReadMatrix( DateTime timestamp, Guid seriesDescriptionId ) {
            try {
                _dataAccessLock.EnterReadLock();
                return _dataAccess.ReadMatrix( timestamp, seriesDescriptionId );
            } catch ( NotImplementedException ) {
                return null;
            } finally { _dataAccessLock.ExitReadLock(); }
        }

        /// <summary>
        /// Without a backend this does nothing and raises no event. Otherwise the backend refresh,
        /// the label re-merge for RefreshTypes.Labels and the subclass hook all run under one write
        /// lock.
        /// </summary>
        public void Refresh( RefreshTypes refreshType ) {
            if ( _dataAccess == null ) {
                return;
            }
            try {
                _dataAccessLock.EnterWriteLock();
                _dataAccess.Refresh( refreshType );
                if ( refreshType == RefreshTypes.Labels ) {
                    _MergeLabels();
                }
                _OnRefresh( refreshType );
            } finally { _dataAccessLock.ExitWriteLock(); }

            // Raised after the lock is released.
            _SendRefreshDataAccess( refreshType );
        }

        /// <summary>
        /// Runs under the write lock, after any label re-merge.
        /// </summary>
        protected virtual void _OnRefresh( RefreshTypes refreshType ) {

        }

        /// <summary>
        /// canAppend is set by the backend. This wrapper does not inspect it.
        /// </summary>
        public bool SupportsPacket( Guid packetTypeId, out bool canAppend ) {
            try {
                _dataAccessLock.EnterReadLock();
                return _dataAccess.SupportsPacket( packetTypeId, out canAppend );
            } finally { _dataAccessLock.ExitReadLock(); }
        }

        public TimeSpan DataRecordDuration {
            get {
                try {
                    _dataAccessLock.EnterReadLock();
                    return _dataAccess.DataRecordDuration;
                } finally { _dataAccessLock.ExitReadLock(); }
            }
        }

        /// <summary>
        /// Holds the segments that Segments and GetLastSegment return while _isPruned is true.
        /// </summary>
        Segments _prunedSegments {
            get;
            set;
        }
        EventCollection _prunedEvents {
            get;
            set;
        }
        VideoSyncInfo _prunedVideoSync {
            get;
            set;
        }
        /// <summary>
        /// Segments and the info reads happen before _isPruned is set. A first prune therefore
        /// works on backend data, while a repeat prune works on the previous pruned copies. With
        /// pruneOnlyVideo, segments stay unpruned and events are pruned against them, while video
        /// sync is still pruned with the computed array.
        /// </summary>
        public void Prune( IEnumerable<IPruneInfo> pruneInfo, bool pruneOnlyVideo = false ) {
            // Converts to an array once, so a lazy sequence is not enumerated more than once.
            var asArray = pruneInfo as IPruneInfo[] ?? pruneInfo.ToArray();
            var pruneArray = Segments.Prune(asArray);
            _prunedSegments = pruneOnlyVideo ? Segments : pruneArray.GetAllSegments();
            var events = ReadInfo( InfoTypes.EventCollectionInfo, Guid.Empty ) as EventCollection;
            _prunedEvents = events?.Prune( _prunedSegments );
            var videoSync = ReadInfo( InfoTypes.VideoSyncInfo, Guid.Empty ) as VideoSyncInfo;
            _prunedVideoSync = videoSync?.Prune(pruneArray);
            _isPruned = true;
        }

        /// <summary>
        /// _prunedVideoSync is left as is but unused, because _ReadInfo only consults it while
        /// _isPruned is true.
        /// </summary>
        public void RevertPrune() {
            _isPruned = false;
            _prunedSegments = null;
            _prunedEvents = null;
        }

        /// <summary>
        /// Gives -1 and false when there is no backend or the backend has no segments.
        /// </summary>
        public void GetLastSegment( DateTime timestamp, out int segmentIndex, out bool insegment ) {
            insegment = false;
            segmentIndex = -1;
            if ( _dataAccess == null ) {
                return;
            }
            if ( !_isPruned ) {
                try {
                    _dataAccessLock.EnterReadLock();
                    if (_dataAccess.Segments == null) {
                        return;
                    }
                    _dataAccess.Segments.GetLastSegment( timestamp, out segmentIndex, out insegment );
                }
                finally {
                    _dataAccessLock.ExitReadLock();
                }
            }
            else
                _prunedSegments.GetLastSegment( timestamp, out segmentIndex, out insegment );
        }

        /// <summary>
        /// Caches overview data from DataPacket instances only. Empty packets are ignored. The
        /// cache is keyed by segment index and by the name of the first series. With no backend the
        /// segment index is -1, so data is cached under -1. Each series' samples are converted to
        /// float and appended to the matching stored series.
        /// </summary>
        public void Append( IPacket packet ) {
            if ( packet.PacketType == PacketTypes.DataPacket ) {
                DataPacket dataPacket = packet as DataPacket;
                int samplesCount = dataPacket.Count;
                if ( samplesCount == 0 ) {
                    return;
                }
                int segment;
                bool insegment;

                GetLastSegment( dataPacket.Timestamp, out segment, out insegment );

                TransFormationsSegmentDictionary dictionarySegment = null;
                List<FloatSerie> storage;
                // The instance lock makes the check-then-add atomic among concurrent Append calls.
                // Reads use TryGetValue without this lock.
                lock ( _transformations ) {
                    if ( _transformations.ContainsKey( segment ) ) {
                        _transformations.TryGetValue( segment, out dictionarySegment );
                        if ( !dictionarySegment.ContainsKey( dataPacket[0].Name ) ) {
                            dictionarySegment.TryAdd( dataPacket[0].Name, new List<FloatSerie>() );
                        }
                    }
                    else {
                        dictionarySegment = new TransFormationsSegmentDictionary();
                        dictionarySegment.TryAdd( dataPacket[0].Name, new List<FloatSerie>() );
                        _transformations.TryAdd( segment, dictionarySegment );
                    }
                    dictionarySegment.TryGetValue( dataPacket[0].Name, out storage );
                }
                lock ( storage ) {
                    // A change in channel count resets the storage. For example, 3 stored series
                    // and a 4-series packet cause the old samples to be dropped and 4 empty series
                    // to be rebuilt with the packet's names, rates and FirstX.
                    if ( storage.Count != samplesCount ) {
                        storage.Clear();
                        foreach ( var serie in dataPacket.Items ) {
                            var newSerie = new FloatSerie();
                            newSerie.Name = serie.Name;
                            newSerie.SamplingRate = serie.SamplingRate;
                            newSerie.FirstX = serie.FirstX;
                            storage.Add( newSerie );
                        }
                    }
                    for ( int i = 0; i < dataPacket.Count; i++ ) {
                        var serie = dataPacket[i];
                        double[] item = serie.Samples;
                        // Series with no samples leave their stored series unchanged, so channels
                        // can grow unevenly.
                        if ( item.Length > 0 ) {
                            storage[i].Add( item.ToFloat() );
                        }
                    }
                }
            }
        }

        #region IDisposable implementation
        /// <summary>
        /// Close runs first, so writable exams flush merged event types before the backend is
        /// disposed.
        /// </summary>
        public void Dispose() {
            Close();
            Dispose( true );
            GC.SuppressFinalize( this );
        }


        /// <summary>
        /// Disposes the backend under its own lock and drops the lock reference. The finally block
        /// clears the backend and every merged or pruned cache even if disposal throws.
        /// </summary>
        protected virtual void Dispose( bool disposing ) {
            if ( !disposing ) {
                return;
            }
            try {
                lock ( this ) {
                    if ( _dataAccess != null ) {
                        try {
                            _dataAccessLock.EnterWriteLock();
                            _dataAccess.Dispose();
                            _dataAccess = null;
                        } finally { _dataAccessLock.ExitWriteLock(); }
                    }
                    _dataAccessLock = null;
                }
            } catch (Exception ex) {
                _logger.Error( "Failed to dispose AEEGExamBase", ex );
            } finally {
                _dataAccess = null;
                _mergedEventTypes = null;
                _mergedLabels = null;
                _prunedEvents = null;
                _prunedSegments = null;
                _prunedVideoSync = null;
            }
        }
        #endregion


        /// <summary>
        /// Reports true when no backend exists.
        /// </summary>
        public bool IsReadOnly {
            get {
                if ( _dataAccess == null ) {
                    return true;
                }
                try {
                    _dataAccessLock.EnterReadLock();
                    return _dataAccess.IsReadOnly;
                } finally { _dataAccessLock.ExitReadLock(); }
            }
        }
        private static ILog _logger = LogManager.GetLogger( typeof( AEEGExamBase ) );
        /// <summary>
        /// The base returns null and ignores assignment. Subclasses override it to pass settings to
        /// each newly created backend in _Open.
        /// </summary>
        public virtual IConfigCache Config {
            get {
                return null;
            }
            set {
            }
        }

        /// <summary>
        /// The backend's own path, which can differ from ExamPath, for example after Create returns
        /// a different path.
        /// </summary>
        public string FilePath {
            get {
                try {
                    _dataAccessLock.EnterReadLock();
                    return _dataAccess.FilePath;
                } finally { _dataAccessLock.ExitReadLock(); }
            }
        }

        public string VideoDirectory {
            get {
                try {
                    _dataAccessLock.EnterReadLock();
                    return _dataAccess.VideoDirectory;
                } finally { _dataAccessLock.ExitReadLock(); }
            }
        }

        /// <summary>
        /// Returns an empty collection without a backend. It throws NotSupportedException for
        /// backends without IDataAccess2, after the lock is released.
        /// </summary>
        public AsRecordedAmplifierSetupCollection GetAsRecordedAmplifierSetupCollection()
        {
            if (_dataAccess == null) {
                return new AsRecordedAmplifierSetupCollection();
            }

            try
            {
                _dataAccessLock.EnterReadLock();
                if (_dataAccess is IDataAccess2)
                    return (_dataAccess as IDataAccess2).GetAsRecordedAmplifierSetupCollection();
                throw new NotSupportedException();
            }
            finally { _dataAccessLock.ExitReadLock(); }
        }

        /// <summary>
        /// No lock is taken, and the backend must derive from ADataAccessBase.
        /// </summary>
        public void SetCachedAmplifierSetupCollection(AsRecordedAmplifierSetupCollection collection)
        {
            (_dataAccess as ADataAccessBase).SetCachedAmplifierSetupCollection(collection);
        }

        public string GetExamThumbprint() {
            return _GetThumbprint();
        }

        /// <summary>
        /// Without an opened backend this throws instead of returning an empty thumbprint.
        /// </summary>
        protected virtual string _GetThumbprint() {
            if (_dataAccess == null) {
                throw new InvalidOperationException("Must open exam before getting thumbprint");
            }

            try {
                _dataAccessLock.EnterReadLock();
                return _dataAccess.GetExamThumbprint();
            }
            finally {
                _dataAccessLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The checks run before the lock, so a missing or unsupported backend fails without
        /// blocking other callers.
        /// </summary>
        public void FinalizeRecording()
        {
            if (_dataAccess == null)
            {
                throw new InvalidOperationException("_dataAccess can't be null when finalizing");
            }

            if (!(_dataAccess is IDataAccess2))
            {
                throw new NotSupportedException();
            }
            _logger.Info("Finalizing recording");
            try
            {
                _dataAccessLock.EnterWriteLock();
                (_dataAccess as IDataAccess2).FinalizeRecording();
            }
            finally
            {
                _dataAccessLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Reports false without a backend. Backends that do not implement IDataAccess2 always
        /// count as finalized.
        /// </summary>
        public bool IsRecordingFinalized {
            get {
                if (_dataAccess == null)
                {
                    return false;                
                }

                if (!(_dataAccess is IDataAccess2)) {
                    return true;
                }
                try {
                    _dataAccessLock.EnterReadLock();
                    return (_dataAccess as IDataAccess2).IsRecordingFinalized;
                }
                finally {
                    _dataAccessLock.ExitReadLock();
                }
            }
        }

        // The members below pass straight on to the wrapped data access, as CopyData does.
        public void Initialize( Guid instanceId ) {
            // Skipped without a backend, and runs without the lock.
            _dataAccess?.Initialize( instanceId );
        }
        /// <summary>
        /// Forwards under the write lock. The backend's returned path is passed on to the caller.
        /// </summary>
        public string CreateFrom( IDataAccess source, PatientInfo patientInfo, ExamInfo examInfo, VisitInfo visitInfo, string path, TaskProgress progressKeeper, ExamDataVerificationInfo? verificationInfo = null, List<EventMarker>? events = null, bool skipPrune = false ) {
            try {
                _dataAccessLock.EnterWriteLock();
                return _dataAccess.CreateFrom( source, patientInfo, examInfo, visitInfo, path, progressKeeper, verificationInfo, events, skipPrune );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }
        /// <summary>
        /// Needs an IDataAccess2 backend. Otherwise it throws InvalidOperationException, and the
        /// finally block still releases the lock.
        /// </summary>
        public string CreateFrom( IDataAccess source, PatientInfo patientInfo, ExamInfo examInfo, VisitInfo visitInfo, string path, bool overwrite, TaskProgress progressKeeper, ExamDataVerificationInfo? verificationInfo = null, List<EventMarker>? events = null, bool skipPrune = false ) {
            try {
                _dataAccessLock.EnterWriteLock();
                if(_dataAccess is IDataAccess2) {
                    return (_dataAccess as IDataAccess2).CreateFrom( source, patientInfo, examInfo, visitInfo, path, overwrite, progressKeeper, verificationInfo, events, skipPrune );
                }
                throw new InvalidOperationException("Data access must implement IDataAccess2");
            } finally { _dataAccessLock.ExitWriteLock(); }
        }
        /// <summary>
        /// Holds the write lock for the whole copy, so reads and writes on this exam wait until it
        /// finishes.
        /// </summary>
        public void CopyFrom( IDataAccess source, int streams, TaskProgress progressKeeper ) {
            try {
                _dataAccessLock.EnterWriteLock();
                if(_dataAccess is IDataAccess2) {
                    (_dataAccess as IDataAccess2).CopyFrom( source, streams, progressKeeper );
                    return;
                }
                throw new InvalidOperationException("Data access must implement IDataAccess2");
            } finally { _dataAccessLock.ExitWriteLock(); }
        }
        //IDataAccess2 members
        public void CopyData( IDataAccess source, TaskProgress progressKeeper ) {
            try {
                _dataAccessLock.EnterWriteLock();
                if(_dataAccess is IDataAccess2) {
                    (_dataAccess as IDataAccess2).CopyData( source, progressKeeper );
                    return;
                }
                throw new InvalidOperationException("Data access must implement IDataAccess2");
            } finally { _dataAccessLock.ExitWriteLock(); }
        }
        /// <summary>
        /// Returns 0 when there is no backend. Labels copies this value on every get.
        /// </summary>
        public int SampleSize {
            get {
                if (_dataAccess == null)
                {
                    return 0;
                }

                // This is 0 if the backend does not implement IDataAccess2.
                return (_dataAccess as IDataAccess2)?.SampleSize ?? 0;
            }
        }

        public bool IsPruned { get { return _isPruned; } }

        /// <summary>
        /// The backend's own pruning. It does not set _isPruned or touch the pruned copies used by
        /// Prune.
        /// </summary>
        public Segments VirtualPrune( VirtualPruneInfo virtualPruneInfos ) {
            try {
                _dataAccessLock.EnterWriteLock();
                return _dataAccess.VirtualPrune( virtualPruneInfos );
            } finally { _dataAccessLock.ExitWriteLock(); }
        }
        /// <summary>
        /// These two properties read the backend without a lock or null check, so a backend must
        /// exist.
        /// </summary>
        public bool IsVirtuallyPruned => _dataAccess.IsVirtuallyPruned;
        public bool CanVirtualPrune => _dataAccess.CanVirtualPrune;

        /// <summary>
        /// Returns null for backends without IDataAccess2. Errors from the backend are logged and
        /// also give null.
        /// </summary>
        public VideoSyncInfo ReadVideoSyncInfo( int streamType ) {
            if( _dataAccess is IDataAccess2 dataAccess2) {
                try {
                    _dataAccessLock.EnterReadLock();
                    return dataAccess2.ReadVideoSyncInfo( streamType );
                } catch ( Exception ex ) { _logger.Error( ex );
                } finally { _dataAccessLock.ExitReadLock(); }
            }
            return null;
        }

        public bool HasDataAccess {
            get {
                return _dataAccess != null;
            }
        }

        /// <summary>
        /// The remaining seconds stay 0 unless an IDataAccess2 backend sets them. Without a backend
        /// or IDataAccess2, the check reports false.
        /// </summary>
        public bool VerifyExamDataIntegrity( StoragePacket packet, out double remaingingSeconds ) {
            remaingingSeconds = 0;
            if (_dataAccess == null)
            {
                return false;
            }
            try {
                _dataAccessLock.EnterReadLock();
                if (_dataAccess is IDataAccess2)
                    return (_dataAccess as IDataAccess2).VerifyExamDataIntegrity(packet, out remaingingSeconds);
                else
                    return false;
            } finally { _dataAccessLock.ExitReadLock(); }
        }

        /// <summary>
        /// Returns TimeSpan.Zero when there is no backend or the backend lacks IDataAccess2.
        /// </summary>
        public TimeSpan GetDesiredRangeFromVerification( DateTime segmentStartTime, DateTime currentTime, TimeSpan desiredStep ) {
            if ( _dataAccess == null ) {
                return TimeSpan.Zero;
            }
            try {
                _dataAccessLock.EnterReadLock();
                if ( _dataAccess is IDataAccess2 )
                    return ( _dataAccess as IDataAccess2 ).GetDesiredRangeFromVerification( segmentStartTime, currentTime, desiredStep );
                else
                    return TimeSpan.Zero;
            } finally { _dataAccessLock.ExitReadLock(); }
        }

        /// <summary>
        /// Returns false when there is no backend or the backend lacks IDataAccess2.
        /// </summary>
        public bool HasExamDataVerificationInfo( DateTime segmentStartTime ) {
            if ( _dataAccess == null ) {
                return false;
            }
            try {
                _dataAccessLock.EnterReadLock();
                if ( _dataAccess is IDataAccess2 )
                    return ( _dataAccess as IDataAccess2 ).HasExamDataVerificationInfo( segmentStartTime );
                else
                    return false;
            } finally { _dataAccessLock.ExitReadLock(); }
        }
    }
}
