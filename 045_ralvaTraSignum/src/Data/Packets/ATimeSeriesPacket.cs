/*
 * Groups series under one packet header and keeps the header's serie count in step with the list
 * through _UpdateHeader after each Add, RemoveAt, Clear and count Trim. Serializing writes each
 * serie's header, then its name and samples, back to back into one buffer sized by the series'
 * SerializedSize. Reading walks the same buffer and creates each serie through ConstructItem and
 * the indexer. It needs the packet header's count to be read already. GetSeries builds a new
 * packet of the same runtime type holding a subset of the series.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// A packet of series that share one timestamp, duration and base sampling rate. Data holds,
    /// per serie in order, its header followed by its name and samples.
    /// </summary>
    [Serializable]
    public abstract class ATimeSeriesPacket<TSerieType, THeader> : APacket<THeader>, ITimeSeriesPacket<TSerieType>
        where TSerieType : ITimeSerie
        where THeader : struct, ITimeSeriesPacketHeader
    {
        protected List<TSerieType> _items = new List<TSerieType>();

        protected ATimeSeriesPacket(Guid packetType) : base(packetType) { }

        public List<TSerieType> Items
        {
            get { return _items; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public DateTime Timestamp { get { return _header.Timestamp; } set { _header.Timestamp = value; } }
        public TimeSpan Duration { get { return _header.Duration; } set { _header.Duration = value; } }
        public SamplingRate BaseSamplingRate { get { return _header.BaseSamplingRate; } set { _header.BaseSamplingRate = value; } }
        public DateTime PCTime { get; set; }

        public virtual TSerieType this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public void Add(TSerieType serie)
        {
            _items.Add(serie);
            _UpdateHeader();
        }

        public virtual void Reset()
        {
            foreach (TSerieType serie in _items)
                serie.Reset();
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
            _UpdateHeader();
        }

        public void Clear()
        {
            _items.Clear();
            _UpdateHeader();
        }

        public void Trim(int serieCount)
        {
            if (serieCount < _items.Count)
                _items.RemoveRange(serieCount, _items.Count - serieCount);
            // The header is rewritten even when serieCount is not below the current count and
            // nothing is removed.
            _UpdateHeader();
        }

        public void Trim(double frontSecs, double backSecs)
        {
            foreach (TSerieType serie in _items)
                serie.Trim(frontSecs, backSecs);
            Timestamp = Timestamp.AddSeconds(frontSecs);
            Duration = Duration - TimeSpan.FromSeconds(frontSecs + backSecs);
        }

        public void CopyDescriptionFrom(ITimeSeriesPacket<TSerieType> packet)
        {
            Timestamp = packet.Timestamp;
            Duration = packet.Duration;
            BaseSamplingRate = packet.BaseSamplingRate;
        }

        public ITimeSeriesPacket<TSerieType> GetSeries(params Guid[] seriesDescriptionIds)
        {
            // Keeps the matching series in packet order and adds them as they are, not cloned.
            // CopyDescriptionFrom then replaces the duration and base rate that Add derived from
            // them.
            ITimeSeriesPacket<TSerieType> packet = _CreateNewPacket(_items.Where(s => seriesDescriptionIds.Contains(s.SeriesDescriptionId)));
            packet.CopyDescriptionFrom(this);
            return packet;
        }

        protected virtual ITimeSeriesPacket<TSerieType> _CreateNewPacket(IEnumerable<TSerieType> series)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the runtime
            // type, or it throws MissingMethodException.
            ATimeSeriesPacket<TSerieType, THeader> packet = (ATimeSeriesPacket<TSerieType, THeader>)Activator.CreateInstance(GetType());
            foreach (TSerieType serie in series)
                packet.Add(serie);
            return packet;
        }

        public ITimeSerie Find(string name)
        {
            return _items.FirstOrDefault(s => s.Name == name);
        }

        protected abstract void _Alloc(int seriesCount);

        protected override void _UpdateHeader()
        {
            _header.Count = (short)_items.Count;
            // A packet built from its series takes its length and base rate from them.
            if (_items.Count > 0 && Duration == TimeSpan.Zero)
                Duration = _items.Where(s => s.SamplingRate > 0)
                                 .Select(s => TimeSpan.FromSeconds(s.Count / (double)s.SamplingRate))
                                 .DefaultIfEmpty(TimeSpan.Zero).Max();
            // A rate not above zero is replaced by the fastest serie's rate. Both this step and
            // the duration step run on every Add, so both settle from the first series added. For
            // example, a first serie of 1000 samples at 250 Hz sets 4 s and 250 Hz, and a second
            // of 500 samples at 100 Hz changes neither.
            if (_items.Count > 0 && !(BaseSamplingRate > 0))
                BaseSamplingRate = _items.OrderByDescending(s => (double)s.SamplingRate).First().SamplingRate;
        }

        protected override int DataSize
        {
            get { return _items.Sum(s => s.SerializedSize); }
        }

        protected override byte[] Data
        {
            get
            {
                byte[] data = new byte[DataSize];
                int pos = 0;
                foreach (TSerieType serie in _items)
                {
                    // Each call returns the bytes it wrote, so each serie's header and data follow
                    // one another with no gap.
                    pos += serie.GetHeader(data, pos);
                    pos += serie.GetData(data, pos);
                }
                return data;
            }
            set
            {
                // The count comes from the packet header, which has to be read before Data is set.
                int count = _header.Count;
                _items.Clear();
                int pos = 0;
                for (int i = 0; i < count; i++)
                {
                    // The list was just cleared, so this relies on the indexer to add the serie
                    // for i, as the growing indexers of the packets built on this class do.
                    IPacketItem item = ConstructItem(i, value, ref pos);
                    pos += item.SetData(value, pos);
                }
                // The Add calls inside the loop rewrite the header count as they go, so the count
                // read at the start is set again here.
                _header.Count = (short)count;
            }
        }

        /// <summary>
        /// Gets the item for index (growing the packet where the indexer does) and reads its
        /// header at pos.
        /// </summary>
        protected virtual IPacketItem ConstructItem(int index, byte[] buffer, ref int pos)
        {
            IPacketItem item = GetPacketItem(index);
            // Advances pos past the serie header; the Data setter then advances it past the name
            // and samples.
            pos += item.SetHeader(buffer, pos);
            return item;
        }

        protected virtual IPacketItem GetPacketItem(int index)
        {
            return this[index];
        }

        public IEnumerator<TSerieType> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
