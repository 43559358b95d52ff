/*
 * Turns each time-domain data packet into a series of power spectra, one output packet per
 * fixed-length block of the input. _Process splits the packet's duration into blocks of the
 * transformation's BlockSize, and for each block _CalculateSpectrum takes that slice of every
 * channel, computes a Hann-windowed, linearly detrended FFT power spectrum, and sums the channels
 * into one output serie. _FinalizeSpectrum then divides the sum by the number of channels that
 * contributed. The Transformation that sets block size and frequency resolution arrives through
 * _InfoChanged and must be set before packets are processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix.SignalProc;
using ralvaTra.Signum.Data.Processors;
using Toolbox.PellaNix;
using ralvaTra.Signum.Data;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;

namespace ralvaTra.Signum.Server.Processors
{
    public class PowerSpectrumProcessor : AProcessor
    {
        #region attributes
        /// <summary>
        /// Shared by all instances and also returned by _GetLogger.
        /// </summary>
        protected static ILog _logger = LogManager.GetLogger(typeof(PowerSpectrumProcessor));

        /// <summary>
        /// Set only by _InfoChanged; while it is null, _Process throws on BlockSize, logs the error
        /// and returns false.
        /// </summary>
        protected Transformation _transformation;
        /// <summary>
        /// Scratch buffer reused for each channel's spectrum and reallocated only when the bin
        /// count changes.
        /// </summary>
        protected double[] _spectrumBuffer;
        /// <summary>
        /// Running number of blocks produced across all calls; Reset leaves it unchanged.
        /// </summary>
        protected int _totalBlocks;
        /// <summary>
        /// Copied from the transformation at the start of each _Process call and used by
        /// _CalculateSpectrum to size the FFT.
        /// </summary>
        protected double _freqRes = 1;

        #endregion attributes

        #region constructors

        public PowerSpectrumProcessor()
            : base()
        {
            // Names the trend filter processor type as the default value of the base class's
            // pre-processing setting.
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.TrendFilterProcessor";
        }

        #endregion constructors

        #region protected/private methods

        /// <summary>
        /// Returns false with an empty array for non-data packets, zero or negative duration,
        /// failed _CheckData, or any exception.
        /// </summary>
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

                TimeSpan totalDuration = dataIn.Duration;

                if (totalDuration.TotalSeconds <= 0)
                {
                    packetsOut = new IPacket[] { };
                    return false;
                }

                // check if data packet is valid?
                if (!_CheckData(dataIn)) 
                {
                    packetsOut = new IPacket[] { };
                    return false;
                }

                totalDuration = dataIn.Duration;
                // Ceiling keeps a trailing partial block, e.g. 10.5 s with BlockSize 2 gives
                // ceil(5.25) = 6 blocks starting at 0, 2, 4, 6, 8 and 10 s.
                int fftCount = (int)Math.Ceiling(totalDuration.TotalSeconds / _transformation.BlockSize);

                _freqRes = _transformation.FrequencyResolution;
                List<DataPacket> outPackets = new List<DataPacket>();
                for (int packetIndex = 0; packetIndex < fftCount; packetIndex++)
                {
                    TimeSpan sampleStart = TimeSpan.FromSeconds(packetIndex * _transformation.BlockSize);
                    
                    DataPacket serieOut = new DataPacket();
                    DataSerie outSerie = new DataSerie();
                    // The output takes its description from the first input serie only, even
                    // though it holds the combined spectrum of all channels.
                    outSerie.CopyDescriptionFrom(dataIn[0]);

                    serieOut.Add(outSerie);
                    // Each output packet is stamped with the start time of its block.
                    serieOut.Timestamp = dataIn.Timestamp + sampleStart;
                    
                    // calculate spectrum for all available channels
                    int powerSpectrumCount = _CalculateSpectrum(dataIn, 0, dataIn.Count, sampleStart, outSerie);

                    // finalize the spectrum
                    if (outSerie.Samples.Length != 0)
                    {
                        // With samples present, the summed spectra are turned into their average.
                        _FinalizeSpectrum(outSerie, powerSpectrumCount);
                    }
                    else
                    {
                        // When no channel had samples in this block, an output serie of the same
                        // shape is still built from BaseSamplingRate, so every block yields one
                        // packet.
                        using (Fft64f fft = new Fft64f())
                        {
                            SamplingRate serieSamplingRate = dataIn.BaseSamplingRate;
                            double binRes = fft.GetBinResolution(serieSamplingRate, _freqRes);
                            int nfft = fft.BlockLength(serieSamplingRate, _freqRes);
                            int nbins = fft.BinCount(nfft);

                            // Only the lower half of the bins is kept, the same as for computed
                            // spectra.
                            outSerie.Alloc(nbins/2);
                            SamplingRate dataSampleing = new SamplingRate(nbins/2, (int)_transformation.BlockSize);
                            outSerie.SamplingRate = dataSampleing;
                            // The first x value is one bin resolution.
                            outSerie.FirstX = binRes;

                        }

                    }
                    outPackets.Add(serieOut);
                    
                }

                // Counted after the loop, so blocks from a packet that throws are not added.
                _totalBlocks += fftCount;
                
                packetsOut = outPackets.ToArray();
                return true;
            }
            catch(Exception e) 
            {
                _logger.Error("Error in PowerSpectrumProcessor", e);
                Console.WriteLine(e.ToString());
            }
            packetsOut = new IPacket[] { };
            return false;
        }

        /// <summary>
        /// calculate spectrum for all available channels
        /// </summary>
        /// <param name="dataIn"></param>
        /// <param name="startSerie"></param>
        /// <param name="serieCount"></param>
        /// <param name="sampleStart"></param>
        /// <param name="outSerie"></param>
        /// <returns>power spectrum count</returns>
        protected virtual int _CalculateSpectrum(DataPacket dataIn,
            int startSerie, int serieCount, TimeSpan sampleStart, DataSerie outSerie)
        {
            int powerSpectrumCount = 0;
            // The loop bound is compared as an end index, which matches the call from _Process
            // that passes 0 and dataIn.Count.
            for (int serieIndex = startSerie; serieIndex < serieCount; serieIndex++)
            {
                double[] samples = dataIn[serieIndex].GetSamples(sampleStart, TimeSpan.FromSeconds(_transformation.BlockSize)) as double[];
                if (samples == null || samples.Length == 0)
                {
                    // Channels with no samples in this window are skipped and do not count toward
                    // the average.
                    continue;
                }

                powerSpectrumCount++;

                using (Fft64f fft = new Fft64f())
                {
                    // Linear detrending, no overlap and a Hann window are set on a new FFT object
                    // for every channel.
                    fft.DetrendType = Detrend.Linear;
                    fft.Overlap = 0;
                    fft.Window = WindowType.Hann;

                    SamplingRate serieSamplingRate = dataIn[serieIndex].SamplingRate;
                    double binRes = fft.GetBinResolution(serieSamplingRate, _freqRes);
                    // The FFT length follows from each channel's own sampling rate and the
                    // requested frequency resolution, so channels at different rates can give
                    // different bin counts.
                    int nfft = fft.BlockLength(serieSamplingRate, _freqRes);
                    int nbins = fft.BinCount(nfft);

                    if (_spectrumBuffer == null || _spectrumBuffer.Length != nbins)
                    {
                        _spectrumBuffer = new double[nbins];
                    }

                    fft.PowerSpectrum(samples, _spectrumBuffer, nfft, samples.Length);

                    // The first contributing channel allocates and fills the output; each later
                    // channel is added on top by _DoNextSpectrum.
                    if (outSerie.Count == 0)
                    {
                        SamplingRate dataSampleing = new SamplingRate(nbins / 2, (int)_transformation.BlockSize);
                        outSerie.Alloc(nbins / 2);
                        outSerie.SamplingRate = dataSampleing;
                        outSerie.FirstX = binRes;
                        
                        // Only the first nbins/2 values are copied into the output.
                        Array.Copy(_spectrumBuffer, outSerie.Samples, nbins/2);
                    }
                    else
                    {
                        _DoNextSpectrum(outSerie);
                    }
                }
            }
            return powerSpectrumCount;
        }

        protected override log4net.ILog _GetLogger()
        {
            return _logger;
        }


        /// <summary>
        /// checks if the data is valid 
        /// </summary>
        /// <param name="dataIn"></param>
        /// <returns>true if data is valid</returns>
        protected virtual bool _CheckData(DataPacket dataIn)
        {
            // Returns false for a packet with no series or a zero base sampling rate, and true
            // otherwise.
            if(dataIn.Count == 0)
            {
                return false;
            }
            if (dataIn.BaseSamplingRate == 0)
            {
                _logger.Debug("Trends to not work correctly when BaseSamplingRate is set to 0");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// finalize spectrum
        /// </summary>
        /// <param name="outSerie"></param>
        /// <param name="powerSpectrumCount"></param>
        protected virtual void _FinalizeSpectrum(DataSerie outSerie, int powerSpectrumCount)
        {
            // A zero count is skipped so the division below never divides by zero.
            if (powerSpectrumCount == 0)
            {
                return;
            }

            // Multiplies by the reciprocal, e.g. three summed channels are each scaled by 1/3.
            outSerie.Samples.MulC(1.0 / powerSpectrumCount);
        }

        /// <summary>
        /// add new spectrum to existing
        /// </summary>
        /// <param name="outSerie"></param>
        protected virtual void _DoNextSpectrum(DataSerie outSerie)
        {
            // Adds the latest spectrum element by element to the running sum in the output serie.
            outSerie.Samples.Add(_spectrumBuffer);
        }

        /// <summary>
        /// Does nothing, so the transformation, the buffer and the block count stay as they are.
        /// </summary>
        public override void Reset()
        {
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (e.InfoType == InfoTypes.TransformationInfo)
            {
                // A TransformationInfo that is not a Transformation sets the field to null.
                _transformation = e.Info as Transformation;
            }
        }
        #endregion protected/private methods

        public override bool UpdatePacketSize
        {
            get
            {
                // Always false for this processor.
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Exceptions from base disposal are caught and discarded.
                base.Dispose(disposing);
            }
            catch
            {
            }
        }
    }
}
