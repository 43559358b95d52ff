/*
 * Removes artifacts from a block of samples using the wavelet-packet transform inherited from
 * MaWavelets: it transforms the samples, thresholds detail bands and inverts the transform. The
 * transient path first checks that the largest wave stands out from the rest, and only then clips
 * detail bands with heavy tails. The lead-movement path always transforms and thresholds the first
 * band at zero, and clips the next two bands only when their kurtosis is high. Both methods depend
 * on Transform filling the inherited _details and _detailCount before the band loops run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// Artifact cleaner
    /// </summary>
    public class ArtifactCleaner : MaWavelets
    {
        /// <summary>
        /// Callback method for Transient detection/removal
        /// </summary>
        public double[] ProcessTransient(double[] samples, double samplingRate)
        {
            // The depth grows with the sampling rate: 256 Hz gives (int)(4 + 0.5) + 1 = 5, and 512
            // Hz gives (int)(8 + 0.5) + 1 = 9.
            int decomposition = (int)((samplingRate / 64) + 0.5) + 1;

            WaveDetector detector = new WaveDetector();
            detector.MaxFrequency = 50;
            detector.SamplingRate = samplingRate;


            Tuple<double, double, bool, int, double>[] ep = null;
            Tuple<double, double, bool, int, double>[] em = null;

            // The detector fills both arrays; only em is read below. Without any wave (a flat
            // segment) there is nothing to clean, so the input array is returned unchanged.
            detector.Detect(samples, ref ep, ref em);
            if (em.Length == 0)
            {
                return samples;
            }

            double[] amps = new double[em.Length];
            double[] durs = new double[em.Length];

            for (int i = 0; i < em.Length; i++)
            {
                amps[i] = em[i].Item1;
                durs[i] = em[i].Item2;
            }

            double maxAmp = amps.Max();
            double medianAmp = amps.Median();

            List<double> temp = amps.ToList();

            // FindIndex returns the first position holding the maximum, so on ties the earliest
            // wave's duration is used.
            int ixMax = temp.FindIndex(x => x == maxAmp);


            double pAmp = maxAmp / amps.Median(0.7);
            // pAmp compares the largest amplitude with Median(0.7) of all amplitudes, and pAmpDur
            // also divides by that wave's duration, so short, tall waves score high: 200 / 10 /
            // 0.05 = 400.
            double pAmpDur = maxAmp / medianAmp / durs[ixMax];

            // A wave counts as a transient only if both scores pass their limits; otherwise the
            // input array is returned untouched.
            if (pAmp > 7 && pAmpDur > 100)
            {

                Transform(samples, decomposition, WaveletType.Daubechies, WaveletStructure.WaveletPacket);

                bool found = false;

                // Band 0 is skipped, and any other band whose absolute kurtosis exceeds 3, the
                // value for a normal distribution, is clipped at its mean plus three standard
                // deviations.
                for (int i = 1; i < _detailCount; i++)
                {
                    int startX = GetCoeffStart(i);
                    int length = GetCoeffLength(i);
                    double variance = _details.VarianceAbs(startX, length);
                    double mean = _details.MeanAbs(startX, length);

                    double kurtosis = _details.KurtosisAbs(startX, length);

                    if (kurtosis > 3.0)
                    {
                        _details.ThresholdAbs(mean + 3 * Math.Sqrt(variance), startX, length);
                        found = true;
                    }
                }


                // The transform is inverted only if some band was clipped; otherwise the original
                // array is returned.
                if (found)
                {
                    return Invert();
                }
                else
                {
                    return samples;
                }

            }
            else
            {
                return samples;
            }
        }


        /// <summary>
        /// Callback method for Lead Movement removal.
        /// </summary>
        public double[] ProcessLeadMovements(double[] samples, double samplingRate)
        {
            int decomposition = (int)((samplingRate / 64) + 0.5) + 1;

            Transform(samples, decomposition, WaveletType.Daubechies, WaveletStructure.WaveletPacket);

            // At most the first three bands are examined, or fewer if the decomposition yields
            // fewer.
            for (int i = 0; i < Math.Min(_detailCount, 3); i++)
            {
                GetCoeffs(i);
                int startX = GetCoeffStart(i);
                int length = GetCoeffLength(i);

                double median = _details.MedianAbs(startX, length);
                double variance = _details.VarianceAbs(startX, length);
                double mean = _details.MeanAbs(startX, length);

                double kurtosis = _details.KurtosisAbs(startX, length);

                // Band 0 is thresholded at zero whatever its statistics. Band 1 is clipped at mean
                // + 1.5 σ only when its kurtosis exceeds 5, and band 2 at mean + 3 σ only when it
                // exceeds 8.
                if (i == 0)
                {
                    _details.ThresholdAbs(0.0, startX, length);
                }
                else
                {
                    if (i == 1 && kurtosis > 5)
                    {
                        double k1 = 1.5;
                        _details.ThresholdAbs(mean + k1 * Math.Sqrt(variance), startX, length);
                    }
                    else
                    {
                        if (i == 2 && kurtosis > 8)
                        {
                            double k3 = 3.0;
                            _details.ThresholdAbs(mean + k3 * Math.Sqrt(variance), startX, length);
                        }
                    }
                }
            }

            // Unlike the transient path, this one always returns a reconstructed array, even when
            // bands 1 and 2 were left alone.
            return Invert();
        }
    }
}
