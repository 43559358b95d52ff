/*
 * Derives wake features from one DataPacket. O1 is filtered 7–14 and C3 is filtered 4–36, and both
 * are run through the wave counter into one histogram whose features are appended. The two eye
 * traces, filtered 0.1–10, are then compared by the cosine of the angle between them. The
 * histogram is created through _CreateHisto and cleared through _ResetHisto. Nothing in
 * _CalculateFeatures clears it, so clearing is left to _ResetHisto.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.Server.Processors;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class WakeFeatureCalculator : AHistogramFeatureCalculatorBase
    {
        HistogramContainer _histo;

        public override Guid FeatureCalculatorId
        {
            get
            {
                return Data.FeatureCalculators.WakeFeatureCalculator;
            }
        }


        private Filter _alphaFilter = new Filter(FilterTypes.BandPass, 7, 14);
        private Filter _movementFilter = new Filter(FilterTypes.BandPass, 4, 36);
        private Filter _eogFilter = new Filter(FilterTypes.BandPass, 0.1, 10);

        public WakeFeatureCalculator()
        {

            _CreateHisto();

        }

        protected override void _CreateHisto()
        {
        

            _histo = new HistogramContainer(false);

          

            _histo.AddPocketFreq(20.0, 50.0, 8.0, 13.0);
            _histo.AddPocketFreq(50.0, 100.0, 8.0, 13.0);
            _histo.AddPocketFreq(200.0, 1000.0, 05.0, 35.0);


        }

        protected override void _ResetHisto()
        {
            _histo.Reset();
        }

        protected override double[] _CalculateFeatures(IPacket packet)
        {
            
            var dataPacket = packet as DataPacket;
            
            // Traces are found by exact name; a missing trace or a result that is not a DataSerie
            // becomes null and fails at its first Count access.
            var c3 = dataPacket.Find("C3-M2") as DataSerie;
            var o1 = dataPacket.Find("O1-M2") as DataSerie;
            var e1 = dataPacket.Find("E1-M2") as DataSerie;
            var e2 = dataPacket.Find("E2-M1") as DataSerie;

            List<double> featureList = new List<double>();

            // One filterer is reused, so its Filter must be set before each FilterSerie call.
            FilterSingleChannel filterer = new FilterSingleChannel();

            var o1Filtered = new DataSerie();
            o1Filtered.Alloc(o1.Count);
            filterer.Filter = _alphaFilter;
            filterer.FilterSerie(o1, o1Filtered);
            // O1 and C3 feed the same histogram, and its features are read only after the C3 pass,
            // so they cover both channels.
            _CountWaves(o1Filtered.Samples, o1.SamplingRate, _histo);
            
            var c3Filtered = new DataSerie();
            c3Filtered.Alloc(c3.Count);
            filterer.Filter = _movementFilter;
            filterer.FilterSerie(c3, c3Filtered);
            _CountWaves(c3Filtered.Samples, c3.SamplingRate, _histo);  // histo is now populated with numbers.
            featureList.AddRange(_histo.Feature);

            var e1Filtered = new DataSerie();
            e1Filtered.Alloc(e1.Count);
            filterer.Filter = _eogFilter;
            filterer.FilterSerie(e1, e1Filtered);
            var e1FilteredSamples = e1Filtered.Samples;

            var e2Filtered = new DataSerie();
            e2Filtered.Alloc(e2.Count);
            filterer.Filter = _eogFilter;
            filterer.FilterSerie(e2, e2Filtered);
            var e2FilteredSamples = e2Filtered.Samples;

            // The dot product over the product of L2 norms gives 1 when E1 and E2 move together
            // and −1 when they move oppositely. Example: [1,2]·[2,4] = 10 and √5·√20 = 10, so the
            // result is 1.
            var dotProd = e1FilteredSamples.DotProd(e2FilteredSamples);
            var norm1 = e1FilteredSamples.NormL2();
            var norm2 = e2FilteredSamples.NormL2();

            double cosTheta = 0.0;
            cosTheta = dotProd / (norm1 * norm2);

            featureList.Add(cosTheta);


            return featureList.ToArray();

        }
    }
}
