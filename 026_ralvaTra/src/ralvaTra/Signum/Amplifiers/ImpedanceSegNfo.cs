/*
 * Describes one run of samples by sampling rate, data type, start sample counter and length, with
 * an inclusive end and a duration in milliseconds derived from these. The range tests, the extend
 * operations and the merge test CanExtend let a caller grow a run packet by packet and join runs
 * separated by short gaps.
 */
using SelraLor.Packets;
using System;

namespace ralvaTra.Signum.Amplifiers
{
    public class ImpedanceSegNfo
    {
        public int SamplingRate { get; set; }
        public DataType DataType { get; set; }
        public UInt64 SampleCounterStart { get; set; }
        public UInt64 Length { get; set; }
        /// <summary>
        /// Inclusive last sample: start 100 with length 50 ends at 149, and a zero length ends at
        /// the start itself.
        /// </summary>
        public UInt64 SampleCounterEnd
        {
            get { return SampleCounterStart + (Length > 0 ? Length - 1 : 0); }
        }
        /// <summary>
        /// Milliseconds, e.g. 250 samples at 500 per second give 500; a zero rate yields 0 instead
        /// of dividing by zero.
        /// </summary>
        public double Duration
        {
            get {  return SamplingRate == 0 ? 0 : 1000.0 / SamplingRate * Length; }
        }

        public ImpedanceSegNfo()
        {
        }

        /// <summary>
        /// Copies field by field so the new object can grow independently of the source.
        /// </summary>
        public ImpedanceSegNfo(ImpedanceSegNfo other)
        {
            SamplingRate = other.SamplingRate;
            DataType = other.DataType;
            SampleCounterStart = other.SampleCounterStart;
            Length = other.Length;
        }

        public bool IsFound(UInt64 sample_counter)
        {
            return sample_counter >= SampleCounterStart && sample_counter <= SampleCounterEnd;
        }

        public bool IsNextSampleCounter(UInt64 sample_counter)
        {
            return SampleCounterEnd + 1 == sample_counter;
        }

        public void Extend(short length)
        {
            Length += (UInt64)length;
        }

        /// <summary>
        /// Joins only a later run at the same rate whose start lies less than 3000 ms after this
        /// end. At rate 250 with end 1000, a start of 1500 is 500 samples = 2000 ms and is
        /// accepted, while 1750 gives exactly 3000 ms and is refused. A zero rate counts as a 10000
        /// ms gap and is always refused.
        /// </summary>
        public bool CanExtend(ImpedanceSegNfo segNfo)
        {
            const double allowed_gap_mS = 3000; // 3 seconds
            if (segNfo.SampleCounterStart < SampleCounterEnd
                || segNfo.SamplingRate != SamplingRate)
            {
                return false;
            }
            UInt64 sampleCounterGap = segNfo.SampleCounterStart - SampleCounterEnd;
            double durationGap = SamplingRate == 0 ? 10000 : 1000.0 / SamplingRate * sampleCounterGap; // in mS
            if (durationGap >= allowed_gap_mS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stretches the run so it ends at sample_counter + length - 1, covering any gap in
        /// between: start 100 with ForceExtend(150, 10) sets Length to 60 and the end to 159. A
        /// negative length counts as zero.
        /// </summary>
        public void ForceExtend(UInt64 sample_counter, short length)
        {
            UInt64 new_sample_counter_end = sample_counter + (UInt64)(length > 0 ? length : 0);
            Length = new_sample_counter_end - SampleCounterStart;
        }

        /// <summary>
        /// True when the other span's start or its end (computed as start plus length) falls inside
        /// this inclusive range, or when the other span encloses this one.
        /// </summary>
        public bool IsOverlappingSegment(UInt64 sample_counter_start, UInt64 length)
        {
            if (SampleCounterStart <= sample_counter_start && SampleCounterEnd >= sample_counter_start)
            {
                return true;
            }
            UInt64 sample_counter_end = sample_counter_start + (length > 0 ? length : 0);
            if (SampleCounterStart <= sample_counter_end && SampleCounterEnd >= sample_counter_end)
            {
                return true;
            }
            if ((sample_counter_start < SampleCounterStart) && (sample_counter_end > SampleCounterEnd)) 
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return "SegNfo: SR="+ SamplingRate + ", StartSC=" + SampleCounterStart + ", EndSC=" 
                + SampleCounterEnd + ", Len=" + Length + ", Dur=" + Duration + " mS, Type="
                + DataType.ToString();
        }
    }
}
