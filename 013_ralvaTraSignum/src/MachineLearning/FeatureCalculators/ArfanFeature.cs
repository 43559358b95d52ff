/*
 * Collects per-segment autoregressive band features and summarizes them by median, after
 * optionally dropping segments whose variance looks like an artifact. ARfeature is a plain record
 * of band values. ArfeatureList holds the records and computes each summary value again on every
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class ArfeatureList
    {
        List<ARfeature> list = new List<ARfeature>();

        public void Add(ARfeature item)
        {
            list.Add(item);
        }

        public void DropArtifacts()
        {
            // Count before filtering, used to tell whether anything was dropped.
            var old = list.Count;
            var m = list.Select(x=>x.variance).ToArray().Median();
            // When the median variance is effectively zero, nothing is filtered and Artifact keeps
            // its previous value.
            if (m > double.Epsilon)
            {
                // Keeps segments with variance below twice the median: with a median of 2 the
                // limit is 4, so a segment with variance 10 is dropped.
                list = list.Where(x => x.variance < m * 2).ToList();
                // True when at least one segment was dropped; stays false if DropArtifacts is
                // never called.
                Artifact = old > list.Count;
            }
        }

        public bool Artifact { get; private set; }

        /// <summary>
        /// Each summary property returns 0 for an empty list; otherwise it takes the median of that
        /// field over the remaining segments.
        /// </summary>
        public double Delta1 => list.Count>0? list.Select(x => x.delta1).ToArray().Median() : 0;

        public double Delta2 => list.Count > 0 ? list.Select(x => x.delta2).ToArray().Median() : 0;

        public double Theta => list.Count > 0 ? list.Select(x => x.theta).ToArray().Median() : 0;

        public double Alpha => list.Count > 0 ? list.Select(x => x.alpha).ToArray().Median() : 0;

        public double Sigma => list.Count > 0 ? list.Select(x => x.sigma).ToArray().Median() : 0;

        public double Beta => list.Count > 0 ? list.Select(x => x.beta).ToArray().Median() : 0;

        public double DominantFrequency => list.Count > 0 ? list.Select(x => x.dominantFrequency).ToArray().Median() : 0;

        public double Variance => list.Count > 0 ? list.Select(x => x.variance).ToArray().Median() : 0;

        public double PeakPower => list.Count > 0 ? list.Select(x => x.peakPower).ToArray().Median() : 0;
    }

    public class ARfeature
    {
        public double delta1;
        public double delta2;
        public double theta;
        public double alpha;
        public double sigma;
        public double beta;
        public double dominantFrequency;
        public double variance;
        public double peakPower;

        /// <summary>
        /// Sums only the six band fields; dominantFrequency, variance and peakPower are left at 0
        /// in the result.
        /// </summary>
        public static ARfeature operator + (ARfeature one, ARfeature two)
        {
            return new ARfeature
            {
                delta1 = one.delta1 + two.delta1,
                delta2 = one.delta2 + two.delta2,
                theta = one.theta + two.theta,
                alpha = one.alpha + two.alpha,
                sigma = one.sigma + two.sigma,
                beta = one.beta + two.beta
            };
        }
    }
}
