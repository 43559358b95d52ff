/*
 * Computes a spectrum difference between the two halves of a packet's series. The first half's
 * spectrum goes into a temporary serie and a second base calculation starting at the midpoint goes
 * into the output; each is finalized right away by the base class. The left spectrum is then
 * subtracted from the output in place. When either side yields no samples, the output is instead
 * sized and labelled from the FFT settings.
 */
using System;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Processors
{
    public class RelativeAsymmetryProcessor : PowerSpectrumProcessor
    {
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            return base._Process(packetIn, out packetsOut);
        }

        /// <summary>
        /// Does nothing because _CalculateSpectrum already finalizes both halves through the base
        /// class.
        /// </summary>
        protected override void _FinalizeSpectrum(DataSerie outSerie, int powerSpectrumCount)
        {
        }

        protected override int _CalculateSpectrum(DataPacket dataIn, int startSerie, int serieCount, TimeSpan sampleStart, DataSerie outSerie)
        {
            var leftR = new DataSerie();
            leftR.CopyDescriptionFrom(outSerie);

            // Integer division: with 8 series, half is 4, so the left call covers series 0–3 and
            // the second call starts at index 4.
            var half = serieCount / 2;
            var n = base._CalculateSpectrum(dataIn, 0, half, sampleStart, leftR);
            base._FinalizeSpectrum(leftR, n);

            n = base._CalculateSpectrum(dataIn, half, serieCount, sampleStart, outSerie);
            base._FinalizeSpectrum(outSerie, n);

            // An empty half leaves nothing to subtract, so the output is given binCount / 2
            // samples with the FFT's bin resolution as FirstX.
            if (outSerie.Samples.Length == 0 || leftR.Samples.Length == 0)
            {
                // Fft to compute the bin resolution
                using (var fft = new Fft64f())
                {
                    var fs = dataIn.BaseSamplingRate;
                    var binResolution = fft.GetBinResolution((double)fs, _freqRes);
                    var blockLength = fft.BlockLength((double)fs, _freqRes);
                    var binCount = fft.BinCount(blockLength);

                    outSerie.Alloc(0);
                    outSerie.Alloc(binCount / 2);

                    var samplingRate = new SamplingRate(binCount / 2, (int)this._transformation.BlockSize);
                    outSerie.SamplingRate = samplingRate;
                    outSerie.FirstX = binResolution;
                }
            }
            else
            {
                // Subtracts the left spectrum from the output in place.
                outSerie.Samples.Sub(leftR.Samples);
            }

            leftR.Dispose();

            // Reports one spectrum regardless of how many the base calls counted.
            return 1;
        }

        protected override bool _CheckData(DataPacket dataIn)
        {
            // An odd count would leave the halves unequal, so such packets are rejected.
            if ((dataIn.Count % 2) != 0) return false;

            return true;
        }
    }
}
