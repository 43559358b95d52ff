/*
 * Turns each data packet into burst-suppression measures computed over every channel that runs at
 * the packet's base sampling rate. For each input sample, every channel feeds a low-pass NLEO and
 * a high-pass NLEO. The medians of those outputs, plus the smoothed channel mean, go into a shared
 * BSPStatus, and its ratio, bursts-per-minute, status and inter-burst interval are gathered for
 * that sample along with the low-pass NLEO median. Ratio and bursts-per-minute are then resampled
 * down to one value per block, while the other series keep every block-length-th sample.
 * _InfoChanged must supply the transformation and parameters before packets arrive, and filter
 * state carries over between packets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Data.TransformationParams;
using ralvaTra.Signum.Server.Calc;
using log4net;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Processors
{
    public class BurstSuppressionProcessor : AProcessor
    {
        #region Fields
        private Resampler _resampler;
        private Resampler _burstsPrMResampler;
        /// <summary>
        /// Scratch buffers holding one value per input sample, reused across packets and
        /// reallocated only when the packet's sample count changes.
        /// </summary>
        private double[] _tmpRatioSamples = new double[0];
        private double[] _tmpBPrMSamples = new double[0];
        private double[] _statusSamples = new double[0];
        private double[] _IBISamples = new double[0];
        private double[] _NLEOSamples = new double[0];
        private double[] _tmpBuffer = new double[0];
        private Calc.MovingAverage _average;
        /// <summary>
        /// Low-pass NLEOs, one per channel, in the same order as dataSeries, so index c always
        /// pairs a channel with its own filter state.
        /// </summary>
        private List<Calc.NLEO> _bsNLEOS = new List<Calc.NLEO>();
        /// <summary>
        /// High-pass NLEOs, one per channel; their median becomes the third argument of
        /// BSPStatus.AddSample.
        /// </summary>
        private List<Calc.NLEO> _nleosARtifacts = new List<Calc.NLEO>();
        private static ILog _logger = LogManager.GetLogger(typeof(BurstSuppressionProcessor));
        private BSPStatus _status = null;
        private Transformation _transformation = null;

        private BurstSuppressionParameters _parameters = null;
        #endregion

        public BurstSuppressionProcessor() : base()
        {
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.DerivationProcessor";
        }

        public override bool UpdatePacketSize => false;
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            bool success;
            try
            {
                // Non-data packets, empty packets, packets with no serie at the base rate and
                // packets with zero samples all produce no output and return false.
                if (packetIn.PacketType != PacketTypes.DataPacket)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }
                DataPacket dataIn = packetIn as DataPacket;
                if (dataIn.Duration.TotalSeconds <= 0 || dataIn.Count == 0)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }

                // The first serie at the base rate sets nsamples, and every serie at that rate is
                // read at indices 0 to nsamples-1, so each needs at least that many samples.
                var baseSerie = dataIn.FirstOrDefault(x => (double)x.SamplingRate == dataIn.BaseSamplingRate);
                if (baseSerie == null)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }
                int nsamples = baseSerie.Count;
                if (nsamples==0)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }
                var dataSeries = dataIn.Where(x => (double)x.SamplingRate == dataIn.BaseSamplingRate)
                    .ToList();

                // The filters are rebuilt only when the channel count differs; the first packet
                // always triggers this because the list starts empty.
                if (_bsNLEOS.Count != dataSeries.Count)
                {
                    _InitializeNLEO(dataSeries);
                }

                var l = new List<DataPacket>();
                
                var resultPacket = new DataPacket();
                var spindleRatio = new DataSerie();
                spindleRatio.CopyDescriptionFrom(baseSerie);
                var spindlesPrMin = new DataSerie();
                spindlesPrMin.CopyDescriptionFrom(baseSerie);
                var statusPSerie = new DataSerie();
                statusPSerie.CopyDescriptionFrom(baseSerie);
                var IBIPSerie = new DataSerie();
                IBIPSerie.CopyDescriptionFrom(baseSerie);
                var NLEOPSerie = new DataSerie();
                NLEOPSerie.CopyDescriptionFrom(baseSerie);

                // _resampler is created in _InitializeNLEO, so this call depends on the
                // initialization step above having run at least once.
                var nOut = _resampler.GetSamplesOut(nsamples);

                if (_tmpRatioSamples.Length != nsamples)
                {
                    _tmpRatioSamples = new double[nsamples];
                    _tmpBPrMSamples = new double[nsamples];
                    _statusSamples = new double[nsamples];
                    _IBISamples = new double[nsamples];
                    _NLEOSamples = new double[nsamples];
                }

                // With a 2 s block this gives 0.5 Hz; a non-positive BlockSize falls back to the
                // input base rate.
                double rateOut = 0.0;
                if (_transformation.BlockSize > 0)
                {
                    rateOut = 1.0/_transformation.BlockSize;
                }
                else
                {
                    rateOut = dataIn.BaseSamplingRate;
                }

                // Only the ratio and bursts-per-minute series are allocated, because the
                // resamplers write into their Samples; the other three receive arrays through Add
                // later.
                spindleRatio.SamplingRate = new SamplingRate(rateOut);
                spindleRatio.Alloc(nOut);

                spindlesPrMin.SamplingRate = new SamplingRate(rateOut);
                spindlesPrMin.Alloc(nOut);
                statusPSerie.SamplingRate = new SamplingRate(rateOut);
                IBIPSerie.SamplingRate = new SamplingRate(rateOut);
                NLEOPSerie.SamplingRate = new SamplingRate(rateOut);


                // Each flag bit adds one serie, and the order of these checks fixes the packet's
                // serie order, e.g. SuppressionRatio and Status together give ratio first, then
                // status.
                if ((_parameters.CalculateFlags & (int)BurstOutputFlags.SuppressionRatio) == (int)BurstOutputFlags.SuppressionRatio)
                {
                    resultPacket.Add(spindleRatio);
                }
                if ((_parameters.CalculateFlags & (int)BurstOutputFlags.InterBurstInterval) == (int)BurstOutputFlags.InterBurstInterval)
                {
                    resultPacket.Add(IBIPSerie);
                }
                if ((_parameters.CalculateFlags & (int)BurstOutputFlags.BurstsPrMinute) == (int)BurstOutputFlags.BurstsPrMinute)
                {
                    resultPacket.Add(spindlesPrMin);
                }
                if ((_parameters.CalculateFlags & (int)BurstOutputFlags.Status) == (int)BurstOutputFlags.Status)
                {
                    resultPacket.Add(statusPSerie);
                }
                if ((_parameters.CalculateFlags & (int)BurstOutputFlags.NLEO) == (int)BurstOutputFlags.NLEO)
                {
                    resultPacket.Add(NLEOPSerie);
                }

                resultPacket.Timestamp = dataIn.Timestamp;

                
                for (int i = 0; i < nsamples; i++)
                {
                    double sum = 0;
                    // The buffer is shared by both NLEO passes, so the low-pass median must be
                    // taken before the high-pass loop overwrites it.
                    if (_tmpBuffer.Length != dataSeries.Count)
                    {
                        _tmpBuffer = new double[dataSeries.Count];
                    }
                    for (int c = 0; c < dataSeries.Count; c++)
                    {
                        sum += dataSeries[c][i];
                        _tmpBuffer[c] = _bsNLEOS[c].Add(dataSeries[c][i]);
                    }

                    double tmpNLEO = _tmpBuffer.Median();
                    
                    // The mean across channels is smoothed by a moving average whose window is ten
                    // times the sampling rate, set in _InitializeNLEO.
                    sum /= dataSeries.Count;
                    sum = _average.Add(sum);

                 
                    for (int j = 0; j < dataSeries.Count; j++)
                    {
                        _tmpBuffer[j] = _nleosARtifacts[j].Add(dataSeries[j][i]);
                    }

                    double artifactCount = _tmpBuffer.Median();
                    _status.AddSample(sum, tmpNLEO, artifactCount);

                    _tmpRatioSamples[i] = _status.BurstSuppressionRatio;
                    _tmpBPrMSamples[i] = _status.BurstPrMinute;
                    // The status enum is scaled by ten, so status value 2 is output as 20.
                    _statusSamples[i] = ((int)_status.CurrentStatus) * 10.0;
                    _IBISamples[i] = _status.InterBurstInterval;
                    _NLEOSamples[i] = tmpNLEO;
                }

                _resampler.SampleDown(_tmpRatioSamples, spindleRatio.Samples);
                _burstsPrMResampler.SampleDown(_tmpBPrMSamples, spindlesPrMin.Samples);

                // Samples per block, e.g. 2 s at 256 Hz gives 512, so indices 0, 512, 1024 and
                // 1536 are kept and a 2048-sample packet yields four values.
                int factor = (int)(_transformation.BlockSize * baseSerie.SamplingRate);
                
               
                statusPSerie.Add(_statusSamples.Where((x, i)=>(i%factor == 0)).ToArray());

                IBIPSerie.Add(_IBISamples.Where((x, i) => (i % factor == 0)).ToArray());

                NLEOPSerie.Add(_NLEOSamples.Where((x, i) => (i % factor == 0)).ToArray());
                
                l.Add(resultPacket);
                
                packetsOut = l.ToArray();
                success = true;
            }
            catch (Exception ev)
            {
                _logger.Error(ev);
                packetsOut = new IPacket[0];
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Rebuilds all per-stream state from the first channel's rate: both resamplers, both NLEO
        /// lists, the moving average and a new BSPStatus, so all earlier history is discarded.
        /// </summary>
        void _InitializeNLEO(List<DataSerie> dataIn)
        {
            // One output sample per block, so a 2 s block gives a rate of 0.5 Hz.
            double rateOut = 1.0 / _transformation.BlockSize;
            _resampler = new Resampler(true, 0.5);
            _resampler.Initialize((int)(double)dataIn[0].SamplingRate, rateOut, FilterType.Butterworth);

            _burstsPrMResampler = new Resampler(true, 0.5);
            _burstsPrMResampler.Initialize((int)(double)dataIn[0].SamplingRate, rateOut, FilterType.Butterworth);


            _bsNLEOS.Clear();
            _nleosARtifacts.Clear();
            _average = new Calc.MovingAverage((int)((double)dataIn[0].SamplingRate) * 10);
            // BSPStatus receives the number of samples in one block, e.g. 256 Hz times 2 s gives
            // 512.
            _status = new BSPStatus((double)dataIn[0].SamplingRate * _transformation.BlockSize, _parameters);

            for (int i = 0; i < dataIn.Count; i++)
            {
                // LOW pass NLEO
                var lowPassFilter = new Iir64f();
                // The cutoff argument is 8 divided by the sampling rate, e.g. 8/256 = 0.03125.
                double tmpFreq = 8 / dataIn[i].SamplingRate;
                lowPassFilter.GenLowPass(tmpFreq, 3, 6, IIRFilterType.Butterworth);
                _bsNLEOS.Add(new Calc.NLEO(dataIn[i].SamplingRate, lowPassFilter));

                // HIGHT pass NLEO
                var HighPassFilter = new Iir64f();
                // Here the cutoff argument is 55 divided by the sampling rate, e.g. 55/256 ≈
                // 0.215.
                double tmpFreq2 = 55 / dataIn[i].SamplingRate;
                HighPassFilter.GenHighPass(tmpFreq2, 3, 7, IIRFilterType.Butterworth);
                _nleosARtifacts.Add(new Calc.NLEO(dataIn[i].SamplingRate, HighPassFilter));
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
        }

        /// <summary>
        /// Only TransformationInfo is handled: the transformation's Parameters string is read as
        /// XML into _parameters, and existing filters are kept until the channel count changes.
        /// </summary>
        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (e.InfoType == InfoTypes.TransformationInfo)
            {
                _transformation = e.Info as Transformation;
                BurstSuppressionParameters currentConfig = 
                    new BurstSuppressionParameters(1);
                XmlSerializer x = new XmlSerializer(typeof(BurstSuppressionParameters));
                using (StringReader sr = new StringReader(_transformation.Parameters))
                {
                    _parameters = (BurstSuppressionParameters)x.Deserialize(sr);
                }
            }
        }

        /// <summary>
        /// Any exception from the base Dispose is swallowed.
        /// </summary>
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
