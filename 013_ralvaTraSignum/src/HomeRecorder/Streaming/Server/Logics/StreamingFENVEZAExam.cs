/*
 * Represents an exam read through a data-access layer for streaming, and turns its events into
 * new, changed and deleted lists against the last snapshot sent. The event collection is cached in
 * _events, loaded lazily through ReadInfo and dropped by a refresh whose flags include Events.
 * _eventsLock guards both _events and _eventsAsSent, while the slow file read happens outside the
 * lock. Labels and event types are taken straight from the data access without merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
	public class StreamingFENVEZAExam : AEEGExamBase
	{
		private static ILog _logger = LogManager.GetLogger(typeof(StreamingFENVEZAExam));
		protected EventCollection _events;
		protected readonly object _eventsLock = new object();
		/// <summary>
		/// Snapshot of the events as last reported by GetModifiedEvents; it starts empty, so the
		/// first call reports every event as new.
		/// </summary>
		protected EventCollection _eventsAsSent = new EventCollection();

		public StreamingFENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName)
			: base(instanceId, assemblyName, dataAccessClassName)
		{
		}

		protected override void _MergeLabels()
		{
			try
			{
				_dataAccessLock.EnterWriteLock();
				// The base class's reader-writer lock is held for writing while the merged labels
				// are replaced.
				_mergedLabels = _dataAccess.Labels.Clone() as LabelCollection;
			}
			finally
			{
				_dataAccessLock.ExitWriteLock();
			}
		}

		protected override void _MergeEventTypes()
		{
			try
			{
				_dataAccessLock.EnterWriteLock();
				_mergedEventTypes = _dataAccess.ReadInfo(InfoTypes.EventTypeCollectionInfo, Guid.Empty) as EventTypes;
			}
			finally
			{
				_dataAccessLock.ExitWriteLock();
			}
		}

		public IEnumerable<EventMarker> GetEvents(DateTime start, DateTime end, double offset = 0)
		{
			EventCollection events = null;
			lock (_eventsLock)
			{
				events = _events;
			}
			// The read happens outside the lock so that a slow file read blocks no other caller;
			// if two threads both miss the cache, the last one to store it wins.
			if (events == null)
			{
				events = (EventCollection)ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);
			}

			lock (_eventsLock)
			{
				_events = events;
				if (_events == null)
				{
					_logger.Info("Failed to get any events from file");
					return new EventMarker[] { };
				}
				// When start is DateTime.MinValue, the offset is added first so that subtracting
				// it below cannot go under MinValue; with an offset of 10 s the range then begins
				// exactly at MinValue.
				if (start == DateTime.MinValue)
				{
					start = start.AddSeconds(offset);
				}
				Range<DateTime> range = new Range<DateTime>(start - TimeSpan.FromSeconds(offset), end);
				// An event matches if its own span overlaps the range or if its LastUpdated time
				// falls inside it. The result is lazy and is enumerated after the lock is
				// released.
				return _events.Where((EventMarker e) =>
				{
					return Range.Overlap(e, range) || Range.Overlap(new Range<DateTime>(e.LastUpdated, e.LastUpdated), range);
				});
			}
		}

		public bool GetModifiedEvents(ref List<EventMarker> newEvents, ref List<EventMarker> modifiedEvents, ref List<EventMarker> deletedEvents)
		{
			EventCollection events = null;
			lock (_eventsLock)
			{
				events = _events;
			}
			if (events == null)
			{
				events = (EventCollection)ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);
			}

			lock (_eventsLock)
			{
				_events = events;
				if (_events == null)
				{
					_logger.Info("Failed to get any events from file");
					newEvents = new List<EventMarker>();
					modifiedEvents = new List<EventMarker>();
					deletedEvents = new List<EventMarker>();
					return false;
				}
				// Events are matched by EventId: new events are absent from the snapshot, deleted
				// ones are absent from the current set, and modified ones differ by Equals or by
				// LastUpdated.
				newEvents = _events.Where(e => !_eventsAsSent.Any(eas => eas.EventId == e.EventId)).ToList();
				deletedEvents = _eventsAsSent.Where(eas => !_events.Any(e => eas.EventId == e.EventId)).ToList();

				List<EventMarker> tempEvents = _events.Where(e => _eventsAsSent.Any(eas => eas.EventId == e.EventId)).ToList();
				modifiedEvents = new List<EventMarker>();
				foreach (var evnt in tempEvents)
				{
					EventMarker origEvnt = _eventsAsSent.SingleOrDefault(eas => eas.EventId == evnt.EventId);
					if (!evnt.Equals(origEvnt) || evnt.LastUpdated != origEvnt.LastUpdated)
					{
						modifiedEvents.Add(evnt);
					}
				}
				// The snapshot now refers to the cached collection, so the next call compares
				// against it; the result is true if any of the three lists is not empty.
				_eventsAsSent = _events;
				if (newEvents.Count > 0 || modifiedEvents.Count > 0 || deletedEvents.Count > 0)
				{
					return true;
				}
				return false;
			}
		}

		public IEnumerable<EventType> GetMergedEventTypes()
		{
			// The event types are read again from the data access on every call.
			_MergeEventTypes();
			return _mergedEventTypes;
		}

		protected override void _OnRefresh(RefreshTypes refreshType)
		{
			// The cache is dropped whenever the Events flag is set, including for a partial refresh.
			if ((refreshType & RefreshTypes.Events) == RefreshTypes.Events)
			{
				lock (_eventsLock)
				{
					_events = null;
				}
			}
			base._OnRefresh(refreshType);
		}

		protected override VideoSyncInfo _ProcessVideoSyncInfo(VideoSyncInfo videoSync)
		{
			return videoSync;
		}
	}
}
