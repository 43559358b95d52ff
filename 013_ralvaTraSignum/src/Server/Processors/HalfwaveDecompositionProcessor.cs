/*
 * Breaks signal data packets into detected waves and reduces each data packet to one
 * median-amplitude value per time block. Both classes are AProcessor stages and work on packets
 * handed to _Process. Each names a predecessor stage through _preProcessDefault, which a
 * PullProcessor uses to build its chain. HalfwaveDecompositionProcessor reuses one HalfWaveWrapper
 * and one WaveDetector for every packet, resetting their sampling rate each time.
 * MedianAmplitudeProcessor builds a fresh WaveDetector per channel and block, and it can only run
 * once a Transformation has arrived through _InfoChanged.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Turns each DataPacket into a HalfwavePacket holding the half-waves and amplitude waves that
    /// WaveDetector finds in every series.
    /// </summary>
    public class HalfwaveDecompositionProcessor : AProcessor
    {
        /// <summary>
        /// Kept for the processor's lifetime and disposed in Dispose; each series of each packet is
        /// added to it.
        /// </summary>
        private  HalfWaveWrapper _halfwave = null;
        /// <summary>
        /// Shared detector whose SamplingRate is overwritten at the start of every _Process call.
        /// </summary>
        private  WaveDetector _detector = null;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(HalfwaveDecompositionProcessor));

        public HalfwaveDecompositionProcessor()
        {
            // Named as a type string so that a PullProcessor built from this stage alone puts this
            // filter stage in front of it.
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.FilterProcessor";
            _halfwave = new HalfWaveWrapper();
            // The wrapper is limited to 0.5–30 Hz, and the detector below uses the same 30 Hz
            // upper bound.
            _halfwave.SetFrequencyRange(0.5, 30);
            _detector = new WaveDetector();
            _detector.MaxFrequency = 30;
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // Packets of any other type give no output, and false tells the caller to drop them.
            if (packetIn.PacketType != PacketTypes.DataPacket)
            {
                packetsOut = new IPacket[0];
                return false;
            }
            DataPacket dp = packetIn as DataPacket;
            var res = new HalfwavePacket();
            // Set per packet rather than in the constructor, because the rate is only known from
            // the incoming packet.
            _halfwave.SetSamplingRate(dp.BaseSamplingRate);
            _detector.SamplingRate = dp.BaseSamplingRate;
            // Each input series gives two output series, so an input of 3 series yields 6, ordered
            // half-waves then amplitude waves for each.
            foreach (DataSerie serie in dp)
            {
                HalfwaveSerie hw = new HalfwaveSerie(serie.Samples);
                _halfwave.Add(serie.Samples);
                var halfWaves = new Tuple<double, double, bool, int, double>[0];
                var amplitudeWaves = new Tuple<double, double, bool, int, double>[0];
                // Both arrays are replaced through ref; the empty starting arrays only give the
                // detector non-null arguments.
                _detector.Detect(serie.Samples, ref halfWaves, ref amplitudeWaves);
                HalfwaveSerie hwa = new HalfwaveSerie(serie.Samples);
                foreach (var item in amplitudeWaves)
                {
                    hwa.Add(new HalfwaveItem(item.Item1, item.Item2, item.Item3, item.Item4, item.Item5));
                }
                foreach (var item in halfWaves)
                {
                    hw.Add(new HalfwaveItem(item.Item1, item.Item2, item.Item3, item.Item4, item.Item5));
                }
                // This add order fixes the pair layout that readers of the HalfwavePacket rely on.
                res.Add(hw);
                res.Add(hwa);
                hw.SamplesSamplingRate = serie.SamplingRate;
            }
            // The output covers the same time span as the input packet.
            res.Timestamp = (packetIn as DataPacket).Timestamp;
            res.Duration = (packetIn as DataPacket).Duration;

            packetsOut = new IPacket[] { res };
            return true;
        }

        protected override log4net.ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
        }
        #region IDisposable Members
        /// <summary>
        /// Exceptions from disposing the wrapper or the base class are swallowed, and both fields
        /// are cleared in finally whatever happens.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_halfwave != null)
                    {
                        _halfwave.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
            catch
            {
            }
            finally
            {
                _detector = null;
                _halfwave = null;
            }

        }
        #endregion
    }

    /// <summary>
    /// Reduces each data packet to one packet per block of BlockSize seconds, each holding a single
    /// averaged amplitude sample.
    /// </summary>
    public class MedianAmplitudeProcessor : AProcessor
    {
        /// <summary>
        /// Stays null until a TransformationInfo reaches _InfoChanged; _Process reads BlockSize
        /// from it.
        /// </summary>
        private Transformation _transformation;
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MedianAmplitudeProcessor));

        public MedianAmplitudeProcessor()
        {
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.TrendFilterProcessor";
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            try
            {
                if (packetIn.PacketType != PacketTypes.DataPacket)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }
                DataPacket dp = packetIn as DataPacket;

                // An empty or zero-length packet produces nothing, so later steps never index an
                // empty packet.
                if (dp.Duration.TotalSeconds <= 0 || dp.Count == 0)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }

                var duration = dp.Duration;

                // Rounded up so a partial tail still gets a block: a 65 s packet with BlockSize 30
                // gives 3 blocks, at offsets 0, 30 and 60 s, the last covering 5 s.
                var bigPackets = (int)Math.Ceiling(duration.TotalSeconds / (_transformation.BlockSize));

                var res = new System.Collections.Generic.List<DataPacket>();
                for (int idx = 0; idx < bigPackets; idx++)
                {
                    var offset = TimeSpan.FromSeconds(idx * _transformation.BlockSize);

                    var medians = new System.Collections.Generic.List<double>();
                    for (int ch = 0; ch < dp.Count; ch++)
                    {
                        // Channels with no samples in this block are skipped and add no median.
                        var data = dp[ch].GetSamples(offset, TimeSpan.FromSeconds(_transformation.BlockSize)) as double[];
                        if (data == null || data.Length == 0)
                            continue;
                        var frequency = dp[ch].SamplingRate;
                        // Built fresh for each channel and block, with a 20 Hz limit and the
                        // channel's own sampling rate.
                        var detector = new Toolbox.PellaNix.WaveDetector();
                        detector.MaxFrequency = 20;
                        detector.SamplingRate = frequency;
                        Tuple<double, double, bool, int, double>[] halfWaves = null;
                        Tuple<double, double, bool, int, double>[] ampWaves = null;
                        detector.Detect(data, ref halfWaves, ref ampWaves);
                        // Item1 of each amplitude tuple is used as the amplitude, and missing
                        // tuples count as 0.
                        double[] values = new double[ampWaves.Length];
                        for (int i = 0; i < ampWaves.Length; i++)
                        {
                            if (ampWaves[i] == null)
                                values[i] = 0;
                            else
                                values[i] = ampWaves[i].Item1;
                        }
                        medians.Add(values.Median(0.9));
                    }
                    var packetOut = new DataPacket();
                    var ds = new DataSerie();
                    ds.CopyDescriptionFrom(dp[0]);
                    packetOut.Add(ds);
                    // One sample per block, so a block size of 30 gives a rate of 1 sample per 30
                    // s. The block size is kept to the millisecond, so 0.5 gives 2 Hz.
                    packetOut[0].SamplingRate = new SamplingRate(1000, (int)Math.Round(_transformation.BlockSize * 1000));
                    packetOut[0].Alloc(1);
                    if (medians.Count > 0)
                        packetOut[0][0] = medians.Average();
                    // Each output packet starts where its block starts in the input.
                    packetOut.Timestamp = dp.Timestamp + offset;
                    res.Add(packetOut);
                }
                packetsOut = res.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                // Logged here and rethrown, so the calling PullProcessor logs it again and passes
                // it on.
                _logger.Error(ex);
                throw;
            }
        }

        protected override log4net.ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            // Other kinds of info are ignored.
            if (e.InfoType == InfoTypes.TransformationInfo)
            {
                _transformation = e.Info as Transformation;
            }
        }

        /// <summary>
        /// False keeps PullProcessor from shifting or padding the one-sample block packets.
        /// </summary>
        public override bool UpdatePacketSize => false;

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            catch
            {
            }
        }
        #endregion
    }
}
