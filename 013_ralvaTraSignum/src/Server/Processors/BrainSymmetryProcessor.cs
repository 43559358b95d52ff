using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.TransformationParams;

using log4net;
using log4net.Config;
using log4net.Appender;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Reports left/right symmetry as one value per block. The first half of the series is treated
    /// as one hemisphere and the second half as the other.
    /// </summary>
    public class BrainSymmetryProcessor : PowerSpectrumProcessor
    {

        /// <summary>
        /// Calculates the power spectrum from the PowerSpectrumParameter specified as defined by the original object
        /// </summary>
        /// <param name="dataIn">The input packet</param>
        /// <param name="startSerie">The first input datapacket serie</param>
        /// <param name="serieCount">The number of input series</param>
        /// <param name="sampleStart">When does this source serie start</param>
        /// <param name="outSerie">The serie to be allocated and filled</param>
        protected override int _CalculateSpectrum(DataPacket dataIn, int startSerie, int serieCount, TimeSpan sampleStart, DataSerie outSerie)
        {
            DataSerie tempOutSerie = new DataSerie();
            tempOutSerie.CopyDescriptionFrom(outSerie);

            int halfSerie = serieCount / 2;
            // Each hemisphere gets its own spectrum, finalized separately. The override of
            // _FinalizeSpectrum below does nothing, so these spectra are not normalized.
            int count = base._CalculateSpectrum(dataIn, 0, halfSerie, sampleStart, tempOutSerie);
            base._FinalizeSpectrum(tempOutSerie, count);

            DataSerie tempOutSerie2 = new DataSerie();

            count = base._CalculateSpectrum(dataIn, halfSerie, serieCount, sampleStart, tempOutSerie2);
            base._FinalizeSpectrum(tempOutSerie2, count);

            var samplingRate = new SamplingRate(1, (int)_transformation.BlockSize);
            outSerie.Alloc(1);
            outSerie.SamplingRate = samplingRate;




            // The output is 100 * Mean over the frequency bins of (Mi - Mj)/(Mi+Mj).

            double ratio = 0;
            double freqResolution = _transformation.FrequencyResolution;
            // Bins run from index 1 up to 25 Hz, skipping the DC bin. For example, at 0.5 Hz
            // resolution endFreqIndex is 50, which covers bins 1 to 49.
            int endFreqIndex = (int)(25 / freqResolution + 0.5);
            int spectrumLength = tempOutSerie2.Samples.Length;
            // If the two spectra differ in length, or are empty, the score stays 0.
            if (spectrumLength > 0 && spectrumLength == tempOutSerie.Samples.Length)
            {
                for (int i = 1; i < endFreqIndex; i++)
                {
                    double vi = tempOutSerie2.Samples[i];
                    double vj = tempOutSerie.Samples[i];
                    ratio += (vi - vj) / (vi + vj);
                }
                // This divides by endFreqIndex, not by the endFreqIndex - 1 bins that were summed,
                // and a pair of zero bins gives NaN. The result lies between -100 and 100.
                ratio /= endFreqIndex;
            }
            outSerie.Samples[0] = ratio * 100;

            tempOutSerie.Dispose();
            return 1;
        }

        protected override void _FinalizeSpectrum(DataSerie outSerie, int powerSpectrumCount)
        {
            // we don't normalize - those
        }

        /// <summary>
        /// An odd channel count cannot be split into two equal hemispheres, so the packet is
        /// rejected.
        /// </summary>
        protected override bool _CheckData(DataPacket dataIn)
        {
            if (dataIn.Count % 2 != 0)
            {
                //we should have 2 hemi spheres
                return false;
            }


            return true;
        }

        public BrainSymmetryProcessor() { }
    }
}
