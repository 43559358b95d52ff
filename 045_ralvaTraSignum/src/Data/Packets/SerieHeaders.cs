/*
 * Defines the fixed binary headers of the time-series packets: one packet-level header and two
 * serie-level headers. All three use sequential layout with Pack = 1, so each marshalled size is
 * the plain sum of its field sizes, with no padding. DateTime and TimeSpan values are stored as
 * long tick counts and rebuilt in the getters. The two serie headers start with the same fields in
 * the same order. SerieHeaders.Convert copies their shared properties through ITimeSerieHeader to
 * build one kind of header from the other.
 */
using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Packet-level header of the time-series packets. Times are kept as ticks so the struct stays
    /// blittable and round-trips exactly.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimeSeriesPacketHeader : ITimeSeriesPacketHeader
    {
        /// <summary>
        /// Ticks alone are stored, not the DateTime's Kind, so a value read back through Timestamp
        /// has Kind Unspecified.
        /// </summary>
        private long _timestamp;
        private long _duration;
        private SamplingRate _baseSamplingRate;
        /// <summary>
        /// Item count of the packet, also returned by GetPacketItemCount. As a short it cannot
        /// exceed 32767.
        /// </summary>
        private short _count;
        /// <summary>
        /// Byte length of the packet's data. It is reached only through GetDataSize and
        /// SetDataSize.
        /// </summary>
        private int _dataSize;

        public DateTime Timestamp { get { return new DateTime(_timestamp); } set { _timestamp = value.Ticks; } }
        public TimeSpan Duration { get { return new TimeSpan(_duration); } set { _duration = value.Ticks; } }
        public SamplingRate BaseSamplingRate { get { return _baseSamplingRate; } set { _baseSamplingRate = value; } }
        public short Count { get { return _count; } set { _count = value; } }

        public short GetPacketItemCount() { return _count; }
        public int GetDataSize() { return _dataSize; }
        public void SetDataSize(int size) { _dataSize = size; }
    }

    /// <summary>
    /// Header of one serie; StringLength is the UTF-8 byte length of the name that follows it.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimeSerieHeader : ISerieNameHeader
    {
        private Guid _seriesDescriptionId;
        private SamplingRate _samplingRate;
        private long _duration;
        private int _count;
        private short _index;
        private double _firstX;
        private double _firstY;
        /// <summary>
        /// Byte length of the serie's sample data, which comes after the name.
        /// </summary>
        private int _dataSize;
        /// <summary>
        /// As a short, this caps the encoded name at 32767 bytes.
        /// </summary>
        private short _stringLength;

        public Guid SeriesDescriptionId { get { return _seriesDescriptionId; } set { _seriesDescriptionId = value; } }
        public SamplingRate SamplingRate { get { return _samplingRate; } set { _samplingRate = value; } }
        public TimeSpan Duration { get { return new TimeSpan(_duration); } set { _duration = value.Ticks; } }
        public int Count { get { return _count; } set { _count = value; } }
        public short Index { get { return _index; } set { _index = value; } }
        public double FirstX { get { return _firstX; } set { _firstX = value; } }
        public double FirstY { get { return _firstY; } set { _firstY = value; } }
        public int DataSize { get { return _dataSize; } set { _dataSize = value; } }
        public short StringLength { get { return _stringLength; } set { _stringLength = value; } }

        /// <summary>
        /// Returns a boxed header of otherType, so callers cast the result to that struct.
        /// </summary>
        public object ConvertTo(Type otherType)
        {
            return SerieHeaders.Convert(this, otherType);
        }
    }

    /// <summary>
    /// Serie header of the storage series: adds the scaling (value = sample * Resolution + Offset)
    /// and the byte size of one stored sample.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StorageSerieHeader : ISerieNameHeader
    {
        private Guid _seriesDescriptionId;
        private SamplingRate _samplingRate;
        private long _duration;
        private int _count;
        private short _index;
        private double _firstX;
        private double _firstY;
        private int _dataSize;
        private short _stringLength;
        /// <summary>
        /// Example of the scaling: with Resolution 0.1 and Offset -5, a stored sample of 100 gives
        /// 100 * 0.1 - 5 = 5.
        /// </summary>
        private double _resolution;
        private double _offset;
        private int _storageSerieSampleSize;

        public Guid SeriesDescriptionId { get { return _seriesDescriptionId; } set { _seriesDescriptionId = value; } }
        public SamplingRate SamplingRate { get { return _samplingRate; } set { _samplingRate = value; } }
        public TimeSpan Duration { get { return new TimeSpan(_duration); } set { _duration = value.Ticks; } }
        public int Count { get { return _count; } set { _count = value; } }
        public short Index { get { return _index; } set { _index = value; } }
        public double FirstX { get { return _firstX; } set { _firstX = value; } }
        public double FirstY { get { return _firstY; } set { _firstY = value; } }
        public int DataSize { get { return _dataSize; } set { _dataSize = value; } }
        public short StringLength { get { return _stringLength; } set { _stringLength = value; } }
        public double Resolution { get { return _resolution; } set { _resolution = value; } }
        public double Offset { get { return _offset; } set { _offset = value; } }
        public int StorageSerieSampleSize { get { return _storageSerieSampleSize; } set { _storageSerieSampleSize = value; } }

        public object ConvertTo(Type otherType)
        {
            return SerieHeaders.Convert(this, otherType);
        }
    }

    /// <summary>
    /// Holds the conversion shared by both serie header structs, which reach it through their
    /// ConvertTo methods.
    /// </summary>
    internal static class SerieHeaders
    {
        /// <summary>
        /// Copies the fields common to all serie headers into a new header of otherType.
        /// </summary>
        public static object Convert(ITimeSerieHeader from, Type otherType)
        {
            // otherType must implement ITimeSerieHeader, or this cast throws InvalidCastException.
            // Any struct has the parameterless constructor Activator needs. The struct is boxed,
            // so each setter below changes the same boxed instance that is returned.
            ITimeSerieHeader to = (ITimeSerieHeader)Activator.CreateInstance(otherType);
            to.SeriesDescriptionId = from.SeriesDescriptionId;
            to.SamplingRate = from.SamplingRate;
            to.Duration = from.Duration;
            to.Count = from.Count;
            to.Index = from.Index;
            to.FirstX = from.FirstX;
            to.FirstY = from.FirstY;
            // DataSize, StringLength and the storage-only fields are not copied, so in the new
            // header they stay zero.
            return to;
        }
    }
}
