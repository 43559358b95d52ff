using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// The event markers of an exam. A collection that tracks its items passes their property
    /// changes on as its own PropertyChanged (the live list of a viewer); data copies do not.
    /// </summary>
    [CollectionDataContract]
    public class EventCollection : ObservableCollection<EventMarker>, IInfoBase
    {
        private bool _trackItems;

        public EventCollection() { }

        public EventCollection(bool trackItems)
        {
            _trackItems = trackItems;
        }

        public EventCollection(IEnumerable<EventMarker> events, bool trackItems) : this(trackItems)
        {
            AddRange(events);
        }

        /// <summary>
        /// Set on a working copy (before items are added) whose item changes are not passed on.
        /// </summary>
        public bool DisableEventHandler
        {
            get { return !_trackItems; }
            set { _trackItems = !value; }
        }

        public Guid InfoType
        {
            get { return InfoTypes.EventCollectionInfo; }
        }

        public string UniqueId
        {
            get { return InfoType.ToString(); }
        }

        public bool HasPruneEvents
        {
            get { return this.Any(e => e.EventType != null && e.EventType.IsPrune); }
        }

        public void AddRange(IEnumerable<EventMarker> events)
        {
            foreach (EventMarker marker in events.ToList())
                Add(marker);
        }

        /// <summary>
        /// Tells listeners to read the whole collection again.
        /// </summary>
        public void SendReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The events that start inside the given segments.
        /// </summary>
        public EventCollection Prune(Segments segments)
        {
            return new EventCollection(this.Where(e => segments.Any(s => s.StartTime <= e.StartTime && e.StartTime <= s.EndTime)), false);
        }

        protected override void InsertItem(int index, EventMarker item)
        {
            base.InsertItem(index, item);
            if (_trackItems && item != null)
                item.PropertyChanged += _ItemPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            if (_trackItems && this[index] != null)
                this[index].PropertyChanged -= _ItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            if (_trackItems)
                foreach (EventMarker marker in this.Where(m => m != null))
                    marker.PropertyChanged -= _ItemPropertyChanged;
            base.ClearItems();
        }

        private void _ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }

        /// <summary>
        /// The collection's property notifications (also passed-on item changes), public.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        /// <summary>
        /// Replaces all events with one Reset notification.
        /// </summary>
        public void Reset(IEnumerable<EventMarker> events)
        {
            var markers = events.ToList();
            ClearItems();
            foreach (EventMarker marker in markers)
                InsertItem(Count, marker);
            SendReset();
        }

        /// <summary>
        /// Adds the events, replacing those with the same EventId in place; sends no Reset
        /// (the caller does when it wants one).
        /// </summary>
        public void Reset2(IEnumerable<EventMarker> events)
        {
            foreach (EventMarker marker in events.ToList())
            {
                int index = IndexOf(this.FirstOrDefault(e => e.EventId == marker.EventId));
                if (index < 0)
                    InsertItem(Count, marker);
                else
                {
                    RemoveItem(index);
                    InsertItem(index, marker);
                }
            }
        }

        public void RemoveRange(IEnumerable<EventMarker> events)
        {
            foreach (EventMarker marker in events.ToList())
                Remove(marker);
        }

        /// <summary>
        /// What the prune events keep: each over its effective (padded) range, in time order.
        /// </summary>
        public IEnumerable<IPruneInfo> GetPruneInfos2()
        {
            return this.Where(e => e.EventType != null && e.EventType.IsPrune)
                .OrderBy(e => e.EffectiveStartTime)
                .Select(e => (IPruneInfo)new PruneSegment(e.EffectiveStartTime, e.EffectiveEndTime, e.EventType.PruneType, e.PruneVideo))
                .ToList();
        }
    }
}
