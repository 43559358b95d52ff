using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// One stretch of continuous recording.
    /// </summary>
    [DataContract]
    public class Segment : IRange<DateTime>
    {
        public Segment() { }

        public Segment(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public Segment(DateTime startTime, DateTime endTime, ulong firstSampleCounter) : this(startTime, endTime)
        {
            FirstSampleCounter = firstSampleCounter;
        }

        [DataMember] public DateTime StartTime { get; set; }
        [DataMember] public DateTime EndTime { get; set; }
        [DataMember] public ulong FirstSampleCounter { get; set; }

        public DateTime Start { get { return StartTime; } set { StartTime = value; } }
        public DateTime End { get { return EndTime; } set { EndTime = value; } }

        public TimeSpan Duration
        {
            get { return EndTime - StartTime; }
        }
    }

    /// <summary>
    /// A segment kept by a prune, with what the prune keeps of it.
    /// </summary>
    [DataContract]
    public class PruneSegment : Segment, IPruneInfo
    {
        public PruneSegment(DateTime startTime, DateTime endTime, PruneTypes pruneType, PruneVideoTypes? pruneVideoType) : base(startTime, endTime)
        {
            PruneType = pruneType;
            PruneVideoType = pruneVideoType;
        }

        [DataMember] public PruneTypes PruneType { get; set; }
        [DataMember] public PruneVideoTypes? PruneVideoType { get; set; }
    }

    /// <summary>
    /// The recorded segments of an exam in time order. "Recorded seconds" count recording time
    /// only, skipping the gaps between segments.
    /// </summary>
    [DataContract]
    public class Segments : IInfoBase, IEnumerable<Segment>, ICloneable, ISettingsInfo
    {
        [DataMember]
        protected List<Segment> _elements = new List<Segment>();

        public Segments() { }

        /// <param name="copy">true gives the collection its own copies of the segments</param>
        public Segments(IEnumerable<Segment> segments, bool copy)
        {
            _elements = copy
                ? segments.Select(s => new Segment(s.StartTime, s.EndTime, s.FirstSampleCounter)).ToList()
                : segments.ToList();
        }

        public Guid InfoType
        {
            get { return InfoTypes.Segments; }
        }

        public string UniqueId
        {
            get { return InfoType.ToString(); }
        }

        public int Count
        {
            get { return _elements.Count; }
        }

        public string Name
        {
            get { return null; }
        }

        /// <summary>
        /// The segments change only by a new Segments info, so there is nothing to notify.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }

        public void SubscribeToChange() { }

        public void PreApply() { }

        public Segment this[int index]
        {
            get { return _elements[index]; }
        }

        public void Add(Segment segment)
        {
            _elements.Add(segment);
        }

        public int IndexOf(Segment segment)
        {
            return _elements.IndexOf(segment);
        }

        public void Replace(int index, Segment segment)
        {
            _elements[index] = segment;
        }

        public bool Remove(Segment segment)
        {
            return _elements.Remove(segment);
        }

        public void Clear()
        {
            _elements.Clear();
        }

        public DateTime ExamStartTime
        {
            get { return Count == 0 ? DateTime.MinValue : _elements[0].StartTime; }
        }

        public DateTime ExamEndTime
        {
            get { return Count == 0 ? DateTime.MinValue : _elements[Count - 1].EndTime; }
        }

        /// <summary>
        /// Recorded time: the sum of the segment durations.
        /// </summary>
        public TimeSpan ExamDuration
        {
            get { return TimeSpan.FromTicks(_elements.Sum(s => s.Duration.Ticks)); }
        }

        /// <summary>
        /// Wall-clock time from the first start to the last end, gaps included.
        /// </summary>
        public TimeSpan ExamTotalDuration
        {
            get { return ExamEndTime - ExamStartTime; }
        }

        public DateTime GetStartTime(int index)
        {
            return _elements[index].StartTime;
        }

        public DateTime GetEndTime(int index)
        {
            return _elements[index].EndTime;
        }

        /// <summary>
        /// Start of the segment that holds time (of the last segment starting before it).
        /// </summary>
        public DateTime GetStartTime(DateTime time)
        {
            int index;
            bool inSegment;
            GetLastSegment(time, out index, out inSegment);
            return index < 0 ? DateTime.MinValue : _elements[index].StartTime;
        }

        /// <summary>
        /// End of the segment that holds time (of the last segment starting before it).
        /// </summary>
        public DateTime GetEndTime(DateTime time)
        {
            int index;
            bool inSegment;
            GetLastSegment(time, out index, out inSegment);
            return index < 0 ? DateTime.MinValue : _elements[index].EndTime;
        }

        /// <summary>
        /// True when time lies in no segment (a segment's end belongs to the gap after it).
        /// </summary>
        public bool IsGapAt(DateTime time)
        {
            return !_elements.Any(s => s.StartTime <= time && time < s.EndTime);
        }

        /// <summary>
        /// The wall-clock length that holds the given recorded duration from start, gaps
        /// included, cut at the exam end.
        /// </summary>
        public TimeSpan RealStep(DateTime start, TimeSpan duration)
        {
            TimeSpan real = Step(start, duration) - start;
            return real < TimeSpan.Zero ? TimeSpan.Zero : real;
        }

        /// <summary>
        /// Finds the last segment starting at or before time; inSegment tells whether time lies
        /// inside it (end included). Index is -1 when time is before the first segment.
        /// </summary>
        public Segment GetLastSegment(DateTime time, out int index, out bool inSegment)
        {
            index = _elements.FindLastIndex(s => s.StartTime <= time);
            inSegment = index >= 0 && time <= _elements[index].EndTime;
            return index < 0 ? null : _elements[index];
        }

        public TimeSpan DateTime2RecordedSeconds(DateTime time)
        {
            long ticks = 0;
            foreach (Segment segment in _elements)
            {
                if (time <= segment.StartTime)
                    break;
                ticks += (time < segment.EndTime ? time : segment.EndTime).Ticks - segment.StartTime.Ticks;
            }
            return TimeSpan.FromTicks(ticks);
        }

        /// <summary>
        /// The time at which the given amount of recorded time has passed; a gap is skipped, so a
        /// position at a segment end maps to that end, past it to the next segment.
        /// </summary>
        public DateTime RecordedSeconds2DateTime(TimeSpan recorded)
        {
            if (Count == 0)
                return DateTime.MinValue;
            long left = Math.Max(0, recorded.Ticks);
            foreach (Segment segment in _elements)
            {
                if (left <= segment.Duration.Ticks)
                    return segment.StartTime.AddTicks(left);
                left -= segment.Duration.Ticks;
            }
            return ExamEndTime;
        }

        /// <summary>
        /// Moves by recorded time, skipping gaps.
        /// </summary>
        public DateTime Step(DateTime from, TimeSpan step)
        {
            return RecordedSeconds2DateTime(DateTime2RecordedSeconds(from) + step);
        }

        /// <summary>
        /// One read step that stays inside a segment: postStep is where the read starts (moved to
        /// the next segment start when startPos is in a gap), step is at most desiredStep and
        /// ends at the segment end, and the returned position is where the step ends.
        /// </summary>
        public DateTime ContinuousStep(DateTime startPos, TimeSpan desiredStep, out TimeSpan step, out int segmentIndex, out DateTime postStep)
        {
            segmentIndex = _elements.FindIndex(s => startPos < s.EndTime);
            if (segmentIndex < 0)
            {
                segmentIndex = Count - 1;
                postStep = ExamEndTime;
                step = TimeSpan.Zero;
                return ExamEndTime;
            }
            Segment segment = _elements[segmentIndex];
            postStep = startPos < segment.StartTime ? segment.StartTime : startPos;
            step = segment.EndTime - postStep < desiredStep ? segment.EndTime - postStep : desiredStep;
            return postStep + step;
        }

        /// <summary>
        /// The position after one read step of at most desiredStep inside a segment; a step that
        /// ends at a segment end returns the start of the next segment (the gap is jumped).
        /// </summary>
        public DateTime ContinuousStep(DateTime startPos, TimeSpan desiredStep, out TimeSpan step)
        {
            int segmentIndex;
            DateTime postStep;
            DateTime end = ContinuousStep(startPos, desiredStep, out step, out segmentIndex, out postStep);
            if (segmentIndex >= 0 && segmentIndex < Count - 1 && end >= _elements[segmentIndex].EndTime)
                return _elements[segmentIndex + 1].StartTime;
            return end;
        }

        /// <summary>
        /// Widens a window to the left by margin of recorded time.
        /// </summary>
        public void AddMargin(DateTime start, TimeSpan duration, TimeSpan margin, out DateTime newStart, out TimeSpan newLength)
        {
            TimeSpan recordedStart = DateTime2RecordedSeconds(start) - margin;
            newStart = RecordedSeconds2DateTime(recordedStart < TimeSpan.Zero ? TimeSpan.Zero : recordedStart);
            newLength = start + duration - newStart;
        }

        /// <summary>
        /// The parts of the segments that the prune ranges keep.
        /// </summary>
        public PruneSegments Prune(IEnumerable<IPruneInfo> pruneInfos)
        {
            return new PruneSegments(this.Intersect(pruneInfos).Select(p => new PruneSegment(p.Start, p.End, p.PruneType, p.PruneVideoType)));
        }

        public Segments Clone()
        {
            return new Segments(_elements, true);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public IEnumerator<Segment> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
