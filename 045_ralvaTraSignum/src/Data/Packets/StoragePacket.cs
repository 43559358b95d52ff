/*
 * Holds one block of stored samples: a list of short, int or double AStorageSerie objects, plus
 * packet timing and the first sample counter. Packets are built from a DataPacket by
 * FromDataPacket, or from a byte buffer, where ConstructItem picks each serie's type from its
 * sample size. Split cuts a packet in time and is used by SplitOnWholeSecond and
 * SplitIntoSampleDataChunks; GetSampleDataOnly flattens the samples to bytes. Subclasses reuse
 * _Clone and differ only by their packet type.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Structs;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data.Packets
{
    public class StoragePacket : ATimeSeriesPacket<AStorageSerie, TimeSeriesPacketHeader>
    {
        /// <summary>
        /// Split advances this for the tail by desiredLength × BaseSamplingRate, truncated: a
        /// counter of 100 split at 1.5 s at 256 Hz gives the tail 484.
        /// </summary>
        public UInt64 SampleCounterFirst { get; set; }
        public bool CatchupSupport { get; set; }
        /// <summary>
        /// Split keeps this flag on the head and clears it on the tail, and Reset clears it.
        /// </summary>
        public bool NewSegment { get; set; }

        public StoragePacket() : base(PacketTypes.StoragePacket) { }

        public StoragePacket(Guid type) : base(type) { }

        /// <summary>
        /// Pairs series by index, so both packets need their series in the same order; if the other
        /// packet has fewer series, its indexer throws. No packet-level field is changed here.
        /// </summary>
        public void Append(StoragePacket otherStoragePacket)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Append(otherStoragePacket[i]);
            }
        }

        /// <summary>
        /// The first serie that holds samples decides the type. An empty short serie followed by an
        /// int serie of 10 samples gives int; no series, or only empty ones, give short.
        /// </summary>
        public Type GetStorageSampleType()
        {
            if (Count == 0) return typeof(short);
            AStorageSerie _serie = this.FirstOrDefault(x => x.Count > 0);
            if (_serie == null) return typeof(short);
            return _serie.SampleType;
        }

        /// <summary>
        /// When the packet is no longer than desiredLength, the head is a full clone and the tail
        /// is null, which is what ends the loop in SplitIntoSampleDataChunks. Example: a 2 s packet
        /// at 256 Hz split at 1.5 s gives 384 samples per serie in the head and 128 in the tail.
        /// </summary>
        public StoragePacket Split(TimeSpan desiredLength, out StoragePacket tailStoragePacket)
        {
            if (Duration <= desiredLength)
            {
                tailStoragePacket = null;
                return (this.Clone() as StoragePacket);
            }

            StoragePacket firstpart = new StoragePacket(this.PacketType)
            {
                BaseSamplingRate = BaseSamplingRate,
                Timestamp = this.Timestamp,
                PCTime = this.PCTime,
                SampleCounterFirst = SampleCounterFirst,
                NewSegment = NewSegment,
                CatchupSupport = CatchupSupport
            };
            // The tail starts desiredLength later on both clocks and is not a new segment, because
            // it continues the head.
            tailStoragePacket = new StoragePacket(this.PacketType)
            {
                BaseSamplingRate = BaseSamplingRate,
                Timestamp = this.Timestamp + desiredLength,
                PCTime = this.PCTime + desiredLength,
                SampleCounterFirst = SampleCounterFirst + (UInt64)(desiredLength.TotalSeconds *
                                                                   (double)BaseSamplingRate),
                NewSegment = false,
                CatchupSupport = CatchupSupport
            };
            for (int si = 0; si < Count; si++)
            {
                AStorageSerie _serie = this[si];
                // Each serie is cut at its own SamplingRate, truncated to whole samples. A serie
                // with no more than length samples gets a remainingLength of zero or less, and its
                // tail serie stays empty.
                int length = (int) (desiredLength.TotalSeconds*(double) _serie.SamplingRate);
                int remainingLength = _serie.Count - length;

                AStorageSerie headSerie = _CreateSerieOfSameType(_serie);
                headSerie.CopyDescriptionFrom(_serie);
                AStorageSerie tailSerie = _CreateSerieOfSameType(_serie);
                tailSerie.CopyDescriptionFrom(_serie);

                if (length > 0)
                    headSerie.Set(_serie.Samples, 0, length);
                if (remainingLength > 0)
                    tailSerie.Set(_serie.Samples, length, remainingLength);

                firstpart.Add(headSerie);
                tailStoragePacket.Add(tailSerie);

            }
            // Durations are taken from desiredLength rather than counted from samples, so head
            // plus tail always equals the original Duration.
            firstpart.Duration = desiredLength;
            tailStoragePacket.Duration = Duration - desiredLength;

            return firstpart;

        }

        private AStorageSerie _CreateSerieOfSameType(AStorageSerie source)
        {
            if (source is StorageSerieShort)
                return new StorageSerieShort();
            if (source is StorageSerieInt)
                return new StorageSerieInt();
            if (source is StorageSerieDouble)
                return new StorageSerieDouble();
            throw new NotSupportedException("Unsupported storage serie type: " + source.GetType().Name);
        }

        /// <summary>
        /// Builds a plain StoragePacket; subclasses override Clone so that copies keep their own
        /// packet type.
        /// </summary>
        public override object Clone()
        {
            StoragePacket sp = new StoragePacket();
            return _Clone(sp);
        }

        /// <summary>
        /// The packet type comes from the newPacket the caller built. Every packet field is copied
        /// and each serie is cloned; the short, int and double series copy their sample arrays when
        /// cloned.
        /// </summary>
        protected object _Clone(StoragePacket newPacket)
        {
            newPacket.BaseSamplingRate = this.BaseSamplingRate;
            newPacket.Timestamp = this.Timestamp;
            newPacket.Duration = this.Duration;
            newPacket.PCTime = this.PCTime;
            newPacket.NewSegment = this.NewSegment;
            newPacket.SampleCounterFirst = this.SampleCounterFirst;
            newPacket.CatchupSupport = this.CatchupSupport;

            foreach (AStorageSerie s in this)
            {
                newPacket.Add(s.Clone() as AStorageSerie);
            }
            return newPacket;
        }
        /// <summary>
        /// Copies only BaseSamplingRate, Timestamp and Duration; the result has no series, PCTime,
        /// counter or flags, and it is not of the subtype.
        /// </summary>
        public StoragePacket CloneInfo()
        {
            StoragePacket sp = new StoragePacket()
            {
                BaseSamplingRate = BaseSamplingRate,
                Timestamp = Timestamp,
                Duration = Duration
            };

            return sp;
        }

        protected override void _Alloc(int seriesCount)
        {
            throw new NotImplementedException();
        }

        public override AStorageSerie this[int index]
        {
            get
            {
                if (index >= Count)
                    throw new IndexOutOfRangeException("Not enough StorageSeries in packet!");

                return Items[index];
            }
            set
            {
                if (index >= Count)
                    throw new IndexOutOfRangeException("Not enough StorageSeries in packet!");
                Items[index] = value;
            }
        }

        /// <summary>
        /// Any index past the end appends one serie at the end, not at that index, typed by
        /// GetStorageSampleType (short when the packet is empty). When the series hold doubles,
        /// nothing is appended and null is returned.
        /// </summary>
        protected override IPacketItem GetPacketItem(int index)
        {
            if (index < Count)
                return Items[index];

            if (GetStorageSampleType() == typeof(short))
            {
                AStorageSerie ser = new StorageSerieShort();
                base.Add(ser);
                return ser;
            }
            if (GetStorageSampleType() == typeof(int))
            {
                AStorageSerie ser = new StorageSerieInt();
                base.Add(ser);
                return ser;
            }
            return null;

        }

        /// <summary>
        /// The first exact name match wins. A null list, an empty name or no match gives -1; the
        /// no-match case does so as long as no entry is null.
        /// </summary>
        public int IndexOf(string serieName)
        {
            if (Items == null || string.IsNullOrEmpty(serieName))
                return -1;
            return Items.IndexOf(Items.FirstOrDefault(s => s.Name == serieName));
        }

        public static StoragePacket FromDataPacket(DataPacket dataPacket)
        {
            return FromDataPacket(dataPacket, typeof(double), 1);

        }

        /// <summary>
        /// Short and int targets are converted with factor 1/resolution, offset 0 and rounding, and
        /// then keep resolution as their Resolution; double copies the samples unscaled. Any other
        /// type throws, and PCTime and the counter stay at their defaults.
        /// </summary>
        public static StoragePacket FromDataPacket(DataPacket dataPacket, Type storageType, double resolution)
        {
            StoragePacket sp = new StoragePacket();
            sp.Timestamp = dataPacket.Timestamp;
            sp.BaseSamplingRate = dataPacket.BaseSamplingRate;
            sp.Duration = dataPacket.Duration;

            foreach (DataSerie s in dataPacket)
            {
                AStorageSerie st;
                if (storageType == typeof(short))
                    st = StorageSerieShort.FromDataSerie(s, resolution);
                else if (storageType == typeof(double))
                    st = StorageSerieDouble.FromDataSerie(s);
                else if (storageType == typeof(int))
                    st = StorageSerieInt.FromDataSerie(s, resolution);
                else
                {
                    throw new NotImplementedException("StorageType not supported!");
                }
                sp.Add(st);

            }
            return sp;
        }

        public override void Reset()
        {
            NewSegment = false;
            base.Reset();
        }

        /// <summary>
        /// Splits at the gap from Timestamp to Timestamp.RoundToSecond(true), drops the head and
        /// returns the tail, which is null when the packet fits within that gap.
        /// </summary>
        public StoragePacket SplitOnWholeSecond()
        {
            StoragePacket rest;
            Split(TimeSpan.FromTicks(Timestamp.RoundToSecond(true).Ticks - Timestamp.Ticks), out rest);
            return rest;
        }


        /// <summary>
        /// When the header gives no sample size, the size is DataSize / Count (1024 bytes over 256
        /// samples gives 4, an int serie), or for Count 0 the size of the series already built. pos
        /// then advances by the bytes SetHeader consumed.
        /// </summary>
        protected override IPacketItem ConstructItem(int index, byte[] buffer, ref int pos)
        {
            StorageSerieHeader headerTemplate = HeaderMarshal.Read<StorageSerieHeader>(buffer, pos);

            AStorageSerie res;

            int sampleSize = headerTemplate.StorageSerieSampleSize;
            if (sampleSize <= 0)
            {
                if (headerTemplate.Count == 0)
                    sampleSize = System.Runtime.InteropServices.Marshal.SizeOf(GetStorageSampleType());
                else
                    sampleSize = headerTemplate.DataSize / headerTemplate.Count;
            }

            res = _ConstructStorageSerie(sampleSize);

            pos += res.SetHeader(buffer, pos);
            return res;
            
        }

        /// <summary>
        /// Sizes 2, 4 and 8 map to short, int and double series. The serie is added to the packet
        /// here, so callers must not add it again.
        /// </summary>
        private AStorageSerie _ConstructStorageSerie(int sampleSize)
        {
            AStorageSerie res;
            if (sampleSize == 2)
                res = new StorageSerieShort();
            else if (sampleSize == 4)
                res = new StorageSerieInt();
            else if (sampleSize == 8)
                res = new StorageSerieDouble();
            else
                throw new NotImplementedException();

            base.Add(res);
            return res;
        }

        /// <summary>
        /// Pads each serie with zeros up to the next multiple of DataFrameDuration × its
        /// SamplingRate: with a 1 s frame at 256 Hz, 300 samples become 512.
        /// </summary>
        public void FillDataFrameWithZeros(TimeSpan DataFrameDuration)
        {
            if (Duration == TimeSpan.FromSeconds(0)) return;

            for (int i = 0, N = Count; i < N; i++)
            {
                int diff = (int)(DataFrameDuration.TotalSeconds * this[i].SamplingRate);
                int x = diff - (this[i].Count % diff);
                if (GetStorageSampleType() == typeof(short))
                {
                    this[i].Add(new short[x]);
                }
                else if (GetStorageSampleType() == typeof(int))
                {
                    this[i].Add(new int[x]);
                }
                else if (GetStorageSampleType() == typeof(double))
                {
                    this[i].Add(new double[x]);
                }
                else
                {
                    throw new NotImplementedException("StorageType not supported!");
                }
            }
        }

        /// <summary>
        /// Get sample data as a byte array for the whole storage packet
        /// </summary>
        /// <returns></returns>
        public byte[] GetSampleDataOnly()
        {
            // Copies each serie's SerializedData back to back in serie order, skipping null or
            // empty arrays; no headers or timing are written.
            if (Count == 0) return new byte[0];

            int len = 0;

            for (int i = 0; i < Count; i++)
            {
                len += this[i].SerializedDataSize;
            }

            byte[] b = new byte[len];
            int n = 0;
            for (int i = 0; i < Count; i++)
            {
                var samplesArray = this[i].SerializedData;
                if( samplesArray != null && samplesArray.Length > 0)
                {
                    Buffer.BlockCopy( samplesArray, 0, b, n, samplesArray.Length);
                    n += samplesArray.Length;
                }
            }
            return b;
        }

        /// <summary>
        /// Divides the Storagepacket into Tuples each containing the StartTimestamp, the sampleData as byte[] and the duration in seconds.
        /// </summary>
        /// <param name="chunkDuration">How the packet shall be divided in TimeSpan</param>
        /// <returns></returns>
        public List<Tuple<DateTime, byte[], double>> SplitIntoSampleDataChunks( TimeSpan chunkDuration)
        {
            // Splits a clone, so this packet is left untouched, until the last piece fits and
            // Split returns a null tail: 2.5 s in 1 s chunks gives pieces of 1, 1 and 0.5 s.
            List<Tuple<DateTime, byte[], double>> resList = new List<Tuple<DateTime, byte[], double>>();

            if( this.Duration <= chunkDuration)
            {
                resList.Add(new Tuple<DateTime, byte[], double>(this.Timestamp, this.GetSampleDataOnly(), this.Duration.TotalSeconds));
                return resList;
            }

            StoragePacket clonePacket = this.Clone() as StoragePacket;
            while(clonePacket != null && clonePacket.Duration > TimeSpan.Zero )
            {
                StoragePacket firstpart = clonePacket.Split(chunkDuration, out clonePacket);
                resList.Add(new Tuple<DateTime, byte[], double>(firstpart.Timestamp, firstpart.GetSampleDataOnly(), firstpart.Duration.TotalSeconds));
            }

            return resList;
        }
    }
}
