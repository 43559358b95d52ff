/*
 * Maps sample counters to wall-clock times and to ranges still held by the amplifier. It uses the
 * segment list the amplifier last reported and a reference point read from a workarea file.
 * SetSegmentInfoFromAmp replaces the segment list, sorted by sample counter, and
 * ReadLatestSampleCounterFromFile loads a reference sample counter with its DateTime tick count.
 * TimeStampOfSample then measures forward from that reference through the segments and the
 * time-stamp gaps between them. GetMissingSegments clips the reported segments to a requested
 * range to list what can be requested again, and RetryCatchupForThisSampleCounter keeps a separate
 * per-counter retry tally.
 */
using log4net;
using SelraLor;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.Amplifiers
{
    public class LatestDataSegmentInfo : IDisposable
    {
        /// <summary>
        /// TimeStampOfSample and GetMissingSegments share this lock as readers, while
        /// SetSegmentInfoFromAmp and the file reference update take it exclusively.
        /// </summary>
        protected ReaderWriterLockSlim _latestDataSegmentInfoLock = new ReaderWriterLockSlim();
        protected DataSegmentInfo _latestDataSegmentInfoFromAmp = new DataSegmentInfo();
        protected double _samplingRate;
        /// <summary>
        /// Zero means no reference has been loaded; ReadLatestSampleCounterFromFile only stores
        /// nonzero values.
        /// </summary>
        private long _latestSampleCounterToFile = 0;
        /// <summary>
        /// A DateTime tick count, in 100 ns units, for the sample held in
        /// _latestSampleCounterToFile.
        /// </summary>
        private long _latestSampleTickToFile = 0;
        private int _sampleCounterFileAccessAttempts = 5;
        private int _msBetweenReadSampleCounterFileAttempts = 10;
        protected Dictionary<ulong, int> _badCRCdataBlocks = new Dictionary<ulong, int>();
        protected static log4net.ILog _logger = LogManager.GetLogger(typeof(LatestDataSegmentInfo));

        public void SetSegmentInfoFromAmp(DataSegmentInfo segInfo, double samplingRate)
        {
            _latestDataSegmentInfoLock.EnterWriteLock();
            try
            {
                _samplingRate = samplingRate;
                // Sorting here lets _FillGap and the index lookup treat list order as sample
                // order.
                segInfo.segments.Sort((x, y) => x.sample_counter.CompareTo(y.sample_counter));
                _latestDataSegmentInfoFromAmp = segInfo;
                if (_latestDataSegmentInfoFromAmp == null)
                {
                    _logger.Error("SetSegmentInfo - segment info object is null.");
                    return;
                }
                _logger.Debug("SetSegmentInfo - " + GetLogString());
            }
            finally
            {
                _latestDataSegmentInfoLock.ExitWriteLock();
            }
        }

        public bool HasLatestSampleCounterFromFile()
        {
            return _latestSampleCounterToFile != 0;
        }

        /// <summary>
        /// Reads two lines from LatestSampleCounter.txt in workarea: a sample counter, then a tick
        /// count. Opening is tried up to five times with 10 ms pauses; i advances only on an
        /// exception, and a successful read breaks out. It returns false, leaving the stored
        /// reference untouched, when every attempt failed or the counter is zero or unparsable.
        /// </summary>
        public bool ReadLatestSampleCounterFromFile(string workarea, out long? lastReceivedSampleCount)
        {
            lastReceivedSampleCount = null;
            string file_name = "LatestSampleCounter.txt";
            string full_path = Path.Combine(workarea, file_name);
            long received_count = 0;
            long sampleTickFromFile = -1;
            bool failed = false;
            for (int i = 0; i < _sampleCounterFileAccessAttempts; )
            {
                try
                {
                    using (FileStream stream = new FileStream(full_path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // TryParse writes 0 on failure, so an unparsable counter line fails
                            // the check below, while an unparsable tick line stores 0, which
                            // TimeStampOfSample treats as having no reference time.
                            long.TryParse(reader.ReadLine(), out received_count);
                            long.TryParse(reader.ReadLine(), out sampleTickFromFile);
                            failed = false;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    i++;
                    _logger.Error("Failed to read latest sample counter from file", e);
                    failed = true;
                    Thread.Sleep(_msBetweenReadSampleCounterFileAttempts);
                    continue;
                }
            }
            if (failed || received_count == 0 || sampleTickFromFile == -1)
            {
                _logger.Debug("Unable to read LatestSampleCounter from workarea");
                return false;
            }
            _latestDataSegmentInfoLock.EnterWriteLock();
            try
            {
                _latestSampleCounterToFile = received_count;
                _latestSampleTickToFile = sampleTickFromFile;
            }
            finally
            {
                _latestDataSegmentInfoLock.ExitWriteLock();
            }
            lastReceivedSampleCount = received_count;
            _logger.Debug("Last received count read successfully from file: " + received_count);
            return true;
        }

        /// <summary>
        /// Starts from the reference tick and adds elapsed time. Within one segment this is
        /// (received - reference) / rate seconds. Across segments it adds the rest of the reference
        /// segment, the time gap after each segment, the full length of each segment in between and
        /// the offset into the target segment. Example at rate 100, reference 150, segments [100,
        /// +100) at time 1.0 and [300, +50) at time 4.0, sample 320: (199 - 150)/100 = 0.49, gap
        /// 4.0 - 1.0 - 1.0 = 2.0, offset 20/100 = 0.2, so 2.69 s after the reference.
        /// </summary>
        public DateTime TimeStampOfSample(long received_sample)
        {
            _latestDataSegmentInfoLock.EnterReadLock();
            try
            {
                int first_seg_idx_since_latest_to_file = _GetSegIdxFromSampleCount(_latestSampleCounterToFile);
                int received_seg_idx = _GetSegIdxFromSampleCount(received_sample);
                if (first_seg_idx_since_latest_to_file < 0)
                {
                    _logger.Debug("_latestSampleCounterToFile is not valid when calling TimeStampOfSample.\n" + Environment.StackTrace);
                }
                DateTime ret = new DateTime(_latestSampleTickToFile);
                // With no reference tick, no segment for the reference, or no sampling rate, it
                // returns the current time rounded to a second.
                if (_latestSampleTickToFile == 0 || first_seg_idx_since_latest_to_file == -1 || _samplingRate == 0)
                {
                    DateTime time_now = Toolbox.Utils.TimeTools.Now.RoundToSecond();
                    _logger.Debug(string.Format("A meaningful timestamp could not be retrieved from helper, returning Current Time {0}", time_now));
                    return time_now;
                }
                TimeSpan addition = TimeSpan.FromSeconds(0);
                if (first_seg_idx_since_latest_to_file == received_seg_idx)
                {
                    addition = TimeSpan.FromSeconds((received_sample - _latestSampleCounterToFile) / _samplingRate);
                }
                else
                {
                    long begin_sc = (long)_latestDataSegmentInfoFromAmp.segments[first_seg_idx_since_latest_to_file].sample_counter;
                    long seg_length = (long)_latestDataSegmentInfoFromAmp.segments[first_seg_idx_since_latest_to_file].segment_length;
                    // Samples left in the reference segment, counted up to its last sample (begin
                    // + length - 1).
                    long gap = begin_sc + seg_length - 1 - _latestSampleCounterToFile;
                    addition += TimeSpan.FromSeconds(gap / _samplingRate);
                    double gap_after_seg = _GetGapAfterSeg(first_seg_idx_since_latest_to_file);
                    addition += TimeSpan.FromSeconds(gap_after_seg);
                    for (int i = 0; i < received_seg_idx - first_seg_idx_since_latest_to_file - 1; i++)
                    {
                        seg_length = (long)_latestDataSegmentInfoFromAmp.segments[first_seg_idx_since_latest_to_file + 1 + i].segment_length;
                        addition += TimeSpan.FromSeconds(seg_length / _samplingRate);
                        gap_after_seg = _GetGapAfterSeg(first_seg_idx_since_latest_to_file + 1 + i);
                        addition += TimeSpan.FromSeconds(gap_after_seg);
                    }
                    begin_sc = (long)_latestDataSegmentInfoFromAmp.segments[received_seg_idx].sample_counter;
                    gap = received_sample - begin_sc;
                    addition += TimeSpan.FromSeconds(gap / _samplingRate);
                }
                return ret + addition;
            }
            finally
            {
                _latestDataSegmentInfoLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Seconds of silence between segment i and segment i + 1: the difference of their
        /// time_stamp values minus segment i's own duration. A following segment must exist.
        /// </summary>
        private double _GetGapAfterSeg(int i)
        {
            double start = _latestDataSegmentInfoFromAmp.segments[i].time_stamp;
            double end = _latestDataSegmentInfoFromAmp.segments[i + 1].time_stamp;
            UInt64 length_seg = _latestDataSegmentInfoFromAmp.segments[i].segment_length;
            return end - start - length_seg / _samplingRate;
        }

        /// <summary>
        /// Index of the segment whose half-open range [start, start + length) holds sample_count,
        /// walking header.segment_count entries. A count past the end of the last segment maps to
        /// the last index. A count before the first segment or between segments gives -1, as does
        /// an empty list (0 - 1).
        /// </summary>
        private int _GetSegIdxFromSampleCount(long sample_count)
        {
            if (_latestDataSegmentInfoFromAmp == null)
            {
                return -1;
            }
            long last_sample = 0;
            for (int i = 0; i < _latestDataSegmentInfoFromAmp.header.segment_count; i++)
            {
                UInt64 seg_start = _latestDataSegmentInfoFromAmp.segments[i].sample_counter;
                last_sample = (long)(seg_start + _latestDataSegmentInfoFromAmp.segments[i].segment_length);
                if ((long)seg_start <= sample_count && sample_count < last_sample)
                {
                    return i;
                }
            }
            if (sample_count >= last_sample)
            {
                return _latestDataSegmentInfoFromAmp.header.segment_count - 1;
            }
            return -1;
        }

        /// <summary>
        /// Repeatedly asks _FillGap for the next part of [indexOfFirstMissingSample,
        /// sampleAfterGapWeAreFilling) that the amplifier still holds, moving the start past each
        /// part until a zero-length result, and sums the lengths into countOfSamplesInList. Equal
        /// bounds, a start past the end or an empty segment list yield an empty list.
        /// </summary>
        public List<DataSegment> GetMissingSegments(long indexOfFirstMissingSample, long sampleAfterGapWeAreFilling, out long countOfSamplesInList)
        {
            countOfSamplesInList = 0;
            _logger.Debug("GetMissingSegments - indexOfFirstMissingSample=" + indexOfFirstMissingSample + " - sampleAfterGapWeAreFilling=" + sampleAfterGapWeAreFilling + "\n" + GetLogString());
            _latestDataSegmentInfoLock.EnterReadLock();
            try
            {
                if (indexOfFirstMissingSample == sampleAfterGapWeAreFilling || _latestDataSegmentInfoFromAmp.header.segment_count == 0)
                {
                    _logger.Debug("No segments to request.");
                    return new List<DataSegment>();
                }
                else if (indexOfFirstMissingSample > sampleAfterGapWeAreFilling)
                {
                    _logger.Error("Requesting future data?!?");
                    return new List<DataSegment>();
                }
                String log_message = "GetMissingSegments returns:";
                List<DataSegment> segments = new List<DataSegment>();
                long begin_count = indexOfFirstMissingSample;
                for (; ; )
                {
                    DataSegment filler = _FillGap(begin_count, sampleAfterGapWeAreFilling);
                    if (filler.segment_length <= 0)
                    {
                        break;
                    }
                    segments.Add(filler);
                    // Restarting at the end of the part just returned makes the next _FillGap call
                    // skip it, so the loop advances and ends.
                    begin_count = (long)filler.sample_counter + (long)filler.segment_length;
                    countOfSamplesInList += (long)filler.segment_length;
                    log_message += "\n[" + filler.sample_counter + ", " + (filler.sample_counter + filler.segment_length) + "]";
                }
                if (segments.Count() == 0)
                {
                    _logger.Warn("Amplifiers segment info say that there is nothing past the point that we are missing.");
                }
                else
                {
                    log_message += "\nTotal sample count: " + countOfSamplesInList;
                    _logger.Debug(log_message);
                }
                segments.Sort((x, y) => x.sample_counter.CompareTo(y.sample_counter));
                return segments;
            }
            finally
            {
                _latestDataSegmentInfoLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the overlap of [gap_begin, gap_end) with the first segment, in list order, that
        /// yields a nonzero end, or a zero-length segment when none does. Example: gap [150, 400)
        /// with segments [100, 200), [300, 350) and [380, 500) gives [150, 200). GetMissingSegments
        /// then calls again from 200, 350 and 400, getting [300, 350), [380, 400) and finally a
        /// zero length, 120 samples in all.
        /// </summary>
        protected DataSegment _FillGap(long gap_begin, long gap_end)
        {
            long act_begin = 0;
            long act_end = 0;
            foreach (var segment in _latestDataSegmentInfoFromAmp.segments)
            {
                long seg_b = (long)segment.sample_counter;
                long seg_e = (long)(segment.sample_counter + segment.segment_length);
                if (seg_e < gap_begin || seg_b > gap_end)
                {
                    continue;
                }
                if ((seg_b <= gap_begin && seg_e >= gap_end)
                     || (seg_b >= gap_begin && seg_e > gap_end))
                {
                    act_begin = seg_b <= gap_begin ? gap_begin : seg_b;
                    act_end = gap_end;
                }
                else if (seg_b <= gap_begin && seg_e > gap_begin)
                {
                    act_begin = gap_begin;
                    act_end = seg_e > gap_end ? gap_end : seg_e;
                }
                else if (seg_b >= gap_begin && seg_e <= gap_end)
                {
                    act_begin = seg_b;
                    act_end = seg_e;
                }
                // A segment that only touches gap_begin leaves act_end at 0, so the scan moves on
                // to the next segment.
                if (act_end > 0) { break; }
            }
            long act_length = act_end - act_begin;
            // Clamped so the cast to UInt64 below cannot wrap a negative length.
            if (act_length < 0) act_length = 0;
            return new DataSegment()
            {
                sample_counter = (UInt64)act_begin,
                segment_length = (UInt64)act_length
            };
        }

        /// <summary>
        /// Takes no lock, because SetSegmentInfoFromAmp calls it while already holding the write
        /// lock.
        /// </summary>
        public String GetLogString()
        {
            String retval = "Segments info from amplifier:";
            if (_latestDataSegmentInfoFromAmp.segments == null)
            {
                retval += " No segments.";
            }
            else
            {
                foreach (var segment in _latestDataSegmentInfoFromAmp.segments)
                {
                    retval += "\n[" + segment.sample_counter + ", " + (segment.sample_counter + segment.segment_length) + "]";
                }
            }
            retval += "\nSampling rate is: " + _samplingRate + ", SC from file: " + _latestSampleCounterToFile;
            return retval;
        }

        /// <summary>
        /// After this, methods that enter the lock throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _latestDataSegmentInfoLock.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Counts attempts per sample counter: the first four calls for a counter return true, and
        /// every later call returns false once the stored count exceeds 3.
        /// </summary>
        public bool RetryCatchupForThisSampleCounter(UInt64 sample_counter)
        {
            try
            {
                if (_badCRCdataBlocks.ContainsKey(sample_counter))
                {
                    if (_badCRCdataBlocks[sample_counter] > 3)
                    {
                        return false;
                    }
                    _badCRCdataBlocks[sample_counter]++;
                    return true;
                }
                _badCRCdataBlocks[sample_counter] = 1;
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("RetryCatchupForThisSampleCounter failed. Error: ", e);
            }
            return false;
        }
    }

}
