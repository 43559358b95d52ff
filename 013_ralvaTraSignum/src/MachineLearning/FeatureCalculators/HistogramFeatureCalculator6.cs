/*
 * Turns one data packet into a feature vector: a wave histogram of C3-M2, a normalized correlation
 * of the two filtered eye channels, seven autoregressive damping values and one spindle score,
 * appended in that order. Each block filters its channels through FilterSingleChannel, cuts them
 * into windows and fits an autoregressive model per window, reading frequencies from the angles of
 * the model's roots. The base class clears the histograms before every packet, but _lastAlpha
 * carries over between calls, so one damping feature depends on the order in which packets arrive.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    /// <summary>
    /// Each packet yields the histogram feature count plus nine values, and a scaling table passed
    /// to HistogramFeaturesProvider needs an entry for each of them.
    /// </summary>
    public class HistogramFeatureCalculator6 : AHistogramFeatureCalculatorBase
    {
        #region Properties 
        public override Guid FeatureCalculatorId => Data.FeatureCalculators.SleepFeature7;
        #endregion

        /// <summary>
        /// Reference model for _ItakuraDistance, which measures every window against it; 256 sits
        /// in the argument slot where the other models here pass the series sampling rate.
        /// </summary>
        private Toolbox.PellaNix.SignalProc.AutoRegressive _arSigma = new Toolbox.PellaNix.SignalProc.AutoRegressive(8, 2, 256);
        /// <summary>
        /// Shared by both eye channels so that E1-M2 and E2-M1 pass through the same filter before
        /// their correlation is taken.
        /// </summary>
        private ralvaTra.Signum.Data.Filter _eogFilter = new ralvaTra.Signum.Data.Filter(3, 0.1, 6.0);
        #region Private methods
        /// <summary>
        /// Occipital alpha damping of the previous packet; it starts at 0, so the first packet's
        /// damping change equals its own alpha damping.
        /// </summary>
        private double _lastAlpha;
        /// <summary>
        /// Built once by _CreateHisto from the base constructor and cleared by _ResetHisto before
        /// each packet.
        /// </summary>
        private HistogramContainer _histo1, _histo1_1, _histo2, _histo3;
        /// <summary>
        /// Reads one value per line with Double.Parse under the current culture; a blank or
        /// non-numeric line throws FormatException and ends the load.
        /// </summary>
        public static double[] Read(string path)
        {
            using (System.IO.StreamReader reader = new System.IO.StreamReader(System.IO.File.Open(path, System.IO.FileMode.Open)))
            {
                var xValues = new List<double>();
                while (!reader.EndOfStream)
                {
                    var value = Double.Parse(reader.ReadLine());
                    xValues.Add(value);
                }

                return xValues.ToArray();
            }
        }

        protected override double[] _CalculateFeatures(ralvaTra.Signum.Data.Packets.IPacket packet)
        {
            // The casts use as, so a packet that is not a DataPacket, or a missing C3-M2 channel,
            // fails with a NullReferenceException on first use.
            var fenvezaSerie = (packet as DataPacket).Find("C3-M2") as DataSerie;
            var occSerie = (packet as DataPacket).Find("O1-M2");
            var xEogSerie = (packet as DataPacket).Find("E1-M2") as DataSerie;
            var yEogSerie = (packet as DataPacket).Find("E2-M1") as DataSerie;
            var result = new List<double>();
            using (var filter = new FilterSingleChannel())
            {
                DataSerie filtered = new DataSerie();
                filtered.Alloc(fenvezaSerie.Count);
                filter.Filter = new ralvaTra.Signum.Data.Filter(3, 10, 20);
                filter.FilterSerie(fenvezaSerie, filtered);
                // _histo3 gets one entry per negative-then-non-negative run of the C3-M2 samples
                // as stored in the packet.
                this._CountWaves(fenvezaSerie.Samples, fenvezaSerie.SamplingRate, this._histo3);

                // The histogram features come first, so every later feature's index shifts with
                // their count.
                result.AddRange(this._histo3.Feature);

                // A fresh DataSerie per channel lets xSignal keep the E1-M2 result while E2-M1 is
                // filtered.
                filtered = new DataSerie();
                filtered.Alloc(xEogSerie.Count);
                filter.Filter = _eogFilter;
                filter.FilterSerie(xEogSerie, filtered);
                var xSignal = filtered.Samples;
                filtered = new DataSerie();
                filtered.Alloc(yEogSerie.Count);
                filter.Filter = _eogFilter;
                filter.FilterSerie(yEogSerie, filtered);
                var ySignal = filtered.Samples;
                // n comes from the E1-M2 length, and ySignal is assumed to be at least as long.
                var n = xSignal.Length;
                var sumX = xSignal.Sum(0, n);
                var sumY = ySignal.Sum(0, n);
                // Single-pass Pearson correlation: n·Σxy − Σx·Σy over the product of the two
                // spread terms. A flat channel makes both numerator and one root zero, and rho
                // becomes NaN.
                var numerator = n * xSignal.DotProd(ySignal) - sumX * sumY;
                var denominator = Math.Sqrt((n * xSignal.Sum(x => x * x) - sumX * sumX)) * Math.Sqrt((n * ySignal.Sum(x => x * x) - sumY * sumY));
                var rho = numerator / denominator;
                var rhoNormalized = (rho + 1.0) / 2.0; // -1...1 => 0...1   
                // For example, rho = −0.6 gives 0.2, and rho = 1 gives 1.
                result.Add(rhoNormalized);

                // Seven damping values and then one spindle score close the vector.
                result.AddRange(this._DampingFactors(packet as DataPacket));
                result.AddRange(this._Spindles(packet as DataPacket));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Spindle score over 480 one-second windows that advance by 16 samples, with the central
        /// channel tested against the occipital one in each window.
        /// </summary>
        private IEnumerable<double> _Spindles(DataPacket dataPacket)
        {
            try
            {
                var fenvezaSerie = dataPacket.Find("C3-M2") as DataSerie;
                var occSerie = dataPacket.Find("O1-M2") as DataSerie;
                var fFENVEZASerie = new DataSerie();
                var fOccSerie = new DataSerie();


                using (FilterSingleChannel filter = new FilterSingleChannel())
                {
                    fFENVEZASerie.Alloc(fenvezaSerie.Count);
                    filter.Filter = new ralvaTra.Signum.Data.Filter(3, 5, 30);
                    filter.FilterSerie(fenvezaSerie, fFENVEZASerie);

                    fOccSerie.Alloc(occSerie.Count);
                    filter.Filter = new ralvaTra.Signum.Data.Filter(3, 5, 30);
                    filter.FilterSerie(occSerie, fOccSerie);
                }


                // One model serves both channels, and each Estimate replaces the previous fit, so
                // peaksEGG must be built before the occipital Estimate.
                using (var ar8 = new Toolbox.PellaNix.SignalProc.AutoRegressive(8, 2, fenvezaSerie.SamplingRate))
                {
                    double occurance = 0;
                    for (int i = 0; i < 480; i++)
                    {
                        // Window i starts at sample 16·i and spans one second of samples; near the
                        // end of the data Take returns fewer samples, and the length check below
                        // skips that window.
                        double[] subFENVEZA = fFENVEZASerie.Samples
                            .Skip(16 * i)
                            .Take((int)fenvezaSerie.SamplingRate)
                            .ToArray();
                        double[] subOCC = fOccSerie.Samples
                          .Skip(16 * i)
                          .Take((int)occSerie.SamplingRate)
                          .ToArray();

                        if (subFENVEZA.Length >= (int)fenvezaSerie.SamplingRate && subOCC.Length >= (int)occSerie.SamplingRate)
                        {
                            ar8.Estimate(subFENVEZA);
                            var fEEGR = new List<double>();
                            var fEEGI = new List<double>();
                            var peaksEGG = new Peaks(ar8.GetPeaks(fEEGR, fEEGI), fEEGR, fEEGI);
                            ar8.Estimate(subOCC);
                            var fOmesR = new List<double>();
                            var fOmesI = new List<double>();
                            var peaksO = new Peaks(ar8.GetPeaks(fOmesR, fOmesI), fOmesR, fOmesI);

                            // A window counts when the central peak picked by SelectMax(11, 17)
                            // has damping above 0.93 and either its frequency exceeds 12.5, or
                            // SelectClosest on the occipital peaks returns more than 1, or its
                            // power exceeds that of the selected occipital peak.
                            if (peaksEGG.SelectMax(11, 17) && peaksEGG.Selected.Damping > 0.93 && (peaksEGG.Selected.Frequency > 12.5 || peaksO.SelectClosest(peaksEGG.Selected.Frequency) > 1 || peaksEGG.Selected.Power > peaksO.Selected.Power))
                                occurance += peaksEGG.Selected.Damping * (1 / 16.0);

                        }
                    }

                    return new double[] { occurance };
                }
            }
            catch (Exception ex)
            {
                // Any exception during filtering or fitting yields a single 0 instead of
                // propagating, so the feature vector keeps its length.
                return new double[1];
            }
        }


        /// <summary>
        /// Ten AR band features of C3-M2: the series is filtered, downsampled by 2 and cut into up
        /// to 15 back-to-back 8-second windows, and ArfeatureList summarizes the windows after
        /// dropping artifacts.
        /// </summary>
        private IEnumerable<double> _Gardar(DataPacket dataPacket)
        {
            var fenvezaSerie = dataPacket.Find("C3-M2") as DataSerie;
            DataSerie filtered = new DataSerie();
            double[] bandPowers = new double[10];

            using (var filter = new FilterSingleChannel())
            {

                filtered.Alloc(fenvezaSerie.Count);
                filter.Filter = new ralvaTra.Signum.Data.Filter(3, 0.5, 30);
                filter.FilterSerie(fenvezaSerie, filtered);
            }

            int startOffset = 0;
            double[] sampleDown = filtered.Samples.SampleDown(2, ref startOffset);
            // The windowing treats the downsampled data as 128 samples per second whatever the
            // packet rate, so each window is 8 × 128 = 1024 samples.
            double samplingRate = 128;

            ArfeatureList arList = new ArfeatureList();
            int timeStep = 8;
            using (Toolbox.PellaNix.SignalProc.AutoRegressive ar8 = new Toolbox.PellaNix.SignalProc.AutoRegressive(8, 2, samplingRate))
            {
                for (int jj = 0; jj < 15; jj++)
                {
                    ARfeature arFeat = new ARfeature();
                    double[] currentTimeStep = sampleDown.Skip(jj * timeStep * (int)samplingRate).Take(timeStep * (int)samplingRate).ToArray();

                    // A short trailing window is skipped rather than padded.
                    if (currentTimeStep.Length >= ((int)samplingRate) * timeStep)
                    {
                        ar8.Estimate(currentTimeStep);
                        arFeat.variance = ar8.ErrorVariance;

                        double peakPower = 0;
                        double peakPowerfrequency = 0;
                        arFeat.dominantFrequency = ar8.DominantFrequency(.25, 30, ref peakPower, ref peakPowerfrequency);
                        arFeat.peakPower = peakPower;

                        List<double> freqs = new List<double>(), powers = new List<double>();
                        var peaks = ar8.GetPeaks(freqs, powers);

                        for (int ii = 0; ii < peaks.Count; ii++)
                        {
                            var currentFreq = peaks[ii];
                            var currentPower = freqs[ii] / peakPower;
                            if (0.2 <= currentFreq && currentFreq < 2)
                                arFeat.delta1 += currentPower;
                            else if (2 <= currentFreq && currentFreq < 4)
                                arFeat.delta2 += currentPower;
                            else if (4 <= currentFreq && currentFreq < 7)
                                arFeat.theta += currentPower;
                            else if (7 <= currentFreq && currentFreq < 12)
                                arFeat.alpha += currentPower;
                            else if (12 <= currentFreq && currentFreq < 30)
                                arFeat.beta += currentPower;
                        }
                        arList.Add(arFeat);
                    }
                }
            }
            // Slot 0 holds 1 if artifacts were flagged and 0 if not; slots 1 to 9 copy the list
            // summaries.
            arList.DropArtifacts();
            bandPowers[0] = (arList.Artifact) ? 1.0 : 0.0;
            bandPowers[1] = arList.Variance;
            bandPowers[2] = arList.DominantFrequency;
            bandPowers[3] = arList.Delta1;
            bandPowers[4] = arList.Delta2;
            bandPowers[5] = arList.Theta;
            bandPowers[6] = arList.Alpha;
            bandPowers[7] = arList.Sigma;
            bandPowers[8] = arList.Beta;
            bandPowers[9] = arList.PeakPower;


            return bandPowers;
        }

        /// <summary>
        /// Itakura distance of half-overlapping one-second C3-M2 windows from the _arSigma
        /// reference model.
        /// </summary>
        private IEnumerable<double> _ItakuraDistance(DataPacket packet)
        {
            var serie = packet.Find("C3-M2") as DataSerie;

            var data = new double[1];
            var winLengthInSec = 1.0;
            var arOrder = 2;

            var windowLength = (int)(winLengthInSec * serie.SamplingRate);
            var iterationNo = _CalculateNoIterations(serie.Samples.Length, windowLength, arOrder);

            var slices = new double[windowLength];

            using (var filter = new FilterSingleChannel())
            {
                DataSerie serieFiltered = new DataSerie();
                serieFiltered.Alloc(serie.Count);
                filter.Filter = new ralvaTra.Signum.Data.Filter(3, 0.5, 35);
                filter.FilterSerie(serie, serieFiltered);

                using (var ar = new Toolbox.PellaNix.SignalProc.AutoRegressive(8, 2, serie.SamplingRate))
                {
                    for (int i = 0; i < iterationNo; i++)
                    {
                        // The byte offset advances by half a window per step; with windowLength
                        // 256, window i starts at sample 128·i.
                        Buffer.BlockCopy(serieFiltered.Samples, i * windowLength / arOrder * sizeof(double), slices, 0, windowLength * sizeof(double));

                        // An all-zero window is not fitted and adds nothing to the sum.
                        if (slices.Sum(b => Math.Abs(b)) != 0)
                        {
                            ar.Estimate(slices);
                            data[0] += ar.ItakuraDistance(_arSigma);
                        }
                    }
                }
            }

            data.DivC(iterationNo);

            return data;
        }

        /// <summary>
        /// Slot layout: [0] occipital root magnitude in 7–11, [1] its change since the previous
        /// packet, [2] to [4] central 4–7, 17–30 and 11–17, [5] and [6] central 0–2 and 2–4 from
        /// six-second order-16 fits.
        /// </summary>
        private IEnumerable<double> _DampingFactors(DataPacket dataPacket)
        {
            var fenvezaSerie = dataPacket.Find("C3-M2") as DataSerie;
            var occSerie = dataPacket.Find("O1-M2") as DataSerie;
            var wIndex = 0;
            var winLength = 1; //sec
            var autoRegOrder = 8;
            var slicedDamping = new double[7];

            using (var filter = new FilterSingleChannel())
            {
                //occipital channel: alpha damping and its change to the previous epoch
                var filteredSerie = new DataSerie();
                filteredSerie.Alloc(occSerie.Count);
                filteredSerie.SamplingRate = occSerie.SamplingRate;
                filter.Filter = new ralvaTra.Signum.Data.Filter(3, 0.5, 30);
                filter.FilterSerie(occSerie, filteredSerie);

                var windowLength = (int)(winLength * filteredSerie.SamplingRate);
                var arOrder = 2;
                // With 7680 samples and 256-sample windows this gives 7680 / 128 − 1 = 59 windows
                // at half-window steps, the last one ending exactly at sample 7680.
                var iterationNo = _CalculateNoIterations(filteredSerie.Samples.Length, windowLength, arOrder);

                var slice = new double[windowLength];

                using (var ar = new Toolbox.PellaNix.SignalProc.AutoRegressive(autoRegOrder, 2, filteredSerie.SamplingRate))
                {
                    for (int i = 0; i < iterationNo; i++)
                    {
                        Buffer.BlockCopy(filteredSerie.Samples, i * windowLength / arOrder * sizeof(double), slice, 0, windowLength * sizeof(double));

                        if (slice.Sum(b => Math.Abs(b)) != 0)
                        {
                            ar.Estimate(slice);

                            // Keeping roots of non-negative phase takes one root of each conjugate
                            // pair. Frequency is phase/(2π)·rate, so phase 0.25 at rate 256 gives
                            // about 10.2 and lands in the 7–11 band.
                            foreach (var coef in ar.Coefficients.FindRoots().Where(r => r.Phase >= 0).OrderBy(r => r.Phase))
                            {
                                var freq = coef.Phase / (2 * Math.PI) * filteredSerie.SamplingRate;

                                // Only roots of magnitude at least 0.85 count; their magnitudes
                                // are summed here and divided by iterationNo below.
                                if (!(coef.Magnitude < 0.85) && 7 <= freq && freq < 11)
                                    slicedDamping[wIndex] += coef.Magnitude;
                            }
                        }
                    }
                }

                slicedDamping[wIndex] /= iterationNo;
                ++wIndex;
                // The change uses the previous packet's value, and _lastAlpha is then updated for
                // the next call.
                slicedDamping[wIndex] = slicedDamping[wIndex - 1] - this._lastAlpha;
                this._lastAlpha = slicedDamping[wIndex - 1];
                ++wIndex;


                //central channel: theta, beta and sigma damping
                filteredSerie = new DataSerie();
                filteredSerie.Alloc(fenvezaSerie.Count);
                filteredSerie.SamplingRate = fenvezaSerie.SamplingRate;
                filter.Filter = new ralvaTra.Signum.Data.Filter(3, 0.5, 30);
                filter.FilterSerie(fenvezaSerie, filteredSerie);

                // iterationNo still holds the occipital count, so this loop expects C3-M2 to yield
                // as many windows as O1-M2.
                windowLength = (int)(winLength * filteredSerie.SamplingRate);
                slice = new double[windowLength];

                using (var ar = new Toolbox.PellaNix.SignalProc.AutoRegressive(autoRegOrder, 2, filteredSerie.SamplingRate))
                {
                    for (int i = 0; i < iterationNo; i++)
                    {
                        Buffer.BlockCopy(filteredSerie.Samples, i * windowLength / arOrder * sizeof(double), slice, 0, windowLength * sizeof(double));

                        if (slice.Sum(b => Math.Abs(b)) != 0)
                        {
                            ar.Estimate(slice);

                            foreach (var coef in ar.Coefficients.FindRoots().Where(r => r.Phase >= 0).OrderBy(r => r.Phase))
                            {
                                var freq = coef.Phase / (2 * Math.PI) * filteredSerie.SamplingRate;

                                if (!(coef.Magnitude < 0.85))
                                {
                                    if (4 <= freq && freq < 7)
                                        slicedDamping[wIndex] += coef.Magnitude;
                                    else if (17 <= freq && freq < 30)
                                        slicedDamping[wIndex + 1] += coef.Magnitude;

                                    // The 11–17 range overlaps neither 4–7 nor 17–30, so each root
                                    // still adds to at most one slot.
                                    if (11 <= freq && freq < 17)
                                        slicedDamping[wIndex + 2] += coef.Magnitude;
                                }
                            }
                        }
                    }
                }

                slicedDamping[wIndex] /= iterationNo;
                slicedDamping[wIndex + 1] /= iterationNo;
                slicedDamping[wIndex + 2] /= iterationNo;

                wIndex += 3;

                //central channel, longer windows: delta damping
                winLength = 6;
                // Six-second windows with an order-16 model cover the slow 0–4 range, and
                // iterationNo is recomputed for the longer window.
                windowLength = (int)(winLength * filteredSerie.SamplingRate);
                arOrder = 2;
                iterationNo = _CalculateNoIterations(filteredSerie.Samples.Length, windowLength, arOrder);
                autoRegOrder = 16;
                slice = new double[windowLength];

                using (var ar = new Toolbox.PellaNix.SignalProc.AutoRegressive(autoRegOrder, 2, filteredSerie.SamplingRate))
                {
                    for (int i = 0; i < iterationNo; i++)
                    {
                        Buffer.BlockCopy(filteredSerie.Samples, i * windowLength / arOrder * sizeof(double), slice, 0, windowLength * sizeof(double));

                        if (slice.Sum(b => Math.Abs(b)) != 0)
                        {
                            ar.Estimate(slice);

                            foreach (var coef in ar.Coefficients.FindRoots().Where(r => r.Phase >= 0).OrderBy(r => r.Phase))
                            {
                                var freq = coef.Phase / (2 * Math.PI) * filteredSerie.SamplingRate;

                                if (!(coef.Magnitude < 0.85))
                                {
                                    if (0 <= freq && freq < 2)
                                        slicedDamping[wIndex] += coef.Magnitude;

                                    if (2 <= freq && freq < 4)
                                        slicedDamping[wIndex + 1] += coef.Magnitude;
                                }
                            }
                        }
                    }
                };

                slicedDamping[wIndex] /= iterationNo;
                slicedDamping[wIndex + 1] /= iterationNo;
                wIndex += 2;
            }

            return slicedDamping;

        }

        /// <summary>
        /// Counts windows of blocklength that advance by blocklength/overlap, minus the overlap−1
        /// windows that would run past the end; (7680, 256, 2) gives 60 − 1 = 59. Data shorter than
        /// one step gives −1, and the loops then do not run.
        /// </summary>
        private static int _CalculateNoIterations(int dataLength, int blocklength, int overlap)
        {
            return (dataLength / (blocklength / overlap)) - (overlap - 1);
        }

        /// <summary>
        /// Runs from the base constructor after the field initializers but before any constructor
        /// body of this class, so the histograms exist before the first packet.
        /// </summary>
        protected override void _CreateHisto()
        {
            this._histo1 = new HistogramContainer(false);
            this._histo1_1 = new HistogramContainer(false);
            this._histo2 = new HistogramContainer(false);
            this._histo3 = new HistogramContainer(false);

            this._histo1_1.AddPocketFreq(10, 100, 6, 13);
            _histo1.AddPocketFreq(10, 100, 6, 13);
            _histo1.AddPocketFreq(60, 300, 1, 3);
            _histo2.AddPocketFreq(25, 120, 11, 17);
            // _histo3 is the one histogram set up with AddPocket instead of AddPocketFreq, and it
            // collects the C3-M2 waves from _CountWaves.
            _histo3.AddPocket(400, 10000, 0, 30);
        }

        /// <summary>
        /// Called by the base CalculateFeatures before each packet, so counts from different
        /// packets do not mix.
        /// </summary>
        protected override void _ResetHisto()
        {
            this._histo1.Reset();
            this._histo1_1.Reset();
            this._histo2.Reset();
            this._histo3.Reset();
        }
        #endregion
    }
}
