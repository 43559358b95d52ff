using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Serie header of a display serie: the drawing settings of the trace travel with its samples.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DisplaySerieHeader : ISerieNameHeader
    {
        public enum SerieTypes : short
        {
            Display,
            NumericDisplay
        }

        private Guid _seriesDescriptionId;
        private SamplingRate _samplingRate;
        private long _duration;
        private int _count;
        private short _index;
        private double _firstX;
        private double _firstY;
        private int _dataSize;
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

        public uint Color;
        public short DisplayType;
        public short NumDecPlaces;
        public bool ShowUnits;
        public double UpdatePeriod;
        public bool On;
        public int DisplayWidthPixels;
        public PointF FirstPoint;
        public double SamplesPrPixel;
        public SerieTypes SerieType;

        public object ConvertTo(Type otherType)
        {
            return SerieHeaders.Convert(this, otherType);
        }
    }

    /// <summary>
    /// One trace ready to draw: samples in pixels (sample 0 is the last point of the previous
    /// packet, at FirstPoint), SamplesPrPixel samples per pixel across the screen. The samples
    /// travel as differences of neighbours, which keeps them small.
    /// </summary>
    [Serializable]
    public class DisplaySerie : ATimeSerie<DisplaySerieHeader>
    {
        public enum DisplayTypeFlag : short
        {
            Off = 0,
            Signal = 1,
            Numerical = 2,
            // The names the Signum controls' trace views and print use: a signal drawn as a wave / line /
            // poly-line, a numerical serie.
            WAVE = Signal,
            Line = Signal,
            PolyLine = Signal,
            NumericSerie = Numerical
        }

        protected override Array _New(int samples)
        {
            return new short[samples];
        }

        public new short[] Samples
        {
            get { return _samples as short[]; }
        }

        public uint Color { get { return _header.Color; } set { _header.Color = value; } }
        public DisplayTypeFlag DisplayType { get { return (DisplayTypeFlag)_header.DisplayType; } set { _header.DisplayType = (short)value; } }
        public short NumDecPlaces { get { return _header.NumDecPlaces; } set { _header.NumDecPlaces = value; } }
        public bool ShowUnits { get { return _header.ShowUnits; } set { _header.ShowUnits = value; } }
        public double UpdatePeriod { get { return _header.UpdatePeriod; } set { _header.UpdatePeriod = value; } }
        public bool On { get { return _header.On; } set { _header.On = value; } }
        public int DisplayWidthPixels { get { return _header.DisplayWidthPixels; } set { _header.DisplayWidthPixels = value; } }
        public PointF FirstPoint { get { return _header.FirstPoint; } set { _header.FirstPoint = value; } }
        public double SamplesPrPixel { get { return _header.SamplesPrPixel; } set { _header.SamplesPrPixel = value; } }
        public DisplaySerieHeader.SerieTypes SerieType { get { return _header.SerieType; } set { _header.SerieType = value; } }

        /// <summary>
        /// Name and trace index together, unique within a montage.
        /// </summary>
        public string NameAndIndex
        {
            get { return Name + "_" + Index; }
        }

        /// <summary>
        /// The x position in pixels of each sample, after InitializeX.
        /// </summary>
        public float[] SamplesX { get; private set; }

        /// <summary>
        /// Places the samples from FirstPoint.X at 1/SamplesPrPixel pixels apart; with
        /// wrap set the positions wrap round at DisplayWidthPixels (a live sweep).
        /// </summary>
        public void InitializeX(bool wrap)
        {
            SamplesX = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                double x = FirstPoint.X + (SamplesPrPixel > 0 ? i / SamplesPrPixel : 0);
                SamplesX[i] = (float)(wrap && DisplayWidthPixels > 0 ? x % DisplayWidthPixels : x);
            }
        }

        public IEnumerable<PointF> GetPointsF()
        {
            if (SamplesX == null || SamplesX.Length != Count)
                InitializeX(false);
            for (int i = 0; i < Count; i++)
                yield return new PointF(SamplesX[i], Convert.ToSingle(_samples.GetValue(i)));
        }

        /// <summary>
        /// Fills the serie from a data serie for the given display; done by the processing side
        /// (DisplaySerieUnsafe).
        /// </summary>
        public virtual void FromDataSerie(PointF firstpoint, DataSerie data, MontageTrace trace, MontageDisplayParameter displayParameter, DisplayInfo display)
        {
            throw new NotSupportedException("Display series are filled by the processing side");
        }

        /// <summary>
        /// The samples as differences of neighbours (the first kept as is), as they travel.
        /// </summary>
        protected virtual Array _DiffSamples()
        {
            short[] samples = (short[])_New(Count);
            for (int i = Count - 1; i >= 0; i--)
                samples[i] = (short)(Samples[i] - (i > 0 ? Samples[i - 1] : 0));
            return samples;
        }

        protected virtual void _UndiffSamples()
        {
            for (int i = 1; i < Count; i++)
                Samples[i] = (short)(Samples[i] + Samples[i - 1]);
        }

        public override int GetData(byte[] serialized, int dataStart)
        {
            Array samples = _samples;
            _samples = _DiffSamples();
            try
            {
                return base.GetData(serialized, dataStart);
            }
            finally
            {
                _samples = samples;
            }
        }

        public override int SetData(byte[] serialized, int dataStart)
        {
            int read = base.SetData(serialized, dataStart);
            _UndiffSamples();
            return read;
        }
    }

    /// <summary>
    /// The readouts of a numerically shown trace: physical values, one per update period.
    /// </summary>
    [Serializable]
    public class NumericalDisplaySerie : DisplaySerie
    {
        public NumericalDisplaySerie()
        {
            SerieType = DisplaySerieHeader.SerieTypes.NumericDisplay;
        }

        protected override Array _New(int samples)
        {
            return new double[samples];
        }

        public new double[] Samples
        {
            get { return _samples as double[]; }
        }

        protected override Array _DiffSamples()
        {
            return _samples;
        }

        protected override void _UndiffSamples() { }
    }

    /// <summary>
    /// The display series of one time window, as sent to the viewers.
    /// </summary>
    [Serializable]
    public class DisplayPacket : ATimeSeriesPacket<DisplaySerie, TimeSeriesPacketHeader>
    {
        public DisplayPacket() : base(PacketTypes.DisplayPacket) { }

        public override DisplaySerie this[int index]
        {
            get
            {
                _Alloc(index + 1);
                return Items[index];
            }
            set
            {
                _Alloc(index + 1);
                Items[index] = value;
            }
        }

        protected override void _Alloc(int seriesCount)
        {
            while (Count < seriesCount)
                Add(new DisplaySerie());
        }

        /// <summary>
        /// The trace index of each serie, in serie order.
        /// </summary>
        public int[] GetIndexes()
        {
            return Items.Select(s => (int)s.Index).ToArray();
        }

        /// <summary>
        /// The distinct trace indices, in serie order.
        /// </summary>
        public List<int> TraceIndices
        {
            get { return Items.Select(s => (int)s.Index).Distinct().ToList(); }
        }

        public int TraceCount
        {
            get { return TraceIndices.Count; }
        }

        /// <summary>
        /// Where each signal trace ends (pixels), to start the next packet from; x is NaN for a
        /// trace that drew nothing new. With a display the x wraps round its width.
        /// </summary>
        public Dictionary<int, PointF> GetLastPoints(DisplayInfo display = null)
        {
            Dictionary<int, PointF> points = new Dictionary<int, PointF>();
            foreach (DisplaySerie serie in Items.Where(s => s.SerieType == DisplaySerieHeader.SerieTypes.Display && s.Count > 0))
            {
                double x = serie.Count > 1 && serie.SamplesPrPixel > 0 ? serie.FirstPoint.X + (serie.Count - 1) / serie.SamplesPrPixel : double.NaN;
                if (display != null && display.DisplayWidthPixels > 0 && !double.IsNaN(x))
                    x %= display.DisplayWidthPixels;
                points[serie.Index] = new PointF((float)x, serie.Samples[serie.Count - 1]);
            }
            return points;
        }

        /// <summary>
        /// Builds the display series from a data packet; done by the processing side
        /// (DisplayPacketUnsafe).
        /// </summary>
        public virtual void FromDataPacket(Dictionary<int, PointF> firstPoints, DataPacket dataPacket, Montage montage, DisplayInfo display, AllChannelControl allChannelControl)
        {
            throw new NotSupportedException("Display packets are built by the processing side");
        }

        /// <summary>
        /// The header says which serie class follows.
        /// </summary>
        protected override IPacketItem ConstructItem(int index, byte[] buffer, ref int pos)
        {
            DisplaySerieHeader header = HeaderMarshal.Read<DisplaySerieHeader>(buffer, pos);
            DisplaySerie serie = header.SerieType == DisplaySerieHeader.SerieTypes.NumericDisplay ? new NumericalDisplaySerie() : new DisplaySerie();
            Add(serie);
            pos += serie.SetHeader(buffer, pos);
            return serie;
        }

        public override object Clone()
        {
            DisplayPacket packet = (DisplayPacket)Activator.CreateInstance(GetType());
            packet.CopyDescriptionFrom(this);
            foreach (DisplaySerie serie in this)
                packet.Add((DisplaySerie)serie.Clone());
            return packet;
        }
    }

    /// <summary>
    /// Marks a page boundary in the stream of display packets (IsStartingPage: a new page
    /// starts).
    /// </summary>
    [Serializable]
    public class DisplayPacketNotify : DisplayPacket
    {
        public bool IsStartingPage { get; set; }
    }
}
