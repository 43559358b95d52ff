using System;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// A stored serie of integer or double samples; the physical value is sample * Resolution +
    /// Offset. The header records the byte size of one sample so a reader can pick the format.
    /// </summary>
    [Serializable]
    public abstract class AStorageSerie : ATimeSerie<StorageSerieHeader>
    {
        protected AStorageSerie()
        {
            _header.Resolution = 1;
        }

        public double Offset { get { return _header.Offset; } set { _header.Offset = value; } }
        public double Resolution { get { return _header.Resolution; } set { _header.Resolution = value; } }

        public abstract Type SampleType { get; }
        public abstract int SampleSize { get; }

        protected override int _ElementSize
        {
            get { return SampleSize; }
        }

        public int SerializedDataSize
        {
            get { return Count * SampleSize; }
        }

        /// <summary>
        /// The raw sample bytes (Count samples), without header or name.
        /// </summary>
        public byte[] SerializedData
        {
            get
            {
                byte[] data = new byte[SerializedDataSize];
                Buffer.BlockCopy(_samples, 0, data, 0, data.Length);
                return data;
            }
        }

        public override int GetHeader(byte[] serialized, int headerStart)
        {
            _header.StorageSerieSampleSize = SampleSize;
            return base.GetHeader(serialized, headerStart);
        }
    }
}
