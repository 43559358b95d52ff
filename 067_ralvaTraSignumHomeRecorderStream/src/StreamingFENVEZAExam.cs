/*
 * Exam model for the streaming server that takes labels, event types and events directly from its
 * data-access object. Events are read once and cached under _eventsLock until a full refresh
 * clears the cache. GetEvents filters the cached collection by a time window, widened backwards by
 * an offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

// ReSharper disable InconsistentNaming

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    // ReSharper restore InconsistentNaming

    internal class StreamingFENVEZAExam : AEEGExamBase
    {
        #region fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(StreamingFENVEZAExam));

        /// <summary>
        /// Cached events; null means they have not been loaded yet or were cleared by _OnRefresh.
        /// </summary>
        private EventCollection _events;
        private readonly Object _eventsLock = new Object();

        #endregion fields

        internal StreamingFENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName)
            : base(instanceId, assemblyName, dataAccessClassName)
        {
        }

        protected override void _MergeLabels()
        {
            // The merged labels are a clone of the data-access labels, taken while holding a lock
            // on the data-access object.
            lock (_dataAccess)
                _mergedLabels = _dataAccess.Labels.Clone() as LabelCollection;
        }

        protected override void _MergeEventTypes()
        {
            lock (_dataAccess)
                _mergedEventTypes = _dataAccess.ReadInfo(InfoTypes.EventTypeCollectionInfo, Guid.Empty) as EventTypes;
        }

        public IEnumerable<EventMarker> GetEvents(DateTime start, DateTime end, double offset = 0)
        {
            EventCollection temp;

            lock (_eventsLock) temp = _events;

            // The read happens outside the lock, so two callers may both read; whichever stores
            // last is the one kept.
            temp = temp ?? (EventCollection)ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);

            lock (_eventsLock)
            {
                _events = temp;
                if (_events == null)
                {
                    _logger.Info("Failed to get any events from file");
                    return new EventMarker[0];
                }

                // Shifting MinValue up by the offset makes the subtraction below land back on
                // MinValue instead of falling below the DateTime range: offset 10 gives
                // MinValue+10s, so the window starts at MinValue.
                if (start == DateTime.MinValue)
                {
                    start = start.AddSeconds(offset);
                }

                // For an ordinary start the window opens offset seconds earlier: a start of
                // 12:00:30 with offset 10 gives a window from 12:00:20 to end.
                var range = new Range<DateTime>(start - TimeSpan.FromSeconds(offset), end);

                // An event matches if its own span overlaps the window or if its LastUpdated
                // instant falls inside it.
                return
                    _events.Where(
                        e =>
                            Range.Overlap(e, range)
                            || Range.Overlap(new Range<DateTime>(e.LastUpdated, e.LastUpdated), range)
                        );
            }
        }

        protected override void _OnRefresh(RefreshTypes refreshType)
        {
            // Only a full refresh drops the cached events; other refresh types keep them.
            if (refreshType == RefreshTypes.All)
            {
                lock (_eventsLock)
                    _events = null;
            }
            base._OnRefresh(refreshType);
        }

        protected override VideoSyncInfo _ProcessVideoSyncInfo(VideoSyncInfo videoSync)
        {
            return videoSync;
        }
    }
}
