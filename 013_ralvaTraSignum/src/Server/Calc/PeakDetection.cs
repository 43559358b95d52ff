/*
 * Finds beats in two parallel sample streams using adaptive thresholds and turns them into a
 * delayed stream of RR intervals. Process appends each packet to two buffers whose index 0 is the
 * last accepted beat, so a peak's index is its distance from that beat. After initialization, each
 * loop pass searches one window, picks or rejects a candidate, and calls _Update to consume
 * samples up to it and refresh the RR averages, estimates and thresholds. Every consumed sample is
 * matched by a value in the delay queue, and the array passed in is overwritten with those queued
 * values. A Counter tracks how beats were chosen and drives an on/off switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ralvaTra.Signum.Server.Processors;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// The class <c>PeakDetection</c> is created by <c>PanTomkinsProcessor</c>.
    /// It is supposed to find the peaks in the signal.
    /// </summary>
    internal class PeakDetection
    {
        static ILog _logger = LogManager.GetLogger(typeof(PeakDetection));

        #region marker indexes                                                       
        /// <summary>
        /// Window lengths are counted in samples, so they scale with the sampling rate. At 250 Hz,
        /// 200 ms is 50 samples, 25 ms is 6 and the delay (4.5 s plus 25 ms) is 1131.
        /// </summary>
        private int _indexMark_delay;
        /// <summary>
        /// At 250 Hz the remaining marks are 500 samples for 2 s, 18 for 75 ms and 2 for 10 ms. The
        /// casts truncate, so 0.075 × 250 = 18.75 becomes 18.
        /// </summary>
        private int _indexMark_2s;
        private int _indexMark_200ms;
        private int _indexMark_75ms;
        private int _indexMark_25ms;
        private int _indexMark_10ms;
        #endregion

        #region adaptive siggnal and noice peak estimates                           
        /// <summary>
        /// Estimates for the samples buffer (I) and the before-deriv buffer (F). Each threshold is
        /// set to the noise estimate plus a quarter of the gap up to the signal estimate.
        /// </summary>
        private double _SPKI                    //signal peak estimate
            , _NPKI                             //noice peak estimatE
            , _THRESHOLD_I1;                    //threshold relationship
                                                
        private double _SPKF                    //signal peak   
            , _NPKF                             //noice peak    
            , _THRESHOLD_F1;                    //threshold relationship
        #endregion                                                                  
                                                                                    
        #region average RR interval calculation elements                           
        /// <summary>
        /// _MedianPeak is the median of recent peak values and serves as the artifact reference.
        /// The three limits are multiples of the RR average in samples: low 0.92, high 1.16 and
        /// missed 1.66. The missed limit is where each search window ends.
        /// </summary>
        private double _MedianPeak              //average of clean Peaks
            , _rr_low_limit_index
            , _rr_high_limit_index
            , _rr_missed_limit_index
            , _RRAVERAGE1
            , _RRAVERAGE2;
        #endregion

        /// <summary>
        /// Running sum of the last RRCount intervals in _RR_Indices.
        /// </summary>
        private int _RR1_sum;
        private bool _isInitialized;
        /// <summary>
        /// _countAverageUsedInARow counts consecutive windows in which an average RR was used
        /// instead of a selected beat; it only feeds an error log.
        /// </summary>
        private int _initializationPeriod_index
            , _warmupLowCut_index
            , _samplingRate
            , _countAverageUsedInARow;
        private Counter _counter;
        /// <summary>
        /// Neighbor offsets ±1..±n used by the strict local maximum test: 25 ms for the samples
        /// buffer and 10 ms for the before-deriv buffer.
        /// </summary>
        private List<int> _indicesForMaxNeighborhood = new List<int>();
        private List<int> _indicesForMaxNeighborhoodDeriv = new List<int>();
        private PanTompkinsParam _param;
        private List<double> _peakMedianList = new List<double>();
        private List<double> _sortedMedianList = new List<double>();
        private List<double> _peakBuffer = new List<double>();
        private List<double> _peakBufferBeforeDeriv = new List<double>();
        /// <summary>
        /// Output values waiting to be written over incoming samples; it gains one entry for each
        /// sample removed from the front of the peak buffers.
        /// </summary>
        private Queue<double> _delayBuffer = new Queue<double>();
        private List<int> _RR_Indices = new List<int>();
        /// <summary>
        /// Cleared when the Counter fractions fall below LowerThreshold; while it is false, the RR
        /// values enqueued are 0.
        /// </summary>
        private bool _isOn = true;

        /// <summary>
        /// The delay buffer is pre-filled with zeros for 4.5 s plus 25 ms, the span initialization
        /// needs. Process then keeps delay plus peak-buffer length equal to that, so output lags
        /// input by that fixed delay, whatever the packet length.
        /// </summary>
        internal PeakDetection( int samplingRate, PanTompkinsParam param)
        {
            // Computing indices specific to sampling rate
            _samplingRate = samplingRate;
            _indexMark_200ms = (int)(0.2 * samplingRate);
            _indexMark_75ms = (int)(0.075 * samplingRate);
            _indexMark_25ms = (int)(0.025 * samplingRate);
            _indexMark_10ms = (int)(0.01 * samplingRate);
            _indexMark_delay = (int)(4.5 * samplingRate) + _indexMark_25ms;
            _indexMark_2s = 2 * samplingRate;

            //Intialize indices to safrt the maximum check
            _InitializeMaxIndices(_indexMark_10ms, _indicesForMaxNeighborhoodDeriv);
            _InitializeMaxIndices(_indexMark_25ms, _indicesForMaxNeighborhood);

            _initializationPeriod_index = (int)(4.5 * samplingRate);
            _warmupLowCut_index = (int)(0.5 * samplingRate);
            // Until initialization succeeds the search window ends at 2 s; afterwards it is 1.66
            // times the RR average.
            _rr_missed_limit_index = 2 * samplingRate;

            // Delay buffer
            _EnqueueToDelay(0, _indexMark_delay);
            _param = param;
            _counter = new Counter(param);
        }

        private void _InitializeMaxIndices(int max, List<int> list)
        {
            // For max 6 (25 ms at 250 Hz) the list is 1, -1, 2, -2 … 6, -6, giving twelve offsets.
            for (int i = 1; i < max+1; i++)
            {
                list.Add(i);
                list.Add(-i);
            }
        }

        private void _EnqueueToDelay(double value, int n)
        {
            for (int i = 0; i < n; i++)
            {
                _delayBuffer.Enqueue(value);
            }
        }

        /// <summary>
        /// Converts the current RR average from samples to milliseconds (200 samples at 250 Hz
        /// gives 800) and repeats it once per consumed sample. The output therefore holds that
        /// value across the whole beat interval.
        /// </summary>
        private void _PlaceRRIntoDelayBuffer(int length)
        {
            double number;
            if (_isOn)
            {
                    number = _RRAVERAGE1 * 1000 / _samplingRate;
            }
            else
            {
                number = 0;
            }
            _EnqueueToDelay(number, length);
        }

        /// <summary>
        /// A sample counts as a peak only if its absolute value is strictly larger than at every
        /// offset, so flat tops yield no peak. The caller must leave the largest offset of room on
        /// both sides of the scanned range. Process scans from 200 ms to the missed limit with 25
        /// ms of samples to spare. The signed value, not the absolute one, is compared with the
        /// threshold.
        /// </summary>
        private void _GetAllPeaks(List<double> buffer, List<Tuple<int,double>> abovePeaks, List<Tuple<int, double>> belowPeaks
                                , double threshold, int firstIndex, double uptoIndex, List<int> indexList)
        {
            for (int i = firstIndex; i < uptoIndex; i++)
            {
                bool isMax = true;
                foreach (int k in indexList)
                {
                    isMax &= Math.Abs(buffer[i]) > Math.Abs(buffer[i + k]);
                    if (!isMax)
                        break;
                }
                if (isMax)
                {
                    double value = buffer[i];
                    if (value > threshold)
                        abovePeaks.Add(new Tuple<int, double>(i, value));
                    else
                        belowPeaks.Add(new Tuple<int, double>(i, value));
                }
            }
        }

        /// <summary>
        /// Uses the same local maximum test, but stores the absolute value and keeps only values
        /// strictly between 30 and 2000.
        /// </summary>
        private void _GetAllPeaksBeforeDeriv(List<double> buffer, List<Tuple<int, double>> abovePeaks, List<Tuple<int, double>> belowPeaks
                                            , double threshold, int firstIndex, double uptoIndex, List<int> indexList)
        {
            for (int i = firstIndex; i < uptoIndex; i++)
            {
                bool isMax = true;
                foreach (int k in indexList)
                {
                    isMax &= Math.Abs(buffer[i]) > Math.Abs(buffer[i + k]);
                    if (!isMax)
                        break;
                }
                if (isMax)
                {
                    double value = Math.Abs(buffer[i]);
                    if (30 < value && value < 2000)
                    {
                        if (value > threshold)
                            abovePeaks.Add(new Tuple<int, double>(i, value));
                        else
                            belowPeaks.Add(new Tuple<int, double>(i, value));
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for an empty list or when no value is positive.
        /// </summary>
        private double _Max(List<Tuple<int, double>> list)
        {
            double max = 0;
            foreach (Tuple<int,double> tuple in list)
            {
                if (max < tuple.Item2)
                    max = tuple.Item2;
            }
            return max;
        }

        /// <summary>
        /// Cost is the distance from the last beat plus a penalty for being smaller than the
        /// largest candidate, scaled by the expected RR. With RR 200 and max 100, a peak at 180 of
        /// value 80 costs 180 + 0.04 × 200 = 188. A peak at 210 of value 100 costs 210, so the
        /// earlier, slightly smaller peak wins.
        /// </summary>
        private double _Energy(double distanceFromLast, double expectedLocation, double peakValue, double maxPeakValue)
        {
            double peakValueEnergy = Math.Pow(1 - peakValue / maxPeakValue, 2) * expectedLocation;
            return distanceFromLast + peakValueEnergy;
        }

        //The core of this class.
        public void Process(double[] samplesBeforeDeriv, double[] samples)
        {
            // samplesBeforeDeriv must be at least as long as samples, since both buffers are
            // filled by the same index. The reduced-threshold flags start false on each call and,
            // once set, stay set for later beats within the same call.
            _logger.Debug("Peak detection of data packet starting");
            for (int i = 0; i < samples.Length; i++)
            {
                _peakBuffer.Add(samples[i]);
                _peakBufferBeforeDeriv.Add(samplesBeforeDeriv[i]);
            }
            bool isReducedThresholdI = false;
            bool isReducedThresholdF = false;
            // Each pass needs the search window plus 25 ms of neighbors. Example: a missed limit
            // of 332 and 6 samples for 25 ms means the loop runs while more than 339 samples are
            // buffered.
            while (_peakBuffer.Count() > _rr_missed_limit_index + _indexMark_25ms + 1)
            {
                if (_NeedsToInitializeButNeedsMoreSamples())
                    break;
                _isInitialized = _CheckInitialization(samples);
                if (_isInitialized)
                {
                    //Find peaks and possible signal peaks in signal (using not derivert)
                    var abovePeaks = new List<Tuple<int, double>>();
                    var belowPeaks = new List<Tuple<int, double>>();
                    _GetAllPeaks(_peakBuffer, abovePeaks, belowPeaks, _THRESHOLD_I1, _indexMark_200ms, _rr_missed_limit_index, _indicesForMaxNeighborhood);

                    //Find possible peaks in signal before deriv to be used as an extra condition to check that they match
                    var abovePeaksBeforeDeriv = new List<Tuple<int, double>>();
                    var belowPeaksBeforeDeriv = new List<Tuple<int, double>>();
                    _GetAllPeaksBeforeDeriv(_peakBufferBeforeDeriv, abovePeaksBeforeDeriv, belowPeaksBeforeDeriv, _THRESHOLD_F1, _indexMark_200ms, _rr_missed_limit_index, _indicesForMaxNeighborhoodDeriv);

                    int indexOfPeakInMain = 0;
                    // A zero threshold means an estimate has collapsed. Clearing _isInitialized
                    // without consuming samples makes the next pass redo initialization on the
                    // same buffer.
                    if (_THRESHOLD_I1 == 0 || _THRESHOLD_F1 == 0)
                    {
                        _logger.Debug("The Pan Tompkins process has really gotten out of track. We try initializing again.");
                        _counter.ZeroThresholds++;
                        _isInitialized = false;
                    }
                    else
                    {
                        // With no local maxima in the window, one average RR of samples is
                        // consumed as if a beat sat there. That average is recorded as an
                        // interval, and the peak estimates are left as they were.
                        if (abovePeaks.Count == 0 && belowPeaks.Count == 0)
                        {
                            _counter.NoPeaks++;
                            _logger.Debug("No local max neither peak nor noice in interval of " + (_rr_missed_limit_index * 1000 / _samplingRate).ToString()
                                         + " ms. We reject interval and use the average of: " + (_RRAVERAGE1 * 1000 / _samplingRate).ToString() + " ms");

                            // As no local maxima or minima detected. So we take a chance by placing the average-RR Interval.
                            indexOfPeakInMain = (int)_RRAVERAGE1;
                            _countAverageUsedInARow++;
                        }
                        else
                        {
                            if (abovePeaks.Count == 0)
                            {
                                _counter.NoAbovePeaks++;
                                // Halving and continuing repeats the search on the same window
                                // without consuming samples; for example, a threshold of 40
                                // becomes 20.
                                _THRESHOLD_I1 = 0.5 * _THRESHOLD_I1;
                                isReducedThresholdI = true;
                                _logger.Debug("No above peaks found _THRESHOLD_I1 decreased to: " + _THRESHOLD_I1.ToString());
                                continue;
                            }
                            else if (abovePeaksBeforeDeriv.Count == 0)
                            {
                                // Does the same for the before-deriv threshold when the samples
                                // buffer has a candidate but the before-deriv buffer has none.
                                _counter.NoAboveDerivPeaks++;
                                _THRESHOLD_F1 = 0.5 * _THRESHOLD_F1;
                                isReducedThresholdF = true;
                                continue;
                            }
                            else if (abovePeaks.Count == 1 && abovePeaks[0].Item2 >= _param.ArtifactFactor * _MedianPeak)
                            {
                                // A lone candidate at or above ArtifactFactor times the median is
                                // rejected, and the buffer advances by one average RR. Its value
                                // still enters the median list, so repeated large peaks raise the
                                // reference over time. The noise and signal estimates are not
                                // updated.
                                _counter.AddToBin("TooLargePeak");
                                // We reject those intervals
                                indexOfPeakInMain = (int)_RRAVERAGE1;
                                _UpdateMedian(abovePeaks[0].Item2);
                                _logger.Debug(indexOfPeakInMain.ToString() + " : Found just one peak that is above our artifact threshold of "
                                             + _param.ArtifactFactor.ToString() + " times the mean " + _MedianPeak.ToString());
                                _countAverageUsedInARow++;
                            }
                            else if (abovePeaks.Count == 1 && abovePeaks[0].Item2 < _param.ArtifactFactor * _MedianPeak)
                            {
                                // A lone acceptable candidate is taken as the beat with no
                                // matching check against the before-deriv buffer.
                                _counter.AddToBin("OnlyOnePeak");
                                indexOfPeakInMain = abovePeaks[0].Item1;
                                _UpdatePeakEstimates(abovePeaks, belowPeaks, abovePeaksBeforeDeriv, belowPeaksBeforeDeriv, indexOfPeakInMain, isReducedThresholdI, isReducedThresholdF);

                                _UpdateMedian(abovePeaks[0].Item2);
                                _countAverageUsedInARow = 0;
                            }
                            else if (abovePeaks.Count > 1)
                            {
                                indexOfPeakInMain = _SelectFromMultiplePeaks(abovePeaks, belowPeaks, abovePeaksBeforeDeriv, belowPeaksBeforeDeriv, isReducedThresholdI, isReducedThresholdF);
                                _countAverageUsedInARow = 0;
                            }
                            else
                            {
                                string errmsg = "Something has gone wrong in the Pan Tompkins peak detection. Implementation needs to be improved";
                                _logger.Error(errmsg);
                            }
                        }
                        // Consumes samples up to the chosen index, so that index becomes the new
                        // buffer start, then refreshes the RR averages and thresholds.
                        _Update(indexOfPeakInMain);
                        _counter.Peaks++;
                        double tooLarge, onlyOne, onlyOneDeriv, matchingDeriv, noMatchingDeriv;
                        _counter.GetBinValues(out tooLarge, out onlyOne, out onlyOneDeriv, out matchingDeriv, out noMatchingDeriv);
                        // The Counter fractions are read after every beat, so the switch can react
                        // within one beat.
                        _TurnOnOffBasedOnSignalQuality(onlyOne, onlyOneDeriv);                        
                        // Consistenly using average because of something else is broken.
                        if (_countAverageUsedInARow > 4)
                        {
                            _logger.Error(_countAverageUsedInARow.ToString() + " intervals rejected in a row and average used instead. This indicates a bad signal or that something in the detection can be done better");
                        }
                    }

                }
            }
            // This is also true while Peaks is still 0, so the totals are logged for each packet
            // that ends before the first beat.
            if (_counter.Peaks % 500 == 0)
            {
                LogAllCounter();
            }

            // The peak buffer is capped at the delay, which still holds the span initialization
            // needs. Samples trimmed from the front go into the delay buffer as zeros, which keeps
            // the total delay constant.
            if (_peakBuffer.Count > _indexMark_delay)
            {
                int sizeReduction = _peakBuffer.Count - _indexMark_delay;
                _peakBuffer.RemoveRange(0, sizeReduction);
                _peakBufferBeforeDeriv.RemoveRange(0, sizeReduction);
                _EnqueueToDelay(0, sizeReduction);
            }
            // If the queue is short, the input samples are left unchanged.
            if (_delayBuffer.Count < samples.Length)
            {
                string err = "_delayBuffer has: " + _delayBuffer.Count.ToString() + ", it should always have: " + samples.Length.ToString() + " elements.";
                _logger.Error(err);
            }
            else
            {            // Sending (updated) SignalSourceSamples
                for (int i = 0; i < samples.Length; i++)
                {
                    // The array passed in is overwritten in place with delayed values.
                    samples[i] = _delayBuffer.Dequeue();
                }
                if (_delayBuffer.Count + _peakBuffer.Count != _indexMark_delay)
                {
                    string err = "Delay should be exactly: " + _indexMark_delay.ToString() + " samples but is: " + _delayBuffer.Count.ToString() + _peakBuffer.Count.ToString();
                    _logger.Error(err);
                }
            }
        }

        
        /// <summary>
        /// Hysteresis: below LowerThreshold the switch turns off, above UpperThreshold it turns on,
        /// and in between it keeps its state. Nothing changes until the Counter window has
        /// overflowed.
        /// </summary>
        private void _TurnOnOffBasedOnSignalQuality(double onlyOne, double onlyOneDeriv)
        {
            if (_counter.IsReady)
            {
                if (onlyOne + onlyOneDeriv < _param.LowerThreshold)
                {
                    if(_isOn)
                        _logger.Debug("Turning off signal. onlyOne = " + onlyOne.ToString() + ", onlyOneDeriv = " 
                                        + onlyOneDeriv.ToString() + " and _param.LowerThreshold = "  +_param.LowerThreshold.ToString() );
                    _isOn = false;
                }
                else if (onlyOne + onlyOneDeriv > _param.UpperThreshold)
                {
                    if(!_isOn)
                        _logger.Debug("Turning on signal. onlyOne = " + onlyOne.ToString() + ", onlyOneDeriv = " 
                                        + onlyOneDeriv.ToString() + " and _param.UpperThreshold = " + _param.UpperThreshold.ToString());
                    _isOn = true;
                }
            }
        }

        private int _SelectFromMultiplePeaks(List<Tuple<int, double>> abovePeaks, List<Tuple<int, double>> belowPeaks
                                                , List<Tuple<int, double>> abovePeaksBeforeDeriv, List<Tuple<int, double>> belowPeaksBeforeDeriv
                                                , bool isReducedThresholdI, bool isReducedThresholdF)
        {
            int indexOfPeakInMain;
            double maxPeakValue = _Max(abovePeaks);
            // This test is strictly greater, whereas the single-peak case also rejects at
            // equality. Rejected windows here advance by _RRAVERAGE2, which averages only
            // intervals inside the limits.
            if (maxPeakValue > _param.ArtifactFactor * _MedianPeak)
            {
                _counter.AddToBin("TooLargePeak");
                // We reject those intervals
                indexOfPeakInMain = (int)_RRAVERAGE2;
                _UpdateMedian(maxPeakValue);
                _logger.Debug(indexOfPeakInMain.ToString() + " : Multiple peaks the largest one is above " + _param.ArtifactFactor.ToString() + " times the median: " + _MedianPeak.ToString());
            }
            else
            {
                var peaksWithMatchingDeriv = _GetPeaksWithMatchingDeriv(abovePeaks, abovePeaksBeforeDeriv);
                double selectedPeakValue = 0;
                // A candidate is added once for each before-deriv peak it matches, so one peak
                // matching two of them lands in MatchingDeriv.
                if (peaksWithMatchingDeriv.Count > 0)
                {
                    if (peaksWithMatchingDeriv.Count == 1)
                    {
                        _counter.AddToBin("OneMatchingDeriv");
                    }
                    else
                    {
                        _counter.AddToBin("MatchingDeriv");
                    }
                    // maxPeakValue remains the largest of all candidates above threshold, not only
                    // the matched ones.
                    indexOfPeakInMain = _IndexMinimizingEnergyFunction(maxPeakValue, peaksWithMatchingDeriv, ref selectedPeakValue);
                    _logger.Debug(indexOfPeakInMain.ToString() + " : Picked the first one with matching derivative");
                }
                else
                {
                    _counter.AddToBin("NoMatchingDeriv");
                    indexOfPeakInMain = _IndexMinimizingEnergyFunction(maxPeakValue, abovePeaks, ref selectedPeakValue);
                    _logger.Debug(indexOfPeakInMain.ToString() + " : Picked the first peak large enough, no peak with matching derivative");
                }
                // The chosen peak's value, not the largest one, enters the median.
                _UpdatePeakEstimates(abovePeaks, belowPeaks, abovePeaksBeforeDeriv, belowPeaksBeforeDeriv, indexOfPeakInMain, isReducedThresholdI, isReducedThresholdF);
                // This will ignore the artifacts but not result in a big increase just because there was one single peak.
                _UpdateMedian(selectedPeakValue);
            }
            return indexOfPeakInMain;
        }

        private List<Tuple<int, double>> _GetPeaksWithMatchingDeriv(List<Tuple<int, double>> abovePeaks, List<Tuple<int, double>> abovePeaksBeforeDeriv)
        {
            List<Tuple<int, double>> peaksWithMatchingDeriv = new List<Tuple<int, double>>();
            foreach (Tuple<int, double> peak in abovePeaks)
            {
                foreach (Tuple<int, double> peakBeforeDeriv in abovePeaksBeforeDeriv)
                {
                    // Holds when the before-deriv peak precedes the candidate by strictly between
                    // 0 and twice the 75 ms mark. With 18 samples for 75 ms, that is a lag of 1 to
                    // 35 samples.
                    if (Math.Abs(peak.Item1 - peakBeforeDeriv.Item1 - _indexMark_75ms) < _indexMark_75ms)
                        peaksWithMatchingDeriv.Add(peak);
                }
            }
            return peaksWithMatchingDeriv;
        }


        /// <summary>
        /// From list of tuple of index and peak value the index that minimized the energy function is selected 
        /// </summary>
        private int _IndexMinimizingEnergyFunction(double maxPeakValue, List<Tuple<int, double>> peaks, ref double selectedPeakValue)
        {
            // Ties keep the first candidate in list order, because only a strictly lower cost
            // replaces the choice.
            int indexOfPeakInMain = 0;
            double energyEstimate = double.MaxValue;
            foreach (Tuple<int, double> item in peaks)
            {
                double tempEstimate = _Energy(item.Item1, _RRAVERAGE2, item.Item2, maxPeakValue);
                if (tempEstimate < energyEstimate)
                {
                    energyEstimate = tempEstimate;
                    indexOfPeakInMain = item.Item1;
                    selectedPeakValue = item.Item2;
                }
            }
            return indexOfPeakInMain;
        }

        /// <summary>
        /// The confirmed peak updates the signal estimate with weight 0.125, or 0.25 after a
        /// threshold halving so the estimate recovers faster. Every other candidate, whether above
        /// or below threshold, feeds the noise estimate with weight 0.125.
        /// </summary>
        private void _UpdatePeakEstimates(List<Tuple<int, double>> abovePeaks, List<Tuple<int, double>> belowPeaks, List<Tuple<int, double>> abovePeaksBeforeDeriv, List<Tuple<int, double>> belowPeaksBeforeDeriv, int confirmedPeak_index, bool isReducedThresholdI, bool isReducedThresholdF)
        {
            foreach (Tuple<int,double> item in abovePeaks)
            {
                if (item.Item1 == confirmedPeak_index)
                {
                    if (isReducedThresholdI)
                        _SPKI = 0.25 * item.Item2 + 0.75 * _SPKI;
                    else
                        _SPKI = 0.125 * item.Item2 + 0.875 * _SPKI;
                }
                else
                {
                    _NPKI = 0.125 * item.Item2 + 0.875 * _NPKI;
                }
            }
            foreach (Tuple<int, double> item in belowPeaks)
            {
                _NPKI = 0.125 * item.Item2 + 0.875 * _NPKI;
            }

            foreach (Tuple<int, double> item in abovePeaksBeforeDeriv)
            {
                // This window is narrower than in _GetPeaksWithMatchingDeriv. With 18 samples for
                // 75 ms, integer division gives 9, so only lags of 10 to 26 samples count as
                // signal; all other before-deriv peaks count as noise.
                if (Math.Abs(confirmedPeak_index - item.Item1 - _indexMark_75ms)  < _indexMark_75ms/2)
                {
                    if (isReducedThresholdF)
                        _SPKF = 0.25 * Math.Abs(item.Item2) + 0.75 * _SPKF;
                    else
                        _SPKF = 0.125 * Math.Abs(item.Item2) + 0.875 * _SPKF;
                }
                else
                {
                    _NPKF = 0.125 * Math.Abs(item.Item2) + 0.875 * _NPKF;
                }
            }
            foreach (Tuple<int, double> item in belowPeaksBeforeDeriv)
            {
                _NPKF = 0.125 * Math.Abs(item.Item2) + 0.875 * _NPKF;
            }

        }

        /// <summary>
        /// Keeps the last MedianCount values in arrival order plus a sorted copy. List.Remove drops
        /// the first equal value, which leaves the same multiset when values repeat.
        /// </summary>
        private void _UpdateMedian(double value)
        {
            _peakMedianList.Add(value);
            _sortedMedianList.Add(value);
            if (_peakMedianList.Count > _param.MedianCount)
            {
                double removedDoed = _peakMedianList[0];
                _peakMedianList.RemoveAt(0);
                _sortedMedianList.Remove(removedDoed);
            }
            // _Median re-sorts the sorted copy in place.
            _MedianPeak = _Median(_sortedMedianList);
        }

        private void _Update(int i)
        {
            _Update_RR(i);
            // Removing i samples is paired with enqueuing i output values, which keeps delay plus
            // buffer length constant.
            _peakBuffer.RemoveRange(0, i);
            _peakBufferBeforeDeriv.RemoveRange(0, i);
            _PlaceRRIntoDelayBuffer(i);

            // Example: NPKI 20 and SPKI 100 give a threshold of 20 + 0.25 × 80 = 40.
            _THRESHOLD_I1 = _NPKI + 0.25 * (_SPKI - _NPKI);//_THRESHOLD_I1 is updated 
            _THRESHOLD_F1 = _NPKF + 0.25 * (_SPKF - _NPKF);//_THRESHOLD_F1 is updated 
        }

        private bool _NeedsToInitializeButNeedsMoreSamples()
        {
            // Initialization scans up to 4.5 s and needs 25 ms of neighbors beyond that, which is
            // 1131 samples at 250 Hz.
            if (!_isInitialized && _peakBuffer.Count < _initializationPeriod_index + _indexMark_25ms)
            {
                string warning = "Not enough elements in buffer to initialize.";
                _logger.Debug(warning);
                return true;
            }
            return false;
        }

        private bool _CheckInitialization(double[] samples)
        {
            // The before-deriv threshold is set from that buffer's maximum alone; only the samples
            // buffer decides whether initialization succeeds.
            if (!_isInitialized)
            {
                //Initialize thresholds
                _InitializeThesholds(_peakBufferBeforeDeriv, ref _THRESHOLD_F1, ref _SPKF);
                _isInitialized = _InitilizeThresholdsAndAverages(samples, _indicesForMaxNeighborhood, ref _THRESHOLD_I1, ref _SPKI);
                if (!_isInitialized)
                {
                    // On failure one second is dropped from both buffers and replaced by zeros in
                    // the delay queue. The preceding size check guarantees at least 4.5 s of
                    // samples are present.
                    _EnqueueToDelay(0, _samplingRate);
                    _peakBuffer.RemoveRange(0, _samplingRate);
                    _peakBufferBeforeDeriv.RemoveRange(0, _samplingRate);
                    string warning = "Did not find two peaks in the initalization period move one second further into the data and try again.";
                    _logger.Debug(warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The threshold is a quarter of the largest absolute value between 0.5 s and 4.5 s, and
        /// the peaks found there give the first median and RR average. The summed spacings reduce
        /// to last minus first. For example, peaks at 150, 350 and 550 give 400 / 2 = 200 samples,
        /// with limits 184, 232 and 332.
        /// </summary>
        private bool _InitilizeThresholdsAndAverages(double[] samples, List<int> indexList, ref double threshold, ref double spk)
        {
            _InitializeThesholds(_peakBuffer, ref threshold, ref spk);
            List<Tuple<int, double>> abovePeaks = new List<Tuple<int, double>>();
            List<Tuple<int, double>>  belowPeaks = new List<Tuple<int, double>>();
            _GetAllPeaks(_peakBuffer, abovePeaks, belowPeaks, _THRESHOLD_I1, _warmupLowCut_index, _initializationPeriod_index, indexList);
            double rr1sum = 0;
            for (int i = 1; i < abovePeaks.Count; i++)
            {
                rr1sum += abovePeaks[i].Item1 - abovePeaks[i-1].Item1;
            }
            if (abovePeaks.Count < 2)
            {
                return false;
            }
            _MedianPeak = _Median(abovePeaks.Select(x => x.Item2).ToList());
            
            _RRAVERAGE1 = rr1sum / (abovePeaks.Count - 1);
            _RRAVERAGE2 = _RRAVERAGE1;
            // An average outside 200 ms to 2 s fails initialization, just as fewer than two peaks
            // does.
            if (_RRAVERAGE1 > _indexMark_2s || _indexMark_200ms > _RRAVERAGE1)
            {
                return false;
            }
            _rr_low_limit_index = 0.92 * _RRAVERAGE1;
            _rr_high_limit_index = 1.16 * _RRAVERAGE1;
            _rr_missed_limit_index = 1.66 * _RRAVERAGE1;

            //Place samples until first peak out in delay
            int startInHighPassFiltedSinal = abovePeaks[0].Item1;
            // Dropping everything before the first peak makes index 0 a beat, which the search
            // relies on to read indices as RR intervals.
            _EnqueueToDelay(0, startInHighPassFiltedSinal);
            _peakBuffer.RemoveRange(0, startInHighPassFiltedSinal);
            _peakBufferBeforeDeriv.RemoveRange(0, startInHighPassFiltedSinal);
            return true;
        }
        
        /// <summary>
        /// Only the signal estimate and threshold are set here; the noise estimate keeps its
        /// previous value, which is 0 at startup.
        /// </summary>
        private void _InitializeThesholds(List<double> buffer, ref double threshold, ref double spk)
        {
            double maxPeakInInitialization = 0;
            for (int i = _warmupLowCut_index; i < _initializationPeriod_index; i++)
            {
                if (Math.Abs(buffer[i]) > maxPeakInInitialization)
                    maxPeakInInitialization = Math.Abs(buffer[i]);
            }

            spk = maxPeakInInitialization;
            threshold = 0.25 * spk;
        }

        /// <summary>
        /// Sorts the passed list in place. For an even count the two middle values are averaged, so
        /// 1, 3, 5, 7 gives 4.
        /// </summary>
        private double _Median(List<double> list)
        {
            list.Sort(delegate (double x, double y) { return x.CompareTo(y); });

            if (list.Count % 2 == 0)
            {
                return (list[list.Count / 2 - 1] + list[list.Count / 2]) / 2;
            }
            else
            {
                return list[list.Count / 2];
            }
        }

        /// <summary>
        /// Each interval is added to a running sum. Once more than RRCount are stored, the entry
        /// that has just left the last RRCount is subtracted; with RRCount 8, the ninth call
        /// subtracts the first entry.
        /// </summary>
        private void _Update_RR(int peakIndex)
        {
            _RR_Indices.Add(peakIndex);
            _RR1_sum += peakIndex;

            if(_RR_Indices.Count > _param.RRCount)
            {
                _RR1_sum -= _RR_Indices[_RR_Indices.Count - _param.RRCount - 1];
            }

            _RRAVERAGE1 = (double)_RR1_sum / (double)Math.Min(_param.RRCount, _RR_Indices.Count);

            double rr2sum = 0;
            int currentRow = 0;
            // Walks from newest to oldest, averaging up to RRCount intervals that lie strictly
            // inside the current low and high limits. If fewer than RRCount qualify, the plain
            // average is used instead.
            for (int i = 0; currentRow < _param.RRCount && i < _RR_Indices.Count; i++)
            {
                if (_rr_low_limit_index < _RR_Indices[_RR_Indices.Count - i - 1] && _RR_Indices[_RR_Indices.Count - i - 1] < _rr_high_limit_index)
                {
                    rr2sum += _RR_Indices[_RR_Indices.Count - i - 1];
                    currentRow++;
                }
            }

            if(currentRow < _param.RRCount)
                _RRAVERAGE2 = _RRAVERAGE1;
            else
                _RRAVERAGE2 = rr2sum / currentRow;

            // The limits follow the filtered average. For example, 200 gives 184, 232 and 332, so
            // the next search window ends at 332.
            _rr_low_limit_index = 0.92 * _RRAVERAGE2;
            _rr_high_limit_index = 1.16 * _RRAVERAGE2;
            _rr_missed_limit_index = 1.66 * _RRAVERAGE2;

            // One entry is added per call, so removing one keeps the history at no more than 10 ×
            // RRCount entries.
            if (_RR_Indices.Count > 10 * _param.RRCount)
            {
                _RR_Indices.RemoveAt(0);
            }
        }

        /// <summary>
        /// Writes the lifetime Counter totals at debug level.
        /// </summary>
        public void LogAllCounter()
        {
            _logger.Debug("Peak detection at end of data packet");
            _logger.Debug("_countNoPeaks: " + _counter.NoPeaks.ToString());
            _logger.Debug("_countNoPeaks: " + _counter.ZeroThresholds.ToString());
            _logger.Debug("_countNoAbovePeaks: " + _counter.NoAbovePeaks.ToString());
            _logger.Debug("_countNoAboveDerivPeaks: " + _counter.NoAboveDerivPeaks.ToString());
            _logger.Debug("_countTooLargePeak: " + _counter.TooLargePeak.ToString());
            _logger.Debug("_countOnlyOnePeak: " + _counter.OnlyOnePeak.ToString());
            _logger.Debug("_countFirstMatchingDeriv: " + _counter.MatchingDeriv.ToString());
            _logger.Debug("_countFirstNoMatchingDeriv: " + _counter.NoMatchingDeriv.ToString());
        }

        /// <summary>
        /// Disposes the Counter and drops the buffers; Process cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_counter != null)
                _counter.Dispose();
            _counter = null;
            _indicesForMaxNeighborhood = null;
            _indicesForMaxNeighborhoodDeriv = null;
            _peakBuffer = null;
            _peakBufferBeforeDeriv =  null;
            _delayBuffer = null;
            _RR_Indices = null;
        }
    }
}
