/*
 * A storage serie of 4-byte int samples. It can be built empty, from another serie, from explicit
 * metadata, or from a DataSerie by scaled rounding. Add accepts int or short arrays, and Clone
 * copies the sample array.
 */
using System;
using System.Linq;
using Toolbox.PellaNix;
using Toolbox.Utils.Structs;

namespace ralvaTra.Signum.Data.Packets
{
    public class StorageSerieInt : AStorageSerie
    {
        public StorageSerieInt()
        {
        }

        /// <summary>
        /// Copies the other serie's metadata and passes its samples to Add, so only int or short
        /// sources bring their samples across.
        /// </summary>
        public StorageSerieInt(AStorageSerie seriefrom)
        {
            Name = seriefrom.Name;
            Index = seriefrom.Index;
            SamplingRate = seriefrom.SamplingRate;
            Offset = seriefrom.Offset;
            Resolution = seriefrom.Resolution;
            SeriesDescriptionId = seriefrom.SeriesDescriptionId;
            this.Add(seriefrom.Samples);
        }

        public StorageSerieInt(string name, short channelindex, SamplingRate samplingrate, double offset,
            double resolution, Guid seriesDescription)
        {
            Name = name;
            Index = channelindex;
            SamplingRate = samplingrate;
            Offset = offset;
            Resolution = resolution;
            SeriesDescriptionId = seriesDescription;
        }

        /// <summary>
        /// Typed view of the sample array; it is null when the stored array is not int[].
        /// </summary>
        public int[] Samples
        {
            get { return _samples as int[]; }
        }

        public override Type SampleType
        {
            get { return typeof(int); }
        }

        protected override Array _New(int samples)
        {
            return new int[samples];
        }

        public override int SampleSize
        {
            get { return 4; }
        }

        /// <summary>
        /// short[] input is widened element by element; an array of any other type is ignored
        /// without error and adds nothing.
        /// </summary>
        public override void Add(Array data)
        {
            if (data.GetType() == typeof(int[]))
            {
                base.Add(data.Cast<int>().ToArray());
            }
            else if (data.GetType() == typeof(short[]))
            {
                short[] shortArr = data as short[];
                base.Add(Array.ConvertAll(shortArr, val => (int) val));
            }
        }

        /// <summary>
        /// Writes in place; an index outside the array throws IndexOutOfRangeException.
        /// </summary>
        public void SetSample(int index, int sample)
        {
            Samples[index] = sample;
        }


        /// <summary>
        /// Copies the description rather than the header, converts with factor 1/resolution, offset
        /// 0 and rounding, and then records resolution as the serie's Resolution.
        /// </summary>
        public static StorageSerieInt FromDataSerie(DataSerie dataSerie, double resolution)
        {
            StorageSerieInt ss = new StorageSerieInt();
            ss.CopyDescriptionFrom(dataSerie);

            ss.Alloc(dataSerie.Count);

            IntExtensions.Convert(ss.Samples, dataSerie.Samples, 1/resolution, 0, RoundMode.Round);

            ss.Resolution = resolution;

            return ss;
        }

        /// <summary>
        /// Copies the sample array, so the clone's samples are independent of this serie's.
        /// </summary>
        public override object Clone()
        {
            StorageSerieInt ser = this.MemberwiseClone() as StorageSerieInt;
            ser._samples = new int[_samples.Length];
            _samples.CopyTo(ser._samples, 0);
            return ser;
        }

        /// <summary>
        /// Same mapping as the other storage series: Resolution is forced to 1 and Offset to 0, and
        /// other headers throw.
        /// </summary>
        public override void CopyHeaderFrom(IPacketItem other)
        {
            ITimeSerieHeader seriemeta = other.Header as ITimeSerieHeader;
            if (seriemeta != null)
            {
                _header.SamplingRate = seriemeta.SamplingRate;
                _header.Duration = seriemeta.Duration;
                _header.Resolution = 1;
                _header.SeriesDescriptionId = seriemeta.SeriesDescriptionId;
                _header.Offset = 0;
                _header.Index = seriemeta.Index;
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
}
