/*
 * Forms the shared base for the feature calculators. Each subclass supplies its identifier and an
 * array-based CalculateFeatures, and the base builds training vectors from a whole packet by
 * calling that overload once for every series.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public abstract class FeatureCalculatorBase: IFeatureCalculator
    {
        /// <summary>
        /// Set only by SetFilters; both stay null until it is called.
        /// </summary>
        private double? _lowcut;
        private double? _highcut;

        public abstract Guid FeatureCalculatorId { get; }
        public abstract double[] CalculateFeatures(double[] data, double samplingRate);

        public virtual void Initialize(string parameters)
        {
            
        }

        /// <summary>
        /// Subclasses set these in their constructors. The factory compares Version against the
        /// requested version.
        /// </summary>
        public int Dimension { get; protected set; }
        public int Version { get; protected set; }

        public void SetFilters(double? lowcut, double? highcut)
        {
            _lowcut = lowcut;
            _highcut = highcut;
        }

        /// <summary>
        /// Produces one FeatureVector for each series, in packet order. Each vector is tagged with
        /// the same classification and computed over all of that series' samples by the abstract
        /// overload.
        /// </summary>
        public List<FeatureVector> CalculateFeatures(DataPacket trainingSample, int classification, int blocksize, int maxSeries = int.MaxValue, int maxblocksprChannel = int.MaxValue)
        {
            var result = new List<FeatureVector>();
            foreach (var serie in trainingSample)
            {
                var features = CalculateFeatures(serie.Samples, serie.SamplingRate);
                var fv = new FeatureVector(classification, features);
                result.Add(fv);
            }
            return result;
        }

        public virtual Montage TrainingMontage => null;

        /// <summary>
        /// Throws unless a subclass overrides it, as NormalizedWavelet does.
        /// </summary>
        public virtual double[] CalculateFeatures(IPacket packet)
        {
            throw new NotImplementedException();
        }
    }
}
