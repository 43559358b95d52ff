/*
 * Holds a serie's samples in a List that can be longer than the header's Count. Count marks how
 * many samples are valid, and entries past it stay allocated until Samples or Append rebuild the
 * list. Samples, Set and Append set Count from the rebuilt list, while Trunc and Reset only lower
 * Count. Writing runs GetHeader, which stores the name and data byte lengths, then GetData, which
 * writes the UTF-8 name and Count samples. Reading runs SetHeader and then SetData, which relies
 * on those lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// A serie whose samples are held in a growable list. Serialized like ATimeSerie: header,
    /// UTF-8 name, then the samples.
    /// </summary>
    [Serializable]
    public abstract class ATimeSerie2<THeader, TSample> : ITimeSerie
        where THeader : struct, ISerieNameHeader
        where TSample : struct
    {
        /// <summary>
        /// Bytes per sample in the serialized form, the unmanaged size of TSample (4 for float).
        /// DataSize and the sample count read back both rest on it.
        /// </summary>
        public static readonly int SampleSize = Marshal.SizeOf(typeof(TSample));
        protected static readonly int HeaderSize = Marshal.SizeOf(typeof(THeader));

        protected THeader _header;
        protected string _name = string.Empty;
        protected List<TSample> _samples = new List<TSample>();

        public string Name { get { return _name; } set { _name = value ?? string.Empty; } }
        public Guid UniqueId { get; set; }
        public Guid SeriesDescriptionId { get { return _header.SeriesDescriptionId; } set { _header.SeriesDescriptionId = value; } }
        public SamplingRate SamplingRate { get { return _header.SamplingRate; } set { _header.SamplingRate = value; } }
        public TimeSpan Duration { get { return _header.Duration; } set { _header.Duration = value; } }
        public short Index { get { return _header.Index; } set { _header.Index = value; } }
        public double FirstX { get { return _header.FirstX; } set { _header.FirstX = value; } }
        public double FirstY { get { return _header.FirstY; } set { _header.FirstY = value; } }
        public int Count { get { return _header.Count; } }
        public int NoCount { get { return Allocated - Count; } }
        public int Allocated { get { return _samples.Count; } }
        public IPacketItemHeader Header { get { return _header; } }

        public TSample this[int index]
        {
            get { return _samples[index]; }
            set { _samples[index] = value; }
        }

        public Array Samples
        {
            get { return _samples.Take(Count).ToArray(); }
            set
            {
                _samples = new List<TSample>(value.Cast<TSample>());
                _header.Count = _samples.Count;
            }
        }

        /// <summary>
        /// Only reserves capacity: the list is left empty and the header's Count is not changed.
        /// </summary>
        protected void _Alloc(int samples)
        {
            _samples = new List<TSample>(samples);
        }

        /// <summary>
        /// Fills the list with default samples. With empty set, Count stays at 0, so Append writes
        /// from the start.
        /// </summary>
        public void Alloc(int samples, bool empty)
        {
            _samples = new List<TSample>(new TSample[samples]);
            _header.Count = empty ? 0 : samples;
        }

        public void Alloc(int samples)
        {
            Alloc(samples, false);
        }

        public void Set(Array data, int startIndex, int samples)
        {
            Samples = data.Cast<TSample>().Skip(startIndex).Take(samples).ToArray();
        }

        public void Set(Array data)
        {
            Samples = data;
        }

        public void Add(Array data)
        {
            Append(data, data.Length);
        }

        public void Append(Array data, int samples)
        {
            // Drops the allocated entries past Count first, so new samples follow the valid ones.
            // With 10 allocated, Count 4 and 3 appended, 6 are removed, 3 added and Count becomes
            // 7.
            _samples.RemoveRange(Count, _samples.Count - Count);
            _samples.AddRange(data.Cast<TSample>().Take(samples));
            _header.Count = _samples.Count;
        }

        public void Append(ITimeSerie serie)
        {
            Append(serie.Samples, serie.Count);
            Duration += serie.Duration;
        }

        public void CopyDescriptionFrom(ITimeSerie serie)
        {
            Name = serie.Name;
            SeriesDescriptionId = serie.SeriesDescriptionId;
            SamplingRate = serie.SamplingRate;
            Duration = serie.Duration;
            ITimeSerieHeader header = serie.Header as ITimeSerieHeader;
            if (header != null)
                Index = header.Index;
        }

        public void Trunc(int newLength)
        {
            // Only shrinks. A negative length gives 0, and the list keeps its entries past the new
            // Count.
            if (newLength < Count)
                _header.Count = Math.Max(0, newLength);
        }

        public Array GetSamples(TimeSpan offset, TimeSpan duration)
        {
            // Offsets become sample positions clamped to Count. At 100 Hz with 500 samples, offset
            // 2 s and duration 4 s give start 200 and length min(300, 400) = 300.
            int start = Math.Min(Count, Math.Max(0, (int)Math.Round(offset.TotalSeconds * SamplingRate)));
            int length = Math.Min(Count - start, (int)Math.Round(duration.TotalSeconds * SamplingRate));
            return _samples.GetRange(start, Math.Max(0, length)).ToArray();
        }

        public void Trim(double frontSecs, double backSecs)
        {
            int front = Math.Min(Count, Math.Max(0, (int)Math.Round(frontSecs * SamplingRate)));
            // back is limited so that front + back never exceeds Count. At 10 Hz with 100 samples,
            // 1.5 s and 2 s give front 15 and back 20, keeping 65. Duration drops by the requested
            // seconds, not by the samples cut.
            int back = Math.Min(Count - front, Math.Max(0, (int)Math.Round(backSecs * SamplingRate)));
            Samples = _samples.GetRange(front, Count - front - back).ToArray();
            Duration = Duration - TimeSpan.FromSeconds(frontSecs + backSecs);
        }

        public void Reset()
        {
            _header.Count = 0;
        }

        public int SerializedSize
        {
            // Must equal what GetHeader and GetData write, since the packet sizes its buffer from
            // it.
            get { return HeaderSize + Encoding.UTF8.GetByteCount(_name) + Count * SampleSize; }
        }

        public virtual int GetHeader(byte[] serialized, int headerStart)
        {
            // The lengths are set here so that the header written matches the name and Count
            // samples that GetData writes next.
            _header.DataSize = Count * SampleSize;
            _header.StringLength = (short)Encoding.UTF8.GetByteCount(_name);
            return HeaderMarshal.Write(_header, serialized, headerStart);
        }

        public virtual int GetData(byte[] serialized, int dataStart)
        {
            int nameLength = Encoding.UTF8.GetBytes(_name, 0, _name.Length, serialized, dataStart);
            // Buffer.BlockCopy accepts only arrays of primitive types, so TSample must be one for
            // this to work.
            Buffer.BlockCopy(Samples, 0, serialized, dataStart + nameLength, Count * SampleSize);
            return nameLength + Count * SampleSize;
        }

        public virtual int SetHeader(byte[] serialized, int headerStart)
        {
            _header = HeaderMarshal.Read<THeader>(serialized, headerStart);
            return HeaderSize;
        }

        public virtual int SetData(byte[] serialized, int dataStart)
        {
            _name = Encoding.UTF8.GetString(serialized, dataStart, _header.StringLength);
            // Relies on SetHeader having run first. The sample count is DataSize / SampleSize, and
            // the Samples setter then replaces the Count read from the header.
            TSample[] data = new TSample[_header.DataSize / SampleSize];
            Buffer.BlockCopy(serialized, dataStart + _header.StringLength, data, 0, _header.DataSize);
            Samples = data;
            return _header.StringLength + _header.DataSize;
        }

        public abstract object Clone();
    }
}
