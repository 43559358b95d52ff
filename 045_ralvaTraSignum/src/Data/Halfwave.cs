/*
 * Holds half-wave records and summary statistics over them. HalfwaveItem wraps a packed struct of
 * amplitude, duration, direction, sample index and sample value, and converts it to and from
 * bytes. Halfwaves keeps an ordered list of items, writes them back to back as one byte array and
 * rebuilds the list from such an array. It also computes interpolated quantiles of amplitudes,
 * durations, slopes and the amplitude ratios of neighbouring items. HalfwaveSerie adds the source
 * samples and their sampling rate to a Halfwaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Halfwave item used in halfwave decomposition
    /// </summary>
    public class HalfwaveItem
    {
        /// <summary>
        /// Pack = 1 removes padding between fields, so records follow one another with no gaps in a
        /// packed byte stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HalfwaveStruct
        {
            public double Amplitude;
            public double Duration;
            public bool Falling;
            public Int32 SampleIndex;
            public double SampleValue;
        }

        private HalfwaveStruct _halfwaveStruct;

        /// <summary>
        /// Marshalled size of one record, computed from the struct layout on each call;
        /// SerializedSize multiplies it by the item count.
        /// </summary>
        public static Int32 StructSize { get { return Marshal.SizeOf(typeof(HalfwaveStruct)); } }

        public HalfwaveItem() { }

        public HalfwaveItem(HalfwaveStruct halfwaveStruct)
        {
            _halfwaveStruct = halfwaveStruct;
        }

        /// <summary>
        /// Round-trips the whole struct through BinarySerializer, so the setter replaces all five
        /// fields at once.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                return BinarySerializer.Serialize<HalfwaveStruct>(_halfwaveStruct);
            }
            set
            {
                _halfwaveStruct = BinarySerializer.Deserialize<HalfwaveStruct>(value);
            }
        }

        #region Properties

        /// <summary>
        /// The setters are private, so values come only from the constructors, the Bytes setter or
        /// NormalizeAmplitude.
        /// </summary>
        public double Amplitude
        {
            get { return _halfwaveStruct.Amplitude; }
            private set { _halfwaveStruct.Amplitude = value; }
        }

        public double Duration
        {
            get { return _halfwaveStruct.Duration; }
            private set { _halfwaveStruct.Duration = value; }
        }

        public bool Falling
        {
            get { return _halfwaveStruct.Falling; }
            private set { _halfwaveStruct.Falling = value; }
        }

        public Int32 SampleIndex
        {
            get { return _halfwaveStruct.SampleIndex; }
            private set { _halfwaveStruct.SampleIndex = value; }
        }

        public double SampleValue
        {
            get { return _halfwaveStruct.SampleValue; }
            private set { _halfwaveStruct.SampleValue = value; }
        }

        #endregion
        #region Obsolete

        public HalfwaveItem(double amplitude, double duration, bool falling, Int32 sampleIndex, double sampleValue)
        {
            Amplitude = amplitude;
            Duration = duration;
            Falling = falling;
            SampleIndex = sampleIndex;
            SampleValue = sampleValue;
        }


        #endregion

        /// <summary>
        /// Divides the stored amplitude in place; NormalizeAmplitudes calls this for every item.
        /// Example: amplitude 50 with dividor 10 becomes 5. A dividor of 0 gives infinity or NaN
        /// under IEEE double division, not an exception.
        /// </summary>
        public void NormalizeAmplitude(double dividor)
        {
            Amplitude /= dividor;
        }

        public double Slope
        {
            get
            {
                // A zero duration returns double.MaxValue instead of dividing, so such items sort
                // above every finite slope in MedianSlope. Example: amplitude 4 and duration 2
                // give 2.
                if (Duration == 0)
                    return double.MaxValue;
                return (Amplitude / Duration);
            }
        }

        public static int SizeOf
        {
            get { return 17; }
        }
    }

    public class Halfwaves
    {
        /// <summary>
        /// Filled by Add, or replaced by the Serialized setter.
        /// </summary>
        private List<HalfwaveItem> _pairs = new List<HalfwaveItem>();

        public Halfwaves()
        {
        }

        public void Add(HalfwaveItem item)
        {
            _pairs.Add(item);
        }

        /// <summary>
        /// Builds a new array on each read, in list order; Amplitudes works the same way.
        /// </summary>
        public double[] Durations
        {
            get
            {
                double[] ret = new double[_pairs.Count];
                for (int i = 0; i < _pairs.Count; i++)
                {
                    ret[i] = _pairs[i].Duration;
                }
                return ret;
            }
        }

        public double[] Amplitudes
        {
            get
            {
                double[] ret = new double[_pairs.Count];
                for (int i = 0; i < _pairs.Count; i++)
                {
                    ret[i] = _pairs[i].Amplitude;
                }
                return ret;
            }
        }

        /// <summary>
        /// relative picks the quantile: 0 gives the minimum, 0.5 the median and 1 the maximum.
        /// </summary>
        public double MedianAmplitude(double relative)
        {
            return _Median(Amplitudes, relative);
        }

        public double MedianDuration(double relative)
        {
            return _Median(Durations, relative);
        }

        public double MedianSlope(double relative)
        {
            List<double> res = new List<double>();
            foreach (var item in HalfwaveItems)
            {
                res.Add(item.Slope);
            }
            return _Median(res.ToArray(), relative);
        }

        /// <summary>
        /// Each item is paired with the next, so n items give n-1 ratios. A single item gives no
        /// ratios, and the result is then 0.
        /// </summary>
        public double MedianRatio(double relative)
        {
            List<double> res = new List<double>();
            for (int i = 0; i < HalfwaveItems.Length - 1; i++)
            {
                res.Add(HalfwaveItems[i].Amplitude / HalfwaveItems[i + 1].Amplitude);
            }
            return _Median(res.ToArray(), relative);
        }

        /// <summary>
        /// Sorts a copy, so the caller's array keeps its order. It then interpolates linearly
        /// between the two sorted values around position relative*(n-1). Example: values 1, 3, 7, 9
        /// with relative 0.5 give position 1.5, so the result is 3*0.5 + 7*0.5 = 5.
        /// </summary>
        private double _Median(double[] array, double relative)
        {
            List<double> values = new List<double>(array);
            values.Sort();
            // An empty input yields 0, and a single value is returned as it is, whatever relative
            // is.
            if (values.Count == 0)
            {
                return 0.0;
            }

            if (values.Count == 1)
            {
                return values.First();
            }
            double retPosition = relative * (values.Count - 1);

            int retPrevious = (int)retPosition;
            // A whole-number position needs no interpolation. This also keeps relative = 1 from
            // reading values[n], since the position is then exactly n-1.
            if (retPrevious == retPosition)
                return values[retPrevious];
            int retNext = retPrevious + 1;
            double retNextDiff = retPosition - retPrevious;
            double retPrevDiff = 1 - retNextDiff;
            return values[retPrevious] * retPrevDiff + values[retNext] * retNextDiff;
        }

        /// <summary>
        /// Each item's amplitude is divided in place by referenceAmplitude.
        /// </summary>
        public void NormalizeAmplitudes(double referenceAmplitude)
        {
            for (int i = 0; i < _pairs.Count; i++)
            {
                _pairs[i].NormalizeAmplitude(referenceAmplitude);
            }
        }

        public void Clear()
        {
        }

        /// <summary>
        /// Concatenates each item's Bytes in list order, with no count header, so only the total
        /// length marks how many records there are.
        /// </summary>
        public byte[] Serialized
        {
            get
            {
                List<byte> retVal = new List<byte>();
                for (int i = 0; i < _pairs.Count; i++)
                {
                    retVal.AddRange(_pairs[i].Bytes);
                }
                return retVal.ToArray();
            }
            set
            {
                // Replaces the whole list, then reads records until a ReadStruct call throws. The
                // empty catch treats that as the end of data, and every item read before it stays
                // in the list.
                BinaryReader reader = new BinaryReader(new MemoryStream(value));
                _pairs = new List<HalfwaveItem>();
                try
                {
                    while (true)
                    {
                        HalfwaveItem item = new HalfwaveItem(reader.ReadStruct<HalfwaveItem.HalfwaveStruct>());
                        _pairs.Add(item);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Item count times the marshalled record size.
        /// </summary>
        public int SerializedSize
        {
            get { return _pairs.Count * HalfwaveItem.StructSize; }
        }

        /// <summary>
        /// Gets the number of halfwaves currently.
        /// </summary>
        public int Count
        {
            get { return _pairs.Count; }
        }

        /// <summary>
        /// Returns a copy, so callers can't add or remove items through it.
        /// </summary>
        public HalfwaveItem[] HalfwaveItems
        {
            get
            {
                return _pairs.ToArray();
            }
        }
    }
}

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// The half-waves found in one channel, with the samples they were found in.
    /// </summary>
    public class HalfwaveSerie : Halfwaves
    {
        public HalfwaveSerie() { }

        /// <summary>
        /// Stores the caller's array reference directly; no copy is made.
        /// </summary>
        public HalfwaveSerie(double[] samples)
        {
            Samples = samples;
        }

        public double[] Samples { get; set; }

        /// <summary>
        /// Returns 0 when no samples are set.
        /// </summary>
        public int SampleCount
        {
            get { return Samples == null ? 0 : Samples.Length; }
        }

        public int HalfwaveCount
        {
            get { return Count; }
        }

        public SamplingRate SamplesSamplingRate { get; set; }

        /// <summary>
        /// The half-waves of the serie (the serie itself).
        /// </summary>
        public Halfwaves Halfwaves
        {
            // Returns this instance, so the series and its Halfwaves view share one list.
            get { return this; }
        }
    }
}
