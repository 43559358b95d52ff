/*
 * Derives a search length from sampling rate and maximum frequency. It also post-processes
 * half-wave tuples, merging the pending entry with the next two whenever their Item1/Item2 ratios
 * stay close enough.
 */
using System.Collections.Generic;

namespace Toolbox.PellaNix
{
    public partial class WaveDetector
    {
        private int _searchSize = 0;
        private int _maSize = 0;
        private double _samplingRate = 0;
        private double _maxFreq = 0;

        public WaveDetector()
        {
        }

        public double SamplingRate { set { _samplingRate = value; } }

        public double MaxFrequency { set { _maxFreq = value; } }

        public int _GetSearchLen()
        {
            double d = _maxFreq;
            if (d == 0)
                return 0;
            // Gives samples per cycle of the maximum frequency, truncated; for example, 1000 / 30
            // gives 33. A maximum frequency of zero returns 0 instead of dividing.
            return (int)(_samplingRate / d);
        }

        public List<System.Tuple<double, double, bool, int, double>> PostProcess(
            List<System.Tuple<double, double, bool, int, double>> halfWaves)
        {
            System.Tuple<double, double, bool, int, double> pending;
            int i;
            System.Tuple<double, double, bool, int, double> next;
            System.Tuple<double, double, bool, int, double> current;
            List<System.Tuple<double, double, bool, int, double>> output = new List<System.Tuple<double, double, bool, int, double>>(0);
            current = null;
            next = null;
            // An empty list throws here, and a one-entry list returns just that entry.
            pending = halfWaves[0];
            for (i = 1; i < halfWaves.Count - 1; i++)
            {
                current = halfWaves[i];
                next = halfWaves[i + 1];
                // If Item1 falls from current to next, nothing merges: pending is emitted and
                // current replaces it, as when the ratio test fails.
                if (current.Item1 > next.Item1)
                {
                    output.Add(pending);
                    pending = current;
                    continue;
                }

                double pendingRatio = pending.Item1 / pending.Item2;
                double nextRatio = next.Item1 / next.Item2;
                double meanRatio = (nextRatio + pendingRatio) * 0.5;
                double pendingMinusCurrentItem1 = pending.Item1 - current.Item1;
                // Merged Item1 is next + pending - current, and merged Item2 sums all three. For
                // example, pending (4,2), current (1,1) and next (6,2) give a mean ratio of 2.5
                // and merged (9,5) with ratio 1.8. Since 2.5/1.8 ≈ 1.39 < 1.5, they merge.
                double mergedItem1 = next.Item1 + pendingMinusCurrentItem1;
                double pendingPlusCurrentItem2 = pending.Item2 + current.Item2;
                double mergedItem2 = next.Item2 + pendingPlusCurrentItem2;
                double mergedRatio = mergedItem1 / mergedItem2;
                if (meanRatio / mergedRatio < 1.5)
                {
                    pending = new System.Tuple<double, double, bool, int, double>(mergedItem1, mergedItem2, pending.Item3, pending.Item4,
                        pending.Item5);
                    // The extra increment skips next, which the merged tuple has absorbed; that
                    // tuple keeps pending's Item3–Item5.
                    i++;
                    continue;
                }

                output.Add(pending);
                pending = current;
            }

            // The pending wave is appended, then the last entry unless a merge consumed it.
            output.Add(pending);
            if (i < halfWaves.Count)
                output.Add(halfWaves[i]);
            return output;
        }
    }
}
