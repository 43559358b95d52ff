/*
 * Same event diff as the base exam, except that events starting at or after timeTo are left out.
 * It shares the base class's cache, lock and sent snapshot, so this overload and the base
 * GetModifiedEvents compare against the same snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using log4net;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
	public class StreamingNic1FENVEZAExam : StreamingFENVEZAExam
	{
		private static ILog _logger = LogManager.GetLogger(typeof(StreamingNic1FENVEZAExam));

		public StreamingNic1FENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName)
			: base(instanceId, assemblyName, dataAccessClassName)
		{
		}

		public bool GetModifiedEvents(DateTime timeTo, ref List<EventMarker> newEvents, ref List<EventMarker> modifiedEvents, ref List<EventMarker> deletedEvents)
		{
			EventCollection events = null;
			lock (_eventsLock)
			{
				events = _events;
			}
			if (events == null)
			{
				// The cut-off is applied only when events are read fresh from the file; a cached
				// collection is used as it is, so a new timeTo takes effect only after a refresh
				// clears the cache.
				events = (EventCollection)ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);

				if (events != null)
				{
					// The loop runs backwards so that RemoveAt does not shift an element that has
					// not been checked yet; an event starting exactly at timeTo is removed.
					for (int i = events.Count - 1; i >= 0; i--)
					{
						if (events[i].StartTime >= timeTo)
						{
							events.RemoveAt(i);
						}
					}
				}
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
				// Snapshot and result follow the same rules as the base method.
				_eventsAsSent = _events;
				return newEvents.Count > 0 || modifiedEvents.Count > 0 || deletedEvents.Count > 0;
			}
		}
	}
}
