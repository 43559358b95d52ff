using System;

using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using Toolbox.PellaNix.SignalProc;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Turns each data packet into one SpectrumPacket with the power spectrum of every trace,
    /// computed as set by the SpectrumInfo (detrend, window, frequency resolution, overlap).
    /// </summary>
    public class SpectrumProcessor : AProcessor
    {
        #region attributes
        protected static ILog _logger = LogManager.GetLogger(typeof(SpectrumProcessor));

        protected SpectrumInfo _spectrumInfo;
        #endregion attributes

        #region constructors

        public SpectrumProcessor()
            : base()
        {
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.FilterProcessor";
        }

        #endregion constructors

        #region protected/private methods

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // Only spectra leave this processor: info packets from the chain are dropped, so the
            // first packet a reader gets is a spectrum.
            if (packetIn.PacketType != PacketTypes.DataPacket)
            {
                packetsOut = new IPacket[] { };
                return false;
            }

            DataPacket dataIn = packetIn as DataPacket;
            SpectrumPacket spectrumOut = new SpectrumPacket();
            spectrumOut.Timestamp = dataIn.Timestamp;
            spectrumOut.Duration = dataIn.Duration;

            for (int serieIndex = 0; serieIndex < dataIn.Count; serieIndex++)
            {
                DataSerie serieIn = dataIn[serieIndex];
                SpectrumSerie serieOut = new SpectrumSerie();
                serieOut.Name = serieIn.Name;
                serieOut.SeriesDescriptionId = serieIn.SeriesDescriptionId;
                serieOut.Index = serieIn.Index;
                serieOut.Duration = dataIn.Duration;

                // A trace without samples (switched off or not derivable) keeps its place with an
                // empty spectrum.
                if (serieIn.Count > 0 && serieIn.SamplingRate > 0)
                {
                    using (Fft64f fft = new Fft64f())
                    {
                        // Both enums list their members in the same order (Average is Mean).
                        fft.DetrendType = (Detrend)(int)_spectrumInfo.DetrendType;
                        fft.Window = (WindowType)(int)_spectrumInfo.WindowType;
                        fft.Overlap = _spectrumInfo.Overlap;

                        double samplingRate = serieIn.SamplingRate;
                        int nfft = fft.BlockLength(samplingRate, _spectrumInfo.FrequencyResolution);
                        int nbins = fft.BinCount(nfft);
                        double[] power = new double[nbins];
                        fft.PowerSpectrum(serieIn.Samples, power, nfft, serieIn.Count);

                        // The block is zero padded to 2 * nbins points, so bin k lies at
                        // k * rate / (2 * nbins) and the last bin just below Nyquist.
                        serieOut.FrequencyResolution = samplingRate / (2 * nbins);
                        serieOut.Spectrum = power;
                    }
                }
                spectrumOut.Add(serieOut);
            }

            packetsOut = new IPacket[] { spectrumOut };
            return true;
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
            if (e.InfoType == InfoTypes.SpectrumInfo)
            {
                _spectrumInfo = e.Info as SpectrumInfo;
            }
        }
        #endregion protected/private methods
    }
}
