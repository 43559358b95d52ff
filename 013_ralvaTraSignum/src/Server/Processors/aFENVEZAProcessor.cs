/*
 * Turns each channel of a data packet into a lower-rate trend channel, using one
 * aFENVEZACalculator per channel that keeps its state between packets. _Process first rebuilds the
 * calculator list through _AllocateCalculators whenever the channel count or a channel's rounded
 * input rate changes. It then fills one output serie per channel at the calculator's output rate
 * and returns all channels in a single packet. Non-data packets, packets with zero or negative
 * duration and exceptions give false and no packets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using log4net;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Data.Packets;

using ralvaTra.Signum.Server.Calc;



namespace ralvaTra.Signum.Server.Processors
{
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
    /// <summary>
    /// Turns each input channel into a lower-rate amplitude-integrated trend channel, one
    /// aFENVEZACalculator per channel, each keeping its own state between packets.
    /// </summary>
    public class aFENVEZAProcessor : AProcessor
    {

        #region Member variables

        Transformation _transformation = null;
        double[] _doubleBuffer = new double[0];
        List<aFENVEZACalculator> _aFENVEZACalculators = new List<aFENVEZACalculator>();
        private static ILog _logger = LogManager.GetLogger(typeof(aFENVEZAProcessor));

        #endregion

        #region Constructors

        public aFENVEZAProcessor()
        {
            LeftMargin = TimeSpan.Zero;
            Delay = TimeSpan.Zero;
            // Stores the type name of TrendFilterProcessor as the default preprocess step.
            _preProcessDefault = $"{typeof(TrendFilterProcessor).ToString()}";
        }
        #endregion


        #region virtual members
        public override bool UpdatePacketSize { get { return false; } }
        #endregion

        #region ovverride members
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {

            try
            {
                if (packetIn.PacketType != PacketTypes.DataPacket)
                {
                    packetsOut = new IPacket[] { };
                    return false;
                }
                DataPacket dataIn = packetIn as DataPacket;
                // A packet with zero or negative duration gives no output and returns false.
                if (dataIn.Duration.TotalSeconds <= 0)
                {
                    packetsOut = new IPacket[] { };
                    return false;
                }

                TimeSpan size = dataIn.Duration;

                var allDataOut = new List<DataPacket>();

                // Must run before the loop, because the loop indexes _aFENVEZACalculators by channel
                // and expects exactly one calculator per input serie.
                _AllocateCalculators(dataIn);



                var dataOut = new DataPacket();
                for (int i = 0; i < dataIn.Count; i++)
                {
                    var aFENVEZACalculator = _aFENVEZACalculators[i];
                    var serieOut = new DataSerie();
                    serieOut.CopyDescriptionFrom(dataIn[i]);

                    // FirstX is one output sample period, so a 2 Hz output starts at 0.5.
                    serieOut.SamplingRate = new SamplingRate( aFENVEZACalculator.GetSamplingRate());
                    serieOut.FirstX =1d/aFENVEZACalculator.GetSamplingRate();
                    // An empty input serie still gets an output buffer sized from the packet
                    // duration, rounded to nearest: 10.3 s at 1 Hz gives (int)10.8 = 10 samples.
                    if (dataIn[i].Samples.Length == 0)
                        serieOut.Alloc((int)(size.TotalSeconds * serieOut.SamplingRate + 0.5));
                    else
                        serieOut.Alloc(aFENVEZACalculator.GetSamplesOut( dataIn[i].Count));

                    _aFENVEZACalculators[i].Calculate(dataIn[i].Samples, serieOut.Samples);

                    dataOut.Add(serieOut);

                }

                // One output packet holds all channels.
                dataOut.Timestamp = dataIn.Timestamp;
                allDataOut.Add(dataOut);

                packetsOut = allDataOut.ToArray();

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including an index error from a channel mismatch, is logged and the
                // packet yields no output.
                _logger.Error(ex);
                packetsOut = new IPacket[] { };
                return false;

            }

        }

        /// <summary>
        /// Keeps the existing calculators only if there is one per serie and each serie's rounded
        /// input rate still matches; otherwise all are disposed and rebuilt, which drops their
        /// accumulated state.
        /// </summary>
        private void _AllocateCalculators(DataPacket dataIn)
        {

            bool allocate = false;
            if ((_aFENVEZACalculators != null) && (_aFENVEZACalculators.Count == dataIn.Count))
            {
                for (int i = 0; i < dataIn.Count; i++)
                {
                    // Adding 0.5 before the int cast rounds positive rates to the nearest integer,
                    // so 255.6 becomes 256; a serie with rate 0 falls back to the packet's base
                    // sampling rate.
                    var inRate = (int)(dataIn[i].SamplingRate + 0.5);
                    if (inRate == 0)
                        inRate = (int)(dataIn.BaseSamplingRate + 0.5);
                    allocate = inRate != _aFENVEZACalculators[i].GetInputSamplingRate();
                    if (allocate)
                    {
                        // One mismatching channel is enough to rebuild every calculator.
                        break;
                    }
                }
            }
            else
                allocate = true;

            if (allocate)
            {
                if (_aFENVEZACalculators != null)
                {
                    foreach (var item in _aFENVEZACalculators)
                    {
                        item.Dispose();
                    }
                }
                _aFENVEZACalculators = new List<aFENVEZACalculator>();
                foreach (DataSerie serie in dataIn)
                {

                    var inSamplingRate = (int)(serie.SamplingRate + 0.5);
                    if (inSamplingRate == 0)
                    {
                        inSamplingRate = (int)(dataIn.BaseSamplingRate + 0.5);

                    }

                    // The output rate comes from Resampler.FindSamplingRate with the rounded input
                    // rate and 8.
                    var outSamplingRate = Resampler.FindSamplingRate(inSamplingRate, 8);

                    aFENVEZACalculator aFENVEZACalculator = new aFENVEZACalculator(inSamplingRate, outSamplingRate);
                    _aFENVEZACalculators.Add(aFENVEZACalculator);
                }
            }
        }

        /// <summary>
        /// So SessionArchive can call this to be sure that the filter filter-buffers are flushed
        /// </summary>
        public override void Reset()
        {

        }

        /// <summary>
        /// Calculators are disposed before the base class so their resources are freed while the
        /// processor is still intact.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (var item in _aFENVEZACalculators)
            {
                item.Dispose();
            }
            base.Dispose(disposing);
        }
        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            // Only transformation info is kept; other info types are ignored.
            if (e.InfoType == InfoTypes.TransformationInfo)
            {
                _transformation = e.Info as Transformation;
            }
        }
        protected override log4net.ILog _GetLogger()
        {
            return _logger;
        }
        #endregion
    }
}
