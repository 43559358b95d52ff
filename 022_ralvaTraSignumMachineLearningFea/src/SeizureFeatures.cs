/*
 * Computes two seizure features for one signal: the median half-wave energy and the median
 * energy-per-duration slope, taken from half waves that HalfWaveWrapper finds between 2 and 15.
 * The DataPacket overload finds a series by label, with "-Ref" as a fallback, cuts out the
 * requested time window and passes the samples on. Private nested types define half-open value
 * ranges and a two-dimensional histogram. The histogram is built from the cross product of an x
 * and a y range list, together with fixed frequency and amplitude range lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;


namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class SeizureFeatures : FeatureCalculatorBase
    {

        public SeizureFeatures()
        {
            Version = 1;
            Dimension = 2;
        }

        /// <summary>
        /// A closed pair of bounds; Center is their midpoint, for example (0.8 + 2) / 2 = 1.4.
        /// </summary>
        private class _Range
        {
            public _Range(double lower, double upper)
            {
                Lower = lower;
                Upper = upper;
            }

            public double Lower { get;private set; }
            public double Upper { get;private set; }
            public double Center => (Lower + Upper)/2.0;
        }

        private class _Histogram
        {
            /// <summary>
            /// Creates one container for each pair of an x range and a y range, in x-major order.
            /// Four frequency ranges by five amplitude ranges would give 20 containers, where x
            /// index i and y index j sit at position i*5 + j.
            /// </summary>
            public _Histogram(_Range[] x, _Range[] y)
            {
                _containers = new List<_HistogramContainer>();
             
                foreach(var xr in x)
                {
                    foreach(var yr in y)
                    {
                        _containers.Add(new _HistogramContainer(xr, yr));
                    }
                        
                }
            }

            /// <summary>
            /// Stores the point in the first container whose ranges hold it and returns true. It
            /// returns false when the point falls outside every container, and it does not store
            /// the point in that case.
            /// </summary>
            public bool Add(double x, double y)
            {
                foreach (var con in _containers)
                {
                    if (con.Add(x, y))
                        return true;
                }

                return false;
            }

            public List<_HistogramContainer> _containers;

            /// <summary>
            /// Builds a new array on each read, with one count per container in construction order.
            /// </summary>
            public double[] Count
            {
                get
                {
                    var result = new List<double>();
                    foreach (var con in _containers)
                    {
                        result.Add(con.Count);
                    }
                    return result.ToArray();
                }
            }
        }

        private class _HistogramContainer
        {
            private List<Tuple<double, double>> _values;

            public _Range X {get; private set;}
            public _Range Y {get; private set;}

            public int Count => _values.Count;


            public _HistogramContainer(_Range x, _Range y)
            {
                _values = new List<Tuple<double, double>>();
                // A zero-width range can hold no point under the half-open test below, so the
                // constructor rejects it with NotSupportedException.
                if (x.Lower == x.Upper)
                {
                    throw new NotSupportedException();
                }

                if (y.Lower == y.Upper)
                {
                    throw new NotSupportedException();
                }

                this.X = x;
                this.Y = y;
            }

            public bool Add(double x, double y)
            {
                // Each range includes its lower bound and excludes its upper bound. A point at x =
                // 2 lands in the 2–5 range, not in 0–2, and x = 30 fits no frequency range.
                if(x >= X.Lower && x < X.Upper && y >= Y.Lower && y < Y.Upper)
                {
                    _values.Add(new Tuple<double, double>(x,y));
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// An expression-bodied property, so every read returns a new array of four adjoining
        /// ranges covering 0 to 30.
        /// </summary>
        private _Range[] _FrequencyRanges => new[]
        {
            new _Range(0, 2),
            new _Range(2, 5),
            new _Range(5, 10),
            new _Range(10, 30)
        };


        /// <summary>
        /// Five adjoining ranges covering 0 to 2. The last one is wider than the four 0.2-wide
        /// ranges before it.
        /// </summary>
        private _Range[] _AmplitudeRanges => new[]
        {
            new _Range(0, 0.2),
            new _Range(0.2, 0.4),
            new _Range(0.4, 0.6),
            new _Range(0.6, 0.8),
            new _Range(0.8, 2)
        };

        public override Guid FeatureCalculatorId => Data.FeatureCalculators.SeizureFeatures;

        public void Initialize(string parameters)
        {

        }

        public double[] CalculateFeatures(DataPacket packet, string label, TimeSpan offset, TimeSpan duration)
        {
            var serie = packet.Find(label);
            // The "-Ref" label is tried only when the exact label is not found.
            if (serie == null)
                serie = packet.Find(label + "-Ref");
            var samples = (double[])serie.GetSamples(offset, duration);
            return CalculateFeatures(samples, serie.SamplingRate);
        }
        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            var hw = new HalfWaveWrapper();
            hw.SetSamplingRate(samplingRate);
            hw.SetFrequencyRange(2, 15);
            hw.Add(data);
            var totalEnergy = 0.0;
            var duration = 0.0;
            var halfwaveenergies = new List<double>();
            var halfwaveslopes = new List<double>();
            // Reads half waves until the wrapper has none left. The ref outputs are overwritten on
            // each pass, so they are copied into the lists straight away.
            while (hw.GetNextHalfWave(ref totalEnergy, ref duration))
            {
                halfwaveenergies.Add(totalEnergy);
                // Each slope is that half wave's energy divided by its duration.
                halfwaveslopes.Add(totalEnergy/duration);
            }

            var absampmedian = halfwaveenergies.ToArray().Median();
            // Both features are plain medians that are not divided by any reference value.
            var slopemedian = halfwaveslopes.ToArray().Median();

            // Returns two values, matching Dimension.
            return new[] {absampmedian, slopemedian};
        }


        public List<FeatureVector> CalculateFeatures(DataPacket trainingSample, int classification, int blocksize,
            int maxSeries = Int32.MaxValue, int maxblocksprChannel = Int32.MaxValue)
        {
            throw new NotImplementedException();
        }

        public void SetFilters(double? lowcut, double? highcut)
        {

        }

        public Montage TrainingMontage => null;
    }
}
