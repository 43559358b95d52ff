/*
 * Estimates impedance per channel: it buffers raw samples, band-pass filters each channel's buffer
 * around the test-signal frequency and scales the filtered peak-to-peak span. These overrides fill
 * the hooks of the base ImpedanceCalculator. _InitializeFilters and _InitializeDataQueue must run
 * before _CalculateImpedance, which otherwise logs an error and returns 99.0. _ResetMinMaxValues
 * empties the buffers so the next estimate uses only samples added afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.PellaNix.SignalProc;
using log4net;

namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
    public class TELLERAImpedanceCalculator : ImpedanceCalculator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof (TELLERAImpedanceCalculator));

        ////////////////////////////////////////
        // Fields
        private List<Fir64f> _firFilters;
        private List<List<double>> _data = new List<List<double>>();

        public TELLERAImpedanceCalculator(double impedanceTestSignalCurrentµApp, double outputResistance = 0.0, double signalFreq = 10.0, bool isOneFourthOfSamplingFreq = false, bool outputResistanceOnlyOnFirst = false)
            : base(impedanceTestSignalCurrentµApp, outputResistance, signalFreq, isOneFourthOfSamplingFreq, outputResistanceOnlyOnFirst)
        {
        }

        public int FirTapsLen
        {
            get
            {
                // A quarter of the sampling rate, made odd: 512 Hz gives 128 + 1 = 129 taps, and
                // 500 Hz gives 125. Below 4 Hz, v is 0 and the result is 1.
                int v = _maxSamplingRate / 4;
                return Math.Max((v + (v + 1) % 2), 1);
            }
        }

        protected override void _InitializeDataQueue(int channelCount)
        {
            _data = new List<List<double>>();
            for (int idx = 0; idx < channelCount; ++idx)
            {
                _data.Add(new List<double>());
            }
        }

        protected override double _CalculateImpedance(int index)
        {
            // 99.0 is returned whenever a buffer or filter is missing for index or filtering
            // fails. An empty buffer throws at Max at the latest, and the catch turns that into
            // 99.0.
            double value = 99.0;
            if (null == _data || index >= _data.Count)
            {
                _logger.Error(string.Format("impedance ERROR at index {0}", index));
                return value;
            }

            if (null == _firFilters || index >= _firFilters.Count)
            {
                _logger.Error(string.Format("impedance ERROR at index {0}", index));
                return value;
            }

            double[] filt = new double[_data[index].Count];

            try
            {
                _firFilters[index].Filter(_data[index].ToArray(), filt, _data[index].Count);
                value = 0.35355 * Math.Abs(filt.Max() - filt.Min());
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return value;
        }

        protected override void _ResetMinMaxValues(int? inputCount = null)
        {
            // Only the samples are cleared; the channel lists stay, so channel indexes remain
            // valid for _Add.
            foreach (List<double> l in _data)
            {
                l.Clear();
            }
        }

        protected override void _Add(int channelIndex, double sample)
        {
            // channelIndex must be below the count given to _InitializeDataQueue, or the list
            // indexer throws.
            _data[channelIndex].Add(sample);
        }

        protected override void _InitializeFilters(int inputCount)
        {
            _InitializeBandPassFiltersForTELLERA(inputCount, (int)_signalFreq);
            _InitializeMovingAverageFilters(inputCount);
        }

        private void _InitializeBandPassFiltersForTELLERA(int inputCount, int frequency)
        {
            _firFilters = new List<Fir64f>();
            for (int idx = 0; idx < inputCount; ++idx)
            {
                Fir64f f = new Fir64f();
                // Each channel gets its own filter with the same two cut-offs, (f − 2) / rate and
                // (f + 3) / rate, after _signalFreq is truncated to int. A 10 Hz signal at 512 Hz
                // gives 8 / 512 ≈ 0.0156 and 13 / 512 ≈ 0.0254.
                double hiFreq = (double)(frequency - 2.0) / _maxSamplingRate;
                double loFreq = (double)(frequency + 3.0) / _maxSamplingRate;
                f.GenBandPass(hiFreq, loFreq,
                 FirTapsLen, WindowType.Kaiser, true);
                _firFilters.Add(f);
            }
        }

        protected override int _GetChannelcount()
        {
            if (null == _data)
                return 0;

            return _data.Count;
        }
    }
}
