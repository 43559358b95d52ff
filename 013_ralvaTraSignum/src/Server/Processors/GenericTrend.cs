/*
 * Downsamples each series of incoming data packets to a trend rate derived from the BlockSize of
 * the current Transformation, producing one output packet per input. The Transformation arrives
 * through _InfoChanged. _resamplers keeps one Resampler per series position between packets, so
 * each series keeps its resampler across calls. The list is rebuilt when the series count changes,
 * and an entry is recreated when the input rate changes. Errors are logged and returned as false
 * with no output packets.
 */
using Grpc.Net.Client;

using log4net;

using System;
using System.Collections.Generic;

using Toolbox.PellaNix;
using Toolbox.Utils;

using System.Linq;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;

using Microsoft.SqlServer.Server;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Resamples every series of the incoming data packets to the trend rate given by the block size of the transformation
    /// </summary>
    public class GenericTrend : AProcessor
    {
        #region Private members
        private static log4net.ILog _logger = LogManager.GetLogger(typeof(GenericTrend));

        /// <summary>
        /// Set only by _InfoChanged. While it is null, the first series of a packet throws when
        /// BlockSize is read, and the catch block returns false.
        /// </summary>
        private ralvaTra.Signum.Data.Transformation _transformation;

        /// <summary>
        /// Last input rate seen. It is shared by all series, so a packet mixing rates recreates the
        /// resampler of each series whose rate differs from the series before it.
        /// </summary>
        private double _inputSamplingrate;
        private double _outputSamplingRate;

        private List<Resampler> _resamplers = new List<Resampler>();
        #endregion

        public GenericTrend() : base()
        {            
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.TrendFilterProcessor";
        }

        /// <summary>
        /// Indicates if process can update the output packet size
        /// </summary>
        public override bool UpdatePacketSize
        {
            get
            {
                return false;
            }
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

                DataPacket dataIn = packetIn as DataPacket;

                // Packets with no duration or no series produce nothing and report false.
                if (dataIn.Duration.TotalSeconds <= 0 ||  dataIn.Count == 0)
                {
                    packetsOut = new IPacket[0];
                    return false;
                }

                TimeSpan duration = dataIn.Duration;

                var packetList = new List<DataPacket>();
                var dataOut = new DataPacket();
                packetList.Add(dataOut);

                // Must run before the loop so that _resamplers[i] exists for every index i.
                _CheckResamplersList(dataIn);

                for (int i = 0; i < dataIn.Count; i++)
                {
                    DataSerie seriesOut = new DataSerie();
                    seriesOut.CopyDescriptionFrom(dataIn[i]);

                    var numberOfInputSamples = dataIn[i].Count;

                    // A rate of 0 always takes this branch, so the output rate is recomputed for
                    // every such series.
                    if (dataIn[i].SamplingRate != _inputSamplingrate || dataIn[i].SamplingRate == 0)
                    {
                        _inputSamplingrate = dataIn[i].SamplingRate;

                        if (_transformation.BlockSize > 0)
                        {
                            // A BlockSize of 2 seconds gives an output rate of 0.5 Hz, which is
                            // one trend point per block.
                            _outputSamplingRate = 1 / _transformation.BlockSize;

                            if (_transformation.BlockSize < 1)
                            {
                                // Block sizes under one second exceed 1 Hz, so the rate is
                                // replaced by one the Resampler can reach from the input rate.
                                _outputSamplingRate = Resampler.FindSamplingRate((int)dataIn[i].SamplingRate, (int)_outputSamplingRate);
                            }
                        }
                        else
                        {
                            // A non-positive BlockSize keeps the packet's base rate.
                            _outputSamplingRate = dataIn.BaseSamplingRate;

                        }

                        // The old resampler was built for the previous rates, so it is disposed
                        // and rebuilt below.
                        if (_resamplers[i] != null)
                        {
                            _resamplers[i].Dispose();
                            _resamplers[i] = null;
                        }
                    }

                    // Fallback count for series with no sampling rate. For example, 10 s with
                    // BlockSize 2 gives 5 samples. Series with a rate replace it with the
                    // resampler's count.
                    int numberOfOutputSamples = (int)(dataIn.Duration.TotalSeconds / _transformation.BlockSize);

                    if (dataIn[i].SamplingRate > 0)
                    {
                        if (_resamplers[i] == null)
                        {
                            _resamplers[i] = new Resampler(true);
                            _resamplers[i].Initialize(dataIn[i].SamplingRate, _outputSamplingRate);
                        }

                        numberOfOutputSamples = _resamplers[i].GetSamplesOut(numberOfInputSamples);
                    }

                    if (numberOfOutputSamples > 0)
                    {
                        seriesOut.SamplingRate = new SamplingRate(_outputSamplingRate);


                        seriesOut.Alloc(numberOfOutputSamples);
                        dataOut.Add(seriesOut);
                        dataOut.Timestamp = dataIn.Timestamp;

                        // The first output point sits one output period in. At 0.5 Hz that is 2 s.
                        seriesOut.FirstX = 1 / _outputSamplingRate;
                        dataOut.Duration = duration;
                       

                        // A series with rate 0 has no resampler, so its allocated samples stay as
                        // Alloc left them.
                        if (_resamplers[i] != null)
                        {
                            _resamplers[i].SampleDown(dataIn[i].Samples, seriesOut.Samples);
                        }
                    }

                   
                }

                packetsOut = packetList.ToArray();
                return true;
            }
            catch(Exception e)
            {
                _logger.Error(e);
                packetsOut = new IPacket[0];
                return false;
            }
        }

        private void _CheckResamplersList(DataPacket dataIn)
        {
            // Rebuilding happens only when the series count changes. All resamplers are disposed,
            // and the slots are refilled with nulls for lazy creation in _Process.
            if (_resamplers.Count != dataIn.Count)
            {
                foreach(var r in _resamplers)
                {
                    if (r != null)
                    {
                        r.Dispose();
                    }
                }
                _resamplers.Clear();

                for (int i = 0; i<dataIn.Count; i++)
                {
                    _resamplers.Add(null);
                }
            }
        }

        public override void Reset()
        {
            
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (e.InfoType == InfoTypes.TransformationInfo)
            {
                _transformation = e.Info as ralvaTra.Signum.Data.Transformation;
            }
        }

        protected override log4net.ILog _GetLogger()
        {
            return _logger;
        }
    }
}
