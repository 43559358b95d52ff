/*
 * A storage serie of 2-byte short samples. It can be built empty, from explicit metadata, or from
 * a DataSerie by scaled rounding; Clone copies the sample array.
 */
using System;
using System.Linq;
using Toolbox.PellaNix;
using Toolbox.Utils.Structs;

namespace ralvaTra.Signum.Data.Packets
{
    public class StorageSerieShort : AStorageSerie
    {
        public StorageSerieShort()
        {
        }

        public StorageSerieShort(string name, short channelindex, SamplingRate samplingrate, double offset,
            double resolution, Guid seriesDescription)
        {
            Name = name;
            Index = channelindex;
            SamplingRate = samplingrate;
            Offset = offset;
            Resolution = resolution;
            SeriesDescriptionId = seriesDescription;
        }

        public short[] Samples
        {
            get { return _samples as short[]; }
        }

        public override Type SampleType
        {
            get { return typeof(short); }
        }

        protected override Array _New(int samples)
        {
            return new short[samples];
        }

        public override int SampleSize
        {
            get { return 2; }
        }

        public override void Add(Array data)
        {
            // Cast<short> unboxes each element, so only short data works; an int[] throws
            // InvalidCastException.
            base.Add(data.Cast<short>().ToArray());
        }

        /// <summary>
        /// Writes in place; an index outside the array throws IndexOutOfRangeException.
        /// </summary>
        public void SetSample(int index, short sample)
        {
            Samples[index] = sample;
        }


        /// <summary>
        /// Copies the description rather than the header, converts with factor 1/resolution, offset
        /// 0 and rounding, and then records resolution as the serie's Resolution.
        /// </summary>
        public static StorageSerieShort FromDataSerie(DataSerie dataSerie, double resolution)
        {
            StorageSerieShort ss = new StorageSerieShort();
            ss.CopyDescriptionFrom(dataSerie);

            ss.Alloc(dataSerie.Count);

            ShortExtensions.Convert(ss.Samples, dataSerie.Samples, 1 / resolution, 0, RoundMode.Round);

            ss.Resolution = resolution;

            return ss;
        }

        /// <summary>
        /// Copies the sample array, so the clone's samples are independent of this serie's.
        /// </summary>
        public override object Clone()
        {
            StorageSerieShort ser = this.MemberwiseClone() as StorageSerieShort;
            ser._samples = new short[_samples.Length];
            _samples.CopyTo(ser._samples, 0);
            return ser;
        }

        /// <summary>
        /// Same mapping as the int and double series: Resolution is forced to 1 and Offset to 0,
        /// and other headers throw.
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
