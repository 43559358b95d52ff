/*
 * Turns each data packet into a series of one-value packets, one for each BlockSize seconds of the
 * transformation. Each value is the average across channels of a band power ratio in percent. For
 * each block and channel, a power spectrum at 1 Hz resolution gives the numerator and denominator
 * band powers. The bands come from XML parameters in the transformation info and default to 6–14
 * Hz over 1–20 Hz. A TransformationInfo must arrive before packets are processed, since the block
 * size is read from it.
 */
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Data;
using log4net;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix.SignalProc;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Band limits in Hz for the ratio. The parameterless constructor and the public settable
    /// properties let XmlSerializer build it from the transformation's Parameters string.
    /// </summary>
    public class BandPowerRatioParameters
    {
        public BandPowerRatioParameters()
        {
        }
        public BandPowerRatioParameters(double nlower, double nupper, 
            double dlower, double dupper)
        {
            numeratorLower = nlower;
            numeratorUpper = nupper;
            denumeratorLower = dlower;
            denumeratorUpper = dupper;
        }
        public double denumeratorLower { get; set; }
        public double denumeratorUpper { get; set; }
        public double numeratorLower { get; set; }
        public double numeratorUpper { get; set; }
    }
    public class BandPowerRatioProcessor : AProcessor
    {
        static ILog _logger = LogManager.GetLogger(typeof(BandPowerRatioProcessor));
        Transformation _transformation;
        double _freqRes = 1.0;
        BandPowerRatioParameters _parameters = new BandPowerRatioParameters(6, 14, 1, 20);

        public BandPowerRatioProcessor()
            : base()
        {
            this._preProcessDefault = "ralvaTra.Signum.Server.Processors.TrendFilterProcessor";
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            try
            {
                // Packets that aren't data are dropped: nothing goes out and false is returned.
                if (packetIn.PacketType != PacketTypes.DataPacket)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }
                var inPack = packetIn as DataPacket;
                if (inPack.Duration.TotalSeconds <= 0 || inPack.Count == 0)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }
                var duration = inPack.Duration;
                // The block count is rounded up, so a partial tail gets its own packet. For
                // example, 25 s with BlockSize 10 gives Ceiling(2.5) = 3 packets at offsets 0, 10
                // and 20 s, and the last covers 5 s.
                var numOutpacks = (int)Math.Ceiling(duration.TotalSeconds / _transformation.BlockSize);
                List<DataPacket> outPackets = new List<DataPacket>();
                for (int index = 0; index < numOutpacks; index++)
                {
                    var offset = TimeSpan.FromSeconds(index * _transformation.BlockSize);
                    // Each output packet holds one sample, described like the input's first series
                    // and timed at the block's start.
                    var freq = new SamplingRate(1, (int)_transformation.BlockSize);
                    var op = new DataPacket();
                    var ds = new DataSerie();
                    ds.CopyDescriptionFrom(inPack[0]);
                    op.Add(ds);
                    op[0].SamplingRate = freq;
                    op[0].Alloc(1);
                    op.Timestamp = inPack.Timestamp + offset;
                    List<double> allRatio = new List<double>();
                    for (int i = 0; i < inPack.Count; i++)
                    {
                        var samples = inPack[i].GetSamples(offset, TimeSpan.FromSeconds(_transformation.BlockSize)) as double[];
                        // A channel with no samples in this block is left out of the average.
                        if (samples != null && samples.Length > 0)
                        {
                            Spectrum sp;
                            using (Fft64f fft = new Fft64f())
                            {
                                fft.DetrendType = Detrend.Mean;
                                var fr = inPack[i].SamplingRate;
                                var N = fft.BlockLength(fr, _freqRes);
                                var bins = fft.BinCount(N);
                                var spec = new double[bins];
                                fft.PowerSpectrum(samples, spec, N, samples.Length);
                                sp = new Spectrum(spec, bins, fft.GetBinResolution(fr, _freqRes));
                            }
                            var bnum = sp.BandPower(_parameters.numeratorLower, _parameters.numeratorUpper);
                            var bden = sp.BandPower(_parameters.denumeratorLower, _parameters.denumeratorUpper);
                            // Channels whose denominator power is 1 or less are skipped. Otherwise
                            // the ratio is given in percent: 30 over 120 gives 25.
                            if (bden > 1)
                            {
                                var bpr = bnum * 100 / bden;
                                allRatio.Add(bpr);
                            }
                        }
                    }
                    // If no channel yields a ratio, the sample is left as allocated.
                    if (allRatio.Count > 0)
                    {
                        op[0][0] = allRatio.Average();
                    }
                    outPackets.Add(op);
                }
                {
                    packetsOut = outPackets.ToArray();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any error is logged and produces no packets, with false returned.
                _logger.Error(ex);
                packetsOut = new IPacket[0];
                return false;
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (e.InfoType == InfoTypes.TransformationInfo)
            {
                _transformation = e.Info as Transformation;
                // The XML must deserialize to BandPowerRatioParameters; the parsed limits replace
                // the current ones on each TransformationInfo.
                var serializer = new XmlSerializer(typeof(BandPowerRatioParameters));
                using (var sr = new StringReader(_transformation.Parameters))
                {
                    var p = serializer.Deserialize(sr);
                    _parameters = p as BandPowerRatioParameters;
                }
            }
        }

        public override bool UpdatePacketSize
        {
            get
            {
                return false;
            }
        }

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
    }
}
