/*
 * Exam data access that merges labels and event types from the configuration cache with those
 * stored in the exam. It keeps info writes in a pending change stack until SaveInfoChanges commits
 * them. WriteInfo and DeleteInfo only push InfoChangeItem entries, with two exceptions: overviews
 * are held in memory, and compressed delete lists are expanded into one delete per stored marker.
 * ReadInfo overlays pending event changes onto the event collection read from storage, so callers
 * see uncommitted edits. The underlying store is reached through the base class's reader-writer
 * lock, while the change stack is guarded by locking on itself.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils.Compression;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;


namespace ralvaTra.Signum.Server
{
    public class FENVEZAExam :AEEGExamBase
    {
        static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FENVEZAExam));

        /// <summary>
        /// May be null. Every use is guarded, and when it is null the merged label and event type
        /// sets start empty.
        /// </summary>
        protected IConfigCache _configCache;
        private CompressionLogics _compressionLogics;
        /// <summary>
        /// Event type IDs whose inserts and updates _LogEvent writes to the log. It is filled from
        /// the comma-separated EventLogIds app setting.
        /// </summary>
        private List<Guid> _eventLogIds;

        #region Initialize
        public FENVEZAExam(Guid instanceId, IConfigCache config)
            : this(instanceId, null, null, config)
        { }

        public FENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName, IConfigCache config)
            : base(instanceId, assemblyName, dataAccessClassName)
        {
            _compressionLogics = new CompressionLogics(10);
            _eventLogIds = new List<Guid>();
            // Must exist before any WriteInfo, DeleteInfo or PendingChanges call, since each of
            // them locks on it.
            _changeQueue = new Stack<InfoChangeItem>();

            // A failure to subscribe is logged and rethrown, which aborts construction. A bad
            // EventLogIds value below is only logged and leaves the list empty.
            try
            {
                _SetAndSubscribeConfig(config);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                throw;
            }

            try
            {
                if (ConfigurationManager.AppSettings["EventLogIds"] != null)
                {
                    // Any entry that Guid.Parse rejects throws, and the catch below then discards
                    // the whole list rather than keeping the valid entries.
                    List<string> lstLogIds = ConfigurationManager.AppSettings["EventLogIds"]?.Split(',').ToList();
                    _eventLogIds = lstLogIds.Select(x => Guid.Parse(x)).ToList();
                }
            }
            catch (Exception exception)
            {
                _eventLogIds = new List<Guid>();
                _logger.Error(exception);
            }
        }

        protected void _SetAndSubscribeConfig(IConfigCache config)
        {
            _configCache = config;
            if (_configCache != null)
            {
                _configCache.ConfigCacheChanged += _ConfigCacheChanged;
            }
        }

        /// <summary>
        /// Runs on whatever thread raises ConfigCacheChanged. A changed label is added to or
        /// replaces its entry in the merged set, and a changed event type triggers the base class's
        /// _WriteEventTypes. Other info types are ignored.
        /// </summary>
        protected virtual void _ConfigCacheChanged(object sender, ConfigCacheChangedEventArgs e)
        {
            if (e.InfoChanged.InfoType == InfoTypes.LabelInfo)
            {
                Label _label = e.InfoChanged as Label;
                _mergedLabels.AddOrReplace(_label);
                return;
            }

            if (e.InfoChanged.InfoType == InfoTypes.EventTypeInfo)
            {
                _WriteEventTypes();
            }
        }

        /// <summary>
        /// Rebuilds _mergedLabels with the configuration labels first, then adds exam labels whose
        /// name is not already present, so configuration labels win on a name clash. The exam
        /// labels added this way are passed to the config cache as exclusive exam labels, and a
        /// label refresh is sent.
        /// </summary>
        protected override void _MergeLabels()
        {
            if (_configCache != null)
            {
                _mergedLabels = new LabelCollection(_configCache.GetConfigInfo(InfoTypes.LabelInfo).Select(l => (l as Label).GetLabel()));
            }
            else
            {
                _mergedLabels = new LabelCollection();
            }

            LabelCollection _newExamLabels = new LabelCollection();

            if (_dataAccess != null)
            {
                LabelCollection _labels;
                try
                {
                    _dataAccessLock.EnterReadLock();
                    if (_dataAccess.Labels == null)
                    {
                        // Returning here skips the exclusive-label update and the refresh, leaving
                        // _mergedLabels with the configuration labels only. The finally still
                        // releases the read lock.
                        return;
                    }
                    // A clone is taken so the loop below can run outside the read lock.
                    _labels = _dataAccess.Labels.Clone() as LabelCollection;
                }
                finally
                {
                    _dataAccessLock.ExitReadLock();
                }

                foreach (Label _label in _labels)
                {
                    if (_mergedLabels.FindLabel(_label.Name) == null)
                    {
                        ralvaTra.Signum.Data.Label newLabel = _label.GetLabel();
                        _mergedLabels.Add(newLabel);
                        _newExamLabels.Add(newLabel);
                    }
                }
            }
            _SetExclusiveExamLabels(_newExamLabels);
            _SendRefreshDataAccess(RefreshTypes.Labels);
        }

        private void _SetExclusiveExamLabels(LabelCollection exclusiveExamLabels)
        {
            _configCache?.SetExclusiveExamLabels(exclusiveExamLabels);
        }

        /// <summary>
        /// Uses the same precedence as for labels: configuration event types first, then clones of
        /// the exam's stored types whose EventTypeId is not already in the merged set.
        /// </summary>
        protected override void _MergeEventTypes()
        {
            if (_configCache != null)
            {
                _mergedEventTypes = new EventTypes(_configCache.GetConfigInfo(InfoTypes.EventTypeInfo).Cast<EventType>());
            }
            else
            {
                _mergedEventTypes = new EventTypes();
            }

            if (_dataAccess != null)
            {

                try
                {
                    _dataAccessLock.EnterWriteLock();
                    EventTypes _old_et = _dataAccess.ReadInfo(InfoTypes.EventTypeCollectionInfo, Guid.Empty) as EventTypes;
                    // make sure no duplicates are added
                    if (_old_et != null)
                    {
                        _mergedEventTypes.AddRange(_old_et
                          .Select(ft => ft.Clone() as EventType)
                          .Where(ft => _mergedEventTypes.Count(mt => mt.EventTypeId == ft.EventTypeId) == 0)
                          .ToArray());
                    }
                }
                finally
                {
                    _dataAccessLock.ExitWriteLock();
                }
            }
        }

        protected override AsRecordedMontageCollection _GetAsRecordedMontageCollection(Guid displayId)
        {
            return base._GetAsRecordedMontageCollection(displayId);
        }


        #endregion Initialize

        #region Write Info and Data

        /// <summary>
        /// Only markers whose EventTypeId is in _eventLogIds are logged. The EventID context
        /// property is startIndex plus the type's position in the list. For example, with the type
        /// third in the list (index 2), an insert logs 102 and an update 202. The log call runs on
        /// a thread-pool task, which resets the property to 0 afterwards.
        /// </summary>
        private void _LogEvent(EventMarker marker, int startIndex)
        {
            try
            {
                int logIndex = _eventLogIds.IndexOf(marker.EventTypeId);
                if (logIndex > -1)
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            log4net.ThreadContext.Properties["EventID"] = startIndex + logIndex;
                            // Placeholder {3} takes the exam ID, so the argument order differs
                            // from the order of placeholders in the text.
                            _logger.WarnFormat("Patient Event Inserted into ExamId = {3}, EventTypeId = {0}, Start Time = {1}, Creation Date = {2}",
                                marker?.EventTypeId,
                                marker?.StartTime,
                                marker?.CreationDate.ToString(),
                                _dataAccess.ExamId
                                );
                            log4net.ThreadContext.Properties["EventID"] = 0;
                        }
                        catch (Exception exception)
                        {
                            _logger.Error(exception);
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Pending info changes, newest on top. Saving and reading both walk it from the top and
        /// use only the first entry per info, so a later change to the same info supersedes earlier
        /// ones.
        /// </summary>
        private Stack<InfoChangeItem> _changeQueue;

        /// <summary>
        /// Stays true after a failed save, because the failed item is pushed back onto the stack.
        /// </summary>
        public bool PendingChanges
        {
            get { lock (_changeQueue) { return _changeQueue.Count > 0; } }
        }

        /// <summary>
        /// Commits pending changes to the data access. It does nothing when there is no data access
        /// or the data access is read-only, and queued items then remain pending. The change stack
        /// stays locked for the whole save, so WriteInfo, DeleteInfo and event-collection reads
        /// wait until it finishes.
        /// </summary>
        public void SaveInfoChanges()
        {
            if (_dataAccess == null)
            {
                return;
            }

            try
            {
                _dataAccessLock.EnterReadLock();
                if (_dataAccess.IsReadOnly)
                {
                    return;
                }
            }
            finally
            {
                _dataAccessLock.ExitReadLock();
            }

            lock (_changeQueue)
            {
                List<string> _done = new List<string>();
                while (_changeQueue.Count > 0)
                {
                    InfoChangeItem _item = _changeQueue.Pop();
                    if (_item != null)
                    {
                        // Entries are keyed by unique ID plus runtime type name. Since the newest
                        // change is popped first, older entries with the same key are dropped
                        // unwritten. For example, Add then Update of one marker writes only the
                        // Update, and Add then Delete calls only DeleteInfo.
                        string _listID = _item.NewInfo.UniqueId + "_" + _item.NewInfo.GetType().ToString();
                        if (!_done.Contains(_listID))
                        {
                            try
                            {
                                // The write lock is taken per item so readers can get in between
                                // items; an exception stops the loop with the failed item and the
                                // rest of the queue still pending.
                                _dataAccessLock.EnterWriteLock();
                                switch (_item.ChangeType)
                                {
                                    // Add and Update both go through WriteInfo with the item's
                                    // timestamp; the distinction between them matters only to
                                    // ReadInfo's overlay.
                                    case InfoChangeType.Add:
                                        {
                                            _dataAccess.WriteInfo(_item.TimeStamp, _item.NewInfo);
                                        }
                                        break;
                                    case InfoChangeType.Update:
                                        {
                                            _dataAccess.WriteInfo(_item.TimeStamp, _item.NewInfo);
                                        }
                                        break;
                                    case InfoChangeType.Delete:
                                        {
                                            _dataAccess.DeleteInfo(_item.NewInfo);
                                        }
                                        break;
                                }
                                _done.Add(_listID);
                            }
                            catch
                            {
                                _changeQueue.Push(_item);
                                throw;
                            }
                            finally
                            {
                                _dataAccessLock.ExitWriteLock();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overviews are kept only in memory and never queued. Compressed delete lists are turned
        /// into separate delete items. Any other info becomes an Add item, switched to Update for a
        /// marker already stored, and is pushed onto the change stack.
        /// </summary>
        public override void WriteInfo(DateTime createDateTime, IInfoBase settings)
        {
            if (settings.InfoType == InfoTypes.OverviewInfo)
            {
                Overview overview = settings as Overview;
                lock (_overviews)
                {
                    // Replacing by OverviewId keeps at most one overview per ID in _overviews.
                    Overview _old = _overviews.FirstOrDefault(x => x.OverviewId == overview.OverviewId);
                    if (_old != null)
                    {
                        _overviews.Remove(_old);
                    }
                    _overviews.Add(overview);
                }

                // Ensures the merged labels include a transformation label named after the
                // overview ID.
                if (_mergedLabels.FirstOrDefault(x => x.Name == overview.OverviewId.ToString()) == null)
                {
                    Label _label = new Label(overview.OverviewId.ToString(), SeriesDescriptions.Transformation);
                    _mergedLabels.Add(_label);
                }

                // Drops this overview's transformation series from every segment, then stores an
                // empty series list for it under segment 0. TryAdd stores the new dictionary only
                // when segment 0 has no entry yet.
                foreach (int _segment in _transformations.Keys)
                {
                    TransFormationsSegmentDictionary _segmentDictionary = null;
                    _transformations.TryGetValue(_segment, out _segmentDictionary);
                    _segmentDictionary.TryRemove(overview.OverviewId.ToString(), out _);
                }

                var _newSegmentDictionary = new TransFormationsSegmentDictionary();
                _newSegmentDictionary[overview.OverviewId.ToString()] = new List<FloatSerie>();
                _transformations.TryAdd(0, _newSegmentDictionary);
            }
            else
            {
                InfoChangeItem _item = new InfoChangeItem()
                {
                    ChangeType = InfoChangeType.Add,
                    TimeStamp = createDateTime,
                    NewInfo = settings
                };

                // A marker already in storage becomes an Update: its LastUpdated is stamped and
                // the stored version is kept as OldInfo. The check sees only stored markers, not
                // ones still waiting on the stack.
                if (settings is EventMarker _marker)
                {
                    try
                    {
                        _dataAccessLock.EnterReadLock();
                        if (_logger.IsDebugEnabled)
                        {
                            _logger.Debug("WriteInfo - marker: " + _marker.StartTime.ToString("HH:mm:ss") + " - mod: " + _marker.ModifiedDate.ToString("HH:mm:ss"));
                        }
                        IInfoBase _old = _dataAccess.ReadInfo(InfoTypes.EventInfo, _marker.EventId);
                        if (_old != null)
                        {
                            _SetEventMarkerLastUpdated(_marker);
                            _item.ChangeType = InfoChangeType.Update;
                            _item.OldInfo = _old;
                        }
                    }
                    finally
                    {
                        _dataAccessLock.ExitReadLock();
                    }
                    // The start index is 100 for an insert and 200 for an update in the logged
                    // EventID.
                    _LogEvent(_marker, _item.ChangeType == InfoChangeType.Add ? 100 : 200);
                }

                // The GUID list arrives compressed, and IDs with no stored marker are skipped.
                // Deletes are queued through DeleteInfo after the read lock is released, and the
                // container itself is never queued.
                if (settings is CompressedDeleteEventGuids)
                {
                    List<EventMarker> _toDelete = new List<EventMarker>();
                    try
                    {
                        _dataAccessLock.EnterReadLock();
                        CompressedDeleteEventGuids _zipped = settings as CompressedDeleteEventGuids;
                        byte[] _unzipped = _compressionLogics.Decompress(_zipped.CompressedBytes, 0);
                        CompressedDeleteEventGuids _del = CompressedDeleteEventGuids.FromBytes(_unzipped);
                        foreach (Guid _id in _del)
                        {
                            EventMarker _old_marker = _dataAccess.ReadInfo(InfoTypes.EventInfo, _id) as EventMarker;
                            if (_old_marker != null)
                            {
                                _toDelete.Add(_old_marker);
                            }
                        }
                    }
                    finally
                    {
                        _dataAccessLock.ExitReadLock();
                    }
                    foreach (EventMarker _old_marker in _toDelete)
                    {
                        DeleteInfo(_old_marker);
                    }
                    return;
                }

                lock (_changeQueue)
                {
                    _changeQueue.Push(_item);
                }
            }
        }

        private void _SetEventMarkerLastUpdated(EventMarker marker)
        {
            // Uses local time with the kind set to Unspecified, so the stored value carries no
            // time zone marker.
            marker.LastUpdated = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Only queues the deletion. The item has no timestamp or old info, and the deletion
        /// reaches storage at the next SaveInfoChanges.
        /// </summary>
        public override void DeleteInfo(IInfoBase settings)
        {
            lock (_changeQueue)
            {
                _changeQueue.Push(new InfoChangeItem() { ChangeType = InfoChangeType.Delete, NewInfo = settings });
            }
        }

        #endregion Write Info and Data

        #region Read Info and Data

        /// <summary>
        /// Reads through the base class. For the event collection, it then applies pending changes
        /// on top, so callers see edits that are not yet saved.
        /// </summary>
        public override IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            //base first
            IInfoBase _info = base.ReadInfo(infoType, uniqueId);

            // Apply Stack - Event Info Collection
            if (infoType == InfoTypes.EventCollectionInfo)
            {
                lock (_changeQueue)
                {
                    EventCollection _eventCollection = _info as EventCollection;
                    List<string> _appliedIds = new List<string>();
                    // Enumerating a Stack starts from the most recent push. With _appliedIds, only
                    // the newest change per unique ID is applied, which matches what
                    // SaveInfoChanges would write.
                    foreach (InfoChangeItem _item in _changeQueue)
                    {
                        if(_item.NewInfo is EventMarker && !_appliedIds.Contains(_item.NewInfo.UniqueId))
                        {
                            switch (_item.ChangeType)
                            {
                                case InfoChangeType.Add:
                                    {
                                        _eventCollection.Add(_item.NewInfo as EventMarker);
                                        break;
                                    }
                                case InfoChangeType.Update:
                                    {
                                        // Update and Delete find the marker by parsing the item's
                                        // UniqueId as an EventId, so the two must hold the same
                                        // GUID.
                                        var _old = _eventCollection.SingleOrDefault(m => m.EventId == Guid.Parse(_item.NewInfo.UniqueId));
                                        _eventCollection[_eventCollection.IndexOf(_old)] = _item.NewInfo as EventMarker;
                                        break;
                                    }
                                case InfoChangeType.Delete:
                                    {
                                        var _old = _eventCollection.SingleOrDefault(m => m.EventId == Guid.Parse(_item.NewInfo.UniqueId));
                                        _eventCollection.Remove(_old);
                                        break;
                                    }
                            }
                            _appliedIds.Add(_item.NewInfo.UniqueId);
                        }
                    }
                }
            }

            return _info;
        }
        #endregion Read Info and Data

        #region IDisposable Support
        /// <summary>
        /// Swapping the cache unsubscribes from the old one before subscribing to the new one, so
        /// change events come only from the current cache. The base class receives the same value.
        /// </summary>
        public override IConfigCache Config
        {
            get { return _configCache; }
            set
            {
                if (_configCache != null)
                {
                    _configCache.ConfigCacheChanged -= _ConfigCacheChanged;
                }
                _SetAndSubscribeConfig(value);
                base.Config = value;
            }
        }

        /// <summary>
        /// Unsubscribes first so no change event arrives during teardown. When disposing, pending
        /// changes are discarded without being saved, so call SaveInfoChanges beforehand to keep
        /// them.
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
                lock (_changeQueue)
                {
                    _changeQueue.Clear();
                }
                _configCache = null;
            }
        }
        #endregion IDisposable Support
    }
}
