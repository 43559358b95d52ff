/*
 * Turns exclude events and recorded segments into time ranges for reporting.
 * ExcludeSectionsFromFullExam merges overlapping exclude events and returns the parts of the
 * recording that fall outside them. CreateReportSegmentsFromFullExam first groups segments by
 * their gaps and then cuts each group into report windows of about 24 hours.
 * CreateReportSegmentsWithExclusion then clips each of those windows to the ranges that the first
 * method returned. The public methods log any exception and rethrow it.
 */
using ralvaTra.Patient.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Data
{
    public class ExcludeSectionCalculator
    {
        private ILog _logger = LogManager.GetLogger(typeof(ExcludeSectionCalculator));

        public ExcludeSectionCalculator()
        { }

        public IEnumerable<IntersectRange<DateTime>> ExcludeSectionsFromFullExam(Segments segments, EventCollection events)
        {
            try
            {
                // Only exclude events are kept, and they are sorted by start so that
                // GetOverlappingChunks can group each run of overlapping events into a queue.
                var excludeChunks = (events?.Where(e => e.EventTypeId == EventTypes.ExcludeEvent)
                                            .OrderBy(o => o.StartTime))
                                           .GetOverlappingChunks()
                                           .ToList();

                // Split out each chunk of overlapping excludes
                List<DateTimeRange> excludeSections = new List<DateTimeRange>();
                // Cursor marking where the next kept span begins. It starts at the exam start and
                // moves to the end of each merged chunk. For example, with an exam from 08:00 to
                // 20:00 and excludes at 10:00–11:00 and 10:30–12:00 merged into 10:00–12:00, the
                // kept spans are 08:00–10:00 and 12:00–20:00.
                DateTime currChunkEnd = segments.ExamStartTime;

                foreach (Queue<IRange<DateTime>> chunk in excludeChunks)
                {
                    // Now they're merged, create another DateTimeRange for the chunk merged overlaps
                    IRange<DateTime> fullChunk = chunk.GetRange();
                    // Despite the list name, the range added here is the span kept before this
                    // chunk, not the chunk itself.
                    excludeSections.Add(new DateTimeRange(currChunkEnd, fullChunk.Start));

                    // Store the end of the Merged Chunk for the next loop
                    currChunkEnd = fullChunk.End;
                }

                // Add finish excess
                if (currChunkEnd < segments.ExamEndTime)
                {
                    excludeSections.Add(new DateTimeRange(currChunkEnd, segments.ExamEndTime));
                }

                // Clips the recorded segments to the kept spans, so gaps in the recording are also
                // left out of the result.
                return segments.Intersect(excludeSections);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                // A bare throw rethrows with the original stack trace after logging.
                throw;
            }
        }

        public List<DateTimeRange> CreateReportSegmentsFromFullExam(Segments segments, TimeSpan maxSegmentsGap)
        {
            try
            {
                if (segments == null || segments.Count == 0)
                {
                    return new List<DateTimeRange>();
                }

                var splitSegmentsList = _SplitSegmentsByMaxGap(segments, maxSegmentsGap);

                // A single continuous group of up to 26 hours becomes one report covering the
                // whole exam. A longer exam, or one split by large gaps, is cut into windows per
                // group instead.
                if ((splitSegmentsList.Count == 1) && (segments.ExamTotalDuration <= TimeSpan.FromHours(26)))
                {
                    return new List<DateTimeRange>() { new DateTimeRange(segments.ExamStartTime, segments.ExamEndTime) };
                }

                var reportSegmentsMax = new List<DateTimeRange>();
                foreach (var onlyActivePeriods in splitSegmentsList)
                {
                    reportSegmentsMax.AddRange(_CreateReportSegmentsForSegmentsGroup(onlyActivePeriods));
                }

                return reportSegmentsMax;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                throw;
            }
        }

        private List<DateTimeRange> _CreateReportSegmentsForSegmentsGroup(Segments segments)
        {
            var reportSegments = new List<DateTimeRange>();

            // Windows start at the group's own start time and step in 24-hour pieces.
            DateTime nextSectionStart = segments.ExamStartTime;
            DateTime nextSectionEnd = nextSectionStart.AddHours(24);

            while (nextSectionEnd < (segments.ExamEndTime.AddHours(24)))
            {
                // A final remainder of 2 hours or less is folded into the current window, so the
                // last window can run up to 26 hours. For example, a 50-hour group gives 0–24 and
                // then 24–50. A 30-hour group gives 0–24 and then 24–30, because the second window
                // ends after the group's end.
                if ((segments.ExamEndTime - nextSectionEnd) <= TimeSpan.FromHours(2))
                {
                    reportSegments.Add(new DateTimeRange(nextSectionStart, segments.ExamEndTime));
                    break;
                }

                if (nextSectionEnd < segments.ExamEndTime)
                {
                    reportSegments.Add(new DateTimeRange(nextSectionStart, nextSectionEnd));
                }
                else
                {
                    reportSegments.Add(new DateTimeRange(nextSectionStart, segments.ExamEndTime));
                }

                nextSectionStart = nextSectionEnd;
                nextSectionEnd = nextSectionStart.AddHours(24);
            }

            return reportSegments;
        }

        /// <summary>
        /// Requires segments ordered by start with overlaps removed. A segment joins the current
        /// group when its gap from the group's last segment is at most maxSegmentsGap; an overlap
        /// gives a negative gap, which also joins. For example, with a 1-hour limit, 0–2, 2:30–4
        /// and 6–7 form the groups [0–2, 2:30–4] and [6–7].
        /// </summary>
        private List<Segments> _SplitSegmentsByMaxGap(Segments segments, TimeSpan maxSegmentsGap)
        {
            if (segments == null || segments.Count == 0)
            {
                return new List<Segments>();
            }

            var splitSegmentsList = new List<Segments>();

            var currentGroup = new Segments { segments[0] };
            splitSegmentsList.Add(currentGroup);

            for (int i = 1; i < segments.Count; i++)
            {
                var currSegment = segments[i];
                var prevSegmentInGroup = currentGroup[currentGroup.Count - 1];

                if ((currSegment.StartTime - prevSegmentInGroup.EndTime) <= maxSegmentsGap)
                {
                    // segments are ordered and overlaps have been removed,
                    // so if start of current is less than or equal to end of previous then they are adjacent or a gap less than maxGap.
                    currentGroup.Add(currSegment);
                }
                else
                {
                    // gap is greater than maxGap, so create a new group
                    currentGroup = new Segments { currSegment };
                    splitSegmentsList.Add(currentGroup);
                }
            }

            return splitSegmentsList;
        }

        /// <summary>
        /// Produces one inner list per input window in the same order, holding the parts of that
        /// window that overlap excludedExamRanges.
        /// </summary>
        public List<List<DateTimeRange>> CreateReportSegmentsWithExclusion(List<DateTimeRange> reportSegmentsFull, IEnumerable<IntersectRange<DateTime>> excludedExamRanges)
        {
            var reportSegmentsExclude = new List<List<DateTimeRange>>();

            foreach (var currReportSegmentFull in reportSegmentsFull)
            {
                var currIntersects = new List<DateTimeRange>() { currReportSegmentFull }.Intersect(excludedExamRanges).ToList();

                var currSegmentInc = new List<DateTimeRange>();
                foreach (var currInter in currIntersects)
                {
                    // Copies each intersection's Start and End into a plain DateTimeRange.
                    currSegmentInc.Add(new DateTimeRange(currInter.Start, currInter.End));
                }
                reportSegmentsExclude.Add(currSegmentInc);
            }

            return reportSegmentsExclude;
        }
    }
}
