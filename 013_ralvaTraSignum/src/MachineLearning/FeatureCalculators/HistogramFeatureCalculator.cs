/*
 * Builds a feature vector from the "C3-M2" channel of a data packet. The channel is run through
 * five band-pass filters in turn, and the base class's _CountWaves tallies each filtered copy into
 * one shared histogram, whose Feature values are then returned. _CreateHisto must run before
 * _CalculateFeatures, because only it creates the histogram; _ResetHisto clears the histogram
 * between uses.
 */
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.ContextTypes;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.Server.Processors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class HistogramFeatureCalculator : AHistogramFeatureCalculatorBase
    {
        private double[] _previousFeature;
        /// <summary>
        /// One container shared by every filter pass; it stays null until _CreateHisto runs.
        /// </summary>
        private HistogramContainer _histo;

        private Filter[] _filterBank;

        public HistogramFeatureCalculator()
        {

            // Band edges span 0.5 to 40, with gaps between 2 and 3, between 7 and 8, and between
            // 14 and 15, so those ranges are not covered by any filter.
            _filterBank = new Filter[]
            {
                new Filter(FilterTypes.BandPass, 0.5, 2.0),
                new Filter(FilterTypes.BandPass, 3.0, 7.0),
                new Filter(FilterTypes.BandPass, 8.0, 12.0),
                new Filter(FilterTypes.BandPass, 12.0, 14.0),
                new Filter(FilterTypes.BandPass, 15.0, 40.0),
            };

            // Sized for 28 values; the pockets below add up to 27, and this array is never read.
            _previousFeature = Enumerable.Repeat<double>(0.0, 28).ToArray();

        }

        public override Guid FeatureCalculatorId
        {
            get
            {
                return Data.FeatureCalculators.SleepFeature1;
            }
        }

        /// <summary>
        /// Adds 27 pockets, grouped by their last two arguments, which run from 0.5 to 40 like the
        /// filter bank; the first pair is drawn from 5–30, 30–75, 75–100 and 100–400, and not every
        /// group uses all four.
        /// </summary>
        protected override void _CreateHisto()
        {
            _histo = new HistogramContainer(true);

            _histo.AddPocketFreq(5.0, 30.0, 0.5, 2.0);
            _histo.AddPocketFreq(30.0, 75.0, 0.5, 2.0);
            _histo.AddPocketFreq(75.0, 100.0, 0.5, 2.0);
            _histo.AddPocketFreq(100.0, 400.0, 0.5, 2.0);

            _histo.AddPocketFreq(5.0, 30.0, 2.0, 4.0);
            _histo.AddPocketFreq(30.0, 75.0, 2.0, 4.0);
            _histo.AddPocketFreq(75.0, 100.0, 2.0, 4.0);
            _histo.AddPocketFreq(100.0, 400.0, 2.0, 4.0);

            _histo.AddPocketFreq(5.0, 30.0, 4.0, 5.0);
            _histo.AddPocketFreq(30.0, 75.0, 4.0, 5.0);
            // The 75–100 pocket is absent for the 4–5 group, so this group has three pockets, not
            // four.
            _histo.AddPocketFreq(100.0, 400.0, 4.0, 5.0);

            _histo.AddPocketFreq(5.0, 30.0, 5.0, 7.0);
            _histo.AddPocketFreq(30.0, 75.0, 5.0, 7.0);

            _histo.AddPocketFreq(5.0, 30.0, 7.0, 10.0);
            _histo.AddPocketFreq(30.0, 75.0, 7.0, 10.0);
            _histo.AddPocketFreq(75.0, 100.0, 7.0, 10.0);

            _histo.AddPocketFreq(5.0, 30.0, 10.0, 13.0);
            _histo.AddPocketFreq(30.0, 75.0, 10.0, 13.0);
            _histo.AddPocketFreq(75.0, 100.0, 10.0, 13.0);

            _histo.AddPocketFreq(5.0, 30.0, 13.0, 15.0);
            _histo.AddPocketFreq(30.0, 75.0, 13.0, 15.0);

            _histo.AddPocketFreq(5.0, 30.0, 15.0, 20.0);
            _histo.AddPocketFreq(30.0, 75.0, 15.0, 20.0);

            _histo.AddPocketFreq(5.0, 30.0, 20.0, 30.0);
            _histo.AddPocketFreq(30.0, 75.0, 20.0, 30.0);

            _histo.AddPocketFreq(5.0, 30.0, 30.0, 40.0);
            _histo.AddPocketFreq(30.0, 75.0, 30.0, 40.0);
        }

        protected override void _ResetHisto()
        {
            _histo.Reset();
        }

        /// <summary>
        /// The packet must be a DataPacket holding a "C3-M2" series, or a null dereference follows;
        /// the histogram is not reset here, so counts add up across calls unless _ResetHisto runs
        /// between them.
        /// </summary>
        protected override double[] _CalculateFeatures(IPacket packet)
        {

            var dataPacket = packet as DataPacket;

            var c3 =  dataPacket.Find("C3-M2") as DataSerie;

            List<double> featureList = new List<double>();

            FilterSingleChannel filterer = new FilterSingleChannel();

            foreach (var filter in _filterBank)
            {
                // A fresh output series sized to the input is made for each band, so every filter
                // reads the raw C3 data rather than the previous band's output.
                var c3Filtered = new DataSerie();
                c3Filtered.Alloc(c3.Count);
                filterer.Filter = filter;
                filterer.FilterSerie(c3, c3Filtered);
                _CountWaves(c3Filtered.Samples, c3.SamplingRate, _histo);  // histo is now populated with numbers.
            }


            // The vector is read once, after all five passes have fed the histogram.
            featureList.AddRange(_histo.Feature);

            return featureList.ToArray();


        }






    }
}
