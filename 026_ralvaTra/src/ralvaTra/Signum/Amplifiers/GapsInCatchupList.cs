/*
 * Keeps a first-in, first-out list of sample-counter gaps, each stored as a DataSegment with a
 * start and a length. Gaps are appended in call order and never sorted, so "first" means the
 * oldest one added. Callers can peek at the first start, pop the first gap to learn where data
 * resumes, or read the count and the summed length. Every method locks the list, so calls from
 * different threads do not interleave.
 */
using log4net;
using SelraLor.Packets;
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Amplifiers
{
    public class GapsInCatchupList
    {
        private List<DataSegment> _gapsList = new List<DataSegment>();

        public void AddGap(long sample_counter, long length)
        {
            //
            // create a new segment and add it to the list of gaps
            //
            DataSegment ds = new DataSegment
            {
                sample_counter = (UInt64)sample_counter,
                segment_length = (UInt64)length
            };
            lock (_gapsList)
            {
                _gapsList.Add(ds);
            }
        }

        /// <summary>
        /// Pops the first gap and returns the sample just past it: for gaps (1000, 200) and (5000,
        /// 50) it returns 1200, sets gapCount to 2 and leaves one gap. gapCount is the count before
        /// removal, and an empty list returns noGapReturnValue with gapCount 0.
        /// </summary>
        public long GetSampleCounterAfterFirstGap(long noGapReturnValue, out int gapCount)
        {
            long returnSampleCounter;
            lock (_gapsList)
            {
                gapCount = _gapsList.Count;
                if (gapCount > 0)
                {
                    returnSampleCounter = (long)(_gapsList[0].sample_counter + _gapsList[0].segment_length);
                    _gapsList.RemoveAt(0);
                }
                else
                {
                    returnSampleCounter = noGapReturnValue;
                }
            }
            return returnSampleCounter;
        }

        /// <summary>
        /// Peeks without removing anything; Int64.MaxValue compares greater than any real sample
        /// counter when no gap exists.
        /// </summary>
        public long GetFirstGapSampleCounterOrMax()
        {
            const long noGapReturnValue = Int64.MaxValue;
            lock (_gapsList)
            {
                if (_gapsList.Count > 0)
                    return (long)_gapsList[0].sample_counter;
            }
            return noGapReturnValue;
        }

        public int GetGapCount()
        {
            lock (_gapsList)
            {
                return _gapsList.Count;
            }
        }

        public void ClearList()
        {
            lock (_gapsList)
            {
                _gapsList.Clear();
            }
        }

        public long GetTotalSamples()
        {
            lock (_gapsList)
            {
                long totalSamples = 0;
                foreach (DataSegment ds in _gapsList)
                {
                    totalSamples += (long)ds.segment_length;
                }
                return totalSamples;
            }
        }
    }
}
