/*
 * Carries per-channel power spectra. SpectrumPacket keeps a list of SpectrumSerie items under a
 * TimeSeriesPacketHeader, and each serie holds its own SpectrumSerieHeader, a name and an array of
 * doubles. To write, the packet sizes one buffer from every serie's SerializedSize. Each serie
 * then writes its header, its UTF-8 name and its raw doubles at a running offset. Reading repeats
 * this for the header's Count of series, and each SetHeader and SetData call returns how far to
 * advance. Each analysis method builds a Spectrum from the current array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Sequential with Pack = 1, so its marshalled size is the byte sum of its fields. Duration is
    /// stored as ticks.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SpectrumSerieHeader : ISpectrumSerieHeader
    {
        private Guid _seriesDescriptionId;
        private double _frequencyResolution;
        private long _duration;
        private int _count;
        private short _index;
        private int _dataSize;
        private short _stringLength;

        public Guid SeriesDescriptionId { get { return _seriesDescriptionId; } set { _seriesDescriptionId = value; } }
        public double FrequencyResolution { get { return _frequencyResolution; } set { _frequencyResolution = value; } }
        public TimeSpan Duration { get { return new TimeSpan(_duration); } set { _duration = value.Ticks; } }
        public int Count { get { return _count; } set { _count = value; } }
        public short Index { get { return _index; } set { _index = value; } }
        public int DataSize { get { return _dataSize; } set { _dataSize = value; } }
        public short StringLength { get { return _stringLength; } set { _stringLength = value; } }

        public object ConvertTo(Type otherType)
        {
            // Unlike the two time-serie headers, a spectrum header cannot be converted to another
            // header type.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The power spectrum of one channel: Count bins FrequencyResolution apart, from 0 Hz. The
    /// band, peak and edge figures come from Spectrum.
    /// </summary>
    [Serializable]
    public class SpectrumSerie : IPacketItem, ICloneable
    {
        /// <summary>
        /// Fixed byte size of the header, which is the first part of every serialized serie.
        /// </summary>
        private static readonly int _headerSize = Marshal.SizeOf(typeof(SpectrumSerieHeader));
        private SpectrumSerieHeader _header;
        private string _name = string.Empty;
        /// <summary>
        /// Kept non-null because the Spectrum setter and Reset replace null with an empty array.
        /// Count and serialization can therefore use Length directly.
        /// </summary>
        private double[] _spectrum = new double[0];

        public string Name { get { return _name; } set { _name = value ?? string.Empty; } }
        public Guid SeriesDescriptionId { get { return _header.SeriesDescriptionId; } set { _header.SeriesDescriptionId = value; } }
        public double FrequencyResolution { get { return _header.FrequencyResolution; } set { _header.FrequencyResolution = value; } }
        public TimeSpan Duration { get { return _header.Duration; } set { _header.Duration = value; } }
        public short Index { get { return _header.Index; } set { _header.Index = value; } }
        /// <summary>
        /// Taken from the array, not from the header. The header's Count is updated only when
        /// Spectrum is set or GetHeader runs.
        /// </summary>
        public int Count { get { return _spectrum.Length; } }
        public IPacketItemHeader Header { get { return _header; } }

        public double[] Spectrum
        {
            get { return _spectrum; }
            set
            {
                _spectrum = value ?? new double[0];
                _header.Count = _spectrum.Length;
            }
        }

        private Spectrum _Analysis
        {
            // A new Spectrum is built on every access, so each analysis call sees the current
            // array and no result is cached.
            get { return new Spectrum(_spectrum, _spectrum.Length, FrequencyResolution); }
        }

        public double NyquistFrequency() { return _Analysis.Nyquist; }
        public double PeakFrequency() { return _Analysis.PeakFrequency(); }
        public double PeakFrequency(double lowerBound, double upperBound) { return _Analysis.PeakFrequency(lowerBound, upperBound); }
        public double BandPower(double lowerBound, double upperBound) { return _Analysis.BandPower(lowerBound, upperBound); }
        /// <summary>The power from lowerBound up to the Nyquist frequency.</summary>
        public double BandPower(double lowerBound) { return BandPower(lowerBound, NyquistFrequency()); }
        public double TotalPower() { return _Analysis.TotalPower(0); }
        public double SpectralEdge(double threshold) { return _Analysis.SpectralEdge(threshold, 0); }

        /// <summary>
        /// The power in the 0 Hz bin.
        /// </summary>
        public double DCPower() { return _spectrum.Length == 0 ? 0 : _spectrum[0]; }

        public int SerializedSize
        {
            // Header bytes plus UTF-8 name bytes plus 8 bytes per bin. Example: the name "Fp1" (3
            // bytes) with 256 bins gives header size + 3 + 2048.
            get { return _headerSize + Encoding.UTF8.GetByteCount(_name) + _spectrum.Length * sizeof(double); }
        }

        /// <summary>
        /// Refreshes Count, DataSize and StringLength from the current name and array before
        /// writing. The written header therefore matches what GetData writes next, and GetData
        /// takes DataSize from here, so GetHeader must run first.
        /// </summary>
        public int GetHeader(byte[] serialized, int headerStart)
        {
            _header.Count = _spectrum.Length;
            _header.DataSize = _spectrum.Length * sizeof(double);
            _header.StringLength = (short)Encoding.UTF8.GetByteCount(_name);
            return HeaderMarshal.Write(_header, serialized, headerStart);
        }

        public int GetData(byte[] serialized, int dataStart)
        {
            // GetBytes writes the name at dataStart and returns its byte count, which puts the
            // doubles directly after the name.
            int nameLength = Encoding.UTF8.GetBytes(_name, 0, _name.Length, serialized, dataStart);
            // Buffer.BlockCopy counts in bytes, so DataSize (bins × 8) copies the whole array.
            Buffer.BlockCopy(_spectrum, 0, serialized, dataStart + nameLength, _header.DataSize);
            return nameLength + _header.DataSize;
        }

        public int SetHeader(byte[] serialized, int headerStart)
        {
            _header = HeaderMarshal.Read<SpectrumSerieHeader>(serialized, headerStart);
            // Only the fixed header size is consumed here. The name and data lengths just read are
            // used by SetData.
            return _headerSize;
        }

        public int SetData(byte[] serialized, int dataStart)
        {
            // Takes its lengths from _header, so SetHeader must already have run for this serie.
            _name = Encoding.UTF8.GetString(serialized, dataStart, _header.StringLength);
            // Integer division: a DataSize of 2048 gives 256 bins.
            _spectrum = new double[_header.DataSize / sizeof(double)];
            Buffer.BlockCopy(serialized, dataStart + _header.StringLength, _spectrum, 0, _header.DataSize);
            return _header.StringLength + _header.DataSize;
        }

        public void Reset()
        {
            Spectrum = new double[0];
        }

        public object Clone()
        {
            // MemberwiseClone copies the header struct and shares the name string, which cannot
            // change. Only the array is copied deeply, so edits to the clone's bins leave the
            // original unchanged.
            SpectrumSerie clone = (SpectrumSerie)MemberwiseClone();
            clone._spectrum = (double[])_spectrum.Clone();
            return clone;
        }
    }

    /// <summary>
    /// The spectra of several channels over one time window. Reading an index past the end gives
    /// null.
    /// </summary>
    [Serializable]
    public class SpectrumPacket : APacket<TimeSeriesPacketHeader>, IItemPacket<SpectrumSerie>
    {
        private readonly List<SpectrumSerie> _items = new List<SpectrumSerie>();

        public SpectrumPacket() : base(PacketTypes.SpectrumPacket) { }

        public DateTime Timestamp { get { return _header.Timestamp; } set { _header.Timestamp = value; } }
        public TimeSpan Duration { get { return _header.Duration; } set { _header.Duration = value; } }
        public int Count { get { return _items.Count; } }

        public SpectrumSerie this[int index]
        {
            // An index past the end returns null, but a negative index still throws from the list.
            // The setter throws for any index outside the list.
            get { return index < _items.Count ? _items[index] : null; }
            set { _items[index] = value; }
        }

        public void Add(SpectrumSerie serie) { _items.Add(serie); }
        /// <summary>
        /// Reset empties each serie's spectrum but keeps the series and their names. Clear removes
        /// the series.
        /// </summary>
        public void Reset() { _items.ForEach(s => s.Reset()); }
        public void Clear() { _items.Clear(); }

        /// <summary>
        /// Keeps the first serieCount series; a count at or above Count leaves the list unchanged.
        /// Example: trimming 8 series to 5 removes indexes 5 to 7.
        /// </summary>
        public void Trim(int serieCount)
        {
            if (serieCount < _items.Count)
                _items.RemoveRange(serieCount, _items.Count - serieCount);
        }

        protected override void _UpdateHeader()
        {
            // The list count is cast to short for the header. The Data setter reads back exactly
            // this many series.
            _header.Count = (short)_items.Count;
        }

        protected override byte[] Data
        {
            get
            {
                // Makes one allocation sized from every serie's SerializedSize. Each serie then
                // writes its header and data back to back at pos.
                byte[] data = new byte[_items.Sum(s => s.SerializedSize)];
                int pos = 0;
                foreach (SpectrumSerie serie in _items)
                {
                    pos += serie.GetHeader(data, pos);
                    pos += serie.GetData(data, pos);
                }
                return data;
            }
            set
            {
                // The list is cleared first so that reading replaces the series instead of
                // appending to them. _header.Count sets how many series are read.
                _items.Clear();
                int pos = 0;
                for (int i = 0; i < _header.Count; i++)
                {
                    SpectrumSerie serie = new SpectrumSerie();
                    pos += serie.SetHeader(value, pos);
                    pos += serie.SetData(value, pos);
                    _items.Add(serie);
                }
            }
        }

        public override object Clone()
        {
            // Only Timestamp and Duration are taken from the header. Each serie is cloned, so the
            // new packet shares no spectrum arrays with this one.
            SpectrumPacket packet = new SpectrumPacket { Timestamp = Timestamp, Duration = Duration };
            foreach (SpectrumSerie serie in _items)
                packet.Add((SpectrumSerie)serie.Clone());
            return packet;
        }

        public IEnumerator<SpectrumSerie> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
