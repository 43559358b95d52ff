using System;
using System.Linq;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// One channel of physical values (double).
    /// </summary>
    [Serializable]
    public class DataSerie : ATimeSerie<TimeSerieHeader>, IDisposable
    {
        public double this[int index]
        {
            get { return Samples[index]; }
            set { Samples[index] = value; }
        }

        /// <summary>
        /// Keeps the samples from front (negative: cut) and adds zeros before (positive); the
        /// same for back at the end.
        /// </summary>
        public void Pad(TimeSpan front, TimeSpan back)
        {
            int f = (int)Math.Round(front.TotalSeconds * SamplingRate);
            int b = (int)Math.Round(back.TotalSeconds * SamplingRate);
            int start = Math.Min(Count, Math.Max(0, -f));
            int length = Math.Max(0, Count - start - Math.Max(0, -b));
            double[] padded = new double[Math.Max(0, f) + length + Math.Max(0, b)];
            if (length > 0)
                Array.Copy(_samples, start, padded, Math.Max(0, f), length);
            Samples = padded;
            Duration = Duration + front + back;
        }

        /// <summary>
        /// Lets go of the samples.
        /// </summary>
        public void Dispose()
        {
            _samples = null;
            _header.Count = 0;
        }

        protected override Array _New(int samples)
        {
            return new double[samples];
        }

        public new double[] Samples
        {
            get { return _samples as double[]; }
            set { base.Samples = value; }
        }
    }

    /// <summary>
    /// Series of physical values sharing one timestamp; reading past the end adds empty series.
    /// </summary>
    [Serializable]
    public class DataPacket : ATimeSeriesPacket<DataSerie, TimeSeriesPacketHeader>
    {
        public DataPacket() : base(PacketTypes.DataPacket) { }

        /// <summary>
        /// The part before the requested start that a reader added for filter settling.
        /// </summary>
        public TimeSpan LeftMargin { get; set; }

        public override DataSerie this[int index]
        {
            get
            {
                _Alloc(index + 1);
                return Items[index];
            }
            set
            {
                _Alloc(index + 1);
                Items[index] = value;
            }
        }

        protected override void _Alloc(int seriesCount)
        {
            while (Count < seriesCount)
                Add(new DataSerie());
        }

        /// <summary>
        /// Pads (positive) or cuts (negative) every serie at the front and the back; the
        /// timestamp moves with the front.
        /// </summary>
        public void Pad(TimeSpan front, TimeSpan back)
        {
            foreach (DataSerie serie in this)
                serie.Pad(front, back);
            Timestamp = Timestamp - front;
            Duration = Duration + front + back;
        }

        public override object Clone()
        {
            DataPacket packet = (DataPacket)Activator.CreateInstance(GetType());
            packet.CopyDescriptionFrom(this);
            packet.PCTime = PCTime;
            packet.LeftMargin = LeftMargin;
            foreach (DataSerie serie in this)
                packet.Add(serie.Clone() as DataSerie);
            return packet;
        }
    }

    /// <summary>
    /// One channel of single-precision values, growable (used for transformations and trends).
    /// </summary>
    [Serializable]
    public class FloatSerie : ATimeSerie2<TimeSerieHeader, float>
    {
        public System.Collections.Generic.List<float> GetRange(int start, int samples)
        {
            return _samples.GetRange(start, samples);
        }

        /// <summary>The last sample; 0 when there is none.</summary>
        public float GetLast()
        {
            return Count == 0 ? 0f : _samples[Count - 1];
        }

        /// <summary>
        /// The sample at the given time from the serie's start; the last one when the offset lies
        /// beyond it, 0 when there is none.
        /// </summary>
        public float GetSampleWithOffset(TimeSpan offset)
        {
            if (Count == 0)
                return 0f;
            int index = (int)(offset.TotalSeconds * SamplingRate);
            return _samples[Math.Max(0, Math.Min(index, Count - 1))];
        }

        /// <summary>
        /// The number of blocks of blockSize seconds the recorded time of the exam makes up.
        /// </summary>
        public int GetTotalBlocks(Segments exam, double blockSize)
        {
            return blockSize <= 0 ? 0 : (int)Math.Ceiling(exam.ExamDuration.TotalSeconds / blockSize);
        }

        /// <summary>
        /// The number of samples the serie holds for one segment: one block of blockSize seconds of
        /// samples for each block the segment starts, e.g. 125 s in 30 s blocks at 2 Hz gives 5 * 60.
        /// </summary>
        public uint GetSamplesInSegment(Segment segment, double blockSize)
        {
            return blockSize <= 0 ? 0 : (uint)(Math.Ceiling(segment.Duration.TotalSeconds / blockSize) * (int)(SamplingRate * blockSize + 0.5));
        }

        public override object Clone()
        {
            FloatSerie clone = (FloatSerie)MemberwiseClone();
            clone._samples = new System.Collections.Generic.List<float>(_samples);
            return clone;
        }
    }

    [Serializable]
    public class FloatDataPacket : ATimeSeriesPacket<FloatSerie, TimeSeriesPacketHeader>
    {
        public FloatDataPacket() : base(PacketTypes.FloatPacket) { }

        public override FloatSerie this[int index]
        {
            get
            {
                _Alloc(index + 1);
                return Items[index];
            }
            set
            {
                _Alloc(index + 1);
                Items[index] = value;
            }
        }

        protected override void _Alloc(int seriesCount)
        {
            while (Count < seriesCount)
                Add(new FloatSerie());
        }

        public static FloatDataPacket FromDataPacket(DataPacket dataPacket)
        {
            FloatDataPacket packet = new FloatDataPacket();
            packet.Timestamp = dataPacket.Timestamp;
            packet.Duration = dataPacket.Duration;
            packet.BaseSamplingRate = dataPacket.BaseSamplingRate;
            packet.PCTime = dataPacket.PCTime;
            foreach (DataSerie dataSerie in dataPacket)
            {
                FloatSerie serie = new FloatSerie();
                serie.CopyDescriptionFrom(dataSerie);
                serie.FirstX = dataSerie.FirstX;
                serie.FirstY = dataSerie.FirstY;
                serie.Add(dataSerie.Samples.Take(dataSerie.Count).Select(s => (float)s).ToArray());
                packet.Add(serie);
            }
            return packet;
        }

        public override object Clone()
        {
            FloatDataPacket packet = new FloatDataPacket();
            packet.CopyDescriptionFrom(this);
            packet.PCTime = PCTime;
            foreach (FloatSerie serie in this)
                packet.Add(serie.Clone() as FloatSerie);
            return packet;
        }
    }
}
