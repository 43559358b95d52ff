/*
 * Holds a time serie's samples in a typed Array whose element type a subclass picks through _New.
 * Count in the header marks how many leading elements are valid, and the array may be longer
 * (Allocated). Editing methods grow, cut or replace the array while keeping Count right, and
 * Append of a serie and Trim also adjust Duration. Time-based methods turn seconds into sample
 * indices through SamplingRate. For packets, GetHeader refreshes DataSize and StringLength and
 * writes the header, GetData writes the UTF-8 name and Count samples, and SetHeader then SetData
 * read them back in that order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Marshals serie headers in and out of packet buffers.
    /// </summary>
    internal static class HeaderMarshal
    {
        /// <summary>
        /// Returns the marshalled size so the caller can advance its offset past the header.
        /// </summary>
        public static int Write<T>(T header, byte[] buffer, int start)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(header, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, start), false);
            }
            finally
            {
                handle.Free();
            }
            return Marshal.SizeOf(typeof(T));
        }

        public static T Read<T>(byte[] buffer, int start)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, start), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }

    /// <summary>
    /// A serie header followed in the buffer by StringLength bytes of UTF-8 name.
    /// </summary>
    public interface ISerieNameHeader : ITimeSerieHeader
    {
        /// <summary>
        /// A short, so the name byte count it records can be at most 32767.
        /// </summary>
        short StringLength { get; set; }
    }

    /// <summary>
    /// A serie whose samples are held in a typed array (_New gives the element type). Serialized
    /// as header, UTF-8 name, then Count samples.
    /// </summary>
    [Serializable]
    public abstract class ATimeSerie<THeader> : ITimeSerie where THeader : struct, ISerieNameHeader
    {
        protected static readonly int HeaderSize = Marshal.SizeOf(typeof(THeader));

        protected THeader _header;
        protected string _name = string.Empty;
        /// <summary>
        /// Created through _New and possibly longer than Count; only the first Count elements count
        /// as samples.
        /// </summary>
        protected Array _samples;

        protected ATimeSerie()
        {
            // Starts as an empty array rather than null.
            _samples = _New(0);
        }

        protected abstract Array _New(int samples);

        protected virtual int _ElementSize
        {
            // Default element size is the byte length of a one-element array, for example 8 for
            // double[].
            get { return Buffer.ByteLength(_New(1)); }
        }

        public string Name { get { return _name; } set { _name = value ?? string.Empty; } }
        public Guid UniqueId { get; set; }
        public Guid SeriesDescriptionId { get { return _header.SeriesDescriptionId; } set { _header.SeriesDescriptionId = value; } }
        public SamplingRate SamplingRate { get { return _header.SamplingRate; } set { _header.SamplingRate = value; } }
        public TimeSpan Duration { get { return _header.Duration; } set { _header.Duration = value; } }
        public short Index { get { return _header.Index; } set { _header.Index = value; } }
        public double FirstX { get { return _header.FirstX; } set { _header.FirstX = value; } }
        public double FirstY { get { return _header.FirstY; } set { _header.FirstY = value; } }
        public int Count { get { return _header.Count; } }
        /// <summary>
        /// Allocated elements past Count that Append can fill without reallocating.
        /// </summary>
        public int NoCount { get { return Allocated - Count; } }
        public int Allocated { get { return _samples == null ? 0 : _samples.Length; } }
        public IPacketItemHeader Header { get { return _header; } }

        public Array Samples
        {
            get { return _samples; }
            set
            {
                _samples = value;
                // Assigning an array makes all of it valid, so Count becomes its length (0 for
                // null).
                _header.Count = value == null ? 0 : value.Length;
            }
        }

        public void Alloc(int samples, bool empty)
        {
            _samples = _New(samples);
            // With empty true the array is capacity only: Count stays 0 and Append fills it from
            // the start.
            _header.Count = empty ? 0 : samples;
        }

        public void Alloc(int samples)
        {
            Alloc(samples, false);
        }

        protected void _Alloc(int samples)
        {
            Alloc(samples, false);
        }

        public void Set(Array data, int startIndex, int samples)
        {
            Alloc(samples);
            // Replaces the array with exactly samples elements copied from data at startIndex.
            Array.Copy(data, startIndex, _samples, 0, samples);
        }

        public void Set(Array data)
        {
            Set(data, 0, data.Length);
        }

        public virtual void Add(Array data)
        {
            Append(data, data.Length);
        }

        public void Append(Array data, int samples)
        {
            // Grows to exactly the needed size with no headroom. Example: Count 100, Allocated
            // 100, appending 20 makes a 120-element array holding the first 100 samples.
            if (Allocated < Count + samples)
            {
                Array grown = _New(Count + samples);
                Array.Copy(_samples, grown, Count);
                _samples = grown;
            }
            Array.Copy(data, 0, _samples, Count, samples);
            _header.Count = Count + samples;
        }

        /// <summary>
        /// Duration is added here only; appending a bare array leaves Duration unchanged.
        /// </summary>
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
            // Index is taken only when the other header is an ITimeSerieHeader; otherwise this
            // serie keeps its own.
            if (header != null)
                Index = header.Index;
        }

        /// <summary>
        /// Copies the common header fields of another item; subclasses set their own scaling.
        /// </summary>
        public virtual void CopyHeaderFrom(IPacketItem other)
        {
            // The cast throws when the other item's header is not an ITimeSerieHeader. Name,
            // FirstX, FirstY and Count are not copied.
            ITimeSerieHeader from = (ITimeSerieHeader)other.Header;
            _header.SamplingRate = from.SamplingRate;
            _header.Duration = from.Duration;
            _header.SeriesDescriptionId = from.SeriesDescriptionId;
            _header.Index = from.Index;
        }

        public void Trunc(int newLength)
        {
            // Only shrinks Count and keeps the array, so Allocated is unchanged; a negative length
            // gives Count 0.
            if (newLength < Count)
                _header.Count = Math.Max(0, newLength);
        }

        /// <summary>
        /// A copy of the given number of samples from startIndex, cut at the end of the serie.
        /// </summary>
        public Array GetSamples(int startIndex, int samples)
        {
            // Cut at the end. Example: Count 50, startIndex 40, samples 20 gives min(20, 10) = 10
            // elements.
            Array result = _New(Math.Max(0, Math.Min(samples, Count - startIndex)));
            Array.Copy(_samples, startIndex, result, 0, result.Length);
            return result;
        }

        public Array GetSamples(TimeSpan offset, TimeSpan duration)
        {
            // Example: at 256 samples per second an offset of 0.5 s starts at sample 128. The
            // start is clamped to 0..Count and the length to what remains.
            int start = Math.Min(Count, Math.Max(0, (int)Math.Round(offset.TotalSeconds * SamplingRate)));
            int length = Math.Min(Count - start, (int)Math.Round(duration.TotalSeconds * SamplingRate));
            Array result = _New(Math.Max(0, length));
            Array.Copy(_samples, start, result, 0, result.Length);
            return result;
        }

        public void Trim(double frontSecs, double backSecs)
        {
            // The back cut is clamped to what is left after the front cut. Example: Count 1000 at
            // 100 Hz, front 2 s, back 3 s gives 200 and 300, keeping 500 samples from index 200.
            int front = Math.Min(Count, Math.Max(0, (int)Math.Round(frontSecs * SamplingRate)));
            int back = Math.Min(Count - front, Math.Max(0, (int)Math.Round(backSecs * SamplingRate)));
            Array rest = _New(Count - front - back);
            Array.Copy(_samples, front, rest, 0, rest.Length);
            Samples = rest;
            // Duration drops by the requested seconds. Assigning Samples above has already set
            // Count to the kept length.
            Duration = Duration - TimeSpan.FromSeconds(frontSecs + backSecs);
        }

        public void Reset()
        {
            // Keeps the array, so its capacity can be reused by Append.
            _header.Count = 0;
        }

        public int SerializedSize
        {
            // Equals the bytes that GetHeader and GetData write together, so a caller can size the
            // buffer before writing.
            get { return HeaderSize + Encoding.UTF8.GetByteCount(_name) + Count * _ElementSize; }
        }

        public virtual int GetHeader(byte[] serialized, int headerStart)
        {
            // Refreshed before marshalling so that SetData on the reading side knows how many
            // sample bytes follow the name.
            _header.DataSize = Count * _ElementSize;
            _header.StringLength = (short)Encoding.UTF8.GetByteCount(_name);
            return HeaderMarshal.Write(_header, serialized, headerStart);
        }

        public virtual int GetData(byte[] serialized, int dataStart)
        {
            // The name goes directly after the header. GetBytes returns the number of bytes
            // written, which gives where the samples start.
            int nameLength = Encoding.UTF8.GetBytes(_name, 0, _name.Length, serialized, dataStart);
            // Buffer.BlockCopy accepts only arrays of primitive types, so _New must create one.
            // Only the Count valid samples are written.
            Buffer.BlockCopy(_samples, 0, serialized, dataStart + nameLength, Count * _ElementSize);
            return nameLength + Count * _ElementSize;
        }

        public virtual int SetHeader(byte[] serialized, int headerStart)
        {
            // Replaces every header field, Count included; SetData then resets Count from
            // DataSize.
            _header = HeaderMarshal.Read<THeader>(serialized, headerStart);
            return HeaderSize;
        }

        public virtual int SetData(byte[] serialized, int dataStart)
        {
            short nameLength = _header.StringLength;
            _name = Encoding.UTF8.GetString(serialized, dataStart, nameLength);
            // Example: DataSize 80 with 8-byte elements gives 10 samples, and the array is sized
            // to exactly that.
            int count = _header.DataSize / _ElementSize;
            _samples = _New(count);
            Buffer.BlockCopy(serialized, dataStart + nameLength, _samples, 0, _header.DataSize);
            _header.Count = count;
            // Returns the bytes consumed after the header, so the caller can move on to the next
            // item.
            return nameLength + _header.DataSize;
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies the header struct and the name reference; the sample array is
            // cloned so that changing the clone's samples leaves this serie unchanged.
            ATimeSerie<THeader> clone = (ATimeSerie<THeader>)MemberwiseClone();
            clone._samples = (Array)_samples.Clone();
            return clone;
        }
    }
}
