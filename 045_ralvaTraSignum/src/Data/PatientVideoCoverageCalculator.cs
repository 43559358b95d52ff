/*
 * Works out how much of an exam has patient video coverage. GetPVCRangesInExam pairs
 * patient-on-camera events with the coverage events that follow them into time ranges and then
 * clips those ranges to the exam segments. CalculatePVCPercentage intersects such ranges with
 * ranges built from the overlapping video chunks and gives the covered seconds as a percentage of
 * the exam duration. The only state an instance holds is its logger.
 */
using ralvaTra.Patient.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.Data
{
    public class PatientVideoCoverageCalculator
    {
        private ILog _logger = LogManager.GetLogger(typeof(PatientVideoCoverageCalculator));

        public PatientVideoCoverageCalculator()
        {

        }
        public List<DateTimeRange> GetPVCRangesInExam(EventCollection events, Segments examSegments)
        {
            List<DateTimeRange> pvcRangesList = new List<DateTimeRange>();
            List<DateTimeRange> pvcRangesInExam = new List<DateTimeRange>();

            // If either step throws, the error is logged and the still-empty list is returned, so
            // callers get no ranges rather than an exception.
            try
            {
                pvcRangesList = _GetPVCRanges(events);
                pvcRangesInExam = _GetIntersectedPVCRanges(pvcRangesList, examSegments);

            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }

            return pvcRangesInExam;
        }
        private List<DateTimeRange> _GetPVCRanges(EventCollection events)
        {
            List<DateTimeRange> pvcRanges = new List<DateTimeRange>();

            try
            {

                // Sorting by start time lets each on-camera event be paired with the next coverage
                // event after it. A null collection makes the loop below throw, and that exception
                // ends in the caller's catch.
                var pvcAndPocRanges = events
                    ?.Where(e => EventTypes.IsPatientVideoCoverageEvent(e.EventTypeId))
                    .OrderBy(o => o.StartTime);


                var pcvStart = DateTime.MinValue;
                var pvcEnd = DateTime.MinValue;
                // True while a range is open, that is, after an on-camera event and before the
                // event that closes it.
                bool firstPVC = false;
                var pcvForward = DateTime.MaxValue;

                int count = 0;

                foreach (var dateRange in pvcAndPocRanges)
                {
                    var isPOC = EventTypes.IsPatientOnCameraEvent(dateRange.EventTypeId);

                    count++;

                    if (isPOC)
                    {

                        // Only the first on-camera event of an open range sets its start, and
                        // later ones are absorbed. For example, on-camera events at 10:00 and
                        // 10:02 followed by a coverage event at 10:05 give one range, 10:00 to
                        // 10:05.
                        if (!firstPVC)
                        {
                            pcvStart = dateRange.StartTime;
                            firstPVC = true;
                        }

                        // If the last event is on-camera, the open range has nothing to close it,
                        // so it ends at DateTime.MaxValue. For example, an on-camera event at
                        // 10:20 as the last event gives 10:20 to MaxValue.
                        if(count == pvcAndPocRanges.Count())
                        {
                            pvcRanges.Add(new DateTimeRange(pcvStart, pcvForward));
                        }
                    }
                    else if (!isPOC)
                    {
                        // A closing event with no open range is ignored.
                        if (!firstPVC)
                        {
                            continue;
                        }

                        pvcEnd = dateRange.StartTime;
                        firstPVC = false;

                        pvcRanges.Add(new DateTimeRange(pcvStart, pvcEnd));                      

                    }

                }

                
                return pvcRanges;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                throw;
            }
        }

        private List<DateTimeRange> _GetIntersectedPVCRanges(List<DateTimeRange> pvcRanges, Segments examSegments)
        {

            try
            {
                if (examSegments == null)
                {
                    throw new ArgumentNullException("examSegments");
                }

                if (pvcRanges == null)
                {
                    throw new ArgumentNullException("pvcRanges");
                }

                // Intersecting with the exam segments keeps only time inside the exam, which also
                // bounds the MaxValue end of an open range.
                var intersections = RangeExtensions.Intersect<DateTime>(examSegments, pvcRanges);

                var intersectedPVCRanges = new List<DateTimeRange>();
                foreach (var pvcRange in intersections)
                {
                    intersectedPVCRanges.Add(new DateTimeRange(pvcRange.Start, pvcRange.End));
                }

                return intersectedPVCRanges;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                throw;
            }
        }

        public List<DateTimeRange> CreateRangesFromOverlappingVideoChunks(VideoSyncInfo videoSyncInfo)
        {
            // A null videoSyncInfo, file list or chunk result gives an empty list.
            var chunks = videoSyncInfo?.VideoFiles?.GetOverlappingChunks();
            var ranges = new List<DateTimeRange>();

            if (chunks == null)
            {
                return ranges;
            }

            foreach (var chunk in chunks)
            {
                var range = chunk.GetRange();
                var dateTimeRange = new DateTimeRange(range.Start, range.End);
                ranges.Add(dateTimeRange);
            }

            return ranges;
        }

        public double CalculatePVCPercentage(List<DateTimeRange> PVCRanges, VideoSyncInfo videoSyncInfo, Segments examSegments)
        {
            // Missing segments give a duration of 0, which fails the one-second check below and
            // leaves the result at 0.
            double examDurationTotalSeconds = examSegments?.ExamDuration.TotalSeconds ?? 0;
            double pvcPercentageVal = 0;

            try
            {
                var overlaps = this.CreateRangesFromOverlappingVideoChunks(videoSyncInfo);
                // Only time that is both patient-covered and inside overlapping video chunks is
                // counted.
                var intersections = RangeExtensions.Intersect<DateTime>(PVCRanges, overlaps);

                if(intersections != null && examDurationTotalSeconds >= 1)
                {
                    double intersectTotalTime = 0;

                    foreach (var pvcRange in intersections)
                    {
                        var dateTimeRange = new DateTimeRange(pvcRange.Start, pvcRange.End);
                        intersectTotalTime += dateTimeRange.Duration.TotalSeconds;
                    }

                    // The result is rounded to one decimal. For example, 1800 covered seconds in a
                    // 3600-second exam give 50.0.
                    pvcPercentageVal = Math.Round(intersectTotalTime * 100 / examDurationTotalSeconds, 1);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                throw;
            }

            return pvcPercentageVal;
        }


    }
}
