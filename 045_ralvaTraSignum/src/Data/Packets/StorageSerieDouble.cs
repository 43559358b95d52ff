/*
 * A storage serie of 8-byte double samples. It allocates double arrays, casts added data to
 * double, copies a DataSerie's samples byte for byte, and copies its own sample array on Clone.
 */
using System;
using System.Linq;
using Toolbox.Utils.Structs;

namespace ralvaTra.Signum.Data.Packets
{
    public class StorageSerieDouble : AStorageSerie
    {
        public StorageSerieDouble()
        {
        }

        protected override Array _New(int samples)
        {
            return new double[samples];
        }

        public override int SampleSize
        {
            get { return 8; }
        }

        public override void Add(Array data)
        {
            // Cast<double> unboxes each element, so only double data works; an int[] throws
            // InvalidCastException.
            base.Add(data.Cast<double>().ToArray());
        }

        public override Type SampleType
        {
            get { return typeof(double); }
        }


        /// <summary>
        /// Takes the header from the DataSerie, then copies Count × 8 bytes, one double per sample,
        /// with no scaling.
        /// </summary>
        public static StorageSerieDouble FromDataSerie(DataSerie dataSerie)
        {
            StorageSerieDouble ss = new StorageSerieDouble();
            ss.CopyHeaderFrom(dataSerie);

            ss.Alloc(dataSerie.Count);
            Buffer.BlockCopy(dataSerie.Samples, 0, ss.Samples, 0, dataSerie.Count*8);
            return ss;
        }

        /// <summary>
        /// Takes rate, duration, description id and index from a time-serie header, but fixes
        /// Resolution at 1 and Offset at 0; any other header throws NotImplementedException.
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

        public override object Clone()
        {
            StorageSerieDouble ser = this.MemberwiseClone() as StorageSerieDouble;
            ser._samples = new double[_samples.Length];
            _samples.CopyTo(ser._samples, 0);
            return ser;
        }
    }
}
